// Stand-in for the kiosk client framework's browser error page.
using System;
using System.Net;
using Xilium.CefGlue.WindowsForms;

namespace Lorvalor.Client.Cef
{
    public class CefErrorHandler
    {
        public enum ErrorPageKind { Default }

        public void Handle(LoadErrorEventArgs e, Action<string, Uri> show, ErrorPageKind kind)
        {
            if (e == null)
                return;

            var html = "<html><head><meta charset=\"utf-8\"></head><body style=\"font-family:sans-serif;text-align:center\">"
                       + $"<h1>{WebUtility.HtmlEncode(e.ErrorText)}</h1><p>{WebUtility.HtmlEncode(e.FailedUrl)}</p><p>({e.ErrorCode})</p></body></html>";
            show(html, Uri.TryCreate(e.FailedUrl, UriKind.Absolute, out var uri) ? uri : new Uri("about:blank"));
        }
    }
}
