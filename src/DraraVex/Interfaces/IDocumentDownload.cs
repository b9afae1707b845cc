using System;
using System.Collections.Generic;
using Lorvalor.Client.Common.Types.Modern;

namespace Lorvalor.Client.DraraVex.Interfaces
{
    public interface IDocumentDownload
    {
        bool IsLocal { get; }
        Uri Source { get; }
        FilePath DownloadFilePath { get; }
        FilePath PdfConversionFilename { get; }
        Dictionary<string, string> DocumentMetadata { get; }
    }
}
