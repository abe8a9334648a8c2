/*
 * Drives the all-in booster button, which starts hidden and inactive until image progress reaches
 * a config threshold. After a partial viewer tween arms it, a qualifying progress signal may start
 * a wait that offers a reward dialog. Later signals close that dialog at full progress or just
 * reveal the button. _canShow counts open banners and sharing zooms, and the wait holds until it
 * is zero. Accepting the reward grants one use and shows a confirm dialog, which either runs the
 * all-in action or restores the previously selected symbol.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class UIMagicAllInItem : UIMagicItem
{
    [Inject] private readonly ViewerManager _viewerManager;
    [Inject] private readonly UIAllInDialog _allInDialog;
    [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;

    /// <summary>
    /// False means armed, so the next qualifying progress signal may start the reward-offer wait.
    /// True means that step is done or skipped.
    /// </summary>
    private bool _showProgressDialog;
    /// <summary>
    /// While true the button is hidden and ignores selection and symbol changes; DeclineReward
    /// clears it.
    /// </summary>
    private bool _deactivate;
    /// <summary>
    /// Count of open banners plus sharing zooms; the offer waits until this is zero.
    /// </summary>
    private int _canShow;

    /// <summary>
    /// Last symbol set that was not this item, restored when the confirm dialog is declined.
    /// </summary>
    private LayerSymbolItem _oldSymbolItem;

    private Coroutine _openDialogWaitCoroutine;

    protected override void Awake()
    {
        base.Awake();

        _showProgressDialog = true;
        _deactivate = true;
        // A zero size keeps the button invisible until DeclineReward rescales it.
        _rectTransform.sizeDelta = Vector3.zero;
    }

    public override void SetSymbol(LayerSymbolItem symbol, int index, int count = 1)
    {
        base.SetSymbol(symbol, index, count);

        // Progress is tracked even in the tutorial, where it only leads to DeclineReward revealing
        // the button.
        _signalBus.Subscribe<ProgressImageSignal>(OnProgressImageSignal);

        if(!TutorialManager.Activate)
        {
            _signalBus.Subscribe<ContinueColoringImageSignal>(OnContinueColoringImage);

            _signalBus.Subscribe<ScrollBannerViewSignal>(OnAdsBannerView);
            _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
            _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);
        }
    }

    protected override void SelectSymbol()
    {
        if (!_deactivate)
        {
            // A selection cancels any pending reward offer.
            if(_openDialogWaitCoroutine != null)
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

                // Outside the tutorial, use goes through the confirm dialog; ConfirmAllIn then
                // performs the action.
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

        // A partial tween while still hidden arms the progress dialog; a full tween leaves the
        // flag unchanged.
        if (_deactivate && !signal.Full)
        {
            _showProgressDialog = false;
        }
    }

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
            _allInDialog.Open(true,
                () => ConfirmAllIn(),
                () => DeclineAllIn());
        }
        else
        {
            // The reward offer opens one second later, in a coroutine that
            // _openDialogWaitCoroutine does not hold.
            _coroutineManager.StartCoroutine(OpenDialogCoroutine());
        }
    }

    protected virtual IEnumerator OpenDialogCoroutine()
    {
        yield return new WaitForSeconds(1);

        _allInDialog.Open(false, 
            () => ConfirmReward(), 
            () => DeclineReward());
    }

    protected virtual void ConfirmReward()
    {
        // An accepted reward adds exactly one use, then confirmation opens and the button is
        // revealed.
        CurrentCount++;

        OpenDialog(true);
        DeclineReward();
    }

    protected virtual void DeclineReward()
    {
        // Scales the button through OnScaleSymbolItem with UISymbolDisabledSize and clears
        // _deactivate, undoing the hiding from Awake.
        OnScaleSymbolItem(_gameConfig.UISymbolDisabledSize, false);

        _deactivate = false;
    }

    protected virtual void ConfirmAllIn()
    {
        _viewerManager.ClickAction(_symbol);
    }

    protected virtual void DeclineAllIn()
    {
        // Reselects the previous symbol and passes this item's CanUseChecker along with it.
        _signalBus.Fire(new SetSymbolSignal(_oldSymbolItem, CanUseChecker));
    }

    protected override void OnAddMagicItem(GameEnums.SymbolItems item, uint amount)
    {
        if (item == _magicItem)
        {
            // Unlike UIMagicItem's handler, the amount is not multiplied by _rewardedCount and no
            // auto-select happens.
            CurrentCount += amount;

            if (!TutorialManager.Activate)
            {
                OpenDialog(true);
                DeclineReward();

                AnalyticsManager.LogBoosterItemAdd(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
            }
        }
    }

    private void OnContinueColoringImage(ContinueColoringImageSignal signal)
    {
        if (!signal.Continue)
        {
            if(_openDialogWaitCoroutine != null)
            {
                _coroutineManager.StopCoroutine(_openDialogWaitCoroutine);
                _openDialogWaitCoroutine = null;
            }

            if (!TutorialManager.Activate)
            {
                // Leaving the image hides the button again and resets the counter, so banners or
                // zooms still open are forgotten.
                _deactivate = true;
                _rectTransform.sizeDelta = Vector3.zero;

                _canShow = 0;
            }
        }
    }

    private void OnProgressImageSignal(ProgressImageSignal signal)
    {
        OnProgressImageSignal(signal.Progress);
    }

    private void OnProgressImageSignal(float progress)
    {
        if(progress >= _gameConfig.MagicAllInActivateCoef)
        {
            // Offers are skipped in the tutorial, with a subscription, or until the global
            // progress list holds more images than the config count; those cases just reveal the
            // button.
            if (!TutorialManager.Activate && !_hasSubscription && _runtimeGameConfig.ProgressImagesGlobal.Images != null && _runtimeGameConfig.ProgressImagesGlobal.Images.Count > _gameConfig.GetImageBeforeShowHatWindow)
            {
                if (!_showProgressDialog)
                {
                    _showProgressDialog = true;

                    // The offer starts only below full progress, more than two seconds after level
                    // load, and when none is pending.
                    if (progress < 1.0f && Time.timeSinceLevelLoad > 2.0f && _openDialogWaitCoroutine == null)
                    {
                        _openDialogWaitCoroutine = _coroutineManager.StartCoroutine(OpenDialogWaitCoroutine());
                    }
                }
                else
                {
                    // At full progress any pending offer is cancelled and the dialog is closed.
                    if (progress >= 1.0f)
                    {
                        if(_openDialogWaitCoroutine != null)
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

    private IEnumerator OpenDialogWaitCoroutine()
    {
        yield return new WaitForSeconds(1);
        // The wait lasts at least one second and then until every banner and sharing zoom has
        // closed. With the delay in OpenDialogCoroutine, the offer appears at least two seconds
        // after the wait starts.
        yield return new WaitUntil(() => _canShow == 0);

        // The subscription is queried live here rather than read from the cached flag.
        if (!_iapManager.HasSubscription())
        {
            OpenDialog(false);
        }

        _openDialogWaitCoroutine = null;
    }
}
