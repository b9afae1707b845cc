/*
 * Connects kiosk button events on the event bus to the browser's commands. The constructor pairs
 * each button type with one browser command. Start subscribes to button-pressed events, creates a
 * timer and announces every button as disabled. Each timer tick polls CanExecute on every command
 * and sends a changed event only when the result differs from the last one sent. Stop drops the
 * subscription and disposes the timer, so a later Start builds both again.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Lorvalor.Client.BrowserFeatures.Interfaces;
using Lorvalor.Client.Common.Interfaces;
using Lorvalor.Client.Common.Shared.GlobalTimer;
using Lorvalor.Client.Module.Controls.Browser;
using Lorvalor.Client.Modules.Events;
using Lorvalor.Client.Modules.Events.Enums;
using Lorvalor.Client.Modules.Events.Events;

namespace Lorvalor.Client.DraraVex.Controls.Browser
{
    class ButtonsController : IFeature, IStartStop
    {
        /// <summary>
        /// Timer period in milliseconds; a change in a command's CanExecute can reach its button up
        /// to this long after it happens.
        /// </summary>
        private const int CAN_EXECUTE_INTERVAL = 100;

        /// <summary>
        /// Null means not subscribed; the check in Start keeps repeated Start calls from
        /// subscribing twice.
        /// </summary>
        private IDisposable _buttonPressedDisp;

        private GlobalTimer _canExecuteObserveTimer;

        private readonly CommandAction[] _commandAction;

        public ButtonsController(KioskBrowser browser)
        {
            // Each button type appears once, and events in Start and on each tick go out in this
            // order.
            _commandAction = new[]
            {
                new CommandAction(browser.GoBackCommand, KioskButtonType.GoBack),
                new CommandAction(browser.GoForwardCommand, KioskButtonType.GoForward),
                new CommandAction(browser.GoHomeCommand, KioskButtonType.GoHome),
                new CommandAction(browser.KeyboardCommand, KioskButtonType.Keyboard),
                new CommandAction(browser.KeyDownCommand, KioskButtonType.KeyDown),
                new CommandAction(browser.KeyLeftCommand, KioskButtonType.KeyLeft),
                new CommandAction(browser.KeyRightCommand, KioskButtonType.KeyRight),
                new CommandAction(browser.KeyUpCommand, KioskButtonType.KeyUp),
                new CommandAction(browser.LorvalorLogoClickCommand, KioskButtonType.LorvalorLogoClick),
                new CommandAction(browser.MinimizeCommand, KioskButtonType.Minimize),
                new CommandAction(browser.RefreshCommand, KioskButtonType.Refresh),
                new CommandAction(browser.ScreensaverCommand, KioskButtonType.Screensaver),
                new CommandAction(browser.SelectLanguageCommand, KioskButtonType.SelectLanguage),
                new CommandAction(browser.ZoomInCommand, KioskButtonType.ZoomIn),
                new CommandAction(browser.ZoomOutCommand, KioskButtonType.ZoomOut)
            };
        }

        public bool Start()
        {
            if (_buttonPressedDisp == null)
            {
                _buttonPressedDisp = EventBus.Instance.SubscribeToEvent<KioskButtonPressedEvent>(
                    SubscribingModules.All, KioskButtonPressed);
            }

            // observing can execute changes
            if (_canExecuteObserveTimer == null)
            {
                _canExecuteObserveTimer = new GlobalTimer(CAN_EXECUTE_INTERVAL);
                _canExecuteObserveTimer.Elapsed += CheckCanExecute;
            }

            // Buttons start disabled: for example, if GoHome can execute, the first tick sees true
            // against the false set here and sends one event with true.
            foreach (var t in _commandAction)
            {
                t.LastValue = false;
                EventBus.Instance.SendEvent(new KioskButtonChangedEvent(t.ButtonType, t.LastValue));
            }

            return true;
        }

        public void Stop()
        {
            // The handler is unhooked before the timer is disposed, so no later tick reaches
            // CheckCanExecute.
            if (_canExecuteObserveTimer != null)
            {
                _canExecuteObserveTimer.Elapsed -= CheckCanExecute;
                _canExecuteObserveTimer?.Dispose();
                _canExecuteObserveTimer = null;
            }

            _buttonPressedDisp?.Dispose();
            _buttonPressedDisp = null;
        }

        private void CheckCanExecute(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            // Comparing with LastValue limits traffic to real changes; a command whose state stays
            // the same sends nothing after Start.
            foreach (var t in _commandAction)
            {
                bool canExecute = t.CanExecute();
                if (canExecute != t.LastValue)
                {
                    EventBus.Instance.SendEvent(new KioskButtonChangedEvent(t.ButtonType, canExecute));
                    t.LastValue = canExecute;
                }
            }
        }

        private void KioskButtonPressed(KioskButtonPressedEvent kioskButtonPressedEvent)
        {
            // Only entries whose type matches the pressed button run, and with the table above
            // that is at most one command; unknown types are ignored.
            foreach (var commandAction in _commandAction.Where(a => a.ButtonType == kioskButtonPressedEvent.Type))
            {
                commandAction.Execute();
            }
        }

        /// <summary>
        /// Holds one command, the button type it drives and the last enabled state sent for that
        /// button.
        /// </summary>
        class CommandAction
        {
            private readonly ICommand _command;

            public KioskButtonType ButtonType { get; }

            public bool LastValue { get; set; }

            public CommandAction(ICommand command, KioskButtonType buttonType)
            {
                _command = command;
                this.ButtonType = buttonType;
            }

            public bool CanExecute()
            {
                // Commands are queried and executed with a null parameter.
                return _command.CanExecute(null);
            }

            public void Execute()
            {
                _command.Execute(null);
            }
        }
    }
}
