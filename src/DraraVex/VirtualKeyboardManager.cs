/*
 * Keeps one shared, lazily created keyboard state and raises a ShowKeyboardEvent on the event bus
 * whenever that state flips between shown and hidden. The event carries the settings last passed
 * to ShowKeyboard.
 */
using Lorvalor.Client.Configuration.Types.Settings;
using Lorvalor.Client.Module;
using Lorvalor.Client.Modules.Events;
using Lorvalor.Client.Modules.Events.Events;
using System;

namespace Lorvalor.Client.DraraVex
{
    public class VirtualKeyboardManager
    {
        private static readonly object INSTANCE_LOCK = new object();
        private static VirtualKeyboardManager _instance;

        public static VirtualKeyboardManager Instance
        {
            get
            {
                lock (INSTANCE_LOCK)
                {
                    return _instance ?? (_instance = new VirtualKeyboardManager());
                }
            }
        }
        private bool _virtualKeyboardEnabled = false;

        public bool VirtualKeyboardEnabled
        {
            get
            {
                return _virtualKeyboardEnabled;
            }
            private set
            {
                // While the configuration disables the keyboard, show and hide requests are
                // ignored and no event is sent.
                if(ConfigManager.Cfg.DisableKeyboard)
                {
                    return;
                }

                // Only real changes are published, so calling ShowKeyboard again while the
                // keyboard is shown updates ActualSettings without an event.
                if (Object.Equals(_virtualKeyboardEnabled, value)) return;
                _virtualKeyboardEnabled = value;
                EventBus.Instance.SendEvent(string.Empty, string.Empty, string.Empty, new ShowKeyboardEvent(value, ActualSettings));

            }
        }

        public SettingsParameters ActualSettings
        {
            get;
            private set;
        }

        internal void ShowKeyboard(SettingsParameters settings)
        {
            // A null argument keeps the previous settings. New settings are stored before the flag
            // is set, so the event carries them.
            if (settings != null)
            {
                ActualSettings = settings;
            }
            VirtualKeyboardEnabled = true;
        }

        internal void HideKeyboard()
        {
            VirtualKeyboardEnabled = false;
        }
    }
}
