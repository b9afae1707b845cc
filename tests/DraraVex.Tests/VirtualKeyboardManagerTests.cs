/*
 * Checks that the shared VirtualKeyboardManager instance publishes a ShowKeyboardEvent only when
 * the keyboard's visibility changes, and publishes none while the configuration disables the
 * keyboard. A helper resets the manager to hidden, subscribes to the event bus only while the
 * test's actions run, and returns the events it caught.
 */
using System.Collections.Generic;
using Lorvalor.Client.Configuration.Types.Settings;
using Lorvalor.Client.DraraVex;
using Lorvalor.Client.Module;
using Lorvalor.Client.Modules.Events;
using Lorvalor.Client.Modules.Events.Events;
using Xunit;

namespace DraraVex.Tests
{
    public class VirtualKeyboardManagerTests
    {
        private static List<ShowKeyboardEvent> Record(System.Action<VirtualKeyboardManager> act)
        {
            var keyboard = VirtualKeyboardManager.Instance;
            // Hiding before subscribing resets state left on the singleton by earlier tests, and
            // any event from this reset is not recorded.
            keyboard.HideKeyboard();
            var events = new List<ShowKeyboardEvent>();
            // Disposing the subscription after the action keeps later events out of the returned
            // list.
            using (EventBus.Instance.SubscribeToEvent<ShowKeyboardEvent>(SubscribingModules.All, events.Add))
                act(keyboard);
            return events;
        }

        [Fact]
        public void ShowAndHideSendOneEventEachAndRepeatsSendNone()
        {
            var settings = new SettingsParameters { ["layout"] = "cs" };

            var events = Record(keyboard =>
            {
                keyboard.ShowKeyboard(settings);
                keyboard.ShowKeyboard(settings);
                keyboard.HideKeyboard();
                keyboard.HideKeyboard();
            });

            // The trace gives show (event), repeated show (none), hide (event), repeated hide
            // (none), so two events.
            Assert.Equal(2, events.Count);
            Assert.True(events[0].Show);
            Assert.Same(settings, events[0].Settings);
            Assert.False(events[1].Show);
        }

        [Fact]
        public void DisabledKeyboardSendsNothing()
        {
            // This is shared global configuration, so the finally block restores it for other
            // tests.
            ConfigManager.Cfg.DisableKeyboard = true;
            try
            {
                var events = Record(keyboard =>
                {
                    keyboard.ShowKeyboard(new SettingsParameters());
                    keyboard.HideKeyboard();
                });

                Assert.Empty(events);
            }
            finally
            {
                ConfigManager.Cfg.DisableKeyboard = false;
            }
        }
    }
}
