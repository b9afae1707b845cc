/*
 * Shows a local or downloaded document in a MoonPdfPanel, converting non-PDF files to PDF first.
 * Load takes one of three paths: it opens the file directly when its header marks it as PDF,
 * reuses an earlier conversion found at the conversion path, or runs a background conversion under
 * a progress overlay and then either loads the result on the dispatcher or shows an error dialog.
 * LoadPdf waits until the panel has loaded, and ShowMetadata enlarges the first page row and
 * replaces its content with a header built from the document metadata. A 200 ms dispatcher timer
 * copies the panel's current page and page count into dependency properties, and
 * MoonPdfPanelExtension adds scrolling through the panel's inner ScrollViewer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Lorvalor.Client.Common.Attributes;
using Lorvalor.Client.Common.Interfaces;
using Lorvalor.Client.Common.Shared.Ui;
using Lorvalor.Client.Common.Types.Modern;
using Lorvalor.Client.Common.Utils;
using Lorvalor.Client.Configuration;
using Lorvalor.Client.Configuration.Types;
using Lorvalor.Client.Configuration.Enums.Paths;
using Lorvalor.Client.DraraVex.Cef;
using Lorvalor.Client.DraraVex.Interfaces;
using Lorvalor.Client.DraraVex.ValueConverters;
using Lorvalor.Client.DraraVex.ViewModel;
using Lorvalor.Client.Module;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using Lorvalor.Client.Common.Attributes.Enums;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.DraraVex.Annotations;
using Lorvalor.Client.Module.Controls.Browser;
using MoonPdfLib;
using System.Windows.Threading;

namespace Lorvalor.Client.DraraVex.Controls.PdfViewer {
    /* Modern dependency free viewer */
    public partial class ModernPdfViewer : IPdfViewer, IDisposable, INotifyPropertyChanged {
        /// <summary>
        /// Zoom bounds are checked before each step, so they decide whether a step starts, not
        /// where it ends.
        /// </summary>
        private const double MAX_ZOOM = 5;
        private const double MIN_ZOOM = 0.25;
        public bool IsLandscape => ActualWidth > ActualHeight;
        /// <summary>
        /// Shows the conversion progress overlay and the failure dialog.
        /// </summary>
        private readonly Controller _browserController;
        private readonly DispatcherTimer _refreshTimer;

        public ModernPdfViewer(Controller browserController) {
            _browserController = browserController;
            InitializeComponent();

            // Enabled on construction, the timer polls the panel every 200 ms so the bound
            // CurrentPage and TotalPages follow scrolling; ticks run on the dispatcher thread,
            // which owns the panel.
            _refreshTimer = new DispatcherTimer {
                IsEnabled = true, Interval = TimeSpan.FromMilliseconds(200)
            };
            _refreshTimer.Tick += (s, e) => {
                if (MoonPdfViewer == null) {
                    return;
                }

                CurrentPage = MoonPdfViewer.GetCurrentPageNumber();
                TotalPages = MoonPdfViewer.TotalPages;
            };
        }

        ~ModernPdfViewer() => _refreshTimer.Stop();

        public Configuration.Types.Settings.SettingsParameters KeyboardSettings { get; set; }

        public void Dispose() => _refreshTimer.Stop();

        /// <summary>
        /// Local items are read from Source.LocalPath and downloaded items from DownloadFilePath,
        /// the same choice that RunConversion makes.
        /// </summary>
        [ThreadSafety(SafetyKind.WeaklyThreadSafe)]
        public void Load(
            IDocumentDownload downloadItem,
            Action goBack)
        {
            // The header check reads from disk, and a file that already is a PDF is opened in
            // place with no copy.
            if (!ConversionNeeded(downloadItem)) {
                FilePath documentUri = downloadItem.IsLocal
                    ? (FilePath)downloadItem.Source.LocalPath
                    : downloadItem.DownloadFilePath;
                LoadPdf(documentUri, downloadItem.DocumentMetadata);
            }
            else {
                // Any file already at PdfConversionFilename is reused, so opening the same item
                // again skips the office suite.
                if (IsConversionCached(downloadItem)) {
                    LoadPdf(downloadItem.PdfConversionFilename, downloadItem.DocumentMetadata);
                } else {
                    // The conversion starts on the dispatcher because RunConversion shows the
                    // overlay; the continuation runs on a pool thread, so loading the result goes
                    // back through the dispatcher.
                    Dispatcher.CheckedInvoke(() =>
                    {
                        RunConversion(downloadItem)
                            .ContinueWith(t => {
                            // The OperationCanceledException that ConvertDocument throws on cancel
                            // ends here; goBack leaves the viewer.
                            if (t.IsFaulted && t.Exception.InnerException is OperationCanceledException) {
                                LogHelper.Log.Debug(
                                    this,
                                    $"Převod dokumentu zrušen uživatelem '{downloadItem.PdfConversionFilename}'.");
                                goBack?.Invoke();
                                return;
                            }
                            // A true result means the converted file now sits at
                            // PdfConversionFilename.
                            if (!t.IsFaulted && t.Result) {
                                Dispatcher.CheckedInvoke(() =>
                                    LoadPdf(downloadItem.PdfConversionFilename,
                                        downloadItem.DocumentMetadata));
                            }
                            else {
                                // A false result covers a missing office suite, a nonzero exit
                                // code, a missing output file and a failed move; any other
                                // exception is logged with it.
                                LogHelper.Log.Warning(
                                    this,
                                    t.Exception,
                                    $"Příprava dokumentu se nezdařila '{downloadItem.PdfConversionFilename}'.");

                                _browserController.ShowOkDialogOverlay(
                                    new UnableToPrepareFileDialog(),
                                    KioskBrowser.DisplayedItem.CefBrowser);
                            }
                        });
                    });
                }
            }
        }

        /// <summary>
        /// CPU heavy check that does wasteful IO operations
        /// </summary>
        [ThreadSafety(SafetyKind.WeakImmutable)]
        private static bool ConversionNeeded(IDocumentDownload downloadItem) =>
            downloadItem.IsLocal
                ? !PdfUtils.IsPdf(downloadItem.Source.LocalPath)
                : !PdfUtils.IsPdf(downloadItem.DownloadFilePath);

        /// <summary>
        /// Only existence is checked; ConvertDocument writes the destination only through its final
        /// move, after a successful exit.
        /// </summary>
        [ThreadSafety(SafetyKind.WeakImmutable)]
        private static bool IsConversionCached(IDocumentDownload downloadItem) =>
            File.Exists(downloadItem.PdfConversionFilename);

        #region ZOOM

        /// <summary>
        /// Callable from any thread: the call is marshalled to the dispatcher and the zoom is read
        /// there.
        /// </summary>
        [ThreadSafety(SafetyKind.WeaklyThreadSafe)]
        public void ZoomIn() {
            Dispatcher.CheckedInvoke(() =>
            {
                Defensive.Try(() =>
                {
                    if (MoonPdfViewer?.CurrentZoom < MAX_ZOOM) {
                        MoonPdfViewer?.ZoomIn();
                    }
                });
            });
        }

        /// <summary>
        /// Mirrors ZoomIn and stops stepping once the zoom is at or below 0.25.
        /// </summary>
        [ThreadSafety(SafetyKind.WeaklyThreadSafe)]
        public void ZoomOut() {
            Dispatcher.CheckedInvoke(() =>
            {
                Defensive.Try(() =>
                {
                    if (MoonPdfViewer?.CurrentZoom > MIN_ZOOM) {
                        MoonPdfViewer?.ZoomOut();
                    }
                });
            });
        }

        #endregion

        #region PAGE NAVIGATION

        /// <summary>
        /// Written only by the refresh timer, so it stays 0 until the first tick after a document
        /// opens.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
            "CurrentPage", typeof(int), typeof(ModernPdfViewer), new PropertyMetadata(0));

        public int CurrentPage {
            get => (int)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        /// <summary>
        /// Mirrors the panel's page count on each timer tick and is 0 before any document is open.
        /// </summary>
        public static readonly DependencyProperty TotalPagesProperty = DependencyProperty.Register(
            "TotalPages", typeof(int), typeof(ModernPdfViewer), new PropertyMetadata(0));

        public int TotalPages {
            get => (int)GetValue(TotalPagesProperty);
            set => SetValue(TotalPagesProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Scrolls by 250 units instead of the extension's default of 100.
        /// </summary>
        [ThreadSafety(SafetyKind.WeaklyThreadSafe)]
        public void SendKeyDown() {
            Dispatcher.CheckedInvoke(() =>
            {
                Defensive.Try(() =>
                {
                    MoonPdfViewer?.ScrollDown(250);
                });
            });
        }

        [ThreadSafety(SafetyKind.WeaklyThreadSafe)]
        public void SendKeyUp() {
            Dispatcher.CheckedInvoke(() =>
            {
                Defensive.Try(() =>
                {
                    MoonPdfViewer?.ScrollUp(250);
                });
            });
        }
        /// <summary>
        /// If the panel is not loaded yet, both steps wait for its Loaded event, and the deferred
        /// branch keeps the same order as the direct branch.
        /// </summary>
        [ThreadSafety(SafetyKind.WeakConfined)]
        private void LoadPdf(FilePath documentUri, Dictionary<string, string> documentMetadata) {
            if (!MoonPdfViewer.IsLoaded) {
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, e) =>
                {
                    MoonPdfViewer.Loaded -= onLoaded;
                    Dispatcher.CheckedInvoke(() =>
                    {
                        LoadPdfInternal(documentUri);
                        ShowMetadata(documentMetadata); 
                    });
                    
                };
                MoonPdfViewer.Loaded += onLoaded;
                return;
            }

            LoadPdfInternal(documentUri);
            ShowMetadata(documentMetadata);
        }
        
        [ThreadSafety(SafetyKind.WeakConfined)]
        private void ShowMetadata(Dictionary<string, string> meta) {
            if (meta == null) {
                MoonPdfViewer.UpdatePageRowBoundsDelegate = null;
                MoonPdfViewer.PageUpdateDelegate = null;
                return;
            }

            // One view model is built per document and shared by every header the page delegate
            // creates.
            var headerViewModel = DocumentViewerHeaderViewModel.FromMetadata(meta);

            // Adds 20% of the first row's width to its height to make room for the header, for
            // example a 1000 by 1414 row becomes 1000 by 1614; the offsets and the other rows stay
            // as they are, and an empty array is returned unchanged.
            MoonPdfViewer.UpdatePageRowBoundsDelegate = (bounds, viewType) =>
            {
                if (bounds.Length == 0) {
                    return bounds;
                }

                var firstBound = bounds[0];
                bounds[0] = new PageRowBound(
                    new System.Windows.Size(firstBound.Size.Width, firstBound.Size.Height + firstBound.Size.Width * 0.2), /* Add more size*/
                    firstBound.VerticalOffset, firstBound.HorizontalOffset);

                return bounds;
            };

            // Only page index 0 is replaced; its display becomes a Viewbox whose height is 20% of
            // the page image width, which matches the extra row height added above.
            MoonPdfViewer.PageUpdateDelegate = (pdfPage, index) =>
            {
                // index is zero based
                if (index != 0) {
                    return;
                }

                // The Viewbox and header are created through the dispatcher so that these WPF
                // elements belong to the UI thread.
                Dispatcher.Invoke(new Action(() =>
                {
                    // The header is laid out at 1080 by 200 and the Viewbox scales it to the page
                    // width.
                    pdfPage.Display = new Viewbox {
                        Height = pdfPage.ImageSource.Width * 0.2,
                        Width = pdfPage.ImageSource.Width, 
                        Child = new DocumentViewerHeader {
                            DataContext = headerViewModel,
                            Width = 1080,
                            Height = 200
                        }
                    };
                }));
            };
        }

        /// <summary>
        /// ZoomToWidth is subscribed before OpenFile so it runs once the document has loaded; any
        /// exception from opening or setup is logged as an error and the panel is left as it is.
        /// </summary>
        [ThreadSafety(SafetyKind.WeakConfined)]
        private void LoadPdfInternal(FilePath documentUri) {
            try {
                // Ignore errors if current document is already disposed
                MoonPdfViewer.PdfLoaded -= MoonPdfViewer_PdfLoaded;
                MoonPdfViewer.PdfLoaded += MoonPdfViewer_PdfLoaded;

                MoonPdfViewer.OpenFile(documentUri);
                MoonPdfViewer.ViewType = ViewType.OneColumn;
               
                MoonPdfViewer.Background = System.Windows.Media.Brushes.Transparent;

                MoonPdfViewer.PageRowDisplay = PageRowDisplayType.ConstantHeight;
            } catch (Exception e) {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, e);
            }
        }

        private void MoonPdfViewer_PdfLoaded(object sender, EventArgs e) => MoonPdfViewer.ZoomToWidth();

        /// <summary>
        /// Jumps ten pages back from the panel's current page, for example from 14 to 4; range
        /// handling is left to GotoPage.
        /// </summary>
        private void PrevTen_OnClick(object sender, RoutedEventArgs e) {
            MoonPdfViewer.GotoPage(MoonPdfViewer.GetCurrentPageNumber() - 10);
        }

        private void Prev_OnClick(object sender, RoutedEventArgs e) {
            MoonPdfViewer.GotoPreviousPage();
        }

        private void Next_OnClick(object sender, RoutedEventArgs e) {
            MoonPdfViewer.GotoNextPage();
        }

        /// <summary>
        /// Jumps ten pages forward, for example from 4 to 14.
        /// </summary>
        private void NextTen_OnClick(object sender, RoutedEventArgs e) {
            MoonPdfViewer.GotoPage(MoonPdfViewer.GetCurrentPageNumber() + 10);
        }

        /// <summary>
        /// Must run on the dispatcher because it shows the overlay before starting the conversion
        /// on a task; the progress controller is marked completed only when ConvertDocument reports
        /// success.
        /// </summary>
        [ThreadSafety(SafetyKind.WeakConfined)]
        private Task<bool> RunConversion(
            IDocumentDownload downloadItem)
        {
            var source = downloadItem.IsLocal ? (FilePath)downloadItem.Source.LocalPath : downloadItem.DownloadFilePath;
            var destination = downloadItem.PdfConversionFilename;
            var conversionProgressController = new PdfConvertProgressController();
            _browserController.ShowProgressOverlay(
                conversionProgressController,
                KioskBrowser.DisplayedItem.PdfDocument,
                KioskBrowser.DisplayedItem.CefBrowser);

            return Task.Factory.StartNew(() =>
            {
                bool converted = ConvertDocument(source, destination, conversionProgressController);
                if (converted) {
                    conversionProgressController.IsCompleted = true;
                }
                return converted;
            });
        }

        /// <summary>
        /// The converter writes into the destination's directory, using the source's base name with
        /// a .pdf extension; for example, report.docx with destination cache\x.pdf yields
        /// cache\report.pdf, which is then moved to cache\x.pdf.
        /// </summary>
        [ThreadSafety(SafetyKind.Confined)]
        private bool ConvertDocument(FilePath source, FilePath destination,
            PdfConvertProgressController progressController)
        {
            var outputDirectory = Path.GetDirectoryName(destination);
            var resultPdfConversion = Path.Combine(
                outputDirectory,
                Path.GetFileNameWithoutExtension(source) + ".pdf");

            // The progress value starts at SPECIAL_1; each poll lowers it by one and resets it to
            // SPECIAL_1 when it reaches SPECIAL_4, so it cycles while the process runs.
            progressController.PercentDone = PercentageConverter.SPECIAL_1;

            using var process = PdfUtils.StartConversion(source, outputDirectory);
            if (process == null) {
                return false;
            }
            // Polls every 250 ms; on a cancel request the process is killed, the request is marked
            // cancelled and the throw faults the task, which sends Load back through goBack.
            while (!process.HasExited) {
                if (progressController.Cancel.IsCancelRequested) {
                    process.Kill();
                    progressController.Cancel.IsCancelled = true;
                    throw new OperationCanceledException();
                }

                if (progressController.PercentDone == PercentageConverter.SPECIAL_4) {
                    progressController.PercentDone = PercentageConverter.SPECIAL_1;
                } else {
                    progressController.PercentDone -= 1;
                }

                Thread.Sleep(250);
            }

            // Success requires both a zero exit code and the expected output file.
            if (process.ExitCode != 0 || !File.Exists(resultPdfConversion)) {
                return false;
            }

            // An existing destination is deleted first because File.Move does not overwrite; a
            // failure here is logged and reported as false.
            try {
                if (File.Exists(destination)) {
                    File.Delete(destination);
                }

                File.Move(resultPdfConversion, destination);
                return true;
            } catch (Exception x) {
                LogHelper.Log.Warning(typeof(DocumentStorage), x);
                return false;
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The ScrollViewer found in the panel's visual tree is stored as an attached value so the tree
    /// search runs only once per panel.
    /// </summary>
    public static class MoonPdfPanelExtension {
        private static readonly DependencyProperty ScrollViewerProperty = DependencyProperty.RegisterAttached(
            "ScrollViewer",
            typeof(ScrollViewer),
            typeof(MoonPdfPanel),
            new PropertyMetadata(null));

        private static void SetScrollViewer(DependencyObject element, ScrollViewer value) {
            element.SetValue(ScrollViewerProperty, value);
        }

        /// <summary>
        /// A null search result is stored too, and because it reads back as null, the search runs
        /// again on the next call.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject element) {
            var viewer = (ScrollViewer)element.GetValue(ScrollViewerProperty);
            if (viewer == null) {
                viewer = GetScrollViewerImpl(element);
                SetScrollViewer(element, viewer);
            }
            return viewer;
        }

        /// <summary>
        /// Depth-first search in child order that returns the first ScrollViewer, including the
        /// starting element itself.
        /// </summary>
        private static ScrollViewer GetScrollViewerImpl(DependencyObject o) {
            var viewer = o as ScrollViewer;
            if (viewer != null) {
                return viewer;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++) {
                var child = VisualTreeHelper.GetChild(o, i);
                var scrollViewer = GetScrollViewerImpl(child);
                if (scrollViewer != null) {
                    return scrollViewer;
                }
            }
            return null;
        }

        /// <summary>
        /// Offsets are added to or subtracted from the current vertical offset.
        /// </summary>
        public static void ScrollDown(this MoonPdfPanel panel, int offset = 100) {
            var viewer = GetScrollViewer(panel);

            viewer.ScrollToVerticalOffset(viewer.VerticalOffset + offset);
        }

        public static void ScrollUp(this MoonPdfPanel panel, int offset = 100) {
            var viewer = GetScrollViewer(panel);

            viewer.ScrollToVerticalOffset(viewer.VerticalOffset - offset);
        }
    }
}
