using System;
using System.Collections.Generic;
using Lorvalor.Client.DraraVex.Model;
using Lorvalor.Client.Module;
using Lorvalor.Client.Module.Controls.Browser;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace Lorvalor.Client.DraraVex.Cef
{
    /// <summary>
    /// The kiosk's Chromium control: its web client checks each navigation against the url lists,
    /// hands downloaded documents to the viewer and keeps the popups that CEF opens.
    /// </summary>
    internal class KioskCefWebBrowser : CefWebBrowser
    {
        private readonly KioskBrowser _browser;
        private readonly Controller _controller;
        private readonly List<CefBrowser> _popups = new List<CefBrowser>();

        public KioskCefWebBrowser(KioskBrowser browser, Controller controller)
        {
            _browser = browser;
            _controller = controller;
        }

        protected override CefWebClient CreateWebClient()
        {
            return new KioskWebClient(this);
        }

        /// <summary>
        /// A popup is kept for <see cref="ClosePopups"/>; the main browser goes to the control.
        /// </summary>
        protected override void OnBrowserAfterCreated(CefBrowser browser)
        {
            if (!browser.IsPopup)
            {
                base.OnBrowserAfterCreated(browser);
                return;
            }

            lock (_popups)
                _popups.Add(browser);
        }

        internal void ClosePopups()
        {
            CefBrowser[] popups;
            lock (_popups)
            {
                popups = _popups.ToArray();
                _popups.Clear();
            }

            foreach (var popup in popups)
                popup.GetHost().CloseBrowser(true);
        }

        internal void Free()
        {
            ClosePopups();
            Browser?.GetHost().CloseBrowser(true);
            Dispose();
        }

        private void OpenDocument(DownloadItemMetadata document)
        {
            _controller.LoadPdf(document);
        }

        private class KioskWebClient : CefWebClient
        {
            private readonly CefRequestHandler _requestHandler;
            private readonly CefDownloadHandler _downloadHandler;

            public KioskWebClient(KioskCefWebBrowser core) : base(core)
            {
                _requestHandler = new RequestHandler(core);
                _downloadHandler = new DownloadHandler(core);
            }

            protected override CefRequestHandler GetRequestHandler() => _requestHandler;

            protected override CefDownloadHandler GetDownloadHandler() => _downloadHandler;
        }

        private class RequestHandler : CefRequestHandler
        {
            private readonly KioskCefWebBrowser _core;

            public RequestHandler(KioskCefWebBrowser core)
            {
                _core = core;
            }

            protected override bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
            {
                return !_core._browser.CheckIfUrlIsAllowed(request.Url, request.ReferrerURL);
            }
        }

        private class DownloadHandler : CefDownloadHandler
        {
            private readonly KioskCefWebBrowser _core;

            public DownloadHandler(KioskCefWebBrowser core)
            {
                _core = core;
            }

            protected override void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback)
            {
                var source = new Uri(downloadItem.Url);
                if (source.IsFile)
                {
                    // A local document is opened where it lies.
                    _core.OpenDocument(new DownloadItemMetadata
                    {
                        IsLocal = true,
                        Source = source,
                        DownloadFilePath = source.LocalPath,
                        PdfConversionFilename = DocumentStorage.GetPdfConversionPath(source)
                    });
                    return;
                }

                callback.Continue(DocumentStorage.GetDownloadPath(suggestedName), false);
            }

            protected override void OnDownloadUpdated(CefBrowser browser, CefDownloadItem downloadItem, CefDownloadItemCallback callback)
            {
                if (!downloadItem.IsComplete)
                    return;

                _core.OpenDocument(new DownloadItemMetadata
                {
                    IsLocal = false,
                    Source = new Uri(downloadItem.Url),
                    DownloadFilePath = downloadItem.FullPath,
                    PdfConversionFilename = DocumentStorage.GetPdfConversionPath(new Uri(downloadItem.Url))
                });
            }
        }
    }
}
