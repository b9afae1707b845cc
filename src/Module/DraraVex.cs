/*
 * Exposes a browser controller as a MEF-exported media module and drives it through the host's
 * Init, Start, Stop and Unload calls. Init loads configuration, optionally subscribes to URL
 * changes from another module, loads the theme once per process and runs the controller on the UI
 * dispatcher. Start replaces the play-length timer, whose end is forwarded through
 * PlayingEndedObs, arms the idle checker and the barcode subscription, and shows the default page.
 * Stop tears those down again. Every assignment to State is published through StateChangedObs, and
 * Init must succeed before Start has content to show.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Lorvalor.Client.Barcode.Reader;
using Lorvalor.Client.Common.Shared.SystemIdleChecker;
using Lorvalor.Client.Common.Utils;
using Lorvalor.Client.Configuration.Parser;
using Lorvalor.Client.Configuration.Types;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Configuration.Types.Settings;
using Lorvalor.Client.DraraVex.Model;
using Lorvalor.Client.Modules.Events;
using Lorvalor.Client.Modules.Events.Events;
using Lorvalor.Client.Modules.Interfaces.Base;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Base.Types;
using Lorvalor.Client.Modules.Interfaces.Media.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Media.Settings;

namespace Lorvalor.Client.Module
{

    /// <summary>
    /// The Type metadata string equals what ModuleType returns, and Init rejects settings whose
    /// Type differs from it.
    /// </summary>
    [Export(typeof(IClientMediaModule))]
    [ExportMetadata("Type", "DraraVex")]    
    [ExportMetadata("Version", "1.0.0.1")]
    [ExportMetadata("RuntimeType", typeof(DraraVex))]
	public class DraraVex : IClientMediaModule
	{

        /// <summary>
        /// Keeps Start from subscribing to the barcode reader twice; Stop clears it so the next
        /// Start subscribes again.
        /// </summary>
        private bool _barcodeIsSubscribed = false;
        
        private UIElement _content;
        
        private readonly BrowserContract _browserSettings;
        private readonly Controller _controller;
        private readonly Subject<Unit> _playingEndedSubj;
        /// <summary>
        /// The state to return to when IsPaused is set back to false.
        /// </summary>
        private ModuleState _previousPausedState;
        private ModuleState _state;
        private readonly Subject<StateChange> _stateChangeSubj;
        private IDisposable _systemIdleEventDisp;
        private IDisposable _barcodeKioskIdEventDisp;
        private IDisposable _internalsChangeEventDisp;
        private SlimSystemIdleChecker _systemIdleChecker;

        /// <summary>
        /// Static, so only the first Init in the process loads the theme, whichever instance runs
        /// it.
        /// </summary>
        private static bool _themeLoaded = false;

        public string ModuleType
        {
            get { return "DraraVex"; }
        }

		public string ModuleVersion {
			get { return "1.0.0.1"; }
		}

		public string ModuleId { get; private set; }

		public ILogger Logger { get { return LogHelper.Log; } }

		public string BarcodeUrl { get; set; }

		public ModuleState State
		{
			get
			{
				return _state;
			}
			private set
			{
				// Publishes before storing, so a subscriber reading State inside OnNext still sees
				// the old value; a change is published even when the value does not differ.
				_stateChangeSubj.OnNext(new StateChange(_state, value));
				_state = value;
			}
		}

		public UIElement Display { get { return _content; } }

		public double Volume { get; set; }

		public bool IsMuted { get; set; }

		private PlayLengthHandler PlayLengthHandler { get; set; }

		public bool IsPaused
		{
			get { return State == ModuleState.Paused; }
			set
			{
				// Ignored before Init succeeds or after Unload. From Playing, true saves Playing
				// and sets Paused; a later false restores Playing. Pausing twice keeps Playing
				// saved, because Paused is never saved.
				if (_state != ModuleState.None)
				{
					if (_state != ModuleState.Paused)
						_previousPausedState = _state;

					if (PlayLengthHandler != null)
						PlayLengthHandler.Paused = value;

					if (value)
					{
						State = ModuleState.Paused;
						return;
					}
					State = _previousPausedState;
				}
			}
		}

		public TimeSpan PlayingTime
		{
			get
			{
				// Zero until Start has created a handler.
				return PlayLengthHandler != null ? PlayLengthHandler.RunningTime : TimeSpan.Zero;
			}
		}

        public IObservable<StateChange> StateChangedObs
        {
            get { return _stateChangeSubj; }
        }

        public IContent Content
        {
            get
            {
                return this;
            }
        }

		public DraraVex(SettingsParameters keyboardSettings, BrowserContract browserSettings, PolicyContract policySettings)
		{
		    _browserSettings = browserSettings;
		    _controller = new Controller(keyboardSettings, browserSettings, policySettings);

		    _playingEndedSubj = new Subject<Unit>();
		    _stateChangeSubj = new Subject<StateChange>();
            PlayLengthHandler = null;
            _previousPausedState = ModuleState.None;
            _state = ModuleState.None;
        }		

		public IObservable<Unit> PlayingEndedObs()
		{
			return _playingEndedSubj;
		}

		public InitResult Init(MediaModuleSettings settings)
		{
		    // An empty homepage is passed through to the controller's Run.
		    return Init(settings, string.Empty);
		}

	    public InitResult Init(MediaModuleSettings settings, string homepage)
		{
			try
			{
				ModuleId = settings.Id;

				LogHelper.Log = settings.Logger;
				LogHelper.Module = this;

				// When the first used content item has a path, configuration is read from the
				// local folder of its processed data; .Result blocks until that data is ready.
				if (settings.MediaContent?.UsedContent != null && settings.MediaContent.UsedContent.Count > 0 && settings.MediaContent.UsedContent.First().UriPath != null)
				{
                    ConfigManager.LoadFromFolder(DataSupplier.Instance.RequestData(settings.MediaContent.UsedContent.First()).MediumProcessing.Result.Location.LocalPath);
                }
				else
                {
                    ConfigManager.Load();
				}
				
				if (null != settings.InnerModuleSettings)
					SolveInnerSettings(settings);

				// Invoke runs synchronously, so _content is already set when it is checked below.
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					if (!_themeLoaded)
					{
						_themeLoaded = true;
						ThemeManager.LoadTheme(ConfigManager.Cfg.LocalThemeFolder, Logger);
					}

				    // A failed Run leaves _content null, and Init then returns
				    // LoadingContentError.
				    if (_controller.Run(homepage))
				        _content = _controller.MainPanel;
				    else
						_content = null;
				}));

				if (_content == null)
				{
					return InitResult.LoadingContentError;
				}

				// Set before the type check, so a type mismatch returns an error while State is
				// already Loaded.
				State = ModuleState.Loaded;

				if (ModuleType != settings.Type)
				{
					LogHelper.Error("Chyba! - nesedi typ modulu s typem ze settings (jak se to mohlo stat?) - " + ModuleType + " / " + settings.Type + ".");
					return InitResult.LoadingContentError;
				}

				return InitResult.Success;
			}
			catch (Exception e)
			{
				// Any exception yields InitializationError without changing State.
				LogHelper.Error("Init module error.", e);
				return InitResult.InitializationError;
			}
		}

	    public void SetHomepage(string homepage)
	    {
		    _controller.SetHomepage(homepage);
	    }

		public void Unload()
		{
            // Releases the play-length handler and the inner-settings subscription; the barcode
            // subscription and idle checker are released by Stop.
            PlayLengthHandler?.Unload();
            _internalsChangeEventDisp?.Dispose();
			
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
                _controller.Stop();
                _controller.Unload();
                this._content = null;
			}));
			
			State = ModuleState.None;
		}
		/// <summary>
		/// Errors from starting are logged by TryStart rather than thrown to the caller.
		/// </summary>
		public void Start(PlayLength length, bool nonstop = true)
		{
			TryStart(length);
		}

		public void LoadUrl(string url)
		{
			_controller.LoadPage(UrlUtils.Update(url));
		}
        /// <summary>
        /// Sets State to Paused and then calls the private Stop, which an explicit interface
        /// implementation does not hide.
        /// </summary>
        void IContent.Stop()
		{
			State = ModuleState.Paused;
			this.Stop();
		}

		/// <summary>
		/// Runs Stop, Unload and Init in that order, so the new Init uses an empty homepage.
		/// </summary>
		public InitResult ApplyNewSettings(MediaModuleSettings settings)
		{
			Stop();
			Unload();
			return Init(settings);
		}
	    public void SetBackupPages(string backupPages)
	    {
		    ConfigManager.Cfg.BackupHomePage = backupPages;
	    }

	    private void TryStart(PlayLength length)
	    {
            try
            {
                Start(length);
            }
            catch (Exception e)
            {
	            LogHelper.Error("Start module error.", e);
            }	        
	    }

		private void Start(PlayLength length)
		{
			// Unloads the previous handler so only the new one drives the timer and the end
			// notification.
			PlayLengthHandler?.Unload();
			PlayLengthHandler = new PlayLengthHandler(length, Logger);
            PlayLengthHandler.EndedObs().Subscribe(v => { _playingEndedSubj.OnNext(v); });
			PlayLengthHandler.Start(Observable.Empty<Unit>(Unit.Default));

		    // HomepageReturnTime is in seconds; 120 gives an idle period of two minutes, and zero
		    // or less disables the idle reset.
		    if (_browserSettings.HomepageReturnTime > 0)
		    {
		        SetupSystemIdleChecker( _browserSettings.HomepageReturnTime );
		    }

		    // Subscribes only when a barcode URL is set and no subscription is active.
		    if ( ! _barcodeIsSubscribed && ! string.IsNullOrWhiteSpace( BarcodeUrl ) )
		    {
		        RegisterBarcodeEvent();
		    }

            _controller.ShowDefaultPage();
		    _controller.Start();
			
			State = ModuleState.Playing;
		}

	    private void RegisterBarcodeEvent()
	    {            
            _barcodeKioskIdEventDisp = SerialBarcodeProvider.Instance.BarcodeReceived.Subscribe((line) =>
            {                
                // The reader's callback is marshalled to the UI dispatcher before the controller
                // is touched.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Every {BARCODE} token in the updated URL is replaced by the received line.
                    var url = UrlUtils.Update(BarcodeUrl).Replace("{BARCODE}", line);
                    LogHelper.Info("Barcode reader -> loading page " + url);
                    _controller.LoadPage(url);
                }));
            });

            _barcodeIsSubscribed = true;
        }

		private void SolveInnerSettings(MediaModuleSettings settings)
		{
			// A dynamic dictionary from the internalsChangeEvent node, so each ContainsKey result
			// is cast to bool.
			dynamic innerSettings = InnerSettingsParser.GetNodeValueAsDictionary(settings.InnerModuleSettings, "internalsChangeEvent");

            bool listenToEvents = false;
			// listenToEvents stays false when the key is missing or its value does not parse as a
			// boolean.
			if ((bool)innerSettings.ContainsKey("listenToEvents"))
				bool.TryParse(innerSettings["listenToEvents"], out listenToEvents);			
			

			// Subscribes only when listening is enabled and both the source type and the source id
			// are given.
			if (listenToEvents && (bool)innerSettings.ContainsKey("sourceModuleType") && (bool)innerSettings.ContainsKey("sourceModuleId"))
			{
				var sourceType = innerSettings["sourceModuleType"];
				var publisherNames = new System.Collections.Generic.Dictionary<string, PublisherNames>();
				// Restricts the subscription to the one module id under the given module type.
				publisherNames.Add(sourceType, new PublisherNames(Publishers.Module, new System.Collections.Generic.List<string>()));
				publisherNames[sourceType].Names.Add(innerSettings["sourceModuleId"]);

				var subscribingModule = new SubscribingModules(Publishers.Module, publisherNames);


				// Disposes the earlier subscription so that repeated Init calls leave only one
				// active.
				_internalsChangeEventDisp?.Dispose();
				_internalsChangeEventDisp = EventBus.Instance.SubscribeToEvent<ModuleChangeInternalsEvent>(subscribingModule, item =>
				{
					// Events whose data has no url key are ignored.
					if (item.Data != null && item.Data.ContainsKey("url"))
					{
					    Application.Current.Dispatcher.Invoke(new Action(() =>
					    {
						    _controller.SetBrowserAddress(item.Data["url"]);
					    }));
					}
				});
			}
		}

        private void SetupSystemIdleChecker(int interval)
        {
            // Detaches the handler before disposing the old checker so it cannot reset the
            // controller afterwards.
            if (_systemIdleChecker != null)
                _systemIdleChecker.GotIdle -= SystemIdleCheckerOnGotIdle;
            _systemIdleChecker?.Dispose();
            _systemIdleChecker = new SlimSystemIdleChecker(TimeSpan.FromSeconds(interval));
            _systemIdleChecker.GotIdle += SystemIdleCheckerOnGotIdle;
        }

        private void SystemIdleCheckerOnGotIdle(object sender, EventArgs eventArgs)
        {
            this.Logger.LogClientMsg(this, LogCriteria.Type.DevelopError, "Obdrzen idle event, volam Controller.Reset()");
            _controller.ResetOnIdle();
        }

        /// <summary>
        /// Stops the timer and the controller and releases the barcode subscription and idle
        /// checker; State is set by the callers, not here.
        /// </summary>
        private void Stop()
		{
		    PlayLengthHandler?.Stop();

            Application.Current.Dispatcher.Invoke(new Action(() =>
			{
                _controller.Stop();
            }));

            _barcodeKioskIdEventDisp?.Dispose();
            _barcodeKioskIdEventDisp = null;
            _barcodeIsSubscribed = false;
		    if (_systemIdleChecker != null)
		    {
		        _systemIdleChecker.GotIdle -= SystemIdleCheckerOnGotIdle;
		    }

            _systemIdleChecker?.Dispose();
            _systemIdleEventDisp?.Dispose();
        }

	}
}
