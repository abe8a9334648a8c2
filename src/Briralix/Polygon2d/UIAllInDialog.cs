/*
 * Shows the two pop-ups around the All In booster: a reward offer that plays a rewarded ad, and a
 * confirmation dialog. Open picks one of them, gives it accept and decline lambdas, and registers
 * the same decline with the back-button manager under _backObject. Every exit path removes that
 * back action, lifts the matching kind of blur and closes the dialog before it runs the caller's
 * callback. Each dialog is a nested Dialog that shows and hides by paging a scroll snap between an
 * open page and a close page, and Awake wires its buttons.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIAllInDialog : MonoBehaviour
    {
        [SerializeField] private RewardDialog _rewardDialog;
        [SerializeField] private Dialog _confirmDialog;
        [SerializeField] private Toggle _noShowAgainToggle;
        [Inject] private readonly CoroutineManager _coroutineManager;
        [Inject] private readonly AdsManager _adsManager;
        [Inject] private readonly BackButtonManager _backButtonManager;
        [Inject] private readonly UIBlackoutImage _blur;
        [Inject] private readonly SignalBus _signalBus;
        /// <summary>
        /// One key for this component's back-button action, so Close and each handler can remove it
        /// without holding the lambda.
        /// </summary>
        private readonly object _backObject = new object();
        private Action _rewardCallback;
        private Action _declineCallback;

        private void Awake()
        {
            // The reward dialog is optional: without a scroll snap it is not initialized, and its
            // Opened stays false, so Close skips it.
            if (_rewardDialog.Active)
            {
                _rewardDialog.Initialize(_coroutineManager);
            }
            _confirmDialog.Initialize(_coroutineManager);
        }

        /// <summary>
        /// With confirm true the confirmation opens over the raw-only blur and fires
        /// OnSharingZoominSignal. Otherwise the reward offer opens, unless the player chose not to
        /// see it again. In that case declineCallback runs at once with no UI: with the hide pref
        /// set, Open(false, r, d) only invokes d.
        /// </summary>
        public void Open(bool confirm, Action rewardCallback, Action declineCallback)
        {
            if (confirm)
            {
                _blur.ActivateOnlyRaw();
                _signalBus.Fire<OnSharingZoominSignal>();
                _confirmDialog.Open(_coroutineManager, ()=> { ConfirmAllIn(rewardCallback); }, ()=> { DeclineAllIn(declineCallback); });
                // Back acts exactly as Decline, including the zoom-out signal.
                _backButtonManager.AddAction(() => { DeclineAllIn(declineCallback); }, _backObject);
            }
            else if (!UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.all_in_dialog_hide))
            {
                _blur.Activate();
                _rewardDialog.Open(_coroutineManager, ()=> { ConfirmReward(rewardCallback); }, ()=> { DeclineReward(declineCallback); });
                _backButtonManager.AddAction(() => { DeclineReward(declineCallback); }, _backObject);
            }
            else
            {
                declineCallback.SafeInvoke();
            }
        }

        public void Close()
        {
            // A dialog closed by a button or from outside takes its back action with it.
            _backButtonManager.RemoveAction(_backObject);
            // Each dialog undoes the blur kind that Open used for it: Deactivate for the reward
            // offer, DeactivateOnlyRaw for the confirmation. This path invokes no callback and
            // fires no signal.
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

        /// <summary>
        /// The callback is not invoked here but handed to PlayRewardAd. With no rewarded ad
        /// available, the dialog stays open with its back action still registered and only shows
        /// its error page.
        /// </summary>
        protected virtual void ConfirmReward(Action callback)
        {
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
                _rewardDialog.RewardError();
            }
        }

        /// <summary>
        /// Both reward exits store the toggle; SaveToggler only ever sets the hide pref to true.
        /// </summary>
        protected virtual void DeclineReward(Action callback)
        {
            _backButtonManager.RemoveAction(_backObject);
            _blur.Deactivate();
            SaveToggler();
            _rewardDialog.Close();
            callback.SafeInvoke();
        }

        /// <summary>
        /// Accepting closes without OnSharingZoomoutSignal, which only DeclineAllIn fires.
        /// </summary>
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

        protected virtual void SaveToggler()
        {
            if (_noShowAgainToggle.isOn)
            {
                UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.all_in_dialog_hide, true, true);
            }
        }

        /// <summary>
        /// A serializable plain class with no Unity callbacks of its own, so Initialize must be
        /// called and its coroutines run through a CoroutineManager. With _disableIfClose it also
        /// hides the window (canvas group or GameObject) once the close page is reached.
        /// </summary>
        [Serializable]
        public class Dialog
        {
            [SerializeField] private CanvasGroup _canvasGroup;
            [SerializeField] private ScrollSnapBase _scrollSnap;
            [SerializeField] private Button _okButton;
            [SerializeField] private Button _cancelButton;
            [SerializeField] private int _openPage;
            [SerializeField] private int _closePage;
            [SerializeField] private bool _disableIfClose;
            private Action _okCallback;
            private Action _cancelCallback;
            private Coroutine _openCoroutine;
            private CoroutineManager _coroutineManager;
            /// <summary>
            /// Set by Open and cleared by Close. It is checked when the closing scroll ends, so a
            /// dialog reopened in the meantime is not hidden.
            /// </summary>
            private bool _opened;
            public bool Active { get { return _scrollSnap != null; } }
            /// <summary>
            /// Counts as open while off the close page, or, when it hides on close, while its group
            /// still blocks input or, without a group, while its object is active.
            /// </summary>
            public bool Opened { get { return _scrollSnap != null && (_scrollSnap.CurrentPage != _closePage || (_disableIfClose && (_canvasGroup != null ? _canvasGroup.blocksRaycasts : _scrollSnap.gameObject.activeSelf))); } }
            
            public virtual void Initialize(CoroutineManager coroutineManager)
            {
                _okButton.onClick.AddListener(OnOkButtonClick);
                _cancelButton.onClick.AddListener(OnCancelButtonClick);
                _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEnd);
                coroutineManager.StartCoroutine(Start());
            }

            /// <summary>
            /// Hides a _disableIfClose window one frame after Initialize; other windows are left as
            /// they are.
            /// </summary>
            private IEnumerator Start()
            {
                if (_disableIfClose)
                {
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
                // Runs in a coroutine so it can wait a frame. The handle is kept so Close can
                // cancel an open that is still pending.
                _openCoroutine = _coroutineManager.StartCoroutine(OpenCoroutine());
            }
            
            private IEnumerator OpenCoroutine()
            {
                // When the snap's object is inactive, EnableWindow runs, one frame passes, then it
                // runs again before the page change.
                if (_disableIfClose && !_scrollSnap.gameObject.activeSelf)
                {
                    EnableWindow(_scrollSnap, _canvasGroup);
                    yield return null;
                }
                EnableWindow(_scrollSnap, _canvasGroup);
                _scrollSnap.ChangePage(_openPage);
                _openCoroutine = null;
            }
            
            public void Close()
            {
                _opened = false;
                _scrollSnap.ChangePage(_closePage);
                // Stopping a pending open keeps its delayed ChangePage(_openPage) from undoing
                // this close.
                if (_openCoroutine != null)
                {
                    _coroutineManager.StopCoroutine(_openCoroutine);
                    _openCoroutine = null;
                }
            }
            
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
                // Hides only when the snap settles on the close page and no Open came in after
                // Close.
                if (page == _closePage && _disableIfClose && !_opened)
                {
                    DisableWindow(_scrollSnap, _canvasGroup);    
                }
            }
            
            protected virtual void OnOkButtonClick()
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                _okCallback.SafeInvoke();
            }
            
            protected virtual void OnCancelButtonClick()
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                _cancelCallback.SafeInvoke();
            }
        }

        /// <summary>
        /// RewardError scrolls the second snap to page 1, and once it settles there the listener
        /// scrolls it back to page 0, so the error page shows only briefly.
        /// </summary>
        [Serializable]
        public class RewardDialog : Dialog
        {
            [SerializeField] private ScrollSnapBase _rewardedScrollSnap;
            
            public override void Initialize(CoroutineManager _coroutineManager)
            {
                base.Initialize(_coroutineManager);
                _rewardedScrollSnap.OnSelectionChangeEndEvent.AddListener(OnRewardSelectionChangeEndEvent);
            }

            protected virtual void OnRewardSelectionChangeEndEvent(int page)
            {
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
}
