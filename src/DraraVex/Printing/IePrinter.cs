using System;
using System.Windows.Forms;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Microsoft.Win32;
using Xilium.CefGlue;

namespace Lorvalor.Client.DraraVex.Printing
{
    /// <summary>
    /// Prints the main frame's url with the Internet Explorer engine.
    /// </summary>
    internal class IePrinter
    {
        private const string PAGE_SETUP_KEY = @"Software\Microsoft\Internet Explorer\PageSetup";

        public void Print(CefBrowser browser, ILogger logger)
        {
            try
            {
                var webBrowser = new WebBrowser { ScriptErrorsSuppressed = true };
                webBrowser.DocumentCompleted += (s, e) =>
                {
                    try
                    {
                        webBrowser.Print();
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(this, ex, "IE print failed.");
                    }
                    finally
                    {
                        webBrowser.Dispose();
                    }
                };
                webBrowser.Navigate(browser.GetMainFrame().Url);
            }
            catch (Exception ex)
            {
                logger?.Error(this, ex, "IE print failed.");
            }
        }

        /// <summary>
        /// IE prints no header and no footer.
        /// </summary>
        public static void SetIePageSetup(ILogger logger)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(PAGE_SETUP_KEY))
                {
                    key.SetValue("header", string.Empty);
                    key.SetValue("footer", string.Empty);
                }
            }
            catch (Exception ex)
            {
                logger?.Error(typeof(IePrinter), ex, "Unable to set IE page setup.");
            }
        }
    }
}
