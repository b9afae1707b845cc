/*
 * Wraps one KioskBrowser control and turns external requests (page loads, button names, language
 * switches, resets) into calls on it. Run must come first: it creates the data folder, loads local
 * language files, builds the browser and shows the stored homepage. Until then most members would
 * dereference a null Browser, except Stop, which checks for null. The homepage address lives in
 * _homepageAddress, which Run, ShowBrowser and SetHomepage write and ShowDefaultPage reads. Calls
 * that can arrive off the UI thread (Reset, Refresh, GoBack, SetHomepage) run their browser work
 * synchronously through the application dispatcher.
 */
using System;
using System.Globalization;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Configuration.Types.Settings;
using Lorvalor.Client.Common.Attributes;
using Lorvalor.Client.Common.Attributes.Enums;
using Lorvalor.Client.Common.Shared.Ui;
using Lorvalor.Client.DraraVex;
using Lorvalor.Client.DraraVex.Cef;
using Lorvalor.Client.DraraVex.Controls.Browser;
using Lorvalor.Client.DraraVex.Model;
using Lorvalor.Client.DraraVex.ViewModel;
using Lorvalor.Client.Module.Controls.Browser;
using Lorvalor.Client.Module.WpfLocalization;
using Lorvalor.Client.Modules.Events;
using Lorvalor.Client.Modules.Events.Events;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace Lorvalor.Client.Module
{
    /// <summary>
    /// Owns the kiosk browser for its lifetime; Dispose only stops it, while Unload disposes it.
    /// </summary>
    public class Controller : IDisposable
    {
        /// <summary>
        /// Address that ShowDefaultPage returns to; the last caller of Run, ShowBrowser or
        /// SetHomepage wins.
        /// </summary>
        private string _homepageAddress;

        /// <summary>
        /// Stays null until Run assigns it.
        /// </summary>
        private KioskBrowser Browser { get; set; }

        /// <summary>
        /// Exposes the browser as a plain WPF Control so a host can place it in its layout; Disable
        /// and Enable toggle IsEnabled on this same object.
        /// </summary>
        public Control MainPanel { get { return Browser; } }

        public string CurrentUrl { get { return Browser.CurrentUrl; } }

        /// <summary>
        /// Also read by ResetKeyboardIfAllowed for its "resetOnInactivity" flag; a null value
        /// simply turns that reset off.
        /// </summary>
        public SettingsParameters KeyboardSettings { get; }
        public BrowserContract BrowserSettings { get; }
        private PolicyContract PolicySettings {get;}


        /// <summary>
        /// Only stores the three settings objects; they are handed to the KioskBrowser later, in
        /// Run.
        /// </summary>
        public Controller(SettingsParameters keyboardSettings, BrowserContract browserSettings, PolicyContract policySettings)
        {
            PolicySettings = policySettings;
            KeyboardSettings = keyboardSettings;
            BrowserSettings = browserSettings;
        }        

        /// <summary>
        /// Makes WPF re-query command CanExecute states from any thread.
        /// </summary>
        public static void RaiseInvalidateRequerySuggested()
        {
            Dispatcher currentApplicationDispatcher = null;
            if (Application.Current != null)
            {
                currentApplicationDispatcher = Application.Current.Dispatcher;
            }

            // Off the UI thread the request is queued with BeginInvoke and the caller does not
            // wait; on the UI thread, or when no Application exists, it runs at once.
            if (currentApplicationDispatcher != null && !currentApplicationDispatcher.CheckAccess())
            {
                currentApplicationDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(System.Windows.Input.CommandManager.InvalidateRequerySuggested));
            }
            else
            {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Failures while preparing the PDF are logged and swallowed, so the caller gets no
        /// exception.
        /// </summary>
        public void LoadPdf(DownloadItemMetadata downloadItem)
        {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.LoadPDF()");

            try
            {
                Browser.PreparePdf(downloadItem);
            }
            catch (Exception excp)
            {
                LogHelper.Error(excp, "Open browser error");
            }
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.LoadPDF() - exit");
        }


        public void SetBrowserAddress(string address)
        {
            // If we are setting new browser address for the Kiosk Browser, we should switch always to it
            ShowBrowser(address);
        }
        #region Methods

        /// <summary>
        /// Disposing stops the browser and hides the keyboard but does not dispose the browser
        /// control itself; Unload does that.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        public void Unload()
        {
            Browser.Dispose();
        }

        /// <summary>
        /// A null whatToShowWhenCompleted or whatToShowWhenCancelled is passed through unchanged;
        /// its meaning is left to KioskBrowser.
        /// </summary>
        internal void ShowProgressOverlay(ProgressControllerBase controller, KioskBrowser.DisplayedItem? whatToShowWhenCompleted, KioskBrowser.DisplayedItem? whatToShowWhenCancelled)
        {
            Browser.ShowProgressOverlay(controller, whatToShowWhenCompleted, whatToShowWhenCancelled);
        }


        internal void ShowOkDialogOverlay(OkDialogControllerBase controller, KioskBrowser.DisplayedItem? whatToShowWhenOk)
        {
            Browser.ShowOkDialogOverlay(controller, whatToShowWhenOk);
        }
        #endregion

        /// <summary>
        /// Returns the kiosk to its starting state: the keyboard is hidden, the homepage is shown
        /// again, and the keyboard is reset if settings allow it.
        /// </summary>
        internal void Reset()
        {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.Reset()");
            // Invoke blocks until the lambda has finished, so the exit log below is written only
            // after the reset is done; errors inside are logged, not rethrown.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    VirtualKeyboardManager.Instance.HideKeyboard();
                    
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "ShowDefaultPage::1");
                    // ShowDefaultPage must run on the UI thread, which this dispatcher call
                    // provides.
                    ShowDefaultPage();
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "ShowDefaultPage::2");
                    EventBus.Instance.SendEvent(new ShowKeyboardEvent(false));
                    ResetKeyboardIfAllowed();
                }
                catch (Exception e)
                {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, e);
                }
            });
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.Reset() - exit");
        }


        /// <summary>
        /// Uses CheckedInvoke rather than Invoke; any exception from the browser's idle reset is
        /// logged and dropped.
        /// </summary>
        internal void ResetOnIdle()
        {
            System.Windows.Application.Current.Dispatcher.CheckedInvoke(() =>
            {
                try
                {
                    Browser.ResetOnIdle();
                }
                catch (Exception e)
                {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, e);
                }
            });
        }

        internal void Refresh()
        {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.Refresh()");
            // Hides the keyboard before the reload, so no keyboard stays over the reloaded page.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    VirtualKeyboardManager.Instance.HideKeyboard();
                    Browser.Reload();
                }
                catch (Exception e)
                {
                    LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, e);
                }
            });
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.Refresh() - exit");
        }

        internal void Disable()
        {
            MainPanel.IsEnabled = false;
        }

        internal void Enable()
        {
            MainPanel.IsEnabled = true;
        }

        [Revised(Common.Attributes.Enums.RevisionCondition.ProCesko, "Pro uzavreni #3507 je potreba zbavit se vsech list. V tuhle chvili se pouze skryvaji.", Author.Seldalia, "2016-09-02")]
        internal bool Run(string homepage)
        {
            _homepageAddress = homepage;
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.Run()");
            // The data folder is created before the browser is built.
            if (!Directory.Exists(Utils.GetDataPath()))
            {
                Directory.CreateDirectory(Utils.GetDataPath());
            }

            // Local language files are loaded before the browser exists, ahead of any localized UI
            // it creates.
            Helper.Instance.LoadLocalLanguages(ConfigManager.Cfg.LocalLanguageFilesFolder, LogHelper.Log);

            // The controller passes itself in, so the browser holds a reference back to this
            // instance.
            Browser = new KioskBrowser(_homepageAddress, this, KeyboardSettings, BrowserSettings, PolicySettings);
            
       		_homepageAddress = homepage;
            
            // Shows the homepage at once; exceptions from loading languages or building the
            // browser propagate, so the method returns true only when it gets this far.
            ShowDefaultPage();
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.Run() - exit");
            return true;
        }

        internal void ShowDefaultPage()
        {
            ShowBrowser(_homepageAddress);
        }

        [ThreadSafety(SafetyKind.MainThreadOnly)]
        internal void ShowBrowser(string homepageAddress)
        {
       		// Stored before the browser calls, so a later ShowDefaultPage returns here even if the
       		// steps below fail.
       		_homepageAddress = homepageAddress;

            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.ShowBrowser()");
            try
            {
                // The order is set fallback homepage, show the browser view, then reset it; any
                // failure is logged and the remaining steps are skipped.
                Browser.SetBackupHomepage(homepageAddress);
                Browser.ShowBrowser();
                Browser.Reset();
            }
            catch (Exception excp)
            {
                LogHelper.Error(excp, "Open browser error");
            }
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.ShowBrowser() - exit");
        }

        /// <summary>
        /// Browser may still be null if Run never ran, so it and the logger are reached through
        /// null-conditional calls; the keyboard events are sent either way.
        /// </summary>
        internal void Stop()
        {
            LogHelper.Log?.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.Stop()");
            Browser?.Stop();
            LogHelper.Log?.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.Stop() - exit");

            EventBus.Instance.SendEvent(new ShowKeyboardEvent(false));
            ResetKeyboardIfAllowed();
        }

        internal void LoadPage(string address)
        {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.LoadPage()");
            try
            {
                // Unlike ShowBrowser, this loads the address without changing the stored homepage.
                Browser.CefLoadUrl(address);
            }
            catch (Exception e)
            {
                LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Error, e);
            }
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.LoadPage() - exit");
        }


        /// <summary>
        /// Switches the language of the UI.
        /// </summary>
        /// <param name="languageName">Name of the language. Can be either name of the language or name of culture.</param>
        /// See List of supported cultures here: https://msdn.microsoft.com/en-us/library/ee825488(v=cs.20).aspx
        internal void SwitchLanguage(string languageName)
        {
            // An unknown name such as "xx-invalid" makes GetCultureInfo throw
            // CultureNotFoundException, which is caught silently, so the current language simply
            // stays as it is.
            try
            {
                CultureInfo newCulture = CultureInfo.GetCultureInfo(languageName);
                Browser.SelectLanguageCommand.Execute(newCulture);
            }
            catch (CultureNotFoundException)
            {
            }

        }

        internal void EmulateButtonClick(string buttonName)
        {
            var browser = Browser;

            // Matching ignores case and outer spaces, so " Back " becomes "back" and goes to the
            // back-navigation case; names with no case are ignored.
            var cleanName = buttonName.ToLowerInvariant().Trim();
            switch (cleanName)
            {
                case "backward":
                case "goback":
                case "back":
                    // Each command is run only when its CanExecute check allows it, so a request
                    // such as going back with no history does nothing.
                    if (browser.GoBackCommandCanExecute(null))
                        browser.GoBackCommandExecute(string.Empty);
                    break;
                case "forward":
                case "goforward":
                    if (browser.GoForwardCommandCanExecute(null))
                        browser.GoForwardCommandExecute(string.Empty);
                    break;
                case "zoomin":
                    if (browser.ZoomInCommandCanExecute(null))
                        Browser.Dispatcher.Invoke(() => browser.ZoomInCommandExecute(string.Empty));
                    break;
                case "zoomout":
                    if (browser.ZoomOutCommandCanExecute(null))
                        Browser.Dispatcher.Invoke(() => browser.ZoomOutCommandExecute(string.Empty));
                    break;
                case "gohome":
                case "home":
                    if (browser.GoHomeCommandCanExecute(null))
                        browser.GoHomeCommandExecute(string.Empty);
                    break;
                case "refresh":
                case "reload":
                    if (browser.RefreshCommandCanExecute(null))
                        browser.RefreshCommandExecute(string.Empty);
                    break;
                case "partnerlogo":
                    // The logo cases load a configured address directly, without a CanExecute
                    // check.
                    browser.CefLoadUrl(ConfigManager.Cfg.PartnerLogoUrl);
                    break;
                case "kiwilogo":
                    browser.CefLoadUrl(ConfigManager.Cfg.LorvalorLogoUrl);
                    break;
                case "down":
                case "keydown":
                    if (browser.KeyDownCommandCanExecute(null))
                        browser.KeyDownCommandExecute(string.Empty);
                    break;
                case "up":
                case "keyup":
                    if (browser.KeyUpCommandCanExecute(null))
                        browser.KeyUpCommandExecute(string.Empty);
                    break;
                case "keyright":
                    if (browser.KeyRightCommandCanExecute(null))
                        browser.KeyRightCommandExecute(string.Empty);
                    break;
                case "keyleft":
                    if (browser.KeyLeftCommandCanExecute(null))
                        browser.KeyLeftCommandExecute(string.Empty);
                    break;
                case "screensaver":
                    if (browser.ScreensaverCommandCanExecute(null))
                        browser.ScreensaverCommandExecute(string.Empty);
                    break;
                case "handicap":
                    // A fresh KioskApiProvider is created for each request to switch the target.
                    new KioskApiProvider(this, LogHelper.Log).SwitchTarget("handicap");
                    break;
            }
        }


        internal void PrintWebPage()
        {
            Browser.Print();
        }

        internal void CefLogCsv(string log)
        {
            Browser.CefLogCsv(log);
        }

        internal void ApplyTemplate()
        {
            Browser.OnApplyTemplate();
        }

        internal void GoBack(string url)
        {
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.GoBack()");
            // Runs on the UI thread and waits; the url is passed straight to the browser's back
            // command, bypassing its CanExecute check.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Browser.GoBackCommandExecute(url);
            });
            LogHelper.Log.LogClientMsg(this, LogCriteria.Type.Debug, "Controller.GoBack() - exit");
        }

        /// <summary>
        /// The field is updated at once; the browser's fallback homepage is then set synchronously
        /// on the UI thread.
        /// </summary>
        internal void SetHomepage(string homepage)
        {
            _homepageAddress = homepage;
            Application.Current.Dispatcher.Invoke(() =>
            {
                Browser.SetBackupHomepage(homepage);
            });
        }

        private void ResetKeyboardIfAllowed()
        {
            // The reset event is sent only when the setting reads as true; a missing setting, an
            // unparsable one or null KeyboardSettings all skip it.
            var resetOnInactivity = KeyboardSettings?.TryGetAsBoolean("resetOnInactivity");
            if (resetOnInactivity.HasValue && resetOnInactivity.Value)
            {
                EventBus.Instance.SendEvent(new ResetKeyboardEvent());
            }
        }

		/// <summary>
		/// Starts the browser created by Run, so it cannot come before Run.
		/// </summary>
		public void Start()
        {
            Browser.Start();
        }
    }
}
