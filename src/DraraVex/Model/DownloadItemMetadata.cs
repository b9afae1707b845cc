using System;
using System.Collections.Generic;
using Lorvalor.Client.Common.Types.Modern;
using Lorvalor.Client.DraraVex.Interfaces;

namespace Lorvalor.Client.DraraVex.Model
{
    public class DownloadItemMetadata : IDocumentDownload
    {
        public bool IsLocal { get; set; }
        public Uri Source { get; set; }
        public FilePath DownloadFilePath { get; set; }
        public FilePath PdfConversionFilename { get; set; }
        public Dictionary<string, string> DocumentMetadata { get; set; }
    }
}
