/*
 * The coloring viewer's top menu, made up of the back, music and OK buttons, a progress bar, and
 * the exit path. Initialize always wires the back button and the end, save and continue signals;
 * GenerateScreen mode skips the rest. Leaving goes through SaveBeforeBack, which fires
 * SaveDataSignal with a callback that fires EndViewerSignal; that signal then reaches
 * LoadPreviousScene, which may show an interstitial before going back. Dispose turns off the
 * multi-touch that Initialize enabled.
 */
using System;
using System.Collections;
using Briralix.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
	public class UIViewerMenu : MonoBehaviour, IInitializable, IDisposable
	{
		[SerializeField] private UIRectTransformTweenPosition _topTweener;
		[SerializeField] private Button _okButton;
		[SerializeField] private Button _musicButton;
		[SerializeField] private Button _backButton;
		[SerializeField] private Canvas _whiteOutImage;
        [SerializeField] private Slider _progressSlider;

        [Inject] private readonly SceneLoader _sceneLoader;
        [Inject] private readonly UIMusicMenu _musicMenu;
		[Inject] private readonly IAPManager _iapManager;
		[Inject] private readonly AdsManager _adsManager;
		[Inject] private readonly BackButtonManager _backButtonManager;
		[Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
		[Inject] private readonly NativePopupManager _nativePopupManager;
		[Inject] private readonly CoroutineManager _coroutineManager;
		[Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly SignalBus _signalBus;
		/// <summary>
		/// Identity key for this menu's actions in BackButtonManager.
		/// </summary>
		private readonly object _backObject = new object();

		private AssetImage _assetImage;
		private Coroutine _progressCoroutine;
		/// <summary>
		/// Cached lookup. While no AssetImage exists, each access searches again because null is
		/// cached.
		/// </summary>
		private AssetImage AssetImage
		{
			get
			{
				if (_assetImage == null)
				{
					return _assetImage = FindObjectOfType<AssetImage>();
				}
				else { return _assetImage; }
			}
		}
        public void Initialize()
        {
            _backButton.onClick.AddListener(OnBackButtonClick);
            _signalBus.Subscribe<EndViewerSignal>(LoadPreviousScene);
            _signalBus.Subscribe<SaveDataSignal>(OnSaveData);
			_signalBus.Subscribe<ContinueColoringImageSignal>(OnContinueColoringImage);
			// GenerateScreen mode gets no multi-touch, top-bar tweens, progress bar or music and
			// OK listeners.
			if (RuntimeGameConfig.ImageColoringMode != GameEnums.ImageColoringMode.GenerateScreen)
			{
				Input.multiTouchEnabled = true;
				_signalBus.Subscribe<PlayViewerTweenSignal>(PlayTopButtonsTween);
				_signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
				_signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
				// The progress bar updates only when the remote flag is on, and the flag defaults
				// to false.
				if (_gameConfig.GetRemoteConfigBooleanValue(GameEnums.RemoteConfigs.enable_image_progress, false))
				{
					_signalBus.Subscribe<ProgressImageSignal>(OnProgressImage);
				}
				_musicButton.onClick.AddListener(() =>
				{
					AudioManager.PlayOneShot(GameEnums.Sounds.Button);
					_musicMenu.Open();
				});
				_okButton.onClick.AddListener(() =>
				{
					// Both branches play the same sound; only the sharing menu status depends on
					// global progress.
					if (AssetImage.CheckGlobalProgress())
					{
						AudioManager.PlayOneShot(GameEnums.Sounds.CompleteColoring);
						_signalBus.Fire(new ShowSharingMenuSignal(GameEnums.SharingMenuStatus.FinishColoring));
					}
					else
					{
						AudioManager.PlayOneShot(GameEnums.Sounds.CompleteColoring);
						_signalBus.Fire(new ShowSharingMenuSignal(GameEnums.SharingMenuStatus.AlreadyStarted));
					}
				});
			}
		}
		public void Dispose()
		{
			Input.multiTouchEnabled = false;
		}
		private void OnBackButtonClick()
		{
			AudioManager.PlayOneShot(GameEnums.Sounds.Button);
			// A registered back action takes priority. Otherwise the menu saves and leaves
			// directly.
			if (_backButtonManager.HasAction(_backObject))
			{
				_backButtonManager.OnClick(_backObject);
			}
			else
			{
				SaveBeforeBack();
			}
		}
		private void PlayTopButtonsTween(PlayViewerTweenSignal signal)
		{
			if (signal.Full)
			{
				// The back action is registered even in the tutorial, while the top buttons
				// animate only outside it.
				_backButtonManager.AddAction(SaveBeforeBack, _backObject);
			}
			if (!TutorialManager.Activate && signal.Full)
			{
				_topTweener.Play(true, _coroutineManager);
			}
		}
		private void LoadPreviousScene()
		{
			// Only non-subscribers outside the tutorial who are not beginners may see an
			// interstitial first. In that case the scene changes inside the ad callback.
			if (!_iapManager.HasSubscription() && !TutorialManager.Activate)
			{
				if (!UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.isBeginner))
				{
					var adType = _gameConfig.GetRemoteConfigValue<AdsManager.InterstitialType>(GameEnums.RemoteConfigs.ads_game_left_type);
					_adsManager.CheckAndPlayAds(true,
						AdsManager.InterstitialPlacement.EndColoring, adType, () => { _sceneLoader.BackToPreviousScene(); });
				}
				else
				{
					_sceneLoader.BackToPreviousScene();
				}
			}
			else
			{
				_sceneLoader.BackToPreviousScene();
			}
		}
		private void OnProgressImage(ProgressImageSignal itemsSignal)
		{
			if (!_runtimeGameConfig.Settings.GreenMode)
			{
				// A new progress value restarts the animation toward the new target.
				if (_progressCoroutine != null)
				{
					_coroutineManager.StopCoroutine(_progressCoroutine);
				}
				_progressCoroutine = _coroutineManager.StartCoroutine(OnProgressSetCoroutine(itemsSignal.Progress, .25f));
			}
			else
			{
				// In green mode the value is set at once without animation.
				_progressSlider.value = itemsSignal.Progress;
			}
		}
		protected virtual IEnumerator OnProgressSetCoroutine(float progress, float speed)
		{
			// The slider only rises, at 0.25 per second, so moving from 0.2 to 0.7 takes about 2
			// seconds. A lower target leaves the slider unchanged.
			while (_progressSlider.value < progress)
			{
				_progressSlider.value += Time.deltaTime * speed;
				yield return null;
			}
			_progressCoroutine = null;
		}
		private void OnSharingZoomin()
		{
			if (!TutorialManager.Activate)
			{
				_topTweener.Play(false, _coroutineManager);
			}
		}
		private void OnSharingZoomout()
		{
			if (!TutorialManager.Activate)
			{
				_topTweener.Play(true, _coroutineManager);
			}
		}
		private void OnContinueColoringImage(ContinueColoringImageSignal signal)
		{
			if (!signal.Continue)
			{
				// Declining to continue saves first, then reloads the viewer in Restart mode.
				_signalBus.Fire(new SaveDataSignal(() =>
				{
					RuntimeGameConfig.ImageColoringMode = GameEnums.ImageColoringMode.Restart;
					_sceneLoader.LoadViewer(RuntimeGameConfig.ImageItemKey, false, GameEnums.ImageColoringMode.Restart.ToString());
				}, true));
			}
		}
		public void SaveBeforeBack()
		{
			// In the tutorial with no image list or a single image, saving is skipped and the menu
			// goes to the main menu, or shows a popup when offline. The back action is then
			// re-registered so back presses keep routing here.
			if (TutorialManager.Activate && (_runtimeGameConfig.Images.Images == null || _runtimeGameConfig.Images.Images.Count == 1))
			{
				if (InternetManager.CheckInternetConnection())
				{
					_sceneLoader.LoadScene(GameEnums.Scenes.MainMenu);
				}
				else
				{
					_nativePopupManager.ShowPopup(LocalizationKey.no_internet_title, LocalizationKey.no_internet_message, LocalizationKey.ok);
				}
				_backButtonManager.AddAction(SaveBeforeBack, _backObject);
			}
			else
			{
				_signalBus.Fire(new SaveDataSignal(() =>
				{
					_signalBus.Fire(new EndViewerSignal());
				}, true));
			}
		}
		private void OnSaveData(SaveDataSignal signal)
		{
			// Only finishing saves show the white-out canvas.
			if (signal.Finish)
			{
				_whiteOutImage.enabled = true;
			}
		}
	}
	/// <summary>
	/// An empty signal fired after saving to leave the viewer.
	/// </summary>
	public class EndViewerSignal { }
}
