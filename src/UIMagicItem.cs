/*
 * Base booster button that turns a selection or a use signal into spending a counted item.
 * SetSymbol caches the subscription state, subscribes to use, add and purchase signals, and reads
 * the per-item reward multiplier. A selection goes through tutorial gating and CanUse. Without
 * uses it opens the add flow, whose reward arrives back as an AddMagicItemSignal. Subclasses
 * change counting, display and dialogs through the virtual members.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIMagicItem : UIActionItem
{
    [SerializeField]
    protected GameEnums.SymbolItems _magicItem;
    /// <summary>
    /// When set, each use reselects this item outside the tutorial.
    /// </summary>
    [SerializeField]
    protected bool _setSymbolAfterUsing;

    [Inject] protected readonly UIBusterAddMenu _busterAddMenu;
    [Inject] protected readonly IAPManager _iapManager;
    [Inject] protected readonly AdsManager _adsManager;
    [Inject] protected readonly UIPaidBannerManager _paidBanner;

    protected uint _currentCount;

    /// <summary>
    /// Cached at SetSymbol and set by a purchase signal; not re-queried otherwise.
    /// </summary>
    protected bool _hasSubscription;

    /// <summary>
    /// Multiplier for added items outside the tutorial; the config value overrides this default.
    /// </summary>
    [SerializeField]
    protected uint _rewardedCount = 1;

    public virtual uint CurrentCount
    {
        get => _currentCount;
        protected set
        {
            _currentCount = value;
        }
    }

    protected virtual bool CanUse
    {
        // A subscription allows use even at a count of zero.
        get => (CurrentCount > 0) || _hasSubscription;
    }

    protected virtual bool CanDecrement
    {
        // Subscribers spend nothing outside the tutorial, and manual debug builds never spend.
        get => CurrentCount > 0 && (!_hasSubscription || TutorialManager.Activate) && !DebugModeManager.isManualDebugBuild;
    }

    protected virtual void Start()
    {
        _firstStart = false;

        // Each booster acts as its own symbol, typed by _magicItem, at index 0.
        LayerSymbolItem symbolItem = new LayerSymbolItem() { ItemType = _magicItem };
        SetSymbol(symbolItem, 0);
    }

    public override void SetSymbol(LayerSymbolItem symbol, int index, int count = 1)
    {
        // Cached first so later checks in this and subclass SetSymbol use current state.
        _hasSubscription = _iapManager.HasSubscription();

        base.SetSymbol(symbol, index, count);
        _signalBus.Subscribe<UseSymbolSignal>(OnUseSymbol);
        _signalBus.Subscribe<AddMagicItemSignal>(OnAddMagicItem);

        _signalBus.Subscribe<OnBuySubscriptionSignal>(OnBuySubscription);

        var value = _gameConfig.GetBoostersRewardedCount;

        if (value.ContainsKey(_magicItem))
        {
            _rewardedCount = value[_magicItem];
        }
    }

    protected override void SelectSymbol()
    {
        bool tutorialCheck = true;

        if (TutorialManager.Activate)
        {
            GameEnums.TutorialAction tutorialAction = GameEnums.TutorialAction.Initialize;

            // Booster types without a case keep Initialize as their tutorial action.
            switch (_magicItem)
            {
                case GameEnums.SymbolItems.MagicWand:
                    tutorialAction = GameEnums.TutorialAction.MagicWardSelect;
                    break;
                case GameEnums.SymbolItems.AllIn:
                    tutorialAction = GameEnums.TutorialAction.AllInSelect;
                    break;

                case GameEnums.SymbolItems.Hint:
                    tutorialAction = GameEnums.TutorialAction.UseHint;
                    break;
            }

            // The tutorial manager decides whether this selection is allowed.
            tutorialCheck = _tutorialManager.CheckAction(tutorialAction);
        }

        if (tutorialCheck)
        {
            if (CanUse)
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.select_symbol);
                base.SelectSymbol();
            }
            else
            {
                OnAddClick();
            }
        }
    }

    protected override void OnSetSymbol(LayerSymbolItem symbol)
    {
        // Other symbols always pass through; this item's own symbol passes only when usable, and
        // only that case is logged as a select.
        if (symbol != _symbol || CanUse)
        {
            base.OnSetSymbol(symbol);

            if (!TutorialManager.Activate && symbol == _symbol)
            {
                AnalyticsManager.LogBoosterItemSelect(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
            }
        }
    }

    protected virtual void OnAddMagicItem(AddMagicItemSignal signal)
    {
        OnAddMagicItem(signal.SymbolKey, signal.Count);
    }

    protected virtual void OnAddMagicItem(GameEnums.SymbolItems item, uint amount)
    {
        if (item == _magicItem)
        {
            // Outside the tutorial the amount is multiplied: one added with _rewardedCount 3 gives
            // +3. In the tutorial it is added as is.
            CurrentCount += amount * (uint)(TutorialManager.Activate ? 1 : (int)_rewardedCount);

            if (!TutorialManager.Activate)
            {
                if (_symbol.AutoSelect)
                {
                    SelectSymbol();
                }

                AnalyticsManager.LogBoosterItemAdd(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
            }
        }
    }

    protected virtual void OnAddClick()
    {
        if(!TutorialManager.Activate)
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.click_add_sym);

            // With no booster reward ad and the special banner enabled, a paid banner replaces the
            // add menu. The ad banner is restored only when it returns false.
            if (!_adsManager.CanBoosterRewardAd() && _gameConfig.ShowSpecialBanner)
            {
                _adsManager.HideBanner();
                _paidBanner.OpenBanner((result) =>
                {
                    if (result)
                    {
                        if (_symbol.AutoSelect)
                        {
                            SelectSymbol();
                        }
                    }
                    else
                    {
                        _adsManager.ShowBanner();
                    }
                }, GameEnums.BannerPlacements.booster);
            }
            else
            {
                // The menu's reward callback fires AddMagicItemSignal for one item, which returns
                // through OnAddMagicItem and is multiplied there. The other callback reselects
                // when AutoSelect is set.
                _busterAddMenu.OpenBanner(_symbol.ItemType, 
                    () => _signalBus.Fire(new AddMagicItemSignal(_magicItem, 1)), 
                    () =>
                    {
                        if (_symbol.AutoSelect)
                        {
                            SelectSymbol();
                        }
                    });
            }
        }
    }

    protected virtual void OnUseSymbol(UseSymbolSignal signal)
    {
        OnUseSymbol(signal.SymbolItem);
    }

    protected virtual void OnUseSymbol(LayerSymbolItem symbol)
    {
        // Only uses of this item's own symbol count.
        if (_symbol == symbol)
        {
            if (CanDecrement)
            {
                CurrentCount--;
            }

            if (_setSymbolAfterUsing)
            {
                SetSymbolAfterUsing();
            }

            LogUsed();
        }
    }

    protected virtual void SetSymbolAfterUsing()
    {
        if(!TutorialManager.Activate)
        {
            // Calls the UIActionItem versions directly, skipping this class's CanUse check,
            // tutorial gating and sound.
            base.OnSetSymbol(_symbol);

            base.SelectSymbol();
        }
    }

    protected virtual void LogUsed()
    {
        if (!TutorialManager.Activate)
        {
            AnalyticsManager.LogBoosterItemUse(RuntimeGameConfig.ImageItemKey, _magicItem.ToString());
        }
    }

    protected virtual void OnBuySubscription()
    {
        _hasSubscription = true;
    }
}
