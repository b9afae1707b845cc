using System;
using Lorvalor.Client.Configuration.Types.Settings;

namespace Lorvalor.Client.DraraVex.Interfaces
{
    public interface IPdfViewer
    {
        SettingsParameters KeyboardSettings { get; set; }
        void Load(IDocumentDownload downloadItem, Action goBack);
        void ZoomIn();
        void ZoomOut();
        void SendKeyDown();
        void SendKeyUp();
    }
}
