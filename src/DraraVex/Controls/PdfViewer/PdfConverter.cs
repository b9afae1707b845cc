/*
 * Gets a PDF path ready for the viewer from a downloaded or local document. If the download is a
 * zip archive whose metadata names a file, that file is unpacked first, and the extracted item
 * takes the original's place for the rest of the flow. PDFs are returned as they are, and
 * conversions found in the cache are reused. Otherwise an external converter process runs on a
 * worker thread while a progress overlay it shares with the worker is shown. The caller blocks
 * until the converter finishes or is cancelled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lorvalor.Client.Common.Attributes;
using Lorvalor.Client.Common.Attributes.Enums;
using Lorvalor.Client.Common.Interfaces;
using Lorvalor.Client.Common.Types.Modern;
using Lorvalor.Client.Configuration.Settings;
using Lorvalor.Client.DraraVex.Cef;
using Lorvalor.Client.DraraVex.ValueConverters;
using Lorvalor.Client.DraraVex.ViewModel;
using Lorvalor.Client.Module;
using Lorvalor.Client.Module.Controls.Browser;

namespace Lorvalor.Client.DraraVex.Controls.PdfViewer
{
    static class PdfConverter
    {
        /// <summary>
        /// Metadata key whose value is the entry name to take from the archive; it is also woven
        /// into the cached PDF name.
        /// </summary>
        private const string DV_FILENAME_FIELD = "filename";

        /// <summary>
        /// Returns null only when extraction fails. After a conversion attempt it returns
        /// PdfConversionFilename whether or not the conversion succeeded. Failure is signalled
        /// through failedCallback or an error dialog.
        /// </summary>
        public static FilePath ConvertDocumentIfNeeded(IDocumentDownload downloadItem, Action failedCallback, Controller browserController)
        {
            if (ExtractionNeeded(downloadItem))
            {
                // From here on, downloadItem refers to the extracted file, so the checks below
                // look at the unpacked document rather than the archive.
                downloadItem = ExtractItem(downloadItem, LogHelper.Log);

                if (downloadItem == null)
                {
                    failedCallback?.Invoke();
                    return null;
                }
            }

            if (!ConversionNeeded(downloadItem))
            {
                if (downloadItem.IsLocal == true)
                {
                    return downloadItem.Source.LocalPath;
                }

                return downloadItem.DownloadFilePath;
            }
            
            if (IsConversionCached(downloadItem))
            {
                return downloadItem.PdfConversionFilename;
            }

            var task = RunConversion(downloadItem, browserController);
            // A cancel throws OperationCanceledException inside the task, which was started
            // without a token, so it ends Faulted; that branch logs a user cancel and invokes the
            // callback. A false result or any other exception shows the "unable to prepare"
            // dialog instead.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted == true && t.Exception.InnerException is OperationCanceledException)
                {
                    LogHelper.Log.Debug(typeof(PdfConverter), $"Převod dokumentu zrušen uživatelem '{downloadItem.PdfConversionFilename}'.");
                    failedCallback?.Invoke();
                }
                else if (t.IsFaulted == false && t.Result == true)
                {
                    LogHelper.Log.Info(typeof(PdfConverter), $"Příprava dokumentu se zdařila. '{downloadItem.PdfConversionFilename}'.");
                }
                else
                {
                    LogHelper.Log.Warning(typeof(PdfConverter), t.Exception, $"Příprava dokumentu se nezdařila '{downloadItem.PdfConversionFilename}'.");
                    browserController.ShowOkDialogOverlay(new UnableToPrepareFileDialog(), KioskBrowser.DisplayedItem.CefBrowser);
                }
            });
            // Blocks the calling thread until the conversion task ends, faulted or not; the
            // continuation above runs separately.
            Task.WaitAny(task);
            return downloadItem.PdfConversionFilename;
        }

        [ThreadSafety(SafetyKind.FxBrowserAccess)]
        private static Task<bool> RunConversion(IDocumentDownload downloadItem, Controller browserController )
        {
            FilePath source = downloadItem.IsLocal ? downloadItem.Source.LocalPath : downloadItem.DownloadFilePath;
            FilePath destination = downloadItem.PdfConversionFilename;

            var conversionProgressController = new PdfConvertProgressController();

            // With native PDF in CEF, no PdfDocument item is given to the overlay, so only the
            // browser item is covered.
            if (Settings.GlobalSettings.Instance.CefEnableNativePdf)
            {
                browserController.ShowProgressOverlay(conversionProgressController, null, KioskBrowser.DisplayedItem.CefBrowser);
            }
            else {
                browserController.ShowProgressOverlay(conversionProgressController, KioskBrowser.DisplayedItem.PdfDocument, KioskBrowser.DisplayedItem.CefBrowser);
            }
            

            // The progress controller is shared between the overlay and this worker. It is marked
            // completed only on success.
            return Task.Factory.StartNew<bool>(() =>
            {
                var success = ConvertDocument(source, destination, conversionProgressController);
                if (success == true)
                {
                    conversionProgressController.IsCompleted = true;
                }
                return success;
            });
        }

        [ThreadSafety(SafetyKind.GuiThreadOnly)]
        private static bool ConversionNeeded(IDocumentDownload downloadItem)
        {
            if (downloadItem.IsLocal)
            {
                return !PdfUtils.IsPdf(downloadItem.Source.LocalPath);
            }

            return !PdfUtils.IsPdf(downloadItem.DownloadFilePath);
        }

        [ThreadSafety(SafetyKind.GuiThreadOnly)]
        private static bool IsConversionCached(IDocumentDownload downloadItem)
        {
            return File.Exists(downloadItem.PdfConversionFilename);
        }

        [ThreadSafety(SafetyKind.GuiThreadOnly)]
        private static bool ExtractionNeeded(IDocumentDownload downloadItem)
        {
            // Case-sensitive match, so a ".ZIP" download is shown without extraction.
            if (Path.GetExtension(downloadItem.DownloadFilePath) != ".zip")
            {
                return false;
            }

            return downloadItem.DocumentMetadata?.ContainsKey(DV_FILENAME_FIELD) ?? false;
        }

        [ThreadSafety(SafetyKind.GuiThreadOnly)]
        private static IDocumentDownload ExtractItem(IDocumentDownload downloadItem, INiceLogger logger)
        {
            try
            {
                var filepath = downloadItem.DownloadFilePath;
                var fileQualifier = downloadItem.DocumentMetadata[DV_FILENAME_FIELD];

                // For "D:\dl\pack.zip" with filename "report.docx", the entry goes to
                // "D:\dl\pack\report.docx".
                var containerFolder = Path.Combine(Path.GetDirectoryName(filepath), Path.GetFileNameWithoutExtension(filepath));
                var extractedFile = Path.Combine(containerFolder, fileQualifier);
                // Qualifying the cache name keeps conversions of different entries from one
                // archive apart. For example, "doc.pdf" becomes "doc.report.docx.pdf".
                var conversionFilename = InsertQualificatorInFilepath(downloadItem.PdfConversionFilename, fileQualifier);

                // A filename such as "..\x" would resolve outside the container or cache folder,
                // so such items are rejected before anything is written.
                if (!IsInsideFolder(extractedFile, containerFolder)
                    || !IsInsideFolder(conversionFilename, Path.GetDirectoryName(downloadItem.PdfConversionFilename)))
                {
                    return null;
                }

                // An entry left by an earlier extraction is reused without opening the archive
                // again.
                if (File.Exists(extractedFile))
                {
                    return new ExtractedItemMetadata()
                    {
                        DownloadFilePath = extractedFile,
                        DocumentMetadata = downloadItem.DocumentMetadata,
                        IsLocal = downloadItem.IsLocal,
                        PdfConversionFilename = conversionFilename,
                        Source = downloadItem.Source
                    };
                }

                var result = DocumentStorage.ExtractFromArchive(filepath, fileQualifier, containerFolder, logger);

                if (result == false)
                {
                    return null;
                }

                return new ExtractedItemMetadata()
                {
                    DownloadFilePath = extractedFile,
                    DocumentMetadata = downloadItem.DocumentMetadata,
                    IsLocal = downloadItem.IsLocal,
                    PdfConversionFilename = conversionFilename,
                    Source = downloadItem.Source
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a missing key or bad path characters, ends in a logged
                // warning and null, which the caller turns into failedCallback.
                logger.Warning(typeof(ModernPdfViewer), ex, nameof(ExtractItem));
                return null;
            }
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            // The trailing separator stops "C:\a" from matching "C:\ab\x". An empty folder means
            // the current directory, and the comparison ignores case.
            var fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static FilePath InsertQualificatorInFilepath(FilePath originalPath, string qualificator)
        {
            return Path.Combine(
                Path.GetDirectoryName(originalPath),
                Path.GetFileNameWithoutExtension(originalPath)
                    + "."
                    + qualificator
                    + Path.GetExtension(originalPath)
                );
        }

        [ThreadSafety(SafetyKind.ImplicitThreadSafe)]
        private static bool ConvertDocument(FilePath source, FilePath destination, PdfConvertProgressController progressController)
        {
            var dir = Path.GetDirectoryName(destination);

            // The converter writes into the destination folder under the source's base name. The
            // output is then moved to the exact destination name.
            var outPath = Path.Combine(dir, Path.GetFileNameWithoutExtension(source) + ".pdf");

            progressController.PercentDone = PercentageConverter.SPECIAL_1;

            // A null process means the converter could not be started, so there is nothing to wait
            // for.
            using var process = PdfUtils.StartConversion(source, dir);

            if (process == null)
            {
                return false;
            }

            // Polls every 250 ms. Each tick checks for a cancel, then lowers PercentDone by one
            // until it equals SPECIAL_4, at which point it wraps back to SPECIAL_1.
            while (process.HasExited == false)
            {
                if (progressController.Cancel.IsCancelRequested == true)
                {
                    // The process is killed before IsCancelled is set, then the throw unwinds to
                    // the faulted branch of the continuation.
                    process.Kill();
                    progressController.Cancel.IsCancelled = true;
                    throw new OperationCanceledException();
                }

                if (progressController.PercentDone == PercentageConverter.SPECIAL_4)
                {
                    progressController.PercentDone = PercentageConverter.SPECIAL_1;
                }
                else
                {
                    progressController.PercentDone -= 1;
                }
                Thread.Sleep(250);
            }

            // Both a zero exit code and an existing output file are required, since either alone
            // does not prove a usable PDF.
            if (!process.ExitCode.Equals(0) || File.Exists(outPath) == false)
            {
                return false;
            }

            try
            {
                // File.Move throws when the target already exists, so any stale copy is deleted
                // first.
                if (File.Exists(destination))
                {
                    File.Delete(destination);
                }
                File.Move(outPath, destination);
                return true;
            }
            catch (Exception ex)
            {
                // Move or delete errors are logged and reported as a plain failure rather than
                // thrown.
                LogHelper.Log.Warning(typeof(DocumentStorage), ex);
                return false;
            }
        }
    }
}
