// Stand-in for the kiosk client framework's small utilities.
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Lorvalor.Client.Common.Utils
{
    public static class Defensive
    {
        public static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }
    }

    public static class UrlUtils
    {
        private static readonly Regex Scheme = new Regex(@"^[a-zA-Z][a-zA-Z0-9+.\-]*:(?!\d)");

        public static string Update(string url)
        {
            url = url?.Trim();
            return string.IsNullOrEmpty(url) || Scheme.IsMatch(url) ? url : "http://" + url;
        }
    }
}
