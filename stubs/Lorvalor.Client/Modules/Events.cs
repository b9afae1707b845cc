// Stand-in for the kiosk client framework's events.
using System.Collections.Generic;
using Lorvalor.Client.Configuration.Types.Settings;
using Lorvalor.Client.Modules.Events.Enums;

namespace Lorvalor.Client.Modules.Events.Enums
{
    public enum KioskButtonType
    {
        GoBack, GoForward, GoHome, Keyboard, KeyDown, KeyLeft, KeyRight, KeyUp,
        LorvalorLogoClick, Minimize, Refresh, Screensaver, SelectLanguage, ZoomIn, ZoomOut
    }
}

namespace Lorvalor.Client.Modules.Events.Events
{
    public class ModuleChangeInternalsEvent
    {
        public ModuleChangeInternalsEvent(Dictionary<string, string> data = null)
        {
            Data = data;
        }

        public Dictionary<string, string> Data { get; set; }
    }

    public class ShowKeyboardEvent
    {
        public ShowKeyboardEvent(bool show, SettingsParameters settings = null)
        {
            Show = show;
            Settings = settings;
        }

        public bool Show { get; }
        public SettingsParameters Settings { get; }
    }

    public class ResetKeyboardEvent
    {
    }

    public class KioskButtonPressedEvent
    {
        public KioskButtonPressedEvent(KioskButtonType type)
        {
            Type = type;
        }

        public KioskButtonType Type { get; }
    }

    public class KioskButtonChangedEvent
    {
        public KioskButtonChangedEvent(KioskButtonType type, bool enabled)
        {
            Type = type;
            Enabled = enabled;
        }

        public KioskButtonType Type { get; }
        public bool Enabled { get; }
    }

    public class SystemActiveFromIdleEvent
    {
    }

    public class RefreshKioskPageEvent
    {
    }

    public class CefBeforeBrowserEvent
    {
    }

    public class ScreensaverEvent
    {
        public ScreensaverEvent(string sourceType, string sourceId)
        {
            SourceType = sourceType;
            SourceId = sourceId;
        }

        public string SourceType { get; }
        public string SourceId { get; }
    }

    public class ShowTabsEvent
    {
        public ShowTabsEvent(bool show)
        {
            Show = show;
        }

        public bool Show { get; }
    }

    public class KioskLoadingStateChanged
    {
        public KioskLoadingStateChanged(bool isInProgress, bool isIndeterminate, double progress)
        {
            IsInProgress = isInProgress;
            IsIndeterminate = isIndeterminate;
            Progress = progress;
        }

        public bool IsInProgress { get; }
        public bool IsIndeterminate { get; }
        public double Progress { get; }
    }
}
