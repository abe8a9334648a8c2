/*
 * Hint booster that, when selected and usable, locates an unfinished symbol's layer image and
 * spends one hint.
 */
using UnityEngine;

public class UIMagicHintItem : UIMagicCountItem
{
    private LayerSymbolItem _oldSymbolItem;
    
    protected override void Awake()
    {
        base.Awake();
        
        // In the tutorial the button is forced visible.
        if (TutorialManager.Activate)
        {
            gameObject.SetActive(true);
        }
    }

    protected override void OnSetSymbol(LayerSymbolItem symbol)
    {
        if (symbol != _symbol && symbol != null)
        {
            _oldSymbolItem = symbol;
        }

        // The base OnSetSymbol is never called.
        if (symbol == _symbol && CanUse)
        {
            CanUseChecker(() =>
            {
                // A missing, non-Symbol or completed target is replaced through
                // GetNextSymbolSignal, whose callback stores the symbol it receives.
                if (_oldSymbolItem == null || !_oldSymbolItem.ItemType.Equals(GameEnums.SymbolItems.Symbol) || _oldSymbolItem.IsComplete)
                {
                    _signalBus.Fire(new GetNextSymbolSignal(s => _oldSymbolItem = s));
                }

                _signalBus.Fire(new FindLayerImageBySymbolSignal(_oldSymbolItem));

                if (CanDecrement)
                {
                    CurrentCount--;
                }

                LogUsed();
            });
        }
    }
}
