/*
 * Shows one of two modal dialogs before an all-in or rewarded-ad action and sends the user's
 * answer back through the caller's callbacks. Open picks the confirm dialog when confirm is true,
 * otherwise the reward dialog unless the saved don't-show-again preference is set, in which case
 * the decline callback runs at once. Each opened dialog registers a back-button action under the
 * shared _backObject key, and every confirm or decline path removes that action, turns off the
 * blur it turned on and closes its dialog. The nested Dialog class moves a ScrollSnapBase between
 * an open page and a close page, and RewardDialog adds a second snap that shows an error page when
 * no rewarded ad can play.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIAllInDialog : MonoBehaviour
{
    /// <summary>
    /// Optional. Awake wires it only when its scroll snap is assigned (Active), while
    /// _confirmDialog is always initialized, so its fields must be set.
    /// </summary>
    [SerializeField]
    private RewardDialog _rewardDialog;

    [SerializeField] 
    private Dialog _confirmDialog;

    [SerializeField]
    private Toggle _noShowAgainToggle;

    [Inject]
    private readonly CoroutineManager _coroutineManager;

    [Inject]
    private readonly AdsManager _adsManager;

    [Inject]
    private readonly BackButtonManager _backButtonManager;

    [Inject]
    private readonly UIBlackoutImage _blur;

    [Inject]
    private readonly SignalBus _signalBus;

    private Action _rewardCallback;
    private Action _declineCallback;

    /// <summary>
    /// Every AddAction and RemoveAction call in this class passes this one key, so both dialogs
    /// register and remove their back action under the same identity.
    /// </summary>
    private readonly object _backObject = new object();

    private void Awake()
    {
        if (_rewardDialog.Active)
        {
            _rewardDialog.Initialize(_coroutineManager);
        }

        _confirmDialog.Initialize(_coroutineManager);
    }

    /// <summary>
    /// The callbacks are captured in lambdas for each call rather than kept in fields, so each Open
    /// binds its own pair to the buttons and to the back action.
    /// </summary>
    public void Open(bool confirm, Action rewardCallback, Action declineCallback)
    {
        if (confirm)
        {
            // The confirm path pairs ActivateOnlyRaw with DeactivateOnlyRaw(false) when it closes,
            // while the reward path pairs Activate with Deactivate.
            _blur.ActivateOnlyRaw();
            // The matching zoom-out signal is fired only from DeclineAllIn, not when the all-in is
            // confirmed or closed from outside.
            _signalBus.Fire<OnSharingZoominSignal>();
            _confirmDialog.Open(_coroutineManager, () => ConfirmAllIn(rewardCallback), () => DeclineAllIn(declineCallback));
            // A back press counts as declining the all-in.
            _backButtonManager.AddAction(() => DeclineAllIn(declineCallback), _backObject);
        }
        else if (!UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.NotShowAgainRewardDialog, false))
        {
            _blur.Activate();
            _rewardDialog.Open(_coroutineManager, () => ConfirmReward(rewardCallback), () => DeclineReward(declineCallback));
            _backButtonManager.AddAction(() => DeclineReward(declineCallback), _backObject);
        }
        else
        {
            // With the preference set, no dialog, blur or back action is set up, and the caller
            // goes on as if the reward had been declined.
            declineCallback.SafeInvoke();
        } 
    }

    public void Close()
    {
        // A dialog closed by a button or from outside takes its back action with it.
        _backButtonManager.RemoveAction(_backObject);
        // Opened is derived from the scroll-snap page, so each dialog is checked on its own, and
        // the blur is undone only for a dialog that is still showing.
        if (_rewardDialog.Opened)
        {
            _rewardDialog.Close();
            _blur.Deactivate();
        }

        if (_confirmDialog.Opened)
        {
            _confirmDialog.Close();
            _blur.DeactivateOnlyRaw(false);
        }
    }

    protected virtual void ConfirmReward(Action callback)
    {
        // When an ad can play, the back action is removed first so a back press during the ad
        // cannot also decline. The dialog closes at once, and the callback runs only when the ad
        // manager calls it.
        if (_adsManager.CanRewardAd())
        {
            _backButtonManager.RemoveAction(_backObject);
            _adsManager.PlayRewardAd(callback);
            _blur.Deactivate();
            SaveToggler();
            _rewardDialog.Close();
        }
        else
        {
            // The dialog stays open and the preference is not saved, so the user can retry or
            // decline.
            _rewardDialog.RewardError();
        }
    }

    /// <summary>
    /// Decline saves the don't-show-again toggle as well, so the reward dialog can be turned off
    /// without watching an ad.
    /// </summary>
    protected virtual void DeclineReward(Action callback)
    {
        _backButtonManager.RemoveAction(_backObject);
        _blur.Deactivate();
        SaveToggler();
        _rewardDialog.Close();
        callback.SafeInvoke();
    }

    protected virtual void ConfirmAllIn(Action callback)
    {
        _backButtonManager.RemoveAction(_backObject);
        _blur.DeactivateOnlyRaw(false);
        _confirmDialog.Close();
        callback.SafeInvoke();
    }

    protected virtual void DeclineAllIn(Action callback)
    {
        _backButtonManager.RemoveAction(_backObject);
        _blur.DeactivateOnlyRaw(false);
        _signalBus.Fire<OnSharingZoomoutSignal>();
        _confirmDialog.Close();
        callback.SafeInvoke();
    }

    /// <summary>
    /// Only ever writes true; unchecking the toggle later never clears a saved preference.
    /// </summary>
    protected virtual void SaveToggler()
    {
        if (_noShowAgainToggle.isOn)
        {
            UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.NotShowAgainRewardDialog, true, true);
        }
    }

    /// <summary>
    /// Not a MonoBehaviour, so its coroutines run through the injected CoroutineManager, and its
    /// fields are set in the inspector of the host component.
    /// </summary>
    [Serializable]
    public class Dialog
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;
        
        [SerializeField]
        private ScrollSnapBase _scrollSnap;

        [SerializeField]
        private Button _okButton;

        [SerializeField]
        private Button _cancelButton;

        /// <summary>
        /// Scroll-snap page index shown while the dialog is open; _closePage is the page it rests
        /// on when closed.
        /// </summary>
        [SerializeField]
        private int _openPage;

        [SerializeField]
        private int _closePage;

        /// <summary>
        /// When set, the window is hidden once it rests on the close page: faded and made
        /// non-blocking if a CanvasGroup is assigned, otherwise its snap GameObject is deactivated.
        /// </summary>
        [SerializeField]
        private bool _disableIfClose;

        private Action _okCallback;
        private Action _cancelCallback;
        private Coroutine _openCoroutine;

        private CoroutineManager _coroutineManager;

        /// <summary>
        /// Intent flag, set by Open and cleared by Close, which lets OnSelectionChangeEnd skip
        /// hiding a window that was reopened while scrolling shut.
        /// </summary>
        private bool _opened;

        public bool Active => _scrollSnap != null;
        /// <summary>
        /// True while the snap is off the close page, or, with _disableIfClose, while the window is
        /// still enabled. For example, right after Close the snap sits on _closePage, but Opened
        /// stays true until the scroll-end event hides it.
        /// </summary>
        public bool Opened => _scrollSnap != null && (_scrollSnap.CurrentPage != _closePage || (_disableIfClose && (_canvasGroup != null ? _canvasGroup.blocksRaycasts : _scrollSnap.gameObject.activeSelf)));

        /// <summary>
        /// Wires both buttons and the scroll-end event, then starts Start through the given
        /// manager, because this class cannot run coroutines itself.
        /// </summary>
        public virtual void Initialize(CoroutineManager coroutineManager)
        {
            _okButton.onClick.AddListener(OnOkButtonClick);
            _cancelButton.onClick.AddListener(OnCancelButtonClick);
            _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEnd);
            coroutineManager.StartCoroutine(Start());
        }

        private IEnumerator Start()
        {
            if (_disableIfClose)
            {
                // With _disableIfClose, the window is hidden one frame after initialization, so it
                // begins closed.
                yield return null;

                DisableWindow(_scrollSnap, _canvasGroup);
            }
        }

        public void Open(CoroutineManager coroutineManager, Action okCallback, Action cancelCallback)
        {
            _opened = true;
            _coroutineManager = coroutineManager;
            _okCallback = okCallback;
            _cancelCallback = cancelCallback;
            // The handle is kept so Close can stop an open that has not finished.
            _openCoroutine = _coroutineManager.StartCoroutine(OpenCoroutine());
        }

        private IEnumerator OpenCoroutine()
        {
            // If the window's GameObject is inactive, it is enabled and one frame passes before
            // the page change below.
            if (_disableIfClose && !_scrollSnap.gameObject.activeSelf)
            {
                EnableWindow(_scrollSnap, _canvasGroup);
                yield return null;
            }

            // Enabled again in every case, which covers the CanvasGroup variant and windows that
            // were never deactivated.
            EnableWindow(_scrollSnap, _canvasGroup);
            _scrollSnap.ChangePage(_openPage);
            _openCoroutine = null;
        }

        public void Close()
        {
            _opened = false;
            // Close only scrolls to the close page; hiding the window waits for
            // OnSelectionChangeEnd.
            _scrollSnap.ChangePage(_closePage);

            // Stopping a pending open keeps it from scrolling back to _openPage after the dialog
            // has been closed.
            if (_openCoroutine != null)
            {
                _coroutineManager.StopCoroutine(_openCoroutine);
                _openCoroutine = null;
            }
        }

        /// <summary>
        /// A CanvasGroup takes priority, and the GameObject is toggled only when none is assigned;
        /// DisableWindow mirrors this.
        /// </summary>
        protected virtual void EnableWindow(Component go, CanvasGroup canvasGroup)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
            }
            else if (this != null && go != null)
            {
                go.gameObject.SetActive(true);
            }
        }

        protected virtual void DisableWindow(Component go, CanvasGroup canvasGroup)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
            }
            else if (this != null && go != null)
            {
                go.gameObject.SetActive(false);
            }
        }

        private void OnSelectionChangeEnd(int page)
        {
            // Hides only when the scroll settles on the close page, hiding is enabled and no Open
            // has happened since Close.
            if (page == _closePage && _disableIfClose && !_opened)
            {
                DisableWindow(_scrollSnap, _canvasGroup);
            }
        }
        
        /// <summary>
        /// Both buttons play the click sound and then run whichever callback the latest Open
        /// stored.
        /// </summary>
        protected virtual void OnOkButtonClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Click);
            _okCallback.SafeInvoke();
        }
        
        protected virtual void OnCancelButtonClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Click);
            _cancelCallback.SafeInvoke();
        }
    }

    /// <summary>
    /// Adds a second snap whose page 0 is the normal view and page 1 is the error view shown when
    /// no rewarded ad is available.
    /// </summary>
    [Serializable]
    public class RewardDialog : Dialog
    {
        [SerializeField]
        private ScrollSnapBase _rewardedScrollSnap;

        public override void Initialize(CoroutineManager _coroutineManager)
        {
            base.Initialize(_coroutineManager);
            _rewardedScrollSnap.OnSelectionChangeEndEvent.AddListener(OnRewardSelectionChangeEndEvent);
        }

        protected virtual void OnRewardSelectionChangeEndEvent(int page)
        {
            // As soon as the error page settles, the snap scrolls back to page 0, so the error is
            // shown briefly and then cleared.
            if (page == 1)
            {
                _rewardedScrollSnap.ChangePage(0);
            }
        }

        public void RewardError()
        {
            _rewardedScrollSnap.ChangePage(1);
        }
    }
}
