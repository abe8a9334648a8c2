/*
 * Scrollable panel of symbol items. SetSymbols runs as a coroutine: it clears the optional
 * occlusion helper, destroys the old items, clones the template once per symbol into the scroll
 * content and plays the position tween with false, while a completed image plays it with true. In
 * tutorial mode, Start waits two frames, then resets the scroll to position zero and enables the
 * blocking scroll rect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;
using Briralix;
using Briralix.Polygon2d;

public class UISymbolsPanel : MonoBehaviour
{
	[SerializeField]
	private ScrollRect _scrollRect;

	[SerializeField]
	private UISymbolItem _baseSymbolItem;

	[SerializeField]
	private UI_ScrollRectOcclusion _scrollRectOcclusion;
	
	[SerializeField]
	private UIRectTransformTweenPositition _positionTweener;
	
	[SerializeField]
	private ScrollRect _blockScrollRect;
	
	[SerializeField]
	private ScrollRectEnsureVisible _scrollRectEnsureVisible;
	
    [Inject]
    private readonly CoroutineManager _coroutineManager;
    
    [Inject]
	private readonly SignalBus _signalBus;

	private readonly List<UISymbolItem> _symbolItems = new List<UISymbolItem>(); 
	
	private void Awake()
	{
		_signalBus.Subscribe<CompleteImageSignal>(OnCompleteImage);
	}

	private IEnumerator Start()
	{
		if (TutorialManager.Activate)
		{
			yield return null;
			yield return null;
			
			this._scrollRect.normalizedPosition = Vector2.zero;
			this._blockScrollRect.enabled = true;
		}
	}

	public void SetSymbols(List<Briralix.Polygon2d.LayerSymbolItem> symbols)
	{
		_coroutineManager.StartCoroutine(SetSymbolsCoroutine(symbols));
	}

	private IEnumerator SetSymbolsCoroutine(List<Briralix.Polygon2d.LayerSymbolItem> symbols)
	{
		// The occlusion helper is optional, and every use of it is guarded.
		if (this._scrollRectOcclusion != null)
		{
			this._scrollRectOcclusion.ClearItems();
			this._scrollRectOcclusion.SetStatusGridComponents(true);
		}

		foreach (var symbol in _symbolItems)
		{
			Destroy(symbol.gameObject);
		}

		_symbolItems.Clear();
		
		for (int i = 0; i < symbols.Count; i++)
		{
			var symbolItem = Instantiate(_baseSymbolItem, _scrollRect.content);
			symbolItem.SetSymbol(symbols[i], i, symbols.Count);
			symbolItem.gameObject.SetActive(true);
			
			_symbolItems.Add(symbolItem);
		}

		_positionTweener.Play(false, _coroutineManager);
		
		if (this._scrollRectOcclusion != null)
		{
			// One frame passes after the new items are added before the occlusion helper is
			// reinitialized over them.
			yield return null;
			
			this._scrollRectOcclusion.ReInit();
		}
	}

	private void OnCompleteImage()
	{
		_positionTweener.Play(true, _coroutineManager);
	}
}
