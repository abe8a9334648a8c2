/*
 * Builds a tabbed category browser inside one shared ScrollRect. AddCategory clones a page
 * template and a button template for each category and stores them in two dictionaries keyed by
 * category id. Each button's callback selects its own page. Initialize picks the starting page one
 * frame later: the id in RuntimeGameConfig.CategoryItemKey if a page exists for it, else the first
 * page. Drag events become one start signal and, once the scroll velocity settles, one end signal,
 * both tagged with the current category.
 */
using System.Collections;
using System.Linq;
using Zenject;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UICategoryTabController : MonoBehaviour, IDragHandler
{
	[SerializeField]
	private ScrollRect _scrollView;

	[SerializeField]
	private RectTransform _buttonsRoot;

	[SerializeField]
	private ScrollRectEnsureVisible _buttonsEnsure;

	[SerializeField]
	private RectTransform _pagesRoot;

	[SerializeField]
    private UICategoryTabPage _basePage;

	[SerializeField]
	private UICategoryTabButton _baseButton;

	[Inject]
	private readonly CoroutineManager _coroutineManager;

	[Inject]
	private readonly SignalBus _signalBus;

    /// <summary>
    /// Both dictionaries share their keys, and SelectPage relies on an id present in one being
    /// present in the other.
    /// </summary>
    private readonly Dictionary<string, UICategoryTabPage> _pages = new Dictionary<string, UICategoryTabPage>();

	private readonly Dictionary<string, UICategoryTabButton> _buttons = new Dictionary<string, UICategoryTabButton>();

	private string _currentCategory;

    /// <summary>
    /// True between the start and end drag signals.
    /// </summary>
    protected bool _draging;

	/// <summary>
	/// Non-null while a watcher waits for scrolling to stop; this guards against starting a second
	/// watcher.
	/// </summary>
	protected Coroutine _scrollingCoroutine;

    public void Initialize()
    {
        _coroutineManager.StartCoroutine(InitializeCoroutine());
    }

    private IEnumerator InitializeCoroutine()
    {
        // Deferring one frame lets categories added right after Initialize, in the same frame,
        // count toward the selection.
        yield return null;
        if (!string.IsNullOrEmpty(RuntimeGameConfig.CategoryItemKey) && _pages.ContainsKey(RuntimeGameConfig.CategoryItemKey))
        {
            SelectPage(RuntimeGameConfig.CategoryItemKey);
            yield break;
        }

        if (_pages.Count > 0)
        {
            // Falls back to whichever entry the dictionary enumerates first.
            SelectPage(_pages.First().Key);
        }
    }

	/// <summary>
	/// Pages start inactive and are shown by SelectPage; category ids must be unique, as
	/// Dictionary.Add throws on a repeat.
	/// </summary>
	public void AddCategory(string categoryId, string categoryName, List<string> items, Action<bool> callback)
	{
        var page = Instantiate(_basePage, _pagesRoot);
		page.name = categoryId;
		page.gameObject.SetActive(false);
		page.Initialize(categoryId, items, _scrollView, callback);
		_pages.Add(categoryId, page);

		var button = Instantiate(_baseButton, _buttonsRoot);
		button.name = categoryId;
		button.gameObject.SetActive(true);
		// The lambda captures categoryId, so each button selects its own page.
		button.Initialize(categoryName, () => SelectPage(categoryId));
		_buttons.Add(categoryId, button);
	}

	private void SelectPage(string categoryId)
	{
		// Unknown ids and the already selected id are ignored, so repeated taps do not log
		// analytics again or reset the scroll.
		if (_pages.ContainsKey(categoryId) && categoryId != _currentCategory)
		{
            AnalyticsManager.LogShowCategory(categoryId);
			LayoutRebuilder.MarkLayoutForRebuild(_scrollView.content);
			// 1 is the top of a vertical scroll, so each newly shown page starts at its beginning.
			_scrollView.verticalNormalizedPosition = 1f;
			if (!string.IsNullOrEmpty(_currentCategory))
			{
				_pages[_currentCategory].Deactivate();
				_buttons[_currentCategory].Deactivate();
			}
			_pages[categoryId].Activate();
			_buttons[categoryId].Activate();
			// Brings the selected tab button into view in the button strip.
			_buttonsEnsure.ScrollToItem(_buttons[categoryId].Content, false);
			_currentCategory = categoryId;
		}
	}

	public void OnDrag(PointerEventData data)
	{
		// Only the first drag event of a scroll starts the watcher; later events while it runs are
		// ignored.
		if (_scrollingCoroutine == null)
		{
            if (!_draging)
            {
                _draging = true;
                _signalBus.Fire(new OnUIImageListStartDragSignal(_currentCategory));
            }
            _scrollingCoroutine = _coroutineManager.StartCoroutine(WaitStoppedScrollRect());
		}
	}

    protected virtual IEnumerator WaitStoppedScrollRect()
    {
        // The settle threshold scales with screen height: on a 1920-pixel-high screen the velocity
        // must drop to 19.2 or less. Velocity is read on the vertical axis for vertical scrolls,
        // else on the horizontal one.
        var normalizer = Screen.height / 100f;
        yield return new WaitUntil(() => Mathf.Abs(_scrollView.vertical ? _scrollView.velocity.y : _scrollView.velocity.x) <= normalizer);
        _draging = false;
        _signalBus.Fire(new OnUIImageListEndDragSignal(_currentCategory));
        _scrollingCoroutine = null;
    }
}
