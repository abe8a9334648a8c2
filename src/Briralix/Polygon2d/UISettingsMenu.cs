/*
 * Runs the settings tab. Awake wires the button listeners. Initialize, reached through
 * IInitializable, gives each toggler its stored value and a callback that writes changes back into
 * the runtime settings; three of those callbacks also fire a signal. Activate and Deactivate
 * bracket the time the page is shown, and Deactivate saves whatever the togglers changed. A
 * support message badge follows count signals from the signal bus. Two buttons also work as hidden
 * developer switches that fire after ten taps within a three-second window.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Briralix.Localization;
using UnityEngine.Networking;
using Briralix.CloudHelper;
using System.IO;

namespace Briralix.Polygon2d
{
    public class UISettingsMenu : UIMainTabPage, IInitializable
    {
		/// <summary>
		/// Each toggler is bound to one settings field in Initialize. Every use checks for null, so
		/// a toggler left unassigned in the scene is simply skipped.
		/// </summary>
		[Header("Togglers")]
        [SerializeField]
        private UISettingsToggler _vibrationRightToggler;
        [SerializeField]
        private UISettingsToggler _vibrationWrongToggler;
        [SerializeField]
        private UISettingsToggler _oneHandToggler;
        [SerializeField]
        private UISettingsToggler _soundsToggler;
        [SerializeField]
        private UISettingsToggler _musicsToggler;
        [SerializeField]
        private UISettingsToggler _greenModeToggler;
		[SerializeField]
		private UISettingsToggler _hideCompletedToggler;
        [SerializeField]
		private UISettingsToggler _syncEnableToggler;
		[SerializeField]
		private UISettingsToggler _hintEnableToggler;
		[SerializeField]
		private UISettingsToggler _dobleClickEnableToggler;
		
		[Header("Buttons")]
		[SerializeField]
        private Button _contactUsButton;
		[SerializeField]
        private Button _helpCenterButton;
        [SerializeField]
        private Text _zendeskMessagesCountText;
        [SerializeField]
        private Button _tutorialButton;
        [SerializeField]
        private Button _shareButton;
        [SerializeField]
        private Button _policyButton;
        [SerializeField]
        private Button _restorePurchasesButton;
        [SerializeField]
        private Button _ourAppsButton;
        [SerializeField]
        private Button _developmentModeButton;
        [SerializeField]
        private Button _clearCache;

        [Inject]
        private readonly GameConfig _gameConfig;
        [Inject]
        private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject]
        private readonly SceneLoader _sceneLoader;
        [Inject]
        private readonly LocalizationManager _localizationManager;
        [Inject]
        private readonly UIOurGamesList _ourGamesList;
        [Inject]
        private readonly CoroutineManager _coroutineManager;
        [Inject]
        private readonly ZendeskManager _zendeskManager;
        [Inject]
        private readonly SignalBus _signalBus;
        [Inject]
        private readonly AdsManager _adsManager;

        /// <summary>
        /// Set by the callback passed to the games list's Initialize. Activate and OnStatusChanged
        /// only show or hide the list once this is true.
        /// </summary>
        private bool _initializedOurGames;
        /// <summary>
        /// Set when a support screen is opened. OnApplicationPause clears it on the next resume so
        /// the banner is shown again exactly once.
        /// </summary>
        private bool _openZendesk;
        /// <summary>
        /// True from Activate until Deactivate. OnGUI uses it so the debug button appears only
        /// while this page is shown.
        /// </summary>
        private bool _active;

        public override void Activate()
        {
            if (_ourGamesList != null && _initializedOurGames)
                _ourGamesList.gameObject.SetActive(true);
            if (_syncEnableToggler != null)
            {
                // Re-reads SyncEnable each time the page opens. The setter only moves the toggler
                // when the value differs, and that move runs its callback, which fires
                // SyncEnableToggleSignal.
                _syncEnableToggler.IsEnable = _runtimeGameConfig.Settings.SyncEnable;
            }

            _active = true;
            base.Activate();
            AnalyticsManager.LogSettingsShown();
        }

        public override void Deactivate()
        {
            _active = false;
            base.Deactivate();
            // Changes from the togglers only live in the runtime settings until this save on
            // leaving the page.
            _runtimeGameConfig.SaveSettings(true);
        }

        protected override void OnStatusChanged(bool status)
        {
            base.OnStatusChanged(status);
            // A false status hides the games list. Activate shows it again, so the list is visible
            // only while the page is active.
            if (!status && _ourGamesList != null && _initializedOurGames)
                _ourGamesList.gameObject.SetActive(false);
        }

        private void Awake()
        {
            if (_restorePurchasesButton != null)
            {
                // Hides the whole row (the button's parent), not just the button.
                _restorePurchasesButton.transform.parent.gameObject.SetActive(false);
            }

            // Support section
            if (_contactUsButton != null)
            {
                _contactUsButton.onClick.AddListener(OnContactUsClick);
            }

            if (_helpCenterButton != null)
            {
                _helpCenterButton.onClick.AddListener(OnHelpCenterClick);
            }
            

            if (_shareButton != null)
            {
                _shareButton.onClick.AddListener(OnShareClick);
            }	
            if (_tutorialButton != null)
            {
                _tutorialButton.onClick.AddListener(OnTutorialClick);
            }

            if (_ourAppsButton != null)
            {
                _ourAppsButton.onClick.AddListener(OnOurAppsButtonClick);
            }

            if (_policyButton != null)
            {
                _policyButton.onClick.AddListener(OnPolicyClick);
            }              

            // On devices without vibration both vibration togglers hide their rows, though
            // Initialize still binds them to their settings.
            if (!VibroWrapper.IsVibroAvailable())
            {
                if (_vibrationRightToggler != null)
                {
                    _vibrationRightToggler.Disable();
                }

                if (_vibrationWrongToggler != null)
                {
                    _vibrationWrongToggler.Disable();
                }
            }

            if (_developmentModeButton != null)
            {
                // Both developer buttons share one tap counter routine, keyed by the enum value so
                // their counts stay apart.
                _developmentModeButton.onClick.AddListener(() => OnDevelopmentButtonClick(DevelopmentButton.DEBUG_MODE, DevelopmentModeActivate));
            }

            if (_clearCache != null)
            {
                _clearCache.onClick.AddListener(() => OnDevelopmentButtonClick(DevelopmentButton.CLEAR_CACHE, ClearCacheActivate));
            }
        }

        /// <summary>
        /// Each toggler starts from the stored value, and its callback runs whenever its page
        /// changes, writing the new value straight into the runtime settings.
        /// </summary>
        public void Initialize()
        {
            if (_vibrationRightToggler != null)
            {
                _vibrationRightToggler.Initialize(_runtimeGameConfig.Settings.VibrationRight, _coroutineManager, result => _runtimeGameConfig.Settings.VibrationRight = result);
            }

            if (_vibrationWrongToggler != null)
            {
                _vibrationWrongToggler.Initialize(_runtimeGameConfig.Settings.VibrationWrong, _coroutineManager, result => _runtimeGameConfig.Settings.VibrationWrong = result);
            }
            
            if (_oneHandToggler != null)
            {
                _oneHandToggler.Initialize(_runtimeGameConfig.Settings.OneHandControl, _coroutineManager, result => _runtimeGameConfig.Settings.OneHandControl = result);
            }

            if (_soundsToggler != null)
            {
                _soundsToggler.Initialize(_runtimeGameConfig.Settings.Sounds, _coroutineManager, result => _runtimeGameConfig.Settings.Sounds = result);
            }

            if (_musicsToggler != null)
            {
                _musicsToggler.Initialize(_runtimeGameConfig.Settings.Musics, _coroutineManager, result => _runtimeGameConfig.Settings.Musics = result);
            }

            if(_greenModeToggler != null)
            {
                // Green mode, hide-completed and sync also fire a signal, so other listeners can
                // react at once instead of waiting for the save.
                _greenModeToggler.Initialize(_runtimeGameConfig.Settings.GreenMode, _coroutineManager, result => {
                    _runtimeGameConfig.Settings.GreenMode = result; 
                    _signalBus.Fire(new GreenModeToggleSignal(result));
                });
            }
                
			if(_hideCompletedToggler != null)
			{
				_hideCompletedToggler.Initialize(_runtimeGameConfig.Settings.HideCompleted, _coroutineManager, result => {
                        _runtimeGameConfig.Settings.HideCompleted = result;
                        _signalBus.Fire(new HideCompletedToggleSignal(result));
                    });
			}


			if(_syncEnableToggler != null)
			{
				_syncEnableToggler.Initialize(_runtimeGameConfig.Settings.SyncEnable, _coroutineManager, result => {
						_runtimeGameConfig.Settings.SyncEnable = result;
						_signalBus.Fire(new SyncEnableToggleSignal(result));
					});
			}

			if(_hintEnableToggler != null)
			{
				_hintEnableToggler.Initialize(_runtimeGameConfig.Settings.HintsEnable, _coroutineManager, result => _runtimeGameConfig.Settings.HintsEnable = result);
			}

			if(_dobleClickEnableToggler != null)
			{
				_dobleClickEnableToggler.Initialize(_runtimeGameConfig.Settings.DoubleClickEnable, _coroutineManager, result => _runtimeGameConfig.Settings.DoubleClickEnable = result);
			}
            
			if(_ourGamesList != null)
			{
				// The callback sets _initializedOurGames to the result it reports, which gates the
				// list's visibility later.
				_ourGamesList.Initialize(GameEnums.ImageListMode.OurGames.ToString(), _runtimeGameConfig.OurGames.Items, result => _initializedOurGames = result);
			}

            // The subscription is made here and not in Awake, because the signal bus is injected.
            _signalBus.Subscribe<OnZendeskMessageCountUpdateSignal>(OnZendeskMessageCountUpdate);
        }

        void OnZendeskMessageCountUpdate(OnZendeskMessageCountUpdateSignal signal)
        {
            OnZendeskMessageCountUpdate(signal.CountMessages);
        }

        void OnZendeskMessageCountUpdate(int count)
        {
            // For example, a count of 3 shows "3" on the badge, while 0 or a negative count hides
            // it.
            if(count > 0)
            {
                _zendeskMessagesCountText.text = count.ToString();
                _zendeskMessagesCountText.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                _zendeskMessagesCountText.transform.parent.gameObject.SetActive(false);
            }
        }

        private void OnRestorePurchasesClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

            IAPManager.RestorePurchases();
            AnalyticsManager.LogSettingsPurchasesRestored(string.Empty, "settings");
        }

        private void OnShareClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

            // Placeholders in the share text are filled from remote config values before the text
            // is passed on with the localized title.
            NativeShare.Share(
                ILocalizationWrapper.ReplaceRemoteConfigValues(_localizationManager.GetValue(LocalizationKey.LOBBY_SHARE_TEXT)),
                null,
                null,
                _localizationManager.GetValue(LocalizationKey.COMMON_MESSAGE_TITLE),
                "text/html",
                true,
                "Select sharing app");
            AnalyticsManager.LogSettingsSharingApp();
        }

        private void OnOurAppsButtonClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

            // With no links loaded the tap only plays the sound and logs nothing.
            if (_runtimeGameConfig.OurGames.Links != null)
            {
                InternetManager.OpenURL(_runtimeGameConfig.OurGames.Links.Android);
                AnalyticsManager.LogSettingsAboutUsTapped();
            }
        }

        private void OnPolicyClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

            // The policy URL comes from remote config, with an empty string as the default.
            InternetManager.OpenURL(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.link_privacy_policy, ""));
            AnalyticsManager.LogSettingsPrivacyTapped();
        }

        private void OnTutorialClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

            // These static fields are set before loading the viewer so it opens the tutorial image
            // in tutorial view and restart coloring mode.
            RuntimeGameConfig.CategoryItemKey = GameEnums.ImageListMode.Tutorial.ToString();
            RuntimeGameConfig.ViewMode = GameEnums.ImageListMode.Tutorial;
            RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Restart;

			_sceneLoader.LoadViewer(_gameConfig.GetGameConfigValue(GameEnums.GameConfigs.tutorial_image, ""), false, "settings");
            // The counter goes up on every tap, whether or not the tutorial is finished.
            _runtimeGameConfig.UserData.TutorialComplete++;
            AnalyticsManager.LogSettingsTutorialTapped();
        }

		private void OnContactUsClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

			// The banner is hidden while the support screen is open. This flag lets the resume
			// handler bring the banner back.
			_openZendesk = true;
			_adsManager.HideBanner();
			_zendeskManager.ContactUs();
            AnalyticsManager.LogSettingsContactUsTapped();
        }

		private void OnHelpCenterClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

			_openZendesk = true;
			_adsManager.HideBanner();
			_zendeskManager.OpenHelp();
            AnalyticsManager.LogSettingsHelpCenterTapped();
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Only a resume (pauseStatus false) after a support screen was opened restores the
            // banner.
            if (!pauseStatus && _openZendesk)
            {
                _openZendesk = false;
                _adsManager.ShowBanner();
            }
        }

        /// <summary>
        /// Counts taps per button. The first tap starts a three-second window; if fewer than ten
        /// taps arrive in it, the count resets. For example, taps 1 to 9 only raise the count, and
        /// tap 10 stops the window and runs the callback at once.
        /// </summary>
        void OnDevelopmentButtonClick(DevelopmentButton button, System.Action callback)
        {
            int clickCount = 0;
            _developmentButtonsClickCount.TryGetValue(button, out clickCount);

            clickCount++;
            _developmentButtonsClickCount[button] = clickCount;
            
            Coroutine activatorCorutine = null;
            _developmentButtonsActivatorCoroutine.TryGetValue(button, out activatorCorutine);

            if (clickCount < 10)
            {
                if (activatorCorutine == null)
                {
                    // Only one window runs per button. Later taps inside it just raise the count.
                    activatorCorutine = _coroutineManager.StartCoroutine(DevelopmentButtonActivatorCoroutine(button, callback));
                    _developmentButtonsActivatorCoroutine[button] = activatorCorutine;
                }
            }
            else
            {
                // On the tenth tap the pending window is cancelled and removed before the callback
                // runs, so the window cannot reset the count afterward.
                if (activatorCorutine != null)
                {
                    _coroutineManager.StopCoroutine(activatorCorutine);

                    if (_developmentButtonsActivatorCoroutine.ContainsKey(button))
                    {
                        _developmentButtonsActivatorCoroutine.Remove(button);
                    }
                }

                callback();
            }
        }

        /// <summary>
        /// Waits three seconds after the first tap. A count still under ten is dropped so the next
        /// tap starts over; a count that reached ten runs the callback. Either way the coroutine
        /// entry is removed.
        /// </summary>
        System.Collections.IEnumerator DevelopmentButtonActivatorCoroutine(DevelopmentButton button, System.Action callback)
        {
            yield return new WaitForSeconds(3);

            int clickCount = 0;
            _developmentButtonsClickCount.TryGetValue(button, out clickCount);

            if (clickCount < 10)
            {
                if (_developmentButtonsClickCount.ContainsKey(button))
                {
                    _developmentButtonsClickCount.Remove(button);
                }
            }
            else
            {
                callback();
            }

            if (_developmentButtonsActivatorCoroutine.ContainsKey(button))
            {
                _developmentButtonsActivatorCoroutine.Remove(button);
            }
        }

        void DevelopmentModeActivate()
        {
            if (_developmentButtonsClickCount.ContainsKey(DevelopmentButton.DEBUG_MODE))
            {
                _developmentButtonsClickCount.Remove(DevelopmentButton.DEBUG_MODE);
            }

            // Flips the manual debug flag, then reloads the Initialize scene so the new mode takes
            // effect.
            DebugModeManager.SetDebug(!DebugModeManager.isManualDebugBuild);
            DebugManager.LogFormat("DevelopmentMode: {0}", DebugModeManager.isManualDebugBuild);
            _sceneLoader.LoadScene(GameEnums.Scenes.Initialize);
        }

        void ClearCacheActivate()
        {
            if (_developmentButtonsClickCount.ContainsKey(DevelopmentButton.CLEAR_CACHE))
            {
                _developmentButtonsClickCount.Remove(DevelopmentButton.CLEAR_CACHE);
            }

            DebugManager.LogFormat("ClearCache: {0}", true);

            _sceneLoader.LoadScene(GameEnums.Scenes.Initialize);
            // Failures while deleting files are only logged, so the PlayerPrefs wipe below still
            // runs.
            try
            {
                if (Directory.Exists(Application.persistentDataPath))
                {
                    Directory.Delete(Application.persistentDataPath, true);
                }
            }
            catch (System.Exception e)
            {
                DebugManager.LogException(e);
            }

            // Save writes the emptied preferences out at once, rather than leaving them for a
            // later save.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        void OnGUI()
        {
            // The "Clear Cloud" button is drawn only while the page is shown, the manual debug
            // flag is on and sync is enabled.
            if(_active && DebugModeManager.isManualDebugBuild && _runtimeGameConfig.Settings.SyncEnable && GUI.Button(new Rect(50, 50, 200, 40), "Clear Cloud"))
            {
                FindObjectOfType<CloudHandler>().DeleteAllRecords();
            }
        }

        /// <summary>
        /// Both dictionaries are keyed by developer button. Entries are removed after each
        /// activation or expired window.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<DevelopmentButton, int> _developmentButtonsClickCount = new System.Collections.Generic.Dictionary<DevelopmentButton, int>();
        readonly System.Collections.Generic.Dictionary<DevelopmentButton, Coroutine> _developmentButtonsActivatorCoroutine = new System.Collections.Generic.Dictionary<DevelopmentButton, Coroutine>();
        
        internal enum DevelopmentButton : byte
        {
            DEBUG_MODE,
            CLEAR_CACHE
        }
    }
}
