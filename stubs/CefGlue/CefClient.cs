// Stand-in for the Chromium Embedded Framework binding (CefGlue); CEF is a renderer: nothing is drawn.
namespace Xilium.CefGlue {
    using System;

    public abstract class CefClient {
        protected virtual CefLifeSpanHandler GetLifeSpanHandler() => null;

        protected virtual CefRequestHandler GetRequestHandler() => null;

        protected virtual CefDownloadHandler GetDownloadHandler() => null;

        internal CefLifeSpanHandler GetLifeSpanHandlerInternal() => GetLifeSpanHandler();

        internal CefRequestHandler GetRequestHandlerInternal() => GetRequestHandler();

        internal CefDownloadHandler GetDownloadHandlerInternal() => GetDownloadHandler();
    }

    public abstract class CefLifeSpanHandler {
        protected virtual void OnAfterCreated(CefBrowser browser) {
        }

        internal void AfterCreated(CefBrowser browser) => OnAfterCreated(browser);
    }

    public abstract class CefRequestHandler {
        protected virtual bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect) => false;

        internal bool BeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
            => OnBeforeBrowse(browser, frame, request, userGesture, isRedirect);
    }

    public abstract class CefDownloadHandler {
        protected abstract void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback);

        protected virtual void OnDownloadUpdated(CefBrowser browser, CefDownloadItem downloadItem, CefDownloadItemCallback callback) {
        }

        internal void BeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback)
            => OnBeforeDownload(browser, downloadItem, suggestedName, callback);

        internal void DownloadUpdated(CefBrowser browser, CefDownloadItem downloadItem, CefDownloadItemCallback callback)
            => OnDownloadUpdated(browser, downloadItem, callback);
    }

    public sealed class CefDownloadItem {
        internal CefDownloadItem(string url) {
            Url = url;
        }

        public bool IsComplete { get; internal set; }

        public string FullPath { get; internal set; } = "";

        public string Url { get; }
    }

    public sealed class CefBeforeDownloadCallback {
        private readonly Action<string> _continue;

        internal CefBeforeDownloadCallback(Action<string> onContinue) {
            _continue = onContinue;
        }

        /// <summary>
        /// This stub ignores showDialog and only passes the path on; in CEF, passing true brings up
        /// the default Save As dialog.
        /// </summary>
        public void Continue(string downloadPath, bool showDialog) => _continue(downloadPath);
    }

    public sealed class CefDownloadItemCallback {
        internal CefDownloadItemCallback() {
        }
    }
}
