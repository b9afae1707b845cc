// Stand-in for the kiosk client framework's settings contracts.
using System.Collections.Generic;
using System.Net;

namespace Lorvalor.Client.Configuration.Types.Settings
{
    public class SettingsParameters : Dictionary<string, string>
    {
        public bool? TryGetAsBoolean(string name)
        {
            return TryGetValue(name, out var text) && bool.TryParse(text, out var value) ? value : (bool?)null;
        }
    }

    public class BrowserContract
    {
        public int DefaultZoom { get; set; } = 100;
        public int HomepageReturnTime { get; set; }
        public string Javascript { get; set; }
    }

    public class PolicyContract
    {
        public string[] Whitelist { get; set; }
    }

    public sealed class GlobalSettings
    {
        public static GlobalSettings Instance { get; } = new GlobalSettings();

        public CookieContainer Cookies { get; } = new CookieContainer();
    }
}
