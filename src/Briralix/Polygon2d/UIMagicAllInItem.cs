/*
 * Drives the All In booster button, which stays zero-sized and ignores clicks until coloring
 * progress reaches MagicAllInActivateCoef. Progress signals then either reveal it directly through
 * DeclineReward or, for eligible players, start a wait. That wait opens UIAllInDialog's reward
 * offer once the _canShow blocker count is back at zero. Watching the ad adds a charge and leads
 * to the confirmation: accepting passes the symbol to ViewerManager.ClickAction, and declining
 * reselects the previously selected symbol. A ContinueColoringImageSignal with Continue false puts
 * the button back into its hidden state.
 */
using System.Collections;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIMagicAllInItem : UIMagicItem
    {
        [Inject] private readonly ViewerManager _viewerManager;
        [Inject] private readonly UIAllInDialog _allInDialog;
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        /// <summary>
        /// Starts true, which blocks the offer. Only a non-full viewer tween while still hidden
        /// clears it, and the next qualifying progress signal sets it back.
        /// </summary>
        private bool _showProgressDialog;
        private bool _deactivate;
        private LayerSymbolItem _oldSymbolItem;
        /// <summary>
        /// Banner shows and sharing zoom-ins add one; banner hides and finished zoom-outs subtract
        /// one. With a banner shown and then a zoom-in, it is 2, and the offer waits until both are
        /// undone.
        /// </summary>
        private int _canShow;
        private Coroutine _openDialogWaitCoroutine;

        protected override void Awake()
        {
            base.Awake();
            _showProgressDialog = true;
            _deactivate = true;
            // Zero size keeps the button invisible while _deactivate is true.
            _rectTransform.sizeDelta = Vector3.zero;
        }
        
        public override void SetSymbol(LayerSymbolItem symbol, int index, int count = 1)
        {
            base.SetSymbol(symbol, index, count);
            _signalBus.Subscribe<ProgressImageItemsSignal>(OnProgressImageSignal);
            // Outside the tutorial it also tracks the _canShow blockers and the end-of-coloring
            // reset.
            if (!TutorialManager.Activate)
            {
                _signalBus.Subscribe<ContinueColoringImageSignal>(OnContinueColoringImage);
                _signalBus.Subscribe<ScrollBannerViewSignal>(OnAdsBannerView);
                _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
                _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);
            }
        }

        /// <summary>
        /// Clicks are ignored while hidden, and a click cancels a pending offer. With charges or a
        /// subscription, the symbol is selected and the confirmation opens; otherwise the
        /// add-booster flow starts.
        /// </summary>
        protected override void SelectSymbol()
        {
            if (!_deactivate)
            {
                if (_openDialogWaitCoroutine != null)
                {
                    _coroutineManager.StopCoroutine(_openDialogWaitCoroutine);
                    _openDialogWaitCoroutine = null;
                }
                if (TutorialManager.Activate)
                {
                    base.SelectSymbol();
                }
                else if (CanUse)
                {
                    base.SelectSymbol();
                    OpenDialog(true);
                }
                else
                {
                    OnAddClick();
                }
            }
        }

        protected override void PlayViewerTween(PlayViewerTweenSignal signal)
        {
            base.PlayViewerTween(signal);
            if (_deactivate && !signal.Full)
            {
                _showProgressDialog = false;
            }
        }

        /// <summary>
        /// Each other non-null symbol is remembered so DeclineAllIn can reselect it. The selection
        /// is passed on only once the button is revealed.
        /// </summary>
        protected override void OnSetSymbol(LayerSymbolItem symbol)
        {
            if (symbol != _symbol && symbol != null)
            {
                _oldSymbolItem = symbol;
            }
            if (!_deactivate)
            {
                base.OnSetSymbol(symbol);
            }
        }
        
        protected virtual void OpenDialog(bool confirm)
        {
            if (confirm)
            {
                _allInDialog.Open(true, ConfirmAllIn, DeclineAllIn);
            }
            else
            {
                _coroutineManager.StartCoroutine(OpenDialogCoroutine());
            }
        }

        protected virtual IEnumerator OpenDialogCoroutine()
        {
            yield return new WaitForSeconds(1);
            _allInDialog.Open(false, ConfirmReward, DeclineReward);
        }

        /// <summary>
        /// Used as the rewarded-ad callback: it grants one charge, moves on to the confirmation and
        /// reveals the button.
        /// </summary>
        protected virtual void ConfirmReward()
        {
            CurrentCount++;
            OpenDialog(true);
            DeclineReward();
        }

        /// <summary>
        /// Reveals the button at the disabled size and makes it clickable; every path that ends the
        /// hidden state goes through here.
        /// </summary>
        protected virtual void DeclineReward()
        {
            OnScaleSymbolItem(_gameConfig.UISymbolDisabledSize, false);
            _deactivate = false;
        }

        protected virtual void ConfirmAllIn()
        {
            _viewerManager.ClickAction(_symbol, null, Vector2.zero);
        }

        protected virtual void DeclineAllIn()
        {
            _signalBus.Fire(new SetSymbolSignal(_oldSymbolItem, CanUseChecker));
        }
        
        /// <summary>
        /// Unlike the base, amount is added without _rewardedCount and there is no auto-select;
        /// outside the tutorial the confirmation opens at once.
        /// </summary>
        protected override void OnAddMagicItem(GameEnums.SymbolItems item, uint amount)
        {
            if (item == _magicItem)
            {
                CurrentCount += amount;
                if (!TutorialManager.Activate)
                {
                    OpenDialog(true);
                    DeclineReward();
                    AnalyticsManager.LogBoosterItemAdd(RuntimeGameConfig.ImageItemKey, _magicItem.ToString(), UISymbolItem.LastColor);
                }
            }
        }

        private void OnContinueColoringImage(ContinueColoringImageSignal signal)
        {
            if (!signal.Continue)
            {
                if (_openDialogWaitCoroutine != null)
                {
                    _coroutineManager.StopCoroutine(_openDialogWaitCoroutine);
                    _openDialogWaitCoroutine = null;
                }
                if (!TutorialManager.Activate)
                {
                    _deactivate = true;
                    _rectTransform.sizeDelta = Vector3.zero;
                    _canShow = 0;
                }
            }
        }
        
        private void OnProgressImageSignal(ProgressImageItemsSignal itemsSignal)
        {
            OnProgressImageSignal(itemsSignal.Progress);
        }
        
        private void OnProgressImageSignal(float progress)
        {
            if (progress >= _gameConfig.MagicAllInActivateCoef)
            {
                // The offer needs no tutorial, no subscription and more stored images than
                // GetImageBeforeShowHatWindow. If any of these fails, the button is simply
                // revealed.
                if (!TutorialManager.Activate && !_hasSubscription && _runtimeGameConfig.ProgressImagesGlobal.Images != null && _runtimeGameConfig.ProgressImagesGlobal.Images.Count > _gameConfig.GetImageBeforeShowHatWindow)
                {
                    if (!_showProgressDialog)
                    {
                        _showProgressDialog = true;
                        // The wait starts only below full progress, more than 2 seconds after
                        // level load and when none is running. Take progress at the coefficient at
                        // 1.5 s: the offer is marked handled but no wait starts, and the next
                        // signal reveals the button.
                        if (progress < 1 && Time.timeSinceLevelLoad > 2 && _openDialogWaitCoroutine == null)
                        {
                            _openDialogWaitCoroutine = _coroutineManager.StartCoroutine(OpenDialogWaitCoroutine());
                        }
                    }
                    else if (progress >= 1)
                    {
                        // At full progress a pending offer is cancelled and any open All In dialog
                        // is closed.
                        if (_openDialogWaitCoroutine != null)
                        {
                            _coroutineManager.StopCoroutine(_openDialogWaitCoroutine);
                            _openDialogWaitCoroutine = null;
                        }
                        _allInDialog.Close();
                    }
                    else if (_deactivate)
                    {
                        DeclineReward();
                    }
                }
                else
                {
                    DeclineReward();
                }
            }
        }

        private void OnAdsBannerView(ScrollBannerViewSignal signal)
        {
            if (signal.Show)
            {
                _canShow++;
            }
            else
            {
                _canShow--;
            }
        }
        
        private void OnSharingZoomin()
        {
            _canShow++;
        }
        
        private void OnSharingZoomoutFinished()
        {
            _canShow--;
        }

        /// <summary>
        /// The offer appears at least 2 seconds after the wait starts: 1 here plus 1 in
        /// OpenDialogCoroutine, with the blocker wait in between. The subscription is rechecked at
        /// the end.
        /// </summary>
        private IEnumerator OpenDialogWaitCoroutine()
        {
            yield return new WaitForSeconds(1);
            yield return new WaitUntil(() =>
            {
                return _canShow == 0;
            });
            if (!_iapManager.HasSubscription())
            {
                OpenDialog(false);
            }
            _openDialogWaitCoroutine = null;
        }
    }
}
