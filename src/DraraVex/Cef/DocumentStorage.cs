using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Lorvalor.Client.Common.Types.Modern;
using Lorvalor.Client.Configuration.Confman;
using Lorvalor.Client.Configuration.Enums.Paths;

namespace Lorvalor.Client.DraraVex.Cef
{
    /// <summary>
    /// Where downloaded documents and, in a folder of their own, their PDF conversions are kept.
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

        internal static string ConversionFolder =>
            Directory.CreateDirectory(PathDirectory.GetFolderPath(KnownFolder.DownloadPath, "conversions")).FullName;

        internal static FilePath GetDownloadPath(string suggestedName)
        {
            return Path.Combine(Folder, Path.GetFileName(suggestedName));
        }

        /// <summary>
        /// The converter first writes &lt;conversion folder&gt;/&lt;base name&gt;.pdf, away from the downloads; the
        /// conversion is then moved here, to a name made of the SHA-1 of its source url, so the same url
        /// reuses its conversion and another url with the same file name gets its own.
        /// </summary>
        internal static FilePath GetPdfConversionPath(Uri source)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(source.AbsoluteUri));
                return Path.Combine(ConversionFolder, string.Concat(hash.Select(b => b.ToString("x2"))) + ".pdf");
            }
        }
    }
}
