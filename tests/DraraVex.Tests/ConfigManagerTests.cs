using System.IO;
using Lorvalor.Client.DraraVex.Enums;
using Lorvalor.Client.Module;
using Xunit;

namespace DraraVex.Tests
{
    public class ConfigManagerTests
    {
        private const string PARTIAL_CONFIG =
            "<Config><KioskPanelPosition>right</KioskPanelPosition><PdfViewer>Jalnotec</PdfViewer><IsTouchScreen>true</IsTouchScreen></Config>";

        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void LoadFromFolderReadsConfigXmlAndKeepsDefaultsForTheRest()
        {
            var folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "config.xml"), PARTIAL_CONFIG);

            ConfigManager.LoadFromFolder(folder);

            Assert.Equal("right", ConfigManager.Cfg.KioskPanelPosition);
            Assert.Equal(PdfViewerType.Jalnotec, ConfigManager.Cfg.PdfViewer);
            Assert.True(ConfigManager.Cfg.IsTouchScreen);
            Assert.Equal(string.Empty, ConfigManager.Cfg.TrustFile);
            Assert.Equal(string.Empty, ConfigManager.Cfg.BackupHomePage);
            Assert.False(string.IsNullOrEmpty(ConfigManager.Cfg.LocalThemeFolder));
            Assert.False(string.IsNullOrEmpty(ConfigManager.Cfg.LocalLanguageFilesFolder));
        }

        [Fact]
        public void MissingFileKeepsTheSettings()
        {
            var folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "config.xml"), PARTIAL_CONFIG);
            ConfigManager.LoadFromFolder(folder);

            ConfigManager.LoadFromFolder(NewFolder());

            Assert.Equal("right", ConfigManager.Cfg.KioskPanelPosition);
        }
    }
}
