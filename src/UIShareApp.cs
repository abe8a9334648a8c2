/*
 * Banner that invites the user to share the app. Opening and closing switch the raw blur layer and
 * play the background tween forward or back. The share button opens the native share sheet with
 * localized title and text, then logs the click.
 */
using Zenject;

using UnityEngine.UI;
using UnityEngine;

public class UIShareApp : UIScrollSnapBanner
{
    #region Inspector properties and methods

    [SerializeField]
    private Button _shareButton;
    [SerializeField]
    private IUITweener _backgroundTeener;

    #endregion //Inspector properties and methods

    #region Injection

    [Inject]
    private LocalizationManager _localizationManager;
    [Inject]
    private UIBlackoutImage _blur;

    #endregion //Injection

    #region Monobehaviour

    protected override void Awake()
    {
        base.Awake();

        _shareButton.onClick.AddListener(OnShareClick);

        OnAfterOpenBanner += OnOpenBanner;
        OnBeforeCloseBanner += OnCloseBanner;
    }

    #endregion //Monobehaviour

    #region Private properties and methods

    private void OnOpenBanner()
    {
        _blur.ActivateOnlyRaw();

        // This is called without a null check, so _backgroundTeener must be assigned.
        _backgroundTeener.Play(true, _coroutineManager);
    }
    private void OnCloseBanner()
    {
        _blur.DeactivateOnlyRaw(false);

        _backgroundTeener.Play(false, _coroutineManager);
    }
    private void OnShareClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);

        var title = _localizationManager.GetValue(GameEnums.LocalizationKey.ShareTitle);
        var subject = _localizationManager.GetValue(GameEnums.LocalizationKey.ShareText);
        NativeShare.Share(title,null,null, subject, "text/html", true, "Select sharing app");

        AnalyticsManager.LogSharingAppClick();
    }
    #endregion //Private properties and methods
}
