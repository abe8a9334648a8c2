/*
 * Base behaviour for a booster button that holds a count of charges of one _magicItem. Selecting
 * passes tutorial gating, then either selects the symbol or, with no charges and no subscription,
 * opens an add-booster menu or a paid banner. Charges arrive through AddMagicItemSignal, scaled by
 * the configured reward count. Each use of this symbol removes one charge unless a subscription
 * covers it. Start builds the button's own LayerSymbolItem, and SetSymbol subscribes to the
 * signals, so counts only react after that call.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIMagicItem : UIActionItem
    {
        [SerializeField] protected GameEnums.SymbolItems _magicItem;
        /// <summary>
        /// Charges per grant; SetSymbol replaces it with the GetBoostersRewardedCount entry when
        /// one exists for this item.
        /// </summary>
        [SerializeField] protected uint _rewardedCount = 1;
        [SerializeField] protected bool _setSymbolAfterUsing;
        [Inject] protected readonly UIBusterAddMenu _busterAddMenu;
        [Inject] protected readonly IAPManager _iapManager;
        [Inject] protected readonly AdsManager _adsManager;
        [Inject] protected readonly UIPaidBannerManager _paidBanner;
        protected uint _currentCount;
        protected bool _hasSubscription;

        public virtual uint CurrentCount
        {
            get { return _currentCount; }
            protected set
            {
                _currentCount = value;
            }
        }
        
        protected virtual bool CanUse
        {
            get
            {
                return CurrentCount > 0 || _hasSubscription;
            }
        }

        /// <summary>
        /// Decrements only when positive, so the uint cannot wrap. Subscribers keep their charges
        /// outside the tutorial, and manual debug builds never consume them.
        /// </summary>
        protected virtual bool CanDecrement
        {
            get
            {
                if (CurrentCount > 0)
                {
                    if (!_hasSubscription || TutorialManager.Activate)
                    {
                        return !DebugModeManager.isManualDebugBuild;
                    }
                }
                return false;
            }
        }

        protected virtual void Start()
        {
            _firstStart = false;
            SetSymbol(new LayerSymbolItem() { ItemType = _magicItem }, 0);
        }
        
        public override void SetSymbol(LayerSymbolItem symbol, int index, int count = 1)
        {
            _hasSubscription = _iapManager.HasSubscription();
            base.SetSymbol(symbol, index, count);
            _signalBus.Subscribe<UseSymbolSignal>(OnUseSymbol);
            _signalBus.Subscribe<AddMagicItemSignal>(OnAddMagicItem);
            _signalBus.Subscribe<OnBuySubscriptionSignal>(OnBuySubscription);
            Dictionary<GameEnums.SymbolItems, uint> boosters = _gameConfig.GetBoostersRewardedCount;
            if (boosters.ContainsKey(_magicItem))
            {
                _rewardedCount = boosters[_magicItem];
            }
        }

        protected override void SelectSymbol()
        {
            bool canUse = true;
            if (TutorialManager.Activate)
            {
                // Item types without a case keep TutorialAction.Initialize. If the tutorial
                // rejects the action, the click does nothing.
                GameEnums.TutorialAction action = GameEnums.TutorialAction.Initialize;
                switch (_magicItem)
                {
                    case GameEnums.SymbolItems.MagicWand:
                        action = GameEnums.TutorialAction.MagicWardSelect;
                        break;
                    case GameEnums.SymbolItems.AllIn:
                        action = GameEnums.TutorialAction.AllInSelect;
                        break;
                    case GameEnums.SymbolItems.Hint:
                        action = GameEnums.TutorialAction.UseHint;
                        break;
                }
                canUse = _tutorialManager.CheckAction(action);
            }
            if (canUse)
            {
                if (CanUse)
                {
                    AudioManager.PlayOneShot(GameEnums.Sounds.SelectBuster);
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
            // Another symbol is always passed on, but this button's own symbol only when it can be
            // used. Selection analytics are logged only for the own symbol outside the tutorial.
            if (symbol != _symbol || CanUse)
            {
                base.OnSetSymbol(symbol);
                if (!TutorialManager.Activate && symbol == _symbol)
                {
                    AnalyticsManager.LogBoosterItemSelect(RuntimeGameConfig.ImageItemKey, _magicItem.ToString(), UISymbolItem.LastColor);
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
                // A grant of amount 1 with _rewardedCount 3 adds 3 charges; in the tutorial it
                // adds 1.
                CurrentCount += amount * (TutorialManager.Activate ? 1u : _rewardedCount);
                if (!TutorialManager.Activate)
                {
                    if (_symbol.AutoSelect)
                    {
                        SelectSymbol();
                    }
                    AnalyticsManager.LogBoosterItemAdd(RuntimeGameConfig.ImageItemKey, _magicItem.ToString(), UISymbolItem.LastColor);
                }
            }
        }
        
        protected virtual void OnAddClick()
        {
            if (!TutorialManager.Activate)
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                // The paid banner is used only when no booster ad is available and the config
                // enables it. Otherwise the menu's first callback fires AddMagicItemSignal with 1,
                // which returns through OnAddMagicItem and is multiplied there. Its second
                // callback rereads the subscription before auto-selecting.
                if (!_adsManager.CanBoosterRewardAd() && _gameConfig.ShowSpecialBanner)
                {
                    _paidBanner.OpenBanner((result) =>
                    {
                        if (result && _symbol.AutoSelect)
                        {
                            SelectSymbol();
                        }
                    }, GameEnums.BannerPlacements.boosters);
                }
                else
                {
                    _busterAddMenu.OpenBanner(_symbol.ItemType, () => { _signalBus.Fire(new AddMagicItemSignal(_magicItem, 1)); },
                        () =>
                        {
                            _hasSubscription = _iapManager.HasSubscription();
                            if (_symbol.AutoSelect)
                            {
                                SelectSymbol();
                            }
                        }
                    );
                }
            }
        }

        protected virtual void OnUseSymbol(UseSymbolSignal signal)
        {
            OnUseSymbol(signal.SymbolItem);
        }
        
        protected virtual void OnUseSymbol(LayerSymbolItem symbol)
        {
            // Reference comparison: only uses of this button's own LayerSymbolItem count.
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

        /// <summary>
        /// Calls the UIActionItem versions directly, skipping this class's CanUse check and
        /// selection logging.
        /// </summary>
        protected virtual void SetSymbolAfterUsing()
        {
            if (!TutorialManager.Activate)
            {
                base.OnSetSymbol(_symbol);
                base.SelectSymbol();
            }
        }
        
        protected virtual void LogUsed()
        {
            if (!TutorialManager.Activate)
            {
                AnalyticsManager.LogBoosterItemUse(RuntimeGameConfig.ImageItemKey, _magicItem.ToString(), UISymbolItem.LastColor);
            }
        }

        /// <summary>
        /// Sets the flag without asking IAPManager; SetSymbol and the add menu refresh it from
        /// HasSubscription.
        /// </summary>
        protected virtual void OnBuySubscription()
        {
            _hasSubscription = true;;
        }
    }
}
