// Stand-in for the Chromium Embedded Framework binding (CefGlue WinForms control); CEF is a renderer: nothing is drawn.
namespace Xilium.CefGlue.WindowsForms {
    using System;
    using System.Windows.Forms;

    public class CefWebBrowser : Control {
        public string StartUrl { get; set; }

        public CefBrowser Browser { get; private set; }

        /// <summary>
        /// Nothing in this stub raises BeforePopup, so handlers never run and Handled is never
        /// read; the CefGlue control raises it whenever a page asks to open a popup.
        /// </summary>
        public event EventHandler<BeforePopupEventArgs> BeforePopup;

        public event EventHandler<LoadStartEventArgs> LoadStarted;

        public event EventHandler<LoadEndEventArgs> LoadEnd;

        public event EventHandler<AddressChangedEventArgs> AddressChanged;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        protected virtual CefWebClient CreateWebClient() => new CefWebClient(this);

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            if (Browser != null) return;
            var browser = new CefBrowser(this, CreateWebClient());
            browser.Created();
            if (!string.IsNullOrEmpty(StartUrl))
                browser.GetMainFrame().LoadUrl(StartUrl);
        }

        // The web client's life-span handler reports each browser it creates here.
        protected internal virtual void OnBrowserAfterCreated(CefBrowser browser) {
            Browser = browser;
        }

        // Browser work and its events reach the control later, through its message loop, as CEF's do.
        internal void Post(Action action) {
            if (!IsDisposed && IsHandleCreated)
                BeginInvoke(action);
        }

        internal void OnLoadStarted(LoadStartEventArgs e) => LoadStarted?.Invoke(this, e);

        internal void OnLoadEnd(LoadEndEventArgs e) => LoadEnd?.Invoke(this, e);

        internal void OnAddressChanged(AddressChangedEventArgs e) => AddressChanged?.Invoke(this, e);

        internal void OnLoadError(LoadErrorEventArgs e) => LoadError?.Invoke(this, e);
    }

    public class CefWebClient : CefClient {
        private readonly CefLifeSpanHandler _lifeSpanHandler;

        public CefWebClient(CefWebBrowser core) {
            _lifeSpanHandler = new WebLifeSpanHandler(core);
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler() => _lifeSpanHandler;

        private sealed class WebLifeSpanHandler : CefLifeSpanHandler {
            private readonly CefWebBrowser _core;

            public WebLifeSpanHandler(CefWebBrowser core) {
                _core = core;
            }

            protected override void OnAfterCreated(CefBrowser browser) => _core.OnBrowserAfterCreated(browser);
        }
    }

    public sealed class BeforePopupEventArgs : EventArgs {
        public BeforePopupEventArgs(string targetUrl, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo) {
            TargetUrl = targetUrl;
            PopupFeatures = popupFeatures;
            WindowInfo = windowInfo;
        }

        public string TargetUrl { get; }

        public CefPopupFeatures PopupFeatures { get; }

        public CefWindowInfo WindowInfo { get; }

        public bool Handled { get; set; }
    }

    public sealed class LoadStartEventArgs : EventArgs {
        public LoadStartEventArgs(CefFrame frame) {
            Frame = frame;
        }

        public CefFrame Frame { get; }
    }

    public sealed class LoadEndEventArgs : EventArgs {
        public LoadEndEventArgs(CefFrame frame, int httpStatusCode) {
            Frame = frame;
            HttpStatusCode = httpStatusCode;
        }

        public CefFrame Frame { get; }

        public int HttpStatusCode { get; }
    }

    public sealed class AddressChangedEventArgs : EventArgs {
        public AddressChangedEventArgs(string address) {
            Address = address;
        }

        public string Address { get; }
    }

    public sealed class LoadErrorEventArgs : EventArgs {
        public LoadErrorEventArgs(CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl) {
            Frame = frame;
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public CefFrame Frame { get; }

        public CefErrorCode ErrorCode { get; }

        public string ErrorText { get; }

        public string FailedUrl { get; }
    }
}
