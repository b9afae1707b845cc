// Stand-in for the kiosk client framework's play length timer.
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Base.Types;

namespace Lorvalor.Client.Modules.Interfaces.Base
{
    public class PlayLengthHandler
    {
        private readonly TimeSpan _duration;
        private readonly ILogger _logger;
        private readonly Stopwatch _watch = new Stopwatch();
        private readonly Subject<Unit> _ended = new Subject<Unit>();
        private Timer _timer;
        private readonly object _lock = new object();
        private IDisposable _endSignal;
        private bool _running;
        private bool _paused;
        private bool _finished;

        public PlayLengthHandler(PlayLength length, ILogger logger)
        {
            _duration = length?.Duration ?? TimeSpan.Zero;
            _logger = logger;
            _timer = new Timer(_ => Check());
        }

        public bool Paused
        {
            get => _paused;
            set
            {
                lock (_lock)
                {
                    _paused = value;
                    Schedule();
                }
            }
        }

        public TimeSpan RunningTime => _watch.Elapsed;

        public IObservable<Unit> EndedObs() => _ended.AsObservable();

        /// <param name="endSignal">The content's own end: a value ends the play length at once.</param>
        public void Start(IObservable<Unit> endSignal)
        {
            lock (_lock)
            {
                _running = true;
                Schedule();
            }
            _endSignal = endSignal?.Subscribe(_ => End());
        }

        public void Stop()
        {
            _endSignal?.Dispose();
            lock (_lock)
            {
                _running = false;
                Schedule();
            }
        }

        public void Unload()
        {
            Stop();
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private bool Endless => _duration <= TimeSpan.Zero || _duration == TimeSpan.MaxValue;

        private void Schedule()
        {
            if (_running && !_paused && !_finished)
                _watch.Start();
            else
                _watch.Stop();

            if (!_watch.IsRunning || Endless)
            {
                _timer?.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            var remaining = Math.Max(0, (_duration - _watch.Elapsed).TotalMilliseconds);
            _timer?.Change((long)Math.Min(remaining, int.MaxValue), Timeout.Infinite);
        }

        private void Check()
        {
            lock (_lock)
            {
                if (!_watch.IsRunning || _watch.Elapsed < _duration)
                {
                    Schedule();
                    return;
                }
            }
            End();
        }

        private void End()
        {
            lock (_lock)
            {
                if (_finished)
                    return;
                _finished = true;
                Schedule();
            }
            _logger?.LogClientMsg(this, LogCriteria.Type.Debug, $"Play length ended after {RunningTime}.");
            _ended.OnNext(Unit.Default);
            _ended.OnCompleted();
        }
    }
}
