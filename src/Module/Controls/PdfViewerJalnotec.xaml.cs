/*
 * Downloads a document into a local cache named by a hash of its URL, opens it in a MoonPdfPanel,
 * and drives paging, zoom and scrolling from on-screen buttons or external key calls. Load
 * resolves the cached file through GetFileUri on the caller's thread, then opens it on this
 * control's dispatcher. The PdfLoaded handler waits half a second, fits the page to width, records
 * zoomWidth, hides the scroll bars and fades the panel in. ZoomIn and ZoomOut share zoomLevel and
 * zoomWidth with that handler, so their limits only mean anything once a load has set them. Every
 * button handler takes the PDF path when a document is open and otherwise acts on the image
 * viewer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lorvalor.Client.Common;
using Lorvalor.Client.Common.Interfaces;
using Lorvalor.Client.Common.Shared.Networking;
using Lorvalor.Client.Configuration.Confman;
using Lorvalor.Client.Configuration.Enums.Paths;
using Lorvalor.Client.Configuration.Types;
using Lorvalor.Client.Configuration.Types.Settings;
using Lorvalor.Client.DraraVex.Cef;
using Lorvalor.Client.DraraVex.Interfaces;
using Lorvalor.Client.DraraVex;
using MoonPdfLib;
using WinForms = System.Windows.Forms;

namespace Lorvalor.Client.Module.Controls
{
    /// <summary>
    /// Interaction logic for PdfViewerJalnotec.xaml
    /// </summary>
    public partial class PdfViewerJalnotec : UserControl, IDisposable, IPdfViewer
    {
        public delegate void NavigateHandler(Uri navigateUri);

        /// <summary>
        /// Selects which edge hosts the controls; SetControlPanelPosition keeps exactly one of the
        /// two panel borders visible.
        /// </summary>
        private enum ControlPanelPosition
        {
            Bottom = 0,
            Right = 1
        }

        public SettingsParameters KeyboardSettings { get; set; }

        /// <summary>
        /// Shared zoom state. For a PDF, Load sets it to 1 and each ZoomIn or ZoomOut step adds or
        /// removes 0.15. For an image, 0 means not yet measured, and the first zoom or scroll
        /// replaces it with the displayed-to-source width ratio.
        /// </summary>
        private double zoomLevel = 0;
        /// <summary>
        /// Page width at zoom 1, set by the loaded handler and multiplied by 1.3 on each ZoomIn
        /// step; ZoomIn stops once it reaches 9000.
        /// </summary>
        private double zoomWidth = 0;
        /// <summary>
        /// When true, the loaded handler applies zoom as a stored percentage and then jumps to
        /// page, after it has fitted the page to width.
        /// </summary>
        private bool customPositionMode = false;
        private int zoom = 0;
        private int page = 0;
        private int position = 0;
        private Uri fileUri;

        public PdfViewerJalnotec()
        {
            InitializeComponent();
            // Prefers Images\bg.jpg under the application folder, so a kiosk can supply its own
            // background; otherwise it uses the copy embedded in the DraraVex assembly.
            if (System.IO.File.Exists(PathDirectory.GetFolderPath(KnownFolder.ApplicationPath, "Images\\bg.jpg")))
            {
                mainBackground.ImageSource = new BitmapImage(new Uri(PathDirectory.GetFolderPath(KnownFolder.ApplicationPath, "Images\\bg.jpg")));
            }
            else
            {
                mainBackground.ImageSource = new BitmapImage(new Uri("pack://application:,,,/DraraVex;component/Images/bg.jpg"));
            }
            // A landscape primary screen puts the controls on the right, and a portrait or square
            // one puts them at the bottom; for example 1920x1080 gives Right.
            if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
            {
                SetControlPanelPosition(ControlPanelPosition.Right);
            }
            else
            {
                SetControlPanelPosition(ControlPanelPosition.Bottom);
            }
        }

        private void SetControlPanelPosition(ControlPanelPosition position)
        {
            switch (position)
            {
                case ControlPanelPosition.Bottom:
                    ControlPanelBottom.Visibility = Visibility.Visible;
                    ControlPanelRight.Visibility = Visibility.Collapsed;
                    break;
                case ControlPanelPosition.Right:
                    ControlPanelBottom.Visibility = Visibility.Collapsed;
                    ControlPanelRight.Visibility = Visibility.Visible;
                    break;
            }
        }

        public void ZoomIn()
        {
            try {
                    if (pdfViewer != null && pdfViewer.CurrentSource != null)
                    {
                        // Both limits must hold for a step. Starting from 1, steps continue until
                        // zoomLevel passes 2.05 or zoomWidth reaches 9000, whichever comes first.
                        if (zoomLevel <= 2.05 && zoomWidth < 9000)
                        {
                            pdfViewer.ZoomIn();
                            zoomLevel += 0.15;
                            zoomWidth *= 1.3;
                        }
                    }
                    else
                    if (imageViewer.Source != null)
                    {
                        // On the first image zoom, starts from the current fit ratio so the
                        // transform does not jump. For example, an image shown 800 wide from a
                        // 1600-pixel source gives 0.5.
                        if (zoomLevel == 0)
                        {
                            Console.WriteLine("ActualWidth:{0} | SourceWidth:{1} | ZoomLevel:{2}", imageViewer.ActualWidth, imageViewer.Source.Width, imageViewer.ActualWidth / imageViewer.Source.Width);
                            zoomLevel = imageViewer.ActualWidth / imageViewer.Source.Width;
                            imageScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        }
                        // Adds 0.1 per press until the scale reaches 3; after that the same
                        // transform is reapplied unchanged.
                        zoomLevel += zoomLevel < 3 ? 0.1 : 0;

                        imageViewer.LayoutTransform = new ScaleTransform(zoomLevel, zoomLevel);
                    }
                }
            catch (Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
            }
        }

        public void ZoomOut()
        {
            try
            {
                if (pdfViewer != null && pdfViewer.CurrentSource != null)
                {
                    // Zooms out only while zoomLevel is at least 0.9. From the 1 that Load sets,
                    // that allows one step to 0.85 and then stops, undoing ZoomIn's 0.15 and 1.3x
                    // changes.
                    if (zoomLevel >= 0.9)
                    {
                        pdfViewer.ZoomOut();

                        zoomLevel -= 0.15;
                        zoomWidth /= 1.3;
                    }
                }
                else
                    if (imageViewer.Source != null)
                    {
                        if (zoomLevel == 0)
                        {
                            Console.WriteLine("ActualWidth:{0} | SourceWidth:{1} | ZoomLevel:{2}", imageViewer.ActualWidth, imageViewer.Source.Width, imageViewer.ActualWidth / imageViewer.Source.Width);
                            zoomLevel = imageViewer.ActualWidth / imageViewer.Source.Width;
                            imageScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        }
                        // Shrinks by 0.1 only while the scale is above 0.5, so repeated presses
                        // settle close to 0.5.
                        zoomLevel -= zoomLevel > 0.5 ? 0.1 : 0;

                        imageViewer.LayoutTransform = new ScaleTransform(zoomLevel, zoomLevel);
                    }
            }
            catch(Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
            }
        }

        /// <summary>
        /// Entry point for external key input: scrolls the PDF panel down by 50 units through
        /// OnScrollDown, which marshals onto the UI thread.
        /// </summary>
        public void SendKeyDown()
        {
            OnScrollDown();
        }

        public void SendKeyUp()
        {
            OnScrollUp();
        }

        /// <summary>
        /// Searches the visual tree depth-first. It returns o itself if o is a ScrollViewer,
        /// otherwise the first one found among its descendants in child order, or null if there is
        /// none. This is how the scroll calls and the loaded handler reach the scroller inside the
        /// PDF panel.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Return the DependencyObject if it is a ScrollViewer
            if (o is ScrollViewer)
            { return o;}

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {

                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result == null)
                {
                    continue;
                }
                else
                {
                    return result;
                }
            }
            return null;
        }

        void OnScrollUp()
        {
            // Invoke blocks until the UI thread runs the action, so the method can be called from
            // any thread. When no ScrollViewer is found, nothing happens.
            Dispatcher.Invoke(new Action(() =>
            {
                ScrollViewer viewer = GetScrollViewer(this.pdfViewer) as ScrollViewer;
                if(viewer != null)
                {
                    viewer.ScrollToVerticalOffset(viewer.VerticalOffset - 50);
                }
            }));
        }

        void OnScrollDown()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ScrollViewer viewer = GetScrollViewer(this.pdfViewer) as ScrollViewer;
                if(viewer != null)
                {
                    viewer.ScrollToVerticalOffset(viewer.VerticalOffset + 50);
                }
            }));
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, in order, so the 20-byte SHA-1 hash used in
        /// GetFileUri becomes a 40-character file name.
        /// </summary>
        public string HexStringFromBytes(byte[] bytes)
        {
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps a document URL to a cache file named by the SHA-1 of its absolute URI, so the same
        /// URL always reuses the same file. Downloads only when that file is missing, blocking the
        /// calling thread until the task ends. Any failure is logged at Trace level and yields
        /// null, in which case Load opens nothing.
        /// </summary>
        private Uri GetFileUri(Uri documentUri)
        {
            try
            {
                string nameOfFile;
                using (SHA1 sha1 = SHA1.Create())
                {
                    nameOfFile = HexStringFromBytes(sha1.ComputeHash(Encoding.UTF8.GetBytes(documentUri.AbsoluteUri)));
                }

                var uri = new Uri(PathDirectory.GetFolderPath(KnownFolder.DownloadPath, "viewerDocuments\\" + nameOfFile));
                if (!File.Exists(uri.LocalPath))
                {
                    FileDownloader downloader = new FileDownloader(GlobalSettings.Instance.Cookies, LogHelper.Log);
                    string url = documentUri.ToString();
                    // Encodes literal plus signs as %2b before requesting, so the server receives
                    // a plus rather than a space.
                    url = url.Replace("+", "%2b");
                    // Waits on the task synchronously; 25000 is handed to FileDownloader together
                    // with the target path.
                    downloader.Download(new Uri(url), uri, null, null, 25000).Task.Wait();
                }
                return uri;
            }
            catch (Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Trace, ex);
                return null;
            }
        }

        public void Load(IDocumentDownload downloadItem, Action goBack)
        {
            // Opens the item's DownloadFilePath, marshalling onto this control's own dispatcher.
            Load(downloadItem.DownloadFilePath, Dispatcher);
        }

        public void Load(Uri documentUri, System.Windows.Threading.Dispatcher dispatcher)
        {
            LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Trace, String.Format("PDF Viewer -> Loading PDF {0}", documentUri));

            // Switches to the PDF surface and hides the virtual keyboard on the given dispatcher
            // before any download starts, so the view changes first.
            dispatcher.Invoke(new Action(() =>
            {
                imageBorder.Visibility = System.Windows.Visibility.Collapsed;
                pdfBorder.Visibility = System.Windows.Visibility.Visible;
                VirtualKeyboardManager.Instance.HideKeyboard();
            }));

            // Runs outside the dispatcher calls, so when Load is called from a background thread a
            // slow download does not freeze the UI.
            fileUri = GetFileUri(documentUri);

            if (pdfViewer == null)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, "pdfViewer == null");
                return;
            }

            try
            {
                // Resets the PDF zoom baseline that the 0.15 steps of ZoomIn and ZoomOut count
                // from.
                zoomLevel = 1;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (fileUri != null && File.Exists(fileUri.LocalPath))
                        {
                            // Hidden until pdfViewer_PdfLoaded fades it in after fitting the
                            // width, so the unscaled first layout is never shown.
                            pdfViewer.Opacity = 0;
                            // Subscribes before OpenFile so the handler is already attached when
                            // the document finishes loading.
                            pdfViewer.PdfLoaded -= pdfViewer_PdfLoaded;
                            pdfViewer.PdfLoaded += pdfViewer_PdfLoaded;
                            pdfViewer.OpenFile(fileUri.LocalPath);
                            pdfViewer.PageMargin = new System.Windows.Thickness(0);
                            pdfViewer.AllowDrop = true;
                            pdfViewer.ViewType = MoonPdfLib.ViewType.SinglePage;
                            pdfViewer.Background = System.Windows.Media.Brushes.Transparent;
                            pdfViewer.PageRowDisplay = MoonPdfLib.PageRowDisplayType.ContinuousPageRows;
                            pdfViewer.ZoomStep = 0.3;
                        }
                        else
                        {
                            if (LogHelper.Log != null)
                            {
                                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, string.Format("Soubor \"{0}\" nebyl nalezen", fileUri?.LocalPath ?? documentUri.ToString()));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
            }
        }

        public void Unload()
        {
            // Clears the panel's content only; the PdfLoaded subscription stays until Dispose.
            pdfViewer.Content = null;
        }

        private void pdfViewer_PdfLoaded(object sender, EventArgs e)
        {
            try
            {

                // A one-shot System.Timers.Timer delays the fit by 500 ms. Its Elapsed event runs
                // on a thread-pool thread, which is why the work is sent back through
                // Dispatcher.Invoke.
                Timer timer = new Timer(500);
                timer.AutoReset = false;

                timer.Elapsed += (s, e2) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            pdfViewer.ZoomToWidth();
                            // Width per unit of zoom after fitting; for example, ActualWidth 1080
                            // at CurrentZoom 1.2 gives 900, which ZoomIn then multiplies by 1.3
                            // per step.
                            zoomWidth = pdfViewer.ActualWidth / pdfViewer.CurrentZoom;
                            ScrollViewer viewer = GetScrollViewer(this.pdfViewer) as ScrollViewer;
                            if (viewer != null)
                            {
                                viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                                viewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                            }

                            if (customPositionMode)
                            {
                                // Each 10 points of zoom away from 100 counts as one panel step,
                                // and integer division drops remainders. For example, 130 gives 3
                                // ZoomIn calls, 80 gives -2 and so 2 ZoomOut calls, and 105 gives
                                // none.
                                int size = (zoom - 100) / 10;
                                bool zoomIn = size > 0;
                                size = Math.Abs(size);
                                for (int i = 0; i < size; i++)
                                {
                                    if (zoomIn)
                                    {
                                        pdfViewer.ZoomIn();
                                    }
                                    else
                                    {
                                        pdfViewer.ZoomOut();
                                    }
                                }
                                pdfViewer.GotoPage(page);
                            }

                            // Fades the panel from the Opacity 0 that Load set to fully visible
                            // over one second.
                            var anim = new System.Windows.Media.Animation.DoubleAnimation();
                            anim.From = 0;
                            anim.To = 1;
                            anim.Duration = new Duration(TimeSpan.FromSeconds(1));
                            pdfViewer.BeginAnimation(System.Windows.Controls.Control.OpacityProperty, anim);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Trace, ex);
                        }
                    }));
                };
                timer.Start();

            }
            catch (Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
            }
        }

        /// <summary>
        /// Next button. A multi-page PDF moves forward one page, and a single-page PDF scrolls down
        /// 50 units. Without a PDF, it seeds zoomLevel from the fit ratio if unset, reapplies the
        /// scale and scrolls the image down 54 units.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pdfViewer != null && pdfViewer.CurrentSource != null)
                {
                    if (pdfViewer.TotalPages > 1)
                    {
                        pdfViewer.GotoNextPage();
                    }
                    else
                    {
                        OnScrollDown();
                    }
                }
                else
                {
                    imageScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    if (zoomLevel == 0)
                    {
                        Console.WriteLine("ActualWidth:{0} | SourceWidth:{1} | ZoomLevel:{2}", imageViewer.ActualWidth, imageViewer.Source.Width, imageViewer.ActualWidth / imageViewer.Source.Width);
                        zoomLevel = imageViewer.ActualWidth / imageViewer.Source.Width;
                        imageScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    }

                    imageViewer.LayoutTransform = new ScaleTransform(zoomLevel, zoomLevel);
                    imageScroll.ScrollToVerticalOffset(imageScroll.ContentVerticalOffset + 54);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
            }
        }

        /// <summary>
        /// Previous button, the mirror of NextButton_Click: back one page or up 50 units for a PDF, and
        /// up 54 units for an image.
        /// </summary>
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pdfViewer != null && pdfViewer.CurrentSource != null)
                {
                    if (pdfViewer.TotalPages > 1)
                    {
                        pdfViewer.GotoPreviousPage();
                    }
                    else
                    {
                        OnScrollUp();
                    }
                }
                else
                {
                    imageScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    if (zoomLevel == 0)
                    {
                        Console.WriteLine("ActualWidth:{0} | SourceWidth:{1} | ZoomLevel:{2}", imageViewer.ActualWidth, imageViewer.Source.Width, imageViewer.ActualWidth / imageViewer.Source.Width);
                        zoomLevel = imageViewer.ActualWidth / imageViewer.Source.Width;
                        imageScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    }

                    imageViewer.LayoutTransform = new ScaleTransform(zoomLevel, zoomLevel);
                    imageScroll.ScrollToVerticalOffset(imageScroll.ContentVerticalOffset - 54);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
            }
        }

        /// <summary>
        /// First-page button: goes to the first PDF page, or to the top of the image when no PDF is
        /// open.
        /// </summary>
        private void FirstButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pdfViewer != null && pdfViewer.CurrentSource != null)
                {
                    pdfViewer.GotoFirstPage();
                }
                else
                {
                    imageScroll.ScrollToTop();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
            }
        }

        /// <summary>
        /// Last-page button: goes to the last PDF page, or to the bottom of the image.
        /// </summary>
        private void LastButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pdfViewer != null && pdfViewer.CurrentSource != null)
                {
                    pdfViewer.GotoLastPage();
                }
                else
                {
                    imageScroll.ScrollToBottom();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.LogClientMsg(this, Configuration.Types.Log.LogCriteria.Type.Error, ex);
            }
        }

        public void Dispose()
        {
            // Odinstalace event handleru z MoonPdfPanel
            pdfViewer.PdfLoaded -= pdfViewer_PdfLoaded;
        }

        /// <summary>
        /// The zoom buttons use the same methods that external callers invoke, so both share one
        /// set of zoom limits.
        /// </summary>
        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomIn();
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomOut();
        }
    }
}
