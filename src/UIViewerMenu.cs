/*
 * Top menu of the image viewer scene. It wires the share, music and back buttons, shows or hides
 * its top bar on viewer and sharing-zoom signals, and decides how leaving the viewer proceeds.
 * Initialize registers SaveBeforeBack with the back-button manager under a private key and enables
 * multitouch, which Dispose turns off again. Leaving fires SaveDataSignal, and when saving
 * completes it fires EndViewerSignal. LoadPreviousScene handles that signal and returns to the
 * previous scene, first playing an interstitial when allowed.
 */
using GameEnums;
using System;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class UIViewerMenu : MonoBehaviour, IInitializable, IDisposable
{
	[SerializeField] private UIRectTransformTweenPositition _topTweener;
	[SerializeField] private UnityEngine.UI.Button          _shareButton;
	[SerializeField] private UnityEngine.UI.Button          _musicButton;
	[SerializeField] private UnityEngine.UI.Button          _backButton;

	[Inject] private readonly SceneLoader           _sceneLoader;
	[Inject] private readonly UIMusicMenu           _musicMenu;
	[Inject] private readonly IAPManager            _iapManager;
	[Inject] private readonly AdsManager            _adsManager;
	[Inject] private readonly BackButtonManager     _backButtonManager;
	[Inject] private readonly RuntimeGameConfig     _runtimeGameConfig;
	[Inject] private readonly NativePopupManager    _nativePopupManager;
	[Inject] private readonly CoroutineManager      _coroutineManager;
	[Inject] private readonly SignalBus             _signalBus;

	private AssetImage _assetImage;
    /// <summary>
    /// Identity key for the back-button registration; the same instance is used for AddAction,
    /// HasAction and OnClick.
    /// </summary>
    private readonly object _backObject = new object();

	/// <summary>
	/// Cached after the first successful lookup. While no AssetImage exists, each access searches
	/// the scene again.
	/// </summary>
	private AssetImage AssetImage                                       =>
		_assetImage != null ? _assetImage : _assetImage = FindObjectOfType<AssetImage>();

	public void Initialize()
	{
		_backButtonManager.AddAction(SaveBeforeBack, this._backObject, 1); //replace back button action during viewer scene

		Input.multiTouchEnabled = true;
		_backButton.onClick.AddListener(OnBackButtonClick);
		_shareButton.onClick.AddListener(() =>
		{
			AnalyticsManager.LogSharingClick(RuntimeGameConfig.ImageItemKey);
			// Both branches play the same sound; only the sharing menu status differs:
			// FinishColoring when the global progress check passes, ShareImage otherwise.
			if (AssetImage.CheckGlobalProgress())
			{
				AudioManager.PlayOneShot(Sounds.Shine);
				_signalBus.Fire(new ShowSharingMenuSignal(UISharingMenu.Status.FinishColoring));
			}
			else
			{
                AudioManager.PlayOneShot(Sounds.Shine);
				_signalBus.Fire(new ShowSharingMenuSignal(UISharingMenu.Status.ShareImage));
			}
		});
		_musicButton.onClick.AddListener(() =>
		{
            AudioManager.PlayOneShot(Sounds.ButtonClick);
			_musicMenu.Open();
		});
		
		_signalBus.Subscribe<EndViewerSignal>(LoadPreviousScene);
		_signalBus.Subscribe<PlayViewerTweenSignal>(this.PlayTopButtonsTween);
		_signalBus.Subscribe<OnSharingZoominSignal>(this.OnSharingZoomin);
		_signalBus.Subscribe<OnSharingZoomoutSignal>(this.OnSharingZoomout);
	}
	
	public void Dispose()
	{
		Input.multiTouchEnabled = false;
	}

	private void OnBackButtonClick()
	{
		AudioManager.PlayOneShot(Sounds.ButtonClick);
			
		// The on-screen button goes through the registered back action when one exists, so it
		// behaves like the hardware back; otherwise it saves directly.
		if (_backButtonManager.HasAction(this._backObject))
		{
			this._backButtonManager.OnClick(this._backObject);
		}
		else
		{
			this.SaveBeforeBack();
		}
	}

	private void PlayTopButtonsTween(PlayViewerTweenSignal signal)
	{
		// The top bar slides in only for a full viewer tween and never during the tutorial.
		if (!TutorialManager.Activate && signal.Full)
		{
			this._topTweener.Play(true, this._coroutineManager);
		}
	}

	private void LoadPreviousScene()
	{
		// Subscribers and tutorial sessions go back without an ad.
		if (this._iapManager.HasSubscription() || TutorialManager.Activate)
		{
			_sceneLoader.BackToPreviousScene();
			return;
		}
		
		// The ad plays only while the interstitial cap flag is unset, with the scene return passed
		// as its completion action.
		if (!UserPrefsManager.GetBoolean(UserPrefsKeys.ImageEndedInterstitialCapped) )
		{
			this._adsManager.PlayAd(AdsRemoteConfigManager.Placement.ImageEnd,
				this._sceneLoader.BackToPreviousScene);
		}
		else
		{
			this._sceneLoader.BackToPreviousScene();
		}
	}
	
	private void OnSharingZoomin()
	{
		if (!TutorialManager.Activate)
		{
			this._topTweener.Play(false, this._coroutineManager);
		}
	}
	
	private void OnSharingZoomout()
	{
		if (!TutorialManager.Activate)
		{
			this._topTweener.Play(true, this._coroutineManager);
		}
	}

	public void SaveBeforeBack()
	{
        if (TutorialManager.Activate)
        {
            // In the tutorial, a null image list or a list of exactly one image leads to the Hub
            // when online, or to a no-internet popup otherwise. In both cases nothing is saved,
            // and the back action is registered again before returning.
            bool isLastSeenImage = (this._runtimeGameConfig.Images.Images == null) 
                                   || (this._runtimeGameConfig.Images.Images.Count == 1);
            if (isLastSeenImage)
            {
                if (InternetManager.CheckInternetConnection())
                {
                    this._sceneLoader.LoadScene(Scenes.Hub);
                }
                else
                {
                    this._nativePopupManager.ShowPopup(LocalizationKey.NoInternetConnection_Title,
                        LocalizationKey.NoInternetConnection_Message, LocalizationKey.UIGdpr_OpenSettings);
                }
                
                this._backButtonManager.AddAction(this.SaveBeforeBack, this._backObject, 1);
                return;
            }
        }
        
		this._signalBus.Fire(new SaveDataSignal(() =>
		{
			this._signalBus.Fire<EndViewerSignal>();
		}, true));
	}
}
