/*
 * Result banner shown after a subscription purchase attempt. Initialize points the canvas at the
 * UI camera and makes the first initialized banner the persistent static Instance. It also
 * subscribes to purchase error and success signals. Each signal, after a one-second delay, shows
 * the matching panel and opens the banner. Closing from the success panel fires
 * OnBuySubscriptionSignal.
 */
using System;
using System.Collections;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

public class UISubscriptionResultBanner : UIScrollSnapBanner, IDisposable
{
    public const string PrefabName = "UISubscriptionResultBanner";

    private static UISubscriptionResultBanner _instance;

    //Tweens
    [SerializeField]
    protected IUITweener _backgroundTweener;

    [SerializeField]
    protected GameObject _succcessfulPanel;

    [SerializeField]
    protected GameObject _errorPanel;

    [SerializeField]
    protected Button _errorButton;

    [SerializeField]
    protected Button _successfulButton;

    //Models
    [Inject]
    protected readonly UIBlackoutImage _blur;

    [Inject]
    protected readonly UICamera _uiCamera;

    public static UISubscriptionResultBanner Instance
    {
        get { return _instance; }
    }

    protected override void Awake()
    {
        base.Awake();

        // OnOpen and OnClose are hooked to the blur and background tween, so opening and closing always
        // toggle both together.
        OnOpen += OnOpenBanner;
        OnClose += OnCloseBanner;

        // Both buttons close through the back-button manager, the same path the back key takes.
        _errorButton.onClick.AddListener(() => _backButtonManager.OnClick(_backObject));
        _successfulButton.onClick.AddListener(() => _backButtonManager.OnClick(_backObject));
    }

    public override void Initialize()
    {
        base.Initialize();
        GetComponent<Canvas>().worldCamera = _uiCamera.Camera;

        if (_instance == null)
        {
            _instance = this;

            // Only the first instance is kept across scene loads; later instances are not marked.
            DontDestroyOnLoad(gameObject);
        }

        _signalBus.Subscribe<OnBuySubscriptionErrorSignal>(OnBuySubscriptionError);
        _signalBus.Subscribe<OnBuySubscriptionSuccessfulSignal>(OnBuySubscriptionSuccessful);
    }

    protected void OnOpenBanner()
    {
        _blur.Activate();
        _backgroundTweener.Play(true, null);
    }

    protected void OnCloseBanner()
    {
        _backgroundTweener.Play(false, null);
        _blur.Deactivate();
    }

    private void OnDestroy()
    {
        // Cleared so that a Dispose after destruction does not try to disable the window.
        _disableIfClose = false;
    }

    public virtual void Dispose()
    {
        if (_disableIfClose)
        {
            DisableWindow();
        }
    }

    protected virtual void OnBuySubscriptionError()
    {
        _coroutineManager.StartCoroutine(OnBuySubscriptionErrorCoroutine());
    }

    protected virtual IEnumerator OnBuySubscriptionErrorCoroutine()
    {
        // Waits one second before showing the result.
        yield return new WaitForSeconds(1);
        _succcessfulPanel.SetActive(false);
        _errorPanel.SetActive(true);
        OnOpenClick();
    }

    protected virtual void OnBuySubscriptionSuccessful()
    {
        _coroutineManager.StartCoroutine(OnBuySubscriptionSuccessfulCoroutine());
    }

    protected virtual IEnumerator OnBuySubscriptionSuccessfulCoroutine()
    {
        yield return new WaitForSeconds(1);
        _succcessfulPanel.SetActive(true);
        _errorPanel.SetActive(false);
        OnOpenClick();
    }

    protected override void OnBuySubscription()
    {
        // Clears pending local notifications when a subscription is bought.
        LocalPushesManager.ClearNotifications();
    }

    protected override void OnCloseClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.ClickButton);
        base.OnCloseClick();
        // Only a close from the success panel announces the subscription.
        if (_succcessfulPanel.activeSelf)
        {
            _signalBus.Fire<OnBuySubscriptionSignal>();
        }
    }
}
