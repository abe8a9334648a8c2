/*
 * Rebuilds a page of symbol items: the items from the previous call are destroyed, then the
 * template is cloned once per symbol under this transform with its index and the total count.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISymbolPage : MonoBehaviour
{
	[SerializeField]
	private UISymbolItem _baseSymbolItem;
	
	private readonly List<UISymbolItem> _symbolItems = new List<UISymbolItem>(); 
	
	public void SetSymbols(List<LayerSymbolItem> symbols)
	{
		foreach (var symbol in _symbolItems)
		{
			Destroy(symbol.gameObject);
		}

		_symbolItems.Clear();
		
		for (int i = 0; i < symbols.Count; i++)
		{
			var symbolItem = Instantiate(_baseSymbolItem, transform);
			symbolItem.SetSymbol(symbols[i], i, symbols.Count);
			symbolItem.gameObject.SetActive(true);
			
			_symbolItems.Add(symbolItem);
		}
	}
}
