/*
 * Hosts an embedded CEF browser inside a WPF kiosk control and switches the visible surface among
 * that browser, a PDF viewer, a progress overlay and an OK-dialog overlay. The private
 * WhatIsDisplayed state is shared by nearly every member: the commands check it to decide whether
 * they may run, and its setter raises the change notifications that the template's visibility
 * bindings depend on. The browser follows a lifecycle of CreateNewBrowser and ReleaseOldBrowser,
 * driven by OnApplyTemplate, Start, Stop, ResetOnIdle and Dispose. CEF events feed the loading
 * indicators, the address-bar and tab-bar hiding, the zoom and the error pages, and the active
 * features are called before the built-in handling. Navigation goes through CefLoadUrl or
 * GoHomeCommandExecute, and URL filtering goes through the access manager.
 */
namespace Lorvalor.Client.Module.Controls.Browser {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using Lorvalor.Client.BrowserFeatures;
    using Lorvalor.Client.BrowserFeatures.Features.ConnectivityChecker;
    using Lorvalor.Client.BrowserFeatures.Interfaces;
    using Lorvalor.Client.Cef;
    using Lorvalor.Client.Common;
    using Lorvalor.Client.Common.Attributes;
    using Lorvalor.Client.Common.Attributes.Enums;
    using Lorvalor.Client.Common.Interfaces;
    using Lorvalor.Client.Common.Shared.EventArgs;
    using Lorvalor.Client.Common.Shared.Ui;
    using Lorvalor.Client.Configuration.Types.Log;
    using Lorvalor.Client.Configuration.Types.Settings;
    using Lorvalor.Client.DraraVex;
    using Lorvalor.Client.DraraVex.Cef;
    using Lorvalor.Client.DraraVex.Controls.Browser;
    using Lorvalor.Client.DraraVex.Enums;
    using Lorvalor.Client.DraraVex.Interfaces;
    using Lorvalor.Client.DraraVex.Model;
    using Lorvalor.Client.DraraVex.Printing;
    using Lorvalor.Client.DraraVex.ViewModel;
    using Lorvalor.Client.Module.WpfLocalization;
    using Lorvalor.Client.Modules.Events;
    using Lorvalor.Client.Modules.Events.Events;
    using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
    using Lorvalor.Client.Sandwich.WPF;
    using Xilium.CefGlue;
    using Xilium.CefGlue.WindowsForms;
    using Application = System.Windows.Application;
    using Control = System.Windows.Controls.Control;
    using Cursor = System.Windows.Forms.Cursor;
    using KeyEventArgs = System.Windows.Input.KeyEventArgs;

    public partial class KioskBrowser : Control, INotifyPropertyChanged, IDisposable, IKioskBrowserCommands {
        private readonly string _homepageUrl;
        private readonly Controller _controller;
        private bool _addressBarFocus;
        private string _addressBoxText;
        private List<string> _backupAdresses;
        private readonly GridLength _defaultAddressBarLength;
        private string _homepageAddress;
        private bool _languageSelectionIsOpen;
        private bool _miniMode;
        private Control _wpfPage;
        /// <summary>
        /// Zoom in percent. It starts at BrowserContract.DefaultZoom and is changed in steps of 25
        /// by the zoom commands. Every call to SetZoomLevel passes _zoom / 100.0 - 1.0, so 100
        /// becomes 0.0, 125 becomes 0.25 and 300 becomes 2.0.
        /// </summary>
        private int _zoom;
        private bool _zoomItemsVisible;
        /// <summary>
        /// Filled once in the constructor. Each handler filters this array with OfType for the
        /// interface it needs (IStartStop, ILoadEndFeature, ILoadErrorFeature, IDisposable), so one
        /// feature can take part in several stages.
        /// </summary>
        private readonly IFeature[] _activeFeatures;
        /// <summary>
        /// Subscription to CefBeforeBrowserEvent. CreateNewBrowser takes it and ReleaseOldBrowser
        /// disposes it, so its lifetime matches one browser instance.
        /// </summary>
        private IDisposable _cefBeforeBrowserEventDisp;
        /// <summary>
        /// Subscription to RefreshKioskPageEvent. OnApplyTemplate disposes any earlier one before
        /// subscribing again, so applying the template again does not add a second handler.
        /// </summary>
        private IDisposable _refreshKioskPageEventDisp;
        private readonly string _pdfFileTitle = string.Empty;
        /// <summary>
        /// Not read or written by any member of this class.
        /// </summary>
        private bool _firstPrinting;
        private IDisposable activeContentDisposable;
        private readonly SettingsParameters _keyboardSettings;
        private readonly BrowserContract _browserSettings;
        private KioskCefWebBrowser _cefBrowser;
        private SandwichPlaceholder _cefBrowserHost;
        /// <summary>
        /// Created in OnApplyTemplate. Until then it is null, and every use checks for null, so
        /// navigation before the template is applied skips the history bookkeeping.
        /// </summary>
        private HistoryManager _historyManager;
        private readonly AccessManager _accessManager;
        private IPdfViewer _pdfViewer;
        private TextBox _findBox;
        private bool _findIsRunning;
        /// <summary>
        /// Set by GoBackCommandExecute just before Browser.GoBack(). It is cleared by the next
        /// cefBrowser_AddressChanged, which uses it to spot a back step that landed on about:blank.
        /// </summary>
        private bool _goingBack;

        /// <summary>
        /// Current mode of the Kiosk browser (PDF, Cef)
        /// </summary>
        private DisplayedItem _whatIsDisplayed = DisplayedItem.CefBrowser;

        /// <summary>
        /// Set only by its initializer, and not read by any member of this class.
        /// </summary>
        private readonly string _wpfHomePageFileName = string.Empty;

        private Visibility _browseStopButtonVisibility = Visibility.Hidden;
       
        private Visibility _downloadingVisibility = Visibility.Hidden;
        private Visibility _progressIndicatorVisibility = Visibility.Hidden;

        /// <summary>
        /// Constructor. It selects the URL access source, subscribes to language and idle-wake
        /// notifications, builds the feature list and starts each IStartStop feature. The CEF
        /// browser itself is created later, from OnApplyTemplate or Start, because it needs the
        /// template part PART_CefBrowser.
        /// </summary>
        internal KioskBrowser(string url, Controller controller, 
            SettingsParameters keyboardSettings, BrowserContract browserSettings, PolicyContract policySettings) {

            _keyboardSettings = keyboardSettings;
            _browserSettings = browserSettings;

            _homepageUrl = url;
            _controller = controller;

            // The control binds to itself, so the template's bindings resolve against the
            // properties and commands declared here.
            DataContext = this;

            _zoom = _browserSettings.DefaultZoom;

            // A policy whitelist is used only when it has at least one line that is not blank. A
            // null list, an empty list or a list of blank lines falls back to the configured trust
            // file.
            if (policySettings?.Whitelist != null && policySettings.Whitelist.Any(line => !string.IsNullOrWhiteSpace(line)))
                _accessManager = AccessManager.FromTrustList(policySettings.Whitelist);
            else _accessManager = AccessManager.FromTrustFile(ConfigManager.Cfg.TrustFile);

            Helper.Instance.LanguageChanged += this.LanguageChanged;

            // When the system leaves idle, the page in the renderer is notified through
            // ContentSwappedToNormal. Keep the returned token, because Dispose uses it to
            // unsubscribe.
            this.activeContentDisposable = EventBus.Instance.SubscribeToEvent<SystemActiveFromIdleEvent>(SubscribingModules.All, _ => {
                this.ContentSwappedToNormal();
            });

            // The offline detector gets a delegate that navigates through CefLoadUrl, so its
            // reloads follow the same PDF-exit and URL-rewriting path as user navigation.
            this._activeFeatures = new List<IFeature> {
                new ButtonsController(this),
                new SimpleOfflineDetectorFeature(uri => this.CefLoadUrl(uri.OriginalString), LogHelper.Log),
            }.ToArray();

            foreach (var feature in _activeFeatures.OfType<IStartStop>())
                feature.Start();
        }

        /// <summary>
        /// Does nothing when no CEF browser exists yet or it has been released. Otherwise it sends
        /// a renderer process message with no arguments, which page-side script can react to.
        /// </summary>
        private void ContentSwappedToNormal() {
            if (this._cefBrowser?.Browser == null) return;

            // Dispatch a message named "onSystemActive" to CEF.
            var message = CefProcessMessage.Create("onSystemActive");
            this._cefBrowser.Browser.SendProcessMessage(CefProcessId.Renderer, message);
        }

        /// <summary>
        /// Stores the address used as the homepage: it becomes StartUrl in CreateNewBrowser and the
        /// target of Reset and GoHomeCommandExecute. The homepage checks for address-bar hiding,
        /// tab hiding and zoom also compare against it. Call this before the browser is created so
        /// that the start URL is set.
        /// </summary>
        public void SetBackupHomepage(string uri) {
            try {
                this._homepageAddress = uri;
            } catch (Exception ex) {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, ex);
            }
        }

        /// <summary>
        /// Turns the localization helper's current culture id into the XmlLanguage that WPF
        /// bindings can use for formatting.
        /// </summary>
        public XmlLanguage CurrentLanguage => XmlLanguage.GetLanguage(Lorvalor.Client.Module.WpfLocalization.Helper.Instance.CurrentCultureId);

        /// <summary>
        /// Current browser language
        /// </summary>
        public Language CurrentlySelectedLanguage {
            // The setter raises "CurrentLanguage", not this property's own name, and closes the
            // language picker through LanguageSelectionIsOpen.
            get => Lorvalor.Client.Module.WpfLocalization.Helper.Instance.CurrentLanguage;
            set {
                Lorvalor.Client.Module.WpfLocalization.Helper.Instance.CurrentLanguage = value;
                this.OnPropertyChanged("CurrentLanguage");
                this.LanguageSelectionIsOpen = false;
            }
        }

        /// <summary>
        /// Requested url
        /// </summary>
        public string CurrentUrl => (this._cefBrowser != null && this._cefBrowser.Browser != null
                                     && this._cefBrowser.Browser.GetMainFrame() != null)
            ? this._cefBrowser.Browser.GetMainFrame().Url
            : string.Empty;

        /// <summary>
        /// A constant: it does not reflect the browser's loading state.
        /// </summary>
        public bool IsNavigating => true;

        public List<Language> LanguageList => Lorvalor.Client.Module.WpfLocalization.Helper.Instance.LanguageList;

        public bool LanguageSelectionIsOpen {
            get => this._languageSelectionIsOpen;
            set {
                this._languageSelectionIsOpen = value;
                this.OnPropertyChanged("LanguageSelectionIsOpen");
            }
        }

        /// <summary>
        /// Shows screenshot of kiosk while changing tabs etc.
        /// </summary>
        public BitmapImage Preview {
            // Each read builds a new BitmapImage. Outside browser mode, when the browser is
            // missing, or when the capture throws, the result is an empty BitmapImage and not
            // null.
            get {
                var bitmapImage = new BitmapImage();

                // First try to capture using screen caputre
                if (this.WhatIsDisplayed == DisplayedItem.CefBrowser) {
                    if (this._cefBrowser == null)
                        return bitmapImage;

                    // A temp file is created here and deleted in the finally block. The capture
                    // itself goes to the memory stream.
                    var tempFileName = Path.GetTempFileName();

                    try {
                        var width = this._cefBrowser.Width;
                        var height = this._cefBrowser.Height;

                        // A Bitmap cannot have a zero width or height. A browser that has not been
                        // laid out yet therefore gets a 1-pixel size so the constructor does not
                        // throw.
                        if (this._cefBrowser.Width == 0)
                            width = 1;

                        if (this._cefBrowser.Height == 0)
                            height = 1;

                        // Capture the screenshot
                        using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb)) {
                            using var g = Graphics.FromImage(bitmap);

                            // Copies the browser's on-screen pixels, so windows lying over the
                            // browser area end up in the preview too.
                            var rectangle = this._cefBrowser.RectangleToScreen(this._cefBrowser.ClientRectangle);
                            g.CopyFromScreen(rectangle.X, rectangle.Y, 0, 0, rectangle.Size, CopyPixelOperation.SourceCopy);
                            var ms = new MemoryStream();

                            // Save to memory stream and load bitmap
                            bitmap.Save(ms, ImageFormat.Bmp);
                            // The stream must be rewound before BitmapImage reads it. Otherwise
                            // decoding starts at the end of the stream and finds no data.
                            ms.Seek(0, SeekOrigin.Begin);

                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = ms;
                            bitmapImage.EndInit();
                        }
                    } catch {
                        // Ignore
                    } finally {
                        // delete temp file
                        if (File.Exists(tempFileName))
                            File.Delete(tempFileName);
                    }
                }

                return bitmapImage;
            }
        }

        /// <summary>
        /// Read only by VerifyPropertyName. It has a private setter, and no member of this class
        /// sets it.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        public Control WpfPage {
            get => this._wpfPage;
            set {
                this._wpfPage = value;
                this.OnPropertyChanged("WpfPage");
            }
        }

        public bool ZoomItemsVisible {
            get => this._zoomItemsVisible;
            set {
                this._zoomItemsVisible = value;
                this.OnPropertyChanged("ZoomItemsVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs once per process. It makes the control pick up its default style keyed by its own
        /// type, hooks WinForms thread exceptions, applies the IE page setup and hides the mouse
        /// cursor when configured.
        /// </summary>
        static KioskBrowser() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KioskBrowser), new FrameworkPropertyMetadata(typeof(KioskBrowser)));

            //WPF<Form Exceptions>
            try {
                // Any unhandled exception on a WinForms thread, which includes the hosted CEF
                // control, is logged and then ends the process with exit code 1.
                System.Windows.Forms.Application.ThreadException += delegate(object s, System.Threading.ThreadExceptionEventArgs e) {
                    LogHelper.Warn("Unhandled WinForms exception -> " + e.Exception.ToString());
                    LogHelper.Warn("Restarting...");
                    Environment.Exit(1); //Restart
                };
            } catch (Exception ex) {
                LogHelper.Log.Error(typeof(KioskBrowser), ex);
            }

            IePrinter.SetIePageSetup(LogHelper.Log);

            if (ConfigManager.Cfg.HideCursor) {
                System.Windows.Forms.Cursor.Hide();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns o itself if o is a ScrollViewer,
        /// otherwise the first ScrollViewer found in child order, or null. It only finds elements
        /// that are already in the visual tree, so call it after the template has been applied.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject o) {
            if (o is ScrollViewer)
                return o;

            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(o); i++) {
                var child = GetScrollViewer(System.Windows.Media.VisualTreeHelper.GetChild(o, i));
                if (child != null)
                    return child;
            }

            return null;
        }

        /// <summary>
        /// Runs each time the template is applied. It hooks the find box, creates a fresh history
        /// manager, switches to browser mode, reloads the backup homepage list and subscribes again
        /// to page-refresh events. It then replaces the browser, because CreateNewBrowser returns
        /// early while an instance already exists.
        /// </summary>
        public override void OnApplyTemplate() {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "OnApplyTemplate()");

            this._zoom = this._browserSettings.DefaultZoom;

            base.OnApplyTemplate();

            // The find box is optional. Without it nothing is hooked here, but the find commands
            // still dereference _findBox.
            this._findBox = this.GetTemplateChild("PART_FindBox") as TextBox;
            if (this._findBox != null) {
                this._findBox.KeyDown += this.FindBox_KeyDown;
                this._findBox.TextChanged += this.FindBox_TextChanged;
            }

            this._historyManager = new HistoryManager();
            this.WhatIsDisplayed = DisplayedItem.CefBrowser;

            // Splits the configured value on commas with no trimming. For example "a, b" becomes
            // "a" and " b".
            this._backupAdresses = ConfigManager.Cfg.BackupHomePage.Split(',').ToList();

            this._refreshKioskPageEventDisp?.Dispose();
            this._refreshKioskPageEventDisp = EventBus.Instance.SubscribeToEvent<RefreshKioskPageEvent>(SubscribingModules.All, _ => {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "RefreshKioskPageEvent triggered");
                // A refresh request from the event bus goes back to the homepage with an empty
                // suffix and default zoom, rather than reloading the current page.
                this.GoHomeCommandExecute(string.Empty);
            });

            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug,
                "OnApplyTemplate() - Reset by volan drive nez OnApplyTemplate. Volam Reset jeste raz.");

            this.ReleaseOldBrowser();
            this.CreateNewBrowser();

            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "OnApplyTemplate() - exit");
        }

        /// <summary>
        /// Idempotent. It does nothing if PART_CefBrowser is missing from the template or a browser
        /// already exists. Otherwise it creates the WinForms CEF control, docks it to fill the
        /// host, wires the five CEF event handlers and subscribes to CefBeforeBrowserEvent.
        /// ReleaseOldBrowser undoes each of these steps.
        /// </summary>
        private void CreateNewBrowser() {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "CreateNewBrowser()");

            this._cefBrowserHost = this.GetTemplateChild("PART_CefBrowser") as SandwichPlaceholder;

            if (this._cefBrowserHost == null || this._cefBrowser != null)
                return;

            this._cefBrowser = new KioskCefWebBrowser(this, this._controller);
            // The first page comes from _homepageAddress, so SetBackupHomepage must have been
            // called by this point or the browser starts without a start URL.
            this._cefBrowser.StartUrl = this._homepageAddress;
            this._cefBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this._cefBrowserHost.Content = this._cefBrowser;

            this._cefBrowser.BeforePopup += this.cefBrowser_BeforePopup;
            this._cefBrowser.LoadStarted += this.cefBrowser_LoadStarted;
            this._cefBrowser.LoadEnd += this.cefBrowser_LoadEnd;
            this._cefBrowser.AddressChanged += this.cefBrowser_AddressChanged;
            this._cefBrowser.LoadError += this.cefBrowser_LoadError;

            this._cefBeforeBrowserEventDisp = EventBus.Instance.SubscribeToEvent<CefBeforeBrowserEvent>(SubscribingModules.All, this.OnCefBeforeBrowserEvent);
        }

        /// <summary>
        /// Clears cookies first when configured, even when no browser exists. It then detaches the
        /// control from its host, unhooks exactly the handlers CreateNewBrowser added, disposes the
        /// CEF event subscription, frees the browser and sets the field to null, so that
        /// CreateNewBrowser can build a new one.
        /// </summary>
        private void ReleaseOldBrowser() {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "ReleaseOldBrowser()");

            if (ConfigManager.Cfg.ClearCookies)
                CefCookieManager.GetGlobal(null)?.DeleteCookies(null, null, null);

            if (this._cefBrowser == null || this._cefBrowserHost == null)
                return;

            // The control is detached from the WPF host before it is freed, so the host does not
            // keep showing a freed control.
            this._cefBrowserHost.Content = null;

            this._cefBrowser.BeforePopup -= this.cefBrowser_BeforePopup;
            this._cefBrowser.LoadStarted -= this.cefBrowser_LoadStarted;
            this._cefBrowser.LoadEnd -= this.cefBrowser_LoadEnd;
            this._cefBrowser.AddressChanged -= this.cefBrowser_AddressChanged;
            this._cefBrowser.LoadError -= this.cefBrowser_LoadError;

            this._cefBeforeBrowserEventDisp?.Dispose();

            try {
                // An InvalidOperationException from Free is ignored. The reference is cleared
                // either way, so the release always completes.
                this._cefBrowser.Free();
            } catch (InvalidOperationException) {
                // ignore
            }

            this._cefBrowser = null;

            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "ReleaseOldBrowser() - exit");
        }

        /// <summary>
        /// Picks the printer from configuration: PrintMethodType.Cef uses CefPrinter, and every
        /// other value uses IePrinter. Both receive the live CEF browser.
        /// </summary>
        internal void Print() {
            if (ConfigManager.Cfg.PrintMethod == PrintMethodType.Cef) {
                new CefPrinter().Print(this._cefBrowser.Browser, LogHelper.Log);
                return;
            }

            new IePrinter().Print(this._cefBrowser.Browser, LogHelper.Log);
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), the compiler drops every call to this method in
        /// non-DEBUG builds. Even in DEBUG it throws only when ThrowOnInvalidPropertyName is true,
        /// so an unknown name otherwise passes silently.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName) {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null) {
                var message = "Invalid property name: " + propertyName;
                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(message);
            }
        }

        /// <summary>
        /// Teardown order: the features are disposed first, then the browser is released (clearing
        /// cookies if configured), then the event-bus subscriptions and the language handler are
        /// removed, and the PDF viewer is disposed last.
        /// </summary>
        public void Dispose() {
            foreach (var feature in this._activeFeatures.OfType<IDisposable>())
                feature.Dispose();

            this.ReleaseOldBrowser();
            this.activeContentDisposable?.Dispose();
            this._refreshKioskPageEventDisp?.Dispose();
            Helper.Instance.LanguageChanged -= this.LanguageChanged;
            (this._pdfViewer as IDisposable)?.Dispose();

            if (this._cefBrowserHost != null)
                this._cefBrowserHost.Content = null;

            this._cefBrowser = null;
        }

        /// <summary>
        /// Raises PropertyChanged for every readable public instance property found by reflection,
        /// so all bindings read their values again, for example after a language change. It then
        /// asks the controller to requery the commands' CanExecute.
        /// </summary>
        internal void Refresh() {
            foreach (var property in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
                if (property.CanRead)
                    this.OnPropertyChanged(property.Name);
            }

            Controller.RaiseInvalidateRequerySuggested();
        }

        internal void Reload() {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Reload()");

            if (this._cefBrowser != null && this._cefBrowser.Browser != null) {
                var frame = this._cefBrowser.Browser.GetMainFrame();
                if (frame != null) {
                    // One-shot 1-second delay, so AutoReset is false. The System.Timers.Timer
                    // raises Elapsed on a thread-pool thread. The URL is read from the captured
                    // frame when the timer fires, not when Reload is called.
                    var timer = new Timer(1000) {
                        AutoReset = false
                    };

                    timer.Elapsed += (s, e) => {
                        timer.Stop();
                        var request = CefRequest.Create();
                        request.Url = frame.Url;
                        // Loads the frame's current URL again through a new request, instead of
                        // calling Browser.Reload().
                        frame.LoadRequest(request);
                        Console.WriteLine("{0} loaded", request.Url);
                    };

                    timer.Start();
                }

                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Reload() - exit");
            }
        }

        /// <summary>
        /// A soft reset: it keeps the existing CEF instance and navigates it to the homepage at
        /// default zoom. Compare ResetOnIdle, which recreates the browser.
        /// </summary>
        internal void Reset() {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "entering Reset()");

            this.WhatIsDisplayed = DisplayedItem.CefBrowser;
            this._zoom = this._browserSettings.DefaultZoom;

            if (this._cefBrowser != null && this._cefBrowser.Browser != null)
                this.CefLoadUrl(this._homepageAddress, false);
        }

        /// <summary>
        /// A hard reset: it discards the CEF instance, clearing cookies if configured, and builds a
        /// new one. The new browser starts at _homepageAddress through StartUrl.
        /// </summary>
        internal void ResetOnIdle() {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Reseting browser");

            this.WhatIsDisplayed = DisplayedItem.CefBrowser;
            this._zoom = this._browserSettings.DefaultZoom;

            this.ReleaseOldBrowser();
            this.CreateNewBrowser();
        }

        /// <summary>
        /// Pairs with Stop. It creates the browser if needed and starts every IStartStop feature.
        /// The constructor has already started those features once.
        /// </summary>
        internal void Start() {
            this.CreateNewBrowser();

            foreach (var feature in this._activeFeatures.OfType<IStartStop>())
                feature.Start();
        }

        internal void Stop() {
            foreach (var feature in this._activeFeatures.OfType<IStartStop>())
                feature.Stop();

            this.ReleaseOldBrowser();
        }

        public void ShowBrowser() {
            this.CreateNewBrowser();
        }

        public string UserJavascript => this._controller?.BrowserSettings?.Javascript;

        public void CefLoadUrl(string url) {
            this.CefLoadUrl(url, false);
        }

        /// <summary>
        /// Appends one line to a per-day CSV in the configured directory, named by the local date
        /// in yyyy-MM-dd.csv form. The folder is created if it is missing, and each call opens and
        /// closes the file.
        /// </summary>
        public void CefLogCsv(string text) {
            var folder = ConfigManager.Cfg.CordovaDirectory;
            var filename = Path.Combine(folder, DateTime.Now.Date.ToString("yyyy-MM-dd") + ".csv");

            Directory.CreateDirectory(Path.GetDirectoryName(filename));

            using (var sw = File.AppendText(filename)) {
                sw.WriteLine(text);
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Triggered when url is changed
        /// </summary>
        private void cefBrowser_AddressChanged(object sender, AddressChangedEventArgs e) {
            Console.WriteLine(e.Address);

            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, $"Address changed -> {e.Address}");

            // a back navigation that lands on about:blank goes back once more
            if (this._goingBack) {
                this._goingBack = false;
                if (e.Address.ToLower().Equals("about:blank")) {
                    this.GoBackCommandExecute(string.Empty);
                }
            }

            if (this._historyManager != null) {
                // Every address change is counted as a forward step in the history manager,
                // whichever way the navigation went.
                this._historyManager.OnNavigateNext();
            }

            // Addresses containing both "google" and "maps" skip the rest of this handler, so the
            // keyboard stays open and the tab bar and address bar are not changed.
            if (e.Address.Contains("google") && e.Address.Contains("maps"))
                return;

            VirtualKeyboardManager.Instance.HideKeyboard();

            if (ConfigManager.Cfg.TabBarNonHomepageHiding) {
                try {
                    // new Uri throws for a null or relative homepage address. The catch logs that
                    // at Info level and leaves the tab bar unchanged.
                    var homepageUri = new Uri(this._homepageAddress);

                    // Sends true, which shows the tabs, only when the new address contains the
                    // homepage's absolute URI as a substring. Any other page sends false.
                    EventBus.Instance.SendEvent("a", "a", "a",
                        new Modules.Events.Events.ShowTabsEvent(e.Address.Contains(homepageUri.AbsoluteUri)));
                } catch (Exception ex) {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Info, ex);
                }
            }

            // On the homepage the address bar's row height resource is set to zero. Elsewhere it
            // is set back to _defaultAddressBarLength and the address text is taken from the main
            // frame.
            if (ConfigManager.Cfg.AddressBarNonHomepageHiding) {
                try {
                    var homepageUri = new Uri(this._homepageAddress);
                    if (e.Address.Contains(homepageUri.AbsoluteUri)) {
                        Application.Current.Resources["AddressBarGridHeight"] = new GridLength(0);
                    } else {
                        Application.Current.Resources["AddressBarGridHeight"] = this._defaultAddressBarLength;
                        this._addressBoxText = this._cefBrowser.Browser.GetMainFrame().Url;
                    }
                } catch (Exception ex) {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Info, ex);
                }
            }
        }

        /// <summary>
        /// When is a popup requested, we want to navigate to the url rather than create a new window.
        /// <para>See: https://bitbucket.org/chromiumembedded/cef/wiki/GeneralUsage#markdown-header-opening-new-windows-popups-tabs</para>
        /// </summary>
        private void cefBrowser_BeforePopup(object sender, BeforePopupEventArgs e) {
            // A popup whose requested width and height are both positive is left for CEF to create
            // as a child window of this browser, because the method returns without setting
            // Handled. Any other popup is suppressed and its target URL is loaded in the main
            // frame.
            if (e.PopupFeatures.Width.HasValue && e.PopupFeatures.Width.Value > 0 && e.PopupFeatures.Height.HasValue &&
                e.PopupFeatures.Height.Value > 0) {
                // This is popup with specific size - probably modal - create this inside a window.
                // CefWebBrowser will try to do this but it wont display anything. We'll do it here and let
                // It display correctly.

                e.WindowInfo.ParentHandle = this._cefBrowser.Handle;

                // Removes the minimize and maximize boxes from the popup window.
                e.WindowInfo.Style = e.WindowInfo.Style & ~(Xilium.CefGlue.Platform.Windows.WindowStyle.WS_MINIMIZEBOX | Xilium.CefGlue.Platform.Windows.WindowStyle.WS_MAXIMIZEBOX);
                return;
            } else if (!(e.TargetUrl is null))
                this.CefLoadUrl(e.TargetUrl);

            // Reached for every popup without a size. When TargetUrl is null the popup is still
            // suppressed, and nothing is loaded.
            e.Handled = true;
        }

        /// <summary>
        /// Called when web page is loaded
        /// </summary>
        private void cefBrowser_LoadEnd(object sender, LoadEndEventArgs e) {
            // Load-end features run before the built-in handling. That includes subframe loads,
            // which reach this handler too.
            foreach (var feature in this._activeFeatures.OfType<ILoadEndFeature>())
                feature.LoadEnd(e);

            // Only the main frame's load end swaps the loading circle back to the partner logo, so
            // a finishing iframe does not hide the indicator early.
            if (ConfigManager.Cfg.LoadingCircle && e.Frame.IsMain) {
                try {
                    Application.Current.Resources["PartnerLogoVisibility"] = Visibility.Visible;
                    Application.Current.Resources["LoadingCircleVisibility"] = Visibility.Hidden;
                } catch (Exception ex) {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Info, ex);
                }
            }

            this.OnLoadingStateChanged(new LoadingStateChangedEventArgs(false));

            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug,
                "entering cefBrowser_LoadEnd() - status code: " + e.HttpStatusCode);

            // disables window.print
            this._cefBrowser.Browser.GetMainFrame().ExecuteJavaScript("window.print = function () {};", null, 0);

            // The configured user script runs again after every load end, subframe loads included.
            // A script error is logged and does not stop the steps that follow.
            if (!string.IsNullOrEmpty(this.UserJavascript)) {
                try {
                    this._cefBrowser.Browser.GetMainFrame().ExecuteJavaScript(this.UserJavascript, null, 0);
                } catch (Exception ex) {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Info, ex, "Spusteni uzivatelskeho javascriptu selhalo.");
                }
            }

            // The PDF mode is kept. Any other mode, such as a progress or OK-dialog overlay,
            // returns to the browser once a page finishes loading.
            if (WhatIsDisplayed != DisplayedItem.PdfDocument) {
                WhatIsDisplayed = DisplayedItem.CefBrowser;
            }

            CommandManager.InvalidateRequerySuggested();

            // CEF can reset zoom on navigation, so the stored percentage is applied again after
            // each load end, for example 150 → 0.5.
            this._cefBrowser.Browser.GetHost().SetZoomLevel(this._zoom / 100.0 - 1.0);
        }

        #region ILoadErrorFeature
        [Revised(RevisionCondition.Revised, "Prepsano do externi tridy", Author.FJ, "2016-08-09")]
        private void cefBrowser_LoadError(object sender, LoadErrorEventArgs e) {
            // The error page is written into the frame that failed and keeps the failed URL, so
            // the page shows in place of the one that failed.
            Action<string, Uri> callback = (html, url) => e.Frame.LoadString(html, url.OriginalString);

            // e can be null since json may be modified in the future
            if (e?.ErrorCode != CefErrorCode.Aborted) {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug,
                    $"cefBrowser_LoadError - url: {e?.FailedUrl ?? "(null)"}, {e?.ErrorText ?? "(null)"} ({e?.ErrorCode.ToString() ?? "(null)"}), IsMainFrame: {e?.Frame?.IsMain.ToString() ?? "(null)"}");

                this.SolveLoadError(e, callback, CefErrorHandler.ErrorPageKind.Default);
            }

            // The loading state is reported as finished whether or not an error page was shown.
            this.OnLoadingStateChanged(new LoadingStateChangedEventArgs(false));
        }

        /// <param name="callback">Show page, uri</param>
        public void SolveLoadError(LoadErrorEventArgs e, Action<string, Uri> callback, CefErrorHandler.ErrorPageKind errorPageKind) {
            // The first ILoadErrorFeature that returns true handles the error and stops the
            // search. Only when none does is the default CefErrorHandler used, and only if a
            // browser exists.
            foreach (var feature in _activeFeatures.OfType<ILoadErrorFeature>())
                if (feature.LoadError(e, callback, errorPageKind))
                    return;
            
            if (_cefBrowser != null) {
                new CefErrorHandler().Handle(e, callback, errorPageKind);
            }
        }
        #endregion
        
        /// <summary>
        /// Triggered just as you start loading
        /// </summary>
        private void cefBrowser_LoadStarted(object sender, LoadStartEventArgs e) {
            // Only the log message depends on this null check. The code below reads e.Frame.Url
            // without checking.
            if (e != null && e.Frame != null) {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "entering cefBrowser_LoadStarted() - url: " + e.Frame.Url);
            }
            else {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "entering cefBrowser_LoadStarted() - no url given");
            }

            // Makes WPF evaluate CanExecute again, so back, forward and refresh buttons follow the
            // new navigation.
            CommandManager.InvalidateRequerySuggested();

            if (ConfigManager.Cfg.LoadingCircle) {
                // Local file: pages do not show the loading circle. Any other main-frame or
                // subframe load swaps the partner logo for the circle.
                if (!e.Frame.Url.StartsWith("file:")) {
                    try {
                        Application.Current.Resources["PartnerLogoVisibility"] = Visibility.Hidden;
                        Application.Current.Resources["LoadingCircleVisibility"] = Visibility.Visible;
                    } catch (Exception ex) {
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Info, ex);
                    }
                }
            }

            // The same homepage test as in cefBrowser_AddressChanged, repeated at load start so
            // the bar changes before the page finishes.
            if (ConfigManager.Cfg.AddressBarNonHomepageHiding) {
                try {
                    var homepageUri = new Uri(this._homepageAddress);
                    if (e.Frame.Url.Contains(homepageUri.AbsoluteUri)) {
                        Application.Current.Resources["AddressBarGridHeight"] = new GridLength(0);
                    } else {
                        Application.Current.Resources["AddressBarGridHeight"] = this._defaultAddressBarLength;
                        this._addressBoxText = this._cefBrowser.Browser.GetMainFrame().Url;
                    }
                } catch (Exception ex) {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Info, ex);
                }
            }

            // The zoom is applied again at load start as well as at load end, so the page does not
            // show at the default zoom while it loads.
            this._cefBrowser.Browser.GetHost().SetZoomLevel(this._zoom / 100.0 - 1.0);
        }

        /// <summary>
        /// Loads given url into the main frame
        /// </summary>
        private void CefLoadUrl(string url, bool resetZoom) {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, $"CefLoadUrl({url})");

            // Leaving PDF mode first lets the back command switch the display back to the browser
            // before the new URL loads.
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument) {
                try {
                    this.GoBackCommandExecute(string.Empty);

                    if (this._pdfViewer != null) {
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "CefLoadUrl() - PDF unloading");
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "CefLoadUrl() - PDF unloaded");
                    }
                } catch (Exception ex) {
                    LogHelper.Log.Error(this, ex);
                }
            }

            this.WhatIsDisplayed = DisplayedItem.CefBrowser;
            VirtualKeyboardManager.Instance.HideKeyboard();
            if (this._cefBrowser != null && this._cefBrowser.Browser != null) {
                try {
                    // Called with resetZoom true, this applies the current _zoom before loading,
                    // but only when the WinForms control is not being disposed and has not been
                    // disposed.
                    if (resetZoom) {
                        if (this._cefBrowser != null && this._cefBrowser.Browser != null &&
                            !this._cefBrowser.Disposing && !this._cefBrowser.IsDisposed)
                            this._cefBrowser.Browser.GetHost().SetZoomLevel(this._zoom / 100.0 - 1.0);
                    }

                    var request = CefRequest.Create();
                    if (request != null) {
                        var urlToBeLoaded = string.Empty;
                        try {
                            // A URL containing "index.html#/" with no ":/" or ":\" is treated as
                            // relative to the current page's folder. For example, with a current
                            // AbsolutePath of "/app/index.html", the input "index.html#/en"
                            // becomes "/app/index.html#/en". If the current URL cannot be parsed,
                            // the input is used unchanged.
                            if (url.Contains("index.html#/") && !url.Contains(":/") && !url.Contains(":\\")) {
                                try {
                                    var currentUri = new Uri(this._cefBrowser.Browser.GetMainFrame().Url);
                                    urlToBeLoaded = currentUri.AbsolutePath.Substring(0,
                                                        currentUri.AbsolutePath.LastIndexOf("/") + 1) + url;
                                } catch {
                                    // ignore, do it the old way
                                    urlToBeLoaded = url;
                                }
                            } else urlToBeLoaded = url;
                        } catch {
                            urlToBeLoaded = "http://" + url;
                        }

                        request.Url = urlToBeLoaded;

                        // Only request.Url is used. The main frame loads it through LoadUrl, not
                        // through LoadRequest.
                        this._cefBrowser.Browser.GetMainFrame().LoadUrl(request.Url);

                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "CefLoadUrl() - request loaded");
                    } else {
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Warn, "CefRequest is null!");
                    }
                } catch (Exception ex) {
                    LogHelper.Log.Error(this, ex);
                }
            }
        }

        /// <summary>
        /// The bus event reports a new loading state built with the default
        /// LoadingStateChangedEventArgs values.
        /// </summary>
        private void OnCefBeforeBrowserEvent(CefBeforeBrowserEvent cefBeforeBrowserEvent) {
            this.OnLoadingStateChanged(new LoadingStateChangedEventArgs());
        }

        #region Access manager
        /// <summary>
        /// Checks a URL and its referrer against the trust rules. about:blank and the custom scheme
        /// tested by IfUrlIsKiwiplatformScheme always pass. Any trust result other than Forbidden
        /// or NotAllowed allows the URL.
        /// </summary>
        internal bool CheckIfUrlIsAllowed(string url, string referrer) {
            // CEF should also filter requests (in RequestHandler), but some requests are not handled by CEF
            if (url.ToLower() == "about:blank") {
                return true;
            }

            if (IfUrlIsKiwiplatformScheme(url)) {
                return true;
            }

            var result = this._accessManager.CheckUrlTrust(url, referrer);
            if (result == AccessManager.UrlTrustResult.Forbidden || result == AccessManager.UrlTrustResult.NotAllowed) {
                LogHelper.Log?.Debug(this, $"Site '{url}' is not allowed. (Referrer: '{referrer}')");

                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false for relative or unparseable URLs. Otherwise it compares the parsed scheme
        /// with the expected name in lowercase.
        /// </summary>
        internal static bool IfUrlIsKiwiplatformScheme(string url) {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) {
                return false;
            }

            return uri.Scheme.ToLowerInvariant() == "kiwiplatform";
        }
        #endregion Access manager
        #region CommandManager

        /// <summary>
        /// Each command property below creates its RelayCommand on first access and caches it, so
        /// bindings always get the same instance paired with its Execute and CanExecute methods.
        /// </summary>
        private RelayCommand _closeCommand;
        public ICommand CloseCommand {
            get {
                return this._closeCommand ??
                       (this._closeCommand = new RelayCommand(this.CloseCommandExecute, this.CloseCommandCanExecute));
            }
        }

        private RelayCommand _findCommand;
        public ICommand FindCommand {
            get {
                return this._findCommand ??
                       (this._findCommand = new RelayCommand(this.FindCommandExecute, this.FindCommandCanExecute));
            }
        }

        private RelayCommand _findNextCommand;
        public ICommand FindNextCommand {
            get {
                return this._findNextCommand ??
                       (this._findNextCommand = new RelayCommand(this.FindNextCommandExecute,
                           this.FindNextCommandCanExecute));
            }
        }

        private RelayCommand _findPrevCommand;
        public ICommand FindPrevCommand {
            get {
                return this._findPrevCommand ??
                       (this._findPrevCommand = new RelayCommand(this.FindPrevCommandExecute,
                           this.FindPrevCommandCanExecute));
            }
        }

        private RelayCommand _goBackCommand;
        public ICommand GoBackCommand {
            get {
                return this._goBackCommand ??
                       (this._goBackCommand = new RelayCommand(this.GoBackCommandExecute,
                           this.GoBackCommandCanExecute));
            }
        }

        private RelayCommand _goForwardCommand;
        public ICommand GoForwardCommand {
            get {
                return this._goForwardCommand ??
                       (this._goForwardCommand = new RelayCommand(this.GoForwardCommandExecute,
                           this.GoForwardCommandCanExecute));
            }
        }

        private RelayCommand _goHomeCommand;
        public ICommand GoHomeCommand {
            get {
                return this._goHomeCommand ??
                       (this._goHomeCommand = new RelayCommand(this.GoHomeCommandExecute,
                           this.GoHomeCommandCanExecute));
            }
        }

        private RelayCommand _keyboardCommand;
        public ICommand KeyboardCommand {
            get {
                return this._keyboardCommand ??
                       (this._keyboardCommand = new RelayCommand(this.KeyboardCommandExecute,
                           this.KeyboardCommandCanExecute));
            }
        }

        private RelayCommand _keyDownCommand;
        public ICommand KeyDownCommand {
            get {
                return this._keyDownCommand ??
                       (this._keyDownCommand = new RelayCommand(this.KeyDownCommandExecute,
                           this.KeyDownCommandCanExecute));
            }
        }

        private RelayCommand _keyLeftCommand;
        public ICommand KeyLeftCommand {
            get {
                return this._keyLeftCommand ??
                       (this._keyLeftCommand = new RelayCommand(this.KeyLeftCommandExecute,
                           this.KeyLeftCommandCanExecute));
            }
        }

        private RelayCommand _keyRightCommand;
        public ICommand KeyRightCommand {
            get {
                return this._keyRightCommand ??
                       (this._keyRightCommand = new RelayCommand(this.KeyRightCommandExecute,
                           this.KeyRightCommandCanExecute));
            }
        }

        private RelayCommand _keyUpCommand;
        public ICommand KeyUpCommand {
            get {
                return this._keyUpCommand ??
                       (this._keyUpCommand = new RelayCommand(this.KeyUpCommandExecute, this.KeyUpCommandCanExecute));
            }
        }

        private RelayCommand _lorvalorLogoClickCommand;
        public ICommand LorvalorLogoClickCommand {
            get {
                return this._lorvalorLogoClickCommand ??
                       (this._lorvalorLogoClickCommand = new RelayCommand(this.LorvalorLogoClickCommandExecute,
                           this.LorvalorLogoClickCommandCanExecute));
            }
        }

        private RelayCommand _minimizeCommand;
        public ICommand MinimizeCommand {
            get {
                return this._minimizeCommand ??
                       (this._minimizeCommand = new RelayCommand(this.MinimizeCommandExecute,
                           this.MinimizeCommandCanExecute));
            }
        }

        private RelayCommand _openAddressCommand;
        public ICommand OpenAddressCommand {
            get {
                return this._openAddressCommand ??
                       (this._openAddressCommand = new RelayCommand(this.OpenAddressCommandExecute,
                           this.OpenAddressCommandCanExecute));
            }
        }

        private RelayCommand _openAddressInNewTabCommand;
        public ICommand OpenAddressInNewTabCommand {
            get {
                return this._openAddressInNewTabCommand ??
                       (this._openAddressInNewTabCommand = new RelayCommand(this.OpenAddressInNewTabCommandExecute,
                           this.OpenAddressInNewTabCommandCanExecute));
            }
        }

        private RelayCommand _partnerLogoClickCommand;
        public RelayCommand PartnerLogoClickCommand {
            get {
                return this._partnerLogoClickCommand ??
                       (this._partnerLogoClickCommand = new RelayCommand(this.PartnerLogoClickCommandExecute,
                           this.PartnerLogoClickCommandCanExecute));
            }
        }

        private RelayCommand _refreshCommand;
        public ICommand RefreshCommand {
            get {
                return this._refreshCommand ??
                       (this._refreshCommand = new RelayCommand(this.RefreshCommandExecute,
                           this.RefreshCommandCanExecute));
            }
        }

        private RelayCommand _screensaverCommand;
        public ICommand ScreensaverCommand {
            get {
                return this._screensaverCommand ??
                       (this._screensaverCommand = new RelayCommand(this.ScreensaverCommandExecute,
                           this.ScreensaverCommandCanExecute));
            }
        }

        private RelayCommand _selectLanguageCommand;
        public ICommand SelectLanguageCommand {
            get {
                return this._selectLanguageCommand ??
                       (this._selectLanguageCommand = new RelayCommand(this.SelectLanguageCommandExecute,
                           this.SelectLanguageCommandCanExecute));
            }
        }

        private RelayCommand _zoomInCommand;
        public ICommand ZoomInCommand {
            get {
                return this._zoomInCommand ??
                       (this._zoomInCommand = new RelayCommand(this.ZoomInCommandExecute,
                           this.ZoomInCommandCanExecute));
            }
        }

        private RelayCommand _zoomOutCommand;
        public ICommand ZoomOutCommand {
            get {
                return this._zoomOutCommand ??
                       (this._zoomOutCommand = new RelayCommand(this.ZoomOutCommandExecute,
                           this.ZoomOutCommandCanExecute));
            }
        }

        public bool CloseCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// Find is offered only while a PDF is shown.
        /// </summary>
        public bool FindCommandCanExecute(object parameter) {
            return this.WhatIsDisplayed == DisplayedItem.PdfDocument;
        }

        /// <summary>
        /// Toggles the find bar. If it is open, StopFinding clears the text and hides it. Otherwise
        /// the bar is shown and the keyboard is focused on the box with its text selected, so
        /// typing replaces the previous search.
        /// </summary>
        public void FindCommandExecute(object parameter) {
            if (this.FindItemsVisible) {
                this.StopFinding();
            } else {
                this.FindItemsVisible = true;
                Keyboard.Focus(this._findBox);
                this._findBox.SelectAll();
            }
        }

        public bool FindNextCommandCanExecute(object parameter) {
            // Also needs a non-empty search text. This reads _findBox.Text directly, so the
            // template must provide PART_FindBox.
            return this.WhatIsDisplayed == DisplayedItem.PdfDocument && !this._findBox.Text.Equals(string.Empty);
        }

        /// <summary>
        /// Marks the search as running, which makes FindPosition return text, and selects the box
        /// text again.
        /// </summary>
        public void FindNextCommandExecute(object parameter) {
            this.StartFinding();
            this._findBox.SelectAll();
        }

        public bool FindPrevCommandCanExecute(object parameter) {
            return this.WhatIsDisplayed == DisplayedItem.PdfDocument && !this._findBox.Text.Equals(string.Empty);
        }

        /// <summary>
        /// Makes the same calls as FindNextCommandExecute.
        /// </summary>
        public void FindPrevCommandExecute(object parameter) {
            this.StartFinding();
            this._findBox.SelectAll();
        }

        /// <summary>
        ///     Dostane se zpet na hlavni stranku s browserem
        /// </summary>
        public bool GoBackCommandCanExecute(object parameter) {
            // In PDF mode, going back always means closing the document and returning to the
            // browser, so it is always allowed.
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument)
                return true;

            // Back is disabled while an overlay is shown.
            if (this.WhatIsDisplayed == DisplayedItem.OkDialog ||
                this.WhatIsDisplayed == DisplayedItem.Progress)
                return false;

            // In browser mode, both the history manager and CEF must report that they can go back.
            return this._historyManager != null && this._historyManager.CanGoBack && this._cefBrowser != null
                   && this._cefBrowser.Browser != null && this._cefBrowser.Browser.CanGoBack
                   && (this.WhatIsDisplayed == DisplayedItem.CefBrowser
                       || this.WhatIsDisplayed == DisplayedItem.PdfDocument);
        }

        public void GoBackCommandExecute(object parameter) {
            if (!this.GoBackCommandCanExecute(parameter)) return;
            try {
                // From a PDF, only the display mode switches back to the browser. The browser's
                // history does not move.
                if (this.WhatIsDisplayed == DisplayedItem.PdfDocument) {
                    this.WhatIsDisplayed = DisplayedItem.CefBrowser;
                } else {
                    if (this._cefBrowser != null && this._cefBrowser.Browser != null) {
                        // navigate back within history
                        if (this._historyManager != null)
                            this._historyManager.OnNavigateBack();

                        if (this._cefBrowser.Browser.CanGoBack) {
                            this.WhatIsDisplayed = DisplayedItem.CefBrowser;
                            // The flag must be set before GoBack, so the resulting address change
                            // can detect an about:blank landing and step back again.
                            this._goingBack = true;
                            this._cefBrowser.Browser.GoBack();
                        }
                    }
                }
            } catch (Exception ex) {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Warn, ex);
            }
        }

        /// <summary>
        /// Forward is blocked only by overlays. It needs both the history manager and CEF to allow
        /// it.
        /// </summary>
        public bool GoForwardCommandCanExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.OkDialog || this.WhatIsDisplayed == DisplayedItem.Progress)
                return false;

            return this._historyManager != null && this._historyManager.CanGoForward && this._cefBrowser != null
                   && this._cefBrowser.Browser != null
                   && this._cefBrowser.Browser.CanGoForward;
        }

        public void GoForwardCommandExecute(object parameter) {
            if (!this.GoForwardCommandCanExecute(parameter)) return;
            if (this._cefBrowser != null && this._cefBrowser.Browser != null) {
                if (this._historyManager != null)
                    this._historyManager.OnNavigateNext();

                this._cefBrowser.Browser.GoForward();
            }
        }

        /// <summary>
        /// Can Go home?
        /// </summary>
        public bool GoHomeCommandCanExecute(object parameter) {
            return this.WhatIsDisplayed == DisplayedItem.CefBrowser ||
                   this.WhatIsDisplayed == DisplayedItem.PdfDocument;
        }

        /// <summary>
        /// Goes back to homepage
        /// </summary>
        public void GoHomeCommandExecute(object parameter) {
            // Hides the keyboard, clears the history, leaves PDF mode and then loads the homepage,
            // adding a string parameter when one is given. The zoom is reset to the default and
            // applied right after the load starts.
            try {
                // Hide virtual keyboard
                VirtualKeyboardManager.Instance.HideKeyboard();

                // History is cleared before navigating, so Back is disabled on the homepage.
                this._historyManager?.Reset();

                if (this.WhatIsDisplayed == DisplayedItem.PdfDocument)
                    this.GoBackCommandExecute(string.Empty);

                this.WhatIsDisplayed = DisplayedItem.CefBrowser;

                if (this._cefBrowser?.Browser == null)
                    return;

                this._zoom = this._browserSettings.DefaultZoom;
                try {
                    if (this._homepageAddress != null) {
                        var address = this._homepageAddress;
                        // A string parameter is added to the address as is. For example "#/de"
                        // turns "…/index.html" into "…/index.html#/de". A null or non-string
                        // parameter loads the plain homepage.
                        var param = parameter as string;
                        if (param != null)
                            address += param;

                        this._cefBrowser.Browser.GetMainFrame().LoadUrl(address);
                        this._cefBrowser.Browser.GetHost().SetZoomLevel(this._zoom / 100.0 - 1.0);
                    } else {
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Info, "Homepage neni nastavena!");
                    }
                } catch (Exception ex) {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, ex, "GoHomeCommandExecute error");
                }
            } catch (Exception ex) {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Warn, ex);
            }
        }

        /// <summary>
        /// The keyboard button is enabled only on configured touch screens.
        /// </summary>
        public bool KeyboardCommandCanExecute(object parameter) {
            return ConfigManager.Cfg.IsTouchScreen;
        }

        public void KeyboardCommandExecute(object parameter) {
            if (VirtualKeyboardManager.Instance.VirtualKeyboardEnabled) {
                VirtualKeyboardManager.Instance.HideKeyboard();
            } else {
                VirtualKeyboardManager.Instance.ShowKeyboard(this._keyboardSettings);
            }
        }

        public bool KeyDownCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// In PDF mode the viewer handles the key itself. In browser mode the browser is given
        /// focus and then a synthetic Tab press and release is sent, which moves page focus
        /// forward.
        /// </summary>
        public void KeyDownCommandExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument && this._pdfViewer != null)
                this._pdfViewer.SendKeyDown();

            if (this.WhatIsDisplayed == DisplayedItem.CefBrowser && this._cefBrowser != null &&
                this._cefBrowser.Browser != null) {
                // Dispatcher.Invoke runs the block synchronously on the UI thread, which the focus
                // calls and the synthetic input need.
                this.Dispatcher.Invoke(new Action(() => {
                    try {
                        this._cefBrowser.Focus();
                        this._cefBrowser.Browser.GetHost().SetFocus(true);

                        NativeMethods.keybd_event((byte) KeyInterop.VirtualKeyFromKey(Key.Tab), 0,
                            (uint) NativeMethodsEnums.KeyboardEventFlag.Scancode, 0);
                        NativeMethods.keybd_event((byte) KeyInterop.VirtualKeyFromKey(Key.Tab), 0,
                            (uint) (NativeMethodsEnums.KeyboardEventFlag.Scancode |
                                    NativeMethodsEnums.KeyboardEventFlag.KeyUp), 0);

                        Console.WriteLine("key down sent");
                    } catch (Exception ex) {
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, ex);
                    }
                }));
            }
        }

        public bool KeyLeftCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// Focuses the browser and then, after a 100 ms one-shot timer, sends Backspace. The delay
        /// gives CEF time to take focus first. The timer fires on a thread-pool thread, so the send
        /// is dispatched back to the UI thread.
        /// </summary>
        public void KeyLeftCommandExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.CefBrowser) {
                this.Dispatcher.Invoke(new Action(() => {
                    try {
                        this._cefBrowser.Focus();
                        this._cefBrowser.Browser.GetHost().SetFocus(true);

                        var waitTimer = new Timer(100) {
                            AutoReset = false
                        };

                        waitTimer.Elapsed += new ElapsedEventHandler((s, e) => {
                            this.Dispatcher.Invoke(new Action(() => {
                                Common.KeySender.SendWaitFlushSafe(IntPtr.Zero, new[] { "{BACKSPACE}" });
                                Console.WriteLine("key left sent");
                                waitTimer.Stop();
                            }));
                        });

                        waitTimer.Start();
                    } catch (Exception ex) {
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, ex);
                    }
                }));
            }
        }

        public bool KeyRightCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// Focuses the browser and sends a synthetic Enter press and release.
        /// </summary>
        public void KeyRightCommandExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.CefBrowser)
                this.Dispatcher.Invoke(new Action(() => {
                    try {
                        this._cefBrowser.Focus();
                        this._cefBrowser.Browser.GetHost().SetFocus(true);

                        NativeMethods.keybd_event((byte) KeyInterop.VirtualKeyFromKey(Key.Enter), 0,
                            (uint) NativeMethodsEnums.KeyboardEventFlag.Scancode, 0);
                        NativeMethods.keybd_event((byte) KeyInterop.VirtualKeyFromKey(Key.Enter), 0,
                            (uint) (NativeMethodsEnums.KeyboardEventFlag.Scancode |
                                    NativeMethodsEnums.KeyboardEventFlag.KeyUp), 0);

                        Console.WriteLine("key down sent");
                    } catch (Exception ex) {
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, ex);
                    }
                }));
        }

        public bool KeyUpCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// PDF mode passes the key to the viewer. Browser mode sends Shift+Tab. Shift is pressed
        /// before Tab and released after it, so the system sees Shift held during Tab.
        /// </summary>
        public void KeyUpCommandExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument && this._pdfViewer != null)
                this._pdfViewer.SendKeyUp();

            if (this.WhatIsDisplayed == DisplayedItem.CefBrowser)
                this.Dispatcher.Invoke(new Action(() => {
                    try {
                        this._cefBrowser.Focus();
                        this._cefBrowser.Browser.GetHost().SetFocus(true);

                        NativeMethods.keybd_event((byte) KeyInterop.VirtualKeyFromKey(Key.LeftShift), 0,
                            (uint) NativeMethodsEnums.KeyboardEventFlag.Scancode, 0);
                        NativeMethods.keybd_event((byte) KeyInterop.VirtualKeyFromKey(Key.Tab), 0,
                            (uint) NativeMethodsEnums.KeyboardEventFlag.Scancode, 0);
                        NativeMethods.keybd_event((byte) KeyInterop.VirtualKeyFromKey(Key.Tab), 0,
                            (uint) (NativeMethodsEnums.KeyboardEventFlag.Scancode |
                                    NativeMethodsEnums.KeyboardEventFlag.KeyUp), 0);
                        NativeMethods.keybd_event((byte) KeyInterop.VirtualKeyFromKey(Key.LeftShift), 0,
                            (uint) (NativeMethodsEnums.KeyboardEventFlag.Scancode |
                                    NativeMethodsEnums.KeyboardEventFlag.KeyUp), 0);

                        Console.WriteLine("key up sent");
                    } catch (Exception ex) {
                        LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, ex);
                    }
                }));
        }

        public bool LorvalorLogoClickCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// Opens the configured logo URL. An empty setting, or an exception thrown by CefLoadUrl,
        /// falls back to the homepage.
        /// </summary>
        public void LorvalorLogoClickCommandExecute(object parameter) {
            if (ConfigManager.Cfg.LorvalorLogoUrl != string.Empty) {
                try {
                    this.CefLoadUrl(ConfigManager.Cfg.LorvalorLogoUrl);
                } catch {
                    this.GoHomeCommandExecute(string.Empty);
                }
            } else {
                this.GoHomeCommandExecute(string.Empty);
            }
        }

        /// <summary>
        /// Puts the minimize button caption back to its non-mini state and clears _miniMode. It
        /// does nothing when not in mini mode.
        /// </summary>
        public void MinimizeReset() {
            if (!this._miniMode)
                return;

            Application.Current.Resources["MinimizeButtonContent"] = "Snížit";

            // Control panel version 2 shows the caption in upper case.
            if (ConfigManager.Cfg.ControlPanelVersion == 2)
                Application.Current.Resources["MinimizeButtonContent"] = Application.Current.Resources["MinimizeButtonContent"].ToString().ToUpper();

            this._miniMode = false;
        }

        /// <summary>
        /// Enabled when the ScreensaverButtonContent resource is empty or missing, or when the
        /// display is not in PDF mode.
        /// </summary>
        public bool MinimizeCommandCanExecute(object parameter) {
            return string.IsNullOrEmpty(Application.Current.Resources["ScreensaverButtonContent"] as string)
                   || this.WhatIsDisplayed != DisplayedItem.PdfDocument;
        }

        /// <summary>
        /// Toggles _miniMode and the caption resource between its two values. It stops early
        /// without toggling when PART_CefBrowser is not in the template, and it also refreshes
        /// _cefBrowserHost from the template.
        /// </summary>
        public void MinimizeCommandExecute(object parameter) {
            this._cefBrowserHost = this.GetTemplateChild("PART_CefBrowser") as SandwichPlaceholder;

            if (this._cefBrowserHost == null)
                return;

            if (!this._miniMode) {
                Application.Current.Resources["MinimizeButtonContent"] = "Zvýšit";

                if (ConfigManager.Cfg.ControlPanelVersion == 2)
                    Application.Current.Resources["MinimizeButtonContent"] =
                        Application.Current.Resources["MinimizeButtonContent"].ToString().ToUpper();

                this._miniMode = true;
            } else {
                Application.Current.Resources["MinimizeButtonContent"] = "Snížit";

                if (ConfigManager.Cfg.ControlPanelVersion == 2)
                    Application.Current.Resources["MinimizeButtonContent"] =
                        Application.Current.Resources["MinimizeButtonContent"].ToString().ToUpper();

                this._miniMode = false;
            }
        }
        
        public bool OpenAddressCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// An empty parameter opens about:blank. A non-empty parameter goes through CefLoadUrl,
        /// which can rewrite it.
        /// </summary>
        public void OpenAddressCommandExecute(object parameter) {
            this.WhatIsDisplayed = DisplayedItem.CefBrowser;
            var url = parameter.ToString();

            if (url.Equals(string.Empty)) {
                url = "about:blank";
            }
            this.CefLoadUrl(url);
        }

        public bool PartnerLogoClickCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// Same fallback as the Lorvalor logo, using the partner logo URL.
        /// </summary>
        public void PartnerLogoClickCommandExecute(object parameter) {
            if (ConfigManager.Cfg.PartnerLogoUrl != string.Empty) {
                try {
                    this.CefLoadUrl(ConfigManager.Cfg.PartnerLogoUrl);
                } catch {
                    this.GoHomeCommandExecute(string.Empty);
                }
            } else {
                this.GoHomeCommandExecute(string.Empty);
            }
        }

        public bool RefreshCommandCanExecute(object parameter) {
            return this._cefBrowser != null && this._cefBrowser.Browser != null &&
                   this.WhatIsDisplayed == DisplayedItem.CefBrowser;
        }

        /// <summary>
        /// Reloads the page and applies the stored zoom again straight away. It only runs in
        /// browser mode with a live browser.
        /// </summary>
        public void RefreshCommandExecute(object parameter) {
            if (this.WhatIsDisplayed != DisplayedItem.CefBrowser)
                return;
            if (this._cefBrowser == null || this._cefBrowser.Browser == null) return;
            this._cefBrowser.Browser.Reload();
            this._cefBrowser.Browser.GetHost().SetZoomLevel(this._zoom / 100.0 - 1.0);
        }

        public bool ScreensaverCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// Sends a ScreensaverEvent on the event bus. The control does nothing further itself.
        /// </summary>
        public void ScreensaverCommandExecute(object parameter) {
            // Simulate a screensaver event
            EventBus.Instance.SendEvent("Kiosk", "Kiosk", "1.0.0.0.",
                new ScreensaverEvent("Kiosk", "AweBrowser"));
        }

        public bool SelectLanguageCommandCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// Ignores any parameter that is not a CultureInfo. Both CultureId and CultureName are set
        /// to the culture name. A specific culture goes home with a route suffix, for example
        /// "cs-CZ" gives "#/cs". The invariant culture goes to the plain homepage.
        /// </summary>
        public void SelectLanguageCommandExecute(object parameter) {
            if (!(parameter is CultureInfo)) return;

            var culture = (CultureInfo) parameter;
            Helper.Instance.CurrentLanguage = new Language {CultureId = culture.Name, CultureName = culture.Name};
            if (!Equals(culture, CultureInfo.InvariantCulture))
                this.GoHomeCommandExecute("#/" + culture.TwoLetterISOLanguageName.ToLowerInvariant());
            else this.GoHomeCommandExecute(null);
            this.OnPropertyChanged("CurrentLanguage");
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads: PDF mode, or browser mode with homepage
        /// zoom enabled. In any other case zoom is refused only when the current URL starts with
        /// the homepage's absolute URI. A parse failure allows it.
        /// </summary>
        public bool ZoomInCommandCanExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument ||
                this.WhatIsDisplayed == DisplayedItem.CefBrowser && ConfigManager.Cfg.HomepageZoomEnabled)
                return true;

            try {
                if (this._cefBrowser?.Browser?.GetMainFrame()?.Url != null && this._homepageAddress != null) {
                    if (this._cefBrowser?.Browser != null &&
                        new Uri(this._cefBrowser.Browser.GetMainFrame().Url).AbsoluteUri.StartsWith(
                            new Uri(this._homepageAddress).AbsoluteUri))
                        return false;
                }
            } catch {
                return true;
            }
            return true;
        }

        /// <summary>
        /// In PDF mode the viewer zooms and the method returns at the next check. In browser mode
        /// the step is 25 with a ceiling of 300, so from 100 the steps go 125 up to 300, and the
        /// next step (325) is refused.
        /// </summary>
        public void ZoomInCommandExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument && this._pdfViewer != null)
                this._pdfViewer.ZoomIn();

            if (this.WhatIsDisplayed != DisplayedItem.CefBrowser) return;
            if (this._zoom + 25 > 300) return; //300%
            this._zoom += 25;
            this._cefBrowser?.Browser?.GetHost()?.SetZoomLevel(this._zoom / 100.0 - 1.0);
        }

        /// <summary>
        /// Same rule as ZoomInCommandCanExecute. Here a null homepage address makes new Uri throw,
        /// and the catch then returns true.
        /// </summary>
        public bool ZoomOutCommandCanExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument ||
                this.WhatIsDisplayed == DisplayedItem.CefBrowser && ConfigManager.Cfg.HomepageZoomEnabled)
                return true;

            try {
                if (this._cefBrowser?.Browser?.GetMainFrame()?.Url != null &&
                    new Uri(this._cefBrowser.Browser.GetMainFrame().Url).AbsoluteUri.StartsWith(
                        new Uri(this._homepageAddress).AbsoluteUri))
                    return false;
            } catch {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Step 25 with a floor of 10. From 100 the steps go 75, 50, 25, and 25 is the last because
        /// 25 - 25 = 0 is below 10. From a default of 110 the steps go down to 10.
        /// </summary>
        public void ZoomOutCommandExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument && this._pdfViewer != null)
                this._pdfViewer.ZoomOut();

            if (this.WhatIsDisplayed != DisplayedItem.CefBrowser) return;
            if (this._zoom - 25 < 10) return; //10%
            this._zoom -= 25;
            this._cefBrowser?.Browser?.GetHost()?.SetZoomLevel(this._zoom / 100.0 - 1.0);
        }

        #endregion CommandManager

        #region IKioskBrowserCommands Members

        /// <summary>
        /// A change of language raises a change notification for every public property, so all
        /// localized bindings update.
        /// </summary>
        protected virtual void LanguageChanged(object sender, EventArgs e) {
            this.Refresh();
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            this.OnPropertyChanged(propertyName, true);
        }

        /// <summary>
        /// In DEBUG builds the name is checked against the object's properties first. The handler
        /// is copied to a local, so a subscriber removed at the same moment cannot make the null
        /// check and the call disagree.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName, bool verifyPropertyName) {
            if (verifyPropertyName) {
                this.VerifyPropertyName(propertyName);
            }

            var handler = this.PropertyChanged;
            if (handler != null) {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Switches to the progress overlay and binds it to the controller. When a completed or
        /// cancelled target is given, a handler switches the display once IsCompleted or
        /// Cancel.IsCancelled becomes true. A null target leaves the overlay up until something
        /// else changes the mode.
        /// </summary>
        internal void ShowProgressOverlay(ProgressControllerBase controller, DisplayedItem? whatToShowWhenCompleted,
            DisplayedItem? whatToShowWhenCancelled) {
            this.WhatIsDisplayed = DisplayedItem.Progress;

            this.ProgressDataContext = controller;

            if (whatToShowWhenCompleted != null) {
                controller.PropertyChanged += (s, e) => {
                    if (e.PropertyName == "IsCompleted" && controller.IsCompleted) {
                        this.WhatIsDisplayed = (DisplayedItem) whatToShowWhenCompleted;
                    }
                };
            }

            if (whatToShowWhenCancelled != null) {
                controller.Cancel.PropertyChanged += (s, e) => {
                    if (e.PropertyName == "IsCancelled" && controller.Cancel.IsCancelled) {
                        this.WhatIsDisplayed = (DisplayedItem) whatToShowWhenCancelled;
                    }
                };
            }
        }

        /// <summary>
        /// Switches to the OK-dialog overlay. When a target is given, the display moves to it once
        /// the OK command's Agreed becomes true.
        /// </summary>
        internal void ShowOkDialogOverlay(OkDialogControllerBase controller, DisplayedItem? whatToShowWhenOk) {
            this.WhatIsDisplayed = DisplayedItem.OkDialog;

            this.OkDialogDataContext = controller;

            if (whatToShowWhenOk != null) {
                controller.OkCommand.PropertyChanged += (s, e) => {
                    if (e.PropertyName == "Agreed" && controller.OkCommand.Agreed) {
                        this.WhatIsDisplayed = (DisplayedItem) whatToShowWhenOk;
                    }
                };
            }
        }

        #endregion CommandsCommon

        /// <summary>
        /// Reports the state twice: once to local LoadingStateChanged subscribers and once on the
        /// event bus as KioskLoadingStateChanged.
        /// </summary>
        protected virtual void OnLoadingStateChanged(LoadingStateChangedEventArgs e) {
            this.LoadingStateChanged?.Invoke(this, e);
            EventBus.Instance.SendEvent(new KioskLoadingStateChanged(e.IsInProgress, e.IsIndeterminate, e.Progress));
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        /// <summary>
        /// On the UI dispatcher, this disposes any previous viewer, builds the configured one and
        /// places it in PART_PdfViewer, then switches to PDF mode before loading. Closing the
        /// document returns to the browser. Any failure is logged and also returns to the browser.
        /// </summary>
        public void LoadAndDisplayPdf(IDocumentDownload downloadItem) {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "LoadAndDisplayPdf()");

            this.Dispatcher.CheckedInvoke(() => {
                try {
                    (this._pdfViewer as IDisposable)?.Dispose();
                    // PdfViewerType.Jalnotec selects PdfViewerJalnotec. Every other setting uses
                    // ModernPdfViewer.
                    if (ConfigManager.Cfg.PdfViewer == PdfViewerType.Jalnotec)
                        this._pdfViewer = new PdfViewerJalnotec();
                    else
                        this._pdfViewer = new Lorvalor.Client.DraraVex.Controls.PdfViewer.ModernPdfViewer(this._controller);
                    this._pdfViewer.KeyboardSettings = _keyboardSettings;
                    var host = this.GetTemplateChild("PART_PdfViewer") as ContentControl;
                    host.Content = this._pdfViewer;

                    // The mode is switched before Load, so the viewer is visible while the
                    // document loads.
                    this.WhatIsDisplayed = DisplayedItem.PdfDocument;

                    this._pdfViewer.Load(downloadItem, () => {
                        // On pdf file closed
                        this.WhatIsDisplayed = DisplayedItem.CefBrowser;
                    });

                    VirtualKeyboardManager.Instance.HideKeyboard();
                } catch (Exception ex) {
                    LogHelper.Error(ex, "Load PDF failed.");
                    this.WhatIsDisplayed = DisplayedItem.CefBrowser;
                }
            });
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "LoadAndDisplayPdf() - exit");
        }

        public void PreparePdf(DownloadItemMetadata downloadItem) {
            this.LoadAndDisplayPdf(downloadItem);
        }

        private int _findCurrentMatch;
        public int FindCurrentMatch {
            get => this._findCurrentMatch;
            set {
                this._findCurrentMatch = value;
                this.OnPropertyChanged("FindCurrentMatch");
                this.OnPropertyChanged("FindPosition");
            }
        }

        private bool _findItemsVisible;
        public bool FindItemsVisible {
            get => this._findItemsVisible;
            set {
                this._findItemsVisible = value;
                this.OnPropertyChanged("FindItemsVisible");
            }
        }

        private int _findNumberOfMatches;
        public int FindNumberOfMatches {
            get => this._findNumberOfMatches;
            set {
                this._findNumberOfMatches = value;
                this.OnPropertyChanged("FindNumberOfMatches");
                this.OnPropertyChanged("FindPosition");
            }
        }

        /// <summary>
        /// Empty unless a search is running. A current match of 0 or 1 shows as 1, so 0 current
        /// with 5 matches reads "1 / 5".
        /// </summary>
        public string FindPosition {
            get {
                if (!this._findIsRunning) return string.Empty;
                var position = this.FindCurrentMatch <= 1 ? 1 : this.FindCurrentMatch;
                return $"{position} / {this.FindNumberOfMatches}";
            }
        }

        /// <summary>
        /// Enter in the find box starts the search and selects the text, so the next entry replaces
        /// it.
        /// </summary>
        private void FindBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                this.StartFinding();
                this._findBox.SelectAll();
            }
        }

        /// <summary>
        /// Editing the search text resets the match counters but keeps the find bar open.
        /// </summary>
        private void FindBox_TextChanged(object sender, TextChangedEventArgs e) {
            this.StopFinding(false);
        }

        private void StartFinding() {
            if (!this._findBox.Text.Equals(string.Empty))
                this._findIsRunning = true;
        }

        /// <summary>
        /// Resets the counters only if a search was running. With hideControls set it also clears
        /// the box, which fires TextChanged and calls this method again with false. That second
        /// call changes nothing, because the flag is already cleared.
        /// </summary>
        private void StopFinding(bool hideControls = true) {
            if (this._findIsRunning) {
                this._findIsRunning = false;
                this.FindCurrentMatch = 0;
                this.FindNumberOfMatches = 0;
            }

            if (hideControls) {
                if (this._findBox != null) this._findBox.Text = string.Empty;
                this.FindItemsVisible = false;
            }
        }

        public bool AddressBoxEnabled => ConfigManager.Cfg.BrowserAddressEnabled;

        private Visibility _addressBoxVisibility;
        public Visibility AddressBoxVisibility {
            get => this._addressBoxVisibility;
            set {
                // Raises a notification only when the value actually changes.
                if (this._addressBoxVisibility == value) return;
                this._addressBoxVisibility = value;
                this.OnPropertyChanged("AddressBoxVisibility");
            }
        }

        public Visibility BrowseStopButtonVisibility {
            get => this._browseStopButtonVisibility;
            set {
                this._browseStopButtonVisibility = value;
                this.OnPropertyChanged("BrowseStopButtonVisibility");
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the browser host keeps its layout size while
        /// another surface is shown.
        /// </summary>
        public Visibility CefBrowserVisibility
            => this.WhatIsDisplayed == DisplayedItem.CefBrowser ? Visibility.Visible : Visibility.Hidden;

        public Visibility KeyboardButtonVisibility
        {
            get
            {
                if (ConfigManager.Cfg.IsTouchScreen)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The partner logo shows only when tabs are not allowed.
        /// </summary>
        public Visibility LogoPartnerVisibility {
            get {
                if (!ConfigManager.Cfg.TabsAllowed) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hidden for the document area but Collapsed for the page controls below, so the controls
        /// give up their space when no PDF is shown.
        /// </summary>
        public Visibility PdfDocumentVisibility
            => this.WhatIsDisplayed == DisplayedItem.PdfDocument ? Visibility.Visible : Visibility.Hidden;

        public Visibility PdfPageControlVisibility
            => this.WhatIsDisplayed == DisplayedItem.PdfDocument ? Visibility.Visible : Visibility.Collapsed;
        
        public bool PdfPageControlVisible => this.WhatIsDisplayed == DisplayedItem.PdfDocument;

        public Visibility ProgressIndicatorVisibility {
            get => this._progressIndicatorVisibility;
            set {
                this._progressIndicatorVisibility = value;
                this.OnPropertyChanged("ProgressIndicatorVisibility");
            }
        }

        private Visibility _refreshButtonVisibility;
        public Visibility RefreshButtonVisibility {
            get => this._refreshButtonVisibility;
            set {
                this._refreshButtonVisibility = value;
                this.OnPropertyChanged("RefreshButtonVisibility");
            }
        }

        /// <summary>
        /// Current mode of the Kiosk browser (PDF, Cef)
        /// </summary>
        internal enum DisplayedItem {
            PdfDocument = 0,
            CefBrowser = 1,

            Progress = 2,
            OkDialog = 3
        }

        /// <summary>
        /// The single source of truth for the visible surface. Setting the current value again does
        /// nothing. Leaving browser mode closes any open CEF popups. Each computed visibility
        /// property and Preview depend on this value, so all of them are notified here.
        /// </summary>
        private DisplayedItem WhatIsDisplayed {
            get => this._whatIsDisplayed;
            set {
                if (this._whatIsDisplayed == value) return;
                if (this._whatIsDisplayed == DisplayedItem.CefBrowser)
                    this._cefBrowser?.ClosePopups();
                this._whatIsDisplayed = value;
                this.OnPropertyChanged("PdfDocumentVisibility");
                this.OnPropertyChanged("Preview");
                this.OnPropertyChanged("PdfPageControlVisible");
                this.OnPropertyChanged("CefBrowserVisibility");
                this.OnPropertyChanged("ProgressVisibility");
                this.OnPropertyChanged("OkDialogVisibility");
            }
        }

        private object _progressDataContext;

        public object ProgressDataContext {
            get => this._progressDataContext;
            set {
                // Equality guard, so assigning the same controller again raises no notification.
                if (Equals(this._progressDataContext, value)) return;
                this._progressDataContext = value;
                this.OnPropertyChanged("ProgressDataContext");
            }
        }

        public Visibility ProgressVisibility
            => this.WhatIsDisplayed == DisplayedItem.Progress ? Visibility.Visible : Visibility.Collapsed;

        private object _okDialogDataContext;

        public object OkDialogDataContext {
            get => this._okDialogDataContext;
            set {
                // Same equality guard as ProgressDataContext.
                if (Equals(this._okDialogDataContext, value)) return;
                this._okDialogDataContext = value;
                this.OnPropertyChanged("OkDialogDataContext");
            }
        }

        public Visibility OkDialogVisibility
            => this.WhatIsDisplayed == DisplayedItem.OkDialog ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Raises a notification for "TabCloseButtonVisibility" only.
        /// </summary>
        internal void RefreshCloseButton() => this.OnPropertyChanged("TabCloseButtonVisibility");

        /// <summary>
        /// Raises the same "TabCloseButtonVisibility" notification as RefreshCloseButton.
        /// </summary>
        internal void RefreshTabCloseButtonVisibility() => this.OnPropertyChanged("TabCloseButtonVisibility");
    }
}
