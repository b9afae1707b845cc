// Stand-in for the Chromium Embedded Framework binding (CefGlue WinForms control); CEF is a renderer: nothing is drawn.
namespace Xilium.CefGlue.WindowsForms {
    using System;
    using System.Windows.Forms;

    public class CefWebBrowser : Control {
        public string StartUrl { get; set; }

        public CefBrowser Browser { get; private set; }

        public event EventHandler<BeforePopupEventArgs> BeforePopup;

        public event EventHandler<LoadStartEventArgs> LoadStarted;

        public event EventHandler<LoadEndEventArgs> LoadEnd;

        public event EventHandler<AddressChangedEventArgs> AddressChanged;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        protected virtual CefWebClient CreateWebClient() => new CefWebClient(this);

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            if (Browser != null) return;
            Browser = new CefBrowser(this, CreateWebClient());
            Browser.Created();
            if (!string.IsNullOrEmpty(StartUrl))
                Browser.GetMainFrame().LoadUrl(StartUrl);
        }

        internal void Post(Action action) {
            if (IsDisposed) return;
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        internal void OnLoadStarted(LoadStartEventArgs e) => LoadStarted?.Invoke(this, e);

        internal void OnLoadEnd(LoadEndEventArgs e) => LoadEnd?.Invoke(this, e);

        internal void OnAddressChanged(AddressChangedEventArgs e) => AddressChanged?.Invoke(this, e);

        internal void OnLoadError(LoadErrorEventArgs e) => LoadError?.Invoke(this, e);
    }

    public class CefWebClient : CefClient {
        public CefWebClient(CefWebBrowser core) {
            Core = core;
        }

        protected CefWebBrowser Core { get; }
    }

    public sealed class BeforePopupEventArgs : EventArgs {
        public BeforePopupEventArgs(CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo) {
            Frame = frame;
            TargetUrl = targetUrl;
            TargetFrameName = targetFrameName;
            PopupFeatures = popupFeatures;
            WindowInfo = windowInfo;
        }

        public CefFrame Frame { get; }

        public string TargetUrl { get; }

        public string TargetFrameName { get; }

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
        public AddressChangedEventArgs(CefFrame frame, string address) {
            Frame = frame;
            Address = address;
        }

        public CefFrame Frame { get; }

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
