/*
 * The module's settings, read from config.xml with XmlSerializer. Cfg holds the defaults until a
 * file is read; a missing or unreadable file leaves Cfg as it is.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Lorvalor.Client.DraraVex;
using Lorvalor.Client.DraraVex.Enums;

namespace Lorvalor.Client.Module
{
    public static class ConfigManager
    {
        private const string FILE_NAME = "config.xml";

        public static ModuleConfig Cfg { get; private set; } = new ModuleConfig();

        public static void Load()
        {
            LoadFromFolder(Utils.GetDataPath());
        }

        public static void LoadFromFolder(string folder)
        {
            var file = Path.Combine(folder, FILE_NAME);
            if (!File.Exists(file)) return;
            try
            {
                using (var stream = File.OpenRead(file))
                    Cfg = (ModuleConfig)new XmlSerializer(typeof(ModuleConfig)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                LogHelper.Log?.Error(typeof(ConfigManager), ex, "Unable to load " + file);
            }
        }
    }

    [XmlRoot("Config")]
    public class ModuleConfig
    {
        public string LocalThemeFolder { get; set; } = Path.Combine(Utils.GetDataPath(), "Themes");
        public string LocalLanguageFilesFolder { get; set; } = Path.Combine(Utils.GetDataPath(), "Languages");
        public string TrustFile { get; set; } = "";
        public string CordovaDirectory { get; set; } = Path.Combine(Utils.GetDataPath(), "Cordova");
        public string BackupHomePage { get; set; } = "";
        public string PartnerLogoUrl { get; set; } = "";
        public string LorvalorLogoUrl { get; set; } = "";
        public string KioskPanelPosition { get; set; } = "bottom";
        public int ControlPanelVersion { get; set; } = 1;
        public PrintMethodType PrintMethod { get; set; } = PrintMethodType.Cef;
        public PdfViewerType PdfViewer { get; set; } = PdfViewerType.Modern;
        public bool HideCursor { get; set; }
        public bool ClearCookies { get; set; }
        public bool HomepageZoomEnabled { get; set; }
        public bool IsTouchScreen { get; set; }
        public bool TabsAllowed { get; set; }
        public bool BrowserAddressEnabled { get; set; }
        public bool LoadingCircle { get; set; }
        public bool TabBarNonHomepageHiding { get; set; }
        public bool AddressBarNonHomepageHiding { get; set; }
        public bool HorizontalControlPanel { get; set; }
        public bool DisableKeyboard { get; set; }
    }
}
