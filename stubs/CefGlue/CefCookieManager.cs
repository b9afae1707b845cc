// Stand-in for the Chromium Embedded Framework binding (CefGlue); CEF is a renderer: nothing is drawn.
namespace Xilium.CefGlue {
    using System;
    using System.Collections.Generic;

    public sealed class CefCookieManager {
        private static readonly CefCookieManager Global = new CefCookieManager();

        // Cookies as (host, name); nothing in this stand-in receives any.
        private readonly List<KeyValuePair<string, string>> _cookies = new List<KeyValuePair<string, string>>();

        private CefCookieManager() {
        }

        public static CefCookieManager GetGlobal(CefCompletionCallback callback) {
            callback?.Complete();
            return Global;
        }

        public bool DeleteCookies(string url, string cookieName, CefDeleteCookiesCallback callback) {
            // A non-empty URL that is not a valid absolute URI throws here, while CEF returns
            // false for an invalid URL.
            var host = string.IsNullOrEmpty(url) ? null : new Uri(url).Host;
            int deleted;
            lock (_cookies)
                deleted = _cookies.RemoveAll(c => (host == null || c.Key == host) && (string.IsNullOrEmpty(cookieName) || c.Value == cookieName));
            callback?.Complete(deleted);
            return true;
        }
    }

    public abstract class CefCompletionCallback {
        protected abstract void OnComplete();

        internal void Complete() => OnComplete();
    }

    public abstract class CefDeleteCookiesCallback {
        protected abstract void OnComplete(int numDeleted);

        internal void Complete(int numDeleted) => OnComplete(numDeleted);
    }
}
