using System;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Xilium.CefGlue;

namespace Lorvalor.Client.DraraVex.Printing
{
    /// <summary>
    /// Prints the page through the browser host.
    /// </summary>
    internal class CefPrinter
    {
        public void Print(CefBrowser browser, ILogger logger)
        {
            try
            {
                browser.GetHost().Print();
            }
            catch (Exception ex)
            {
                logger?.Error(this, ex, "Cef print failed.");
            }
        }
    }
}
