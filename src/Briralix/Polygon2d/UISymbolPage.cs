/*
 * Rebuilds a page of symbol buttons. Every previously created item is destroyed, then each symbol
 * gets one activated clone of the template, parented here and given its index and the total count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Briralix.Polygon2d
{
	public class UISymbolPage : MonoBehaviour
	{
		[SerializeField] private UISymbolItem _baseSymbolItem;

		private readonly List<UISymbolItem> _symbolItems = new List<UISymbolItem>();

		public void SetSymbols(List<LayerSymbolItem> symbols)
		{
			foreach (var item in _symbolItems)
			{
				Destroy(item.gameObject);
			}
			_symbolItems.Clear();
			for (int i = 0; i < symbols.Count; i++)
			{
				UISymbolItem symbolItem = Instantiate(_baseSymbolItem, transform);
				symbolItem.SetSymbol(symbols[i], i, symbols.Count);
				symbolItem.gameObject.SetActive(true);
				_symbolItems.Add(symbolItem);
			}
		}
	}
}
