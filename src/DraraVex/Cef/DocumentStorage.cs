using System.IO;
using Lorvalor.Client.Common.Types.Modern;
using Lorvalor.Client.Configuration.Confman;
using Lorvalor.Client.Configuration.Enums.Paths;

namespace Lorvalor.Client.DraraVex.Cef
{
    /// <summary>
    /// Where downloaded documents and their PDF conversions are kept.
    /// </summary>
    internal static class DocumentStorage
    {
        internal static string Folder
        {
            get
            {
                var folder = PathDirectory.GetFolderPath(KnownFolder.DownloadPath, "documents");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static FilePath GetDownloadPath(string suggestedName)
        {
            return Path.Combine(Folder, Path.GetFileName(suggestedName));
        }

        /// <summary>
        /// The converter first writes &lt;folder&gt;/&lt;base name&gt;.pdf; the conversion is then moved here,
        /// to a name that keeps the whole file name and so never meets the converter's output.
        /// </summary>
        internal static FilePath GetPdfConversionPath(string documentPath)
        {
            return Path.Combine(Folder, Path.GetFileName(documentPath) + ".converted.pdf");
        }
    }
}
