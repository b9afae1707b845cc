// Stand-in for the kiosk client framework's event bus.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvalor.Client.Modules.Events
{
    public enum Publishers { Module }

    public class PublisherNames
    {
        public PublisherNames(Publishers publisher, List<string> names)
        {
            Publisher = publisher;
            Names = names;
        }

        public Publishers Publisher { get; }
        public List<string> Names { get; }
    }

    public class SubscribingModules
    {
        private readonly Dictionary<string, PublisherNames> _publishers;

        public static SubscribingModules All { get; } = new SubscribingModules(Publishers.Module, null);

        public SubscribingModules(Publishers publisher, Dictionary<string, PublisherNames> publishers)
        {
            Publisher = publisher;
            _publishers = publishers;
        }

        public Publishers Publisher { get; }

        public bool Accepts(string moduleType, string moduleId)
        {
            return _publishers == null
                   || moduleType != null && _publishers.TryGetValue(moduleType, out var names) && names.Names.Contains(moduleId);
        }
    }

    public sealed class EventBus
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public static EventBus Instance { get; } = new EventBus();

        public IDisposable SubscribeToEvent<T>(SubscribingModules filter, Action<T> handler)
        {
            var subscription = new Subscription(this, typeof(T), filter ?? SubscribingModules.All, e => handler((T)e));
            lock (_subscriptions)
                _subscriptions.Add(subscription);
            return subscription;
        }

        public void SendEvent<T>(T ev)
        {
            Deliver(null, null, ev);
        }

        public void SendEvent<T>(string moduleType, string moduleId, string version, T ev)
        {
            Deliver(moduleType, moduleId, ev);
        }

        private void Deliver(string moduleType, string moduleId, object ev)
        {
            Subscription[] targets;
            lock (_subscriptions)
                targets = _subscriptions.Where(s => s.EventType.IsInstanceOfType(ev) && s.Filter.Accepts(moduleType, moduleId)).ToArray();
            foreach (var target in targets)
                target.Handler(ev);
        }

        private sealed class Subscription : IDisposable
        {
            private readonly EventBus _bus;

            public Subscription(EventBus bus, Type eventType, SubscribingModules filter, Action<object> handler)
            {
                _bus = bus;
                EventType = eventType;
                Filter = filter;
                Handler = handler;
            }

            public Type EventType { get; }
            public SubscribingModules Filter { get; }
            public Action<object> Handler { get; }

            public void Dispose()
            {
                lock (_bus._subscriptions)
                    _bus._subscriptions.Remove(this);
            }
        }
    }
}
