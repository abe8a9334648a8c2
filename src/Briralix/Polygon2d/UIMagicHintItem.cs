/*
 * A hint booster. When OnSetSymbol receives a different non-null symbol, that symbol is
 * remembered. When it receives the item's own symbol while usable, FindLayerImageBySymbolSignal
 * fires for the remembered symbol and one use is spent if decrements apply.
 */
namespace Briralix.Polygon2d
{
    public class UIMagicHintItem : UIMagicCountItem
    {
		private LayerSymbolItem _oldSymbolItem;
		protected override void Awake()
		{
			base.Awake();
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
			if (symbol == _symbol && CanUse)
			{
				CanUseChecker(() =>
				{
					// If no symbol is remembered, or the remembered one is not a Symbol item or is
					// complete, GetNextSymbolSignal fires first so its callback can replace
					// _oldSymbolItem.
					if (_oldSymbolItem == null || _oldSymbolItem.ItemType != GameEnums.SymbolItems.Symbol || _oldSymbolItem.IsComplete)
					{
						_signalBus.Fire(new GetNextSymbolSignal((s) =>
						{
							_oldSymbolItem = s;
						}));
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
}
