/*
 * Supports the viewer with a header check that decides whether a document needs conversion, and a
 * starter that runs the configured office suite headless to write a PDF into a given directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Lorvalor.Client.Common.Types.Modern;
using Lorvalor.Client.Configuration;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Configuration.Enums.Paths;
using Lorvalor.Client.Module;

namespace Lorvalor.Client.DraraVex.Controls.PdfViewer {
    internal static class PdfUtils {
        #region Public methods

        /// <summary>
        /// CPU heavy method
        /// </summary>
        public static bool IsPdf(FilePath file) {
            // The file's first four bytes are compared with a fixed signature; a missing or
            // unreadable file counts as not matching, and read errors are logged as warnings.
            var bytes = new byte[] { 0x25, 0x50, 0x44, 0x46 };
            try {
                if (!File.Exists(file)) {
                    return false;
                }

                using (FileStream fs = File.OpenRead(file)) {
                    var buffer = new byte[bytes.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    return buffer.SequenceEqual(bytes);
                }
            } catch (Exception e) {
                LogHelper.Log.LogClientMsg(typeof(PdfUtils), LogCriteria.Type.Warn, e);
                return false;
            }
        }

        /// <summary>
        /// Both paths are quoted in the arguments; if no application path is configured, the
        /// initialization message is logged and null is returned, which ConvertDocument treats as
        /// failure.
        /// </summary>
        public static Process StartConversion(FilePath document, FilePath conversionDir) {
            var arguments = $"--headless --convert-to pdf --outdir \"{conversionDir}\" \"{document}\"";
            FilePath loAppPath = Confman.GetApplicationPath(KnownApplication.OpenOffice_LibreOffice);
            if (loAppPath == null) {
                var msg = Confman.ExternalApplicationDirectory.GetInitializationMessage(
                    KnownApplication.OpenOffice_LibreOffice);
                LogHelper.Log.LogClientMsg(typeof(PdfUtils), LogCriteria.Type.Error, msg);
                return null;
            }

            LogHelper.Log.LogClientMsg(
                typeof(PdfUtils),
                LogCriteria.Type.Warn,
                $"starting soffice.exe {arguments}");

            return Process.Start(loAppPath, arguments);
        }

        #endregion
    }
}
