// Stand-in for the kiosk client framework's module settings.
using System.Collections.Generic;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;

namespace Lorvalor.Client.Modules.Interfaces.Media.Settings
{
    public class MediaModuleSettings
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public ILogger Logger { get; set; }
        public MediaContent MediaContent { get; set; }
        /// <summary>XML text of the module's own settings.</summary>
        public string InnerModuleSettings { get; set; }
    }

    public class MediaContent
    {
        public List<MediaContentItem> UsedContent { get; set; } = new List<MediaContentItem>();
    }

    public class MediaContentItem
    {
        public string UriPath { get; set; }
    }
}
