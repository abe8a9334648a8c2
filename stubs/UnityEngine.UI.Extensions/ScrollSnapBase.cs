// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions): ScrollSnapBase pages the content of its ScrollRect, one child per page, moving between pages and firing its selection events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
	public interface IScrollSnap
	{
		void ChangePage(int page);
		void SetLerp(bool value);
		int CurrentPage();
		void StartScreenChange();
	}

	/// Pages run left to right, or top to bottom when the ScrollRect only scrolls vertically; each is
	/// the size of the snap's rect. A snap whose content holds no pages takes any page asked of it.
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollSnapBase : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class SelectionChangeStartEvent : UnityEvent
		{
		}

		[Serializable]
		public class SelectionPageChangedEvent : UnityEvent<int>
		{
		}

		[Serializable]
		public class SelectionChangeEndEvent : UnityEvent<int>
		{
		}

		public int StartingScreen;
		public float transitionSpeed = 7.5f;
		public GameObject[] ChildObjects = new GameObject[0];

		public SelectionChangeStartEvent OnSelectionChangeStartEvent = new SelectionChangeStartEvent();
		public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();
		public SelectionChangeEndEvent OnSelectionChangeEndEvent = new SelectionChangeEndEvent();

		[NonSerialized] public ScrollRect _scroll_rect;
		[NonSerialized] public RectTransform _screensContainer;
		[NonSerialized] public Vector3 _lerp_target;
		[NonSerialized] public bool _lerp;
		[NonSerialized] public int _currentPage;
		[NonSerialized] public bool _isVertical;
		[NonSerialized] public int _screens;

		[NonSerialized] private float _childSize;
		[NonSerialized] private float _scrollStartPosition;
		[NonSerialized] private bool _laidOut;

		public int CurrentPage
		{
			get => _currentPage;
			internal set
			{
				if (value == _currentPage)
				{
					return;
				}
				_currentPage = value;
				OnSelectionPageChangedEvent.Invoke(_currentPage);
			}
		}

		protected virtual void Awake()
		{
			_scroll_rect = GetComponent<ScrollRect>();
			if (_scroll_rect == null)
			{
				_scroll_rect = gameObject.AddComponent<ScrollRect>();
			}
			if (_scroll_rect.content == null)
			{
				var content = new GameObject("Content").AddComponent<RectTransform>();
				content.SetParent(transform, false);
				_scroll_rect.content = content;
			}
			_screensContainer = _scroll_rect.content;
			_isVertical = _scroll_rect.vertical && !_scroll_rect.horizontal;
		}

		protected virtual void Start()
		{
			_currentPage = StartingScreen;
			UpdateLayout();
			_laidOut = true;
		}

		protected virtual void OnEnable()
		{
			if (_laidOut)
			{
				UpdateLayout();
			}
		}

		/// Lays the pages out side by side and puts the container on the current page.
		public void UpdateLayout()
		{
			_screens = _screensContainer.childCount;
			ChildObjects = new GameObject[_screens];
			Rect panel = ((RectTransform)transform).rect;
			_childSize = _isVertical ? panel.height : panel.width;
			for (int i = 0; i < _screens; i++)
			{
				var child = (RectTransform)_screensContainer.GetChild(i);
				ChildObjects[i] = child.gameObject;
				child.anchorMin = child.anchorMax = child.pivot = _isVertical ? new Vector2(0.5f, 1f) : new Vector2(0f, 0.5f);
				child.sizeDelta = new Vector2(panel.width, panel.height);
				child.anchoredPosition = _isVertical ? new Vector2(0f, -i * _childSize) : new Vector2(i * _childSize, 0f);
			}
			_screensContainer.anchorMin = _screensContainer.anchorMax = _screensContainer.pivot = _isVertical ? new Vector2(0.5f, 1f) : new Vector2(0f, 0.5f);
			_screensContainer.sizeDelta = _isVertical ? new Vector2(panel.width, _childSize * _screens) : new Vector2(_childSize * _screens, panel.height);
			_screensContainer.anchoredPosition = Vector2.zero;
			_scrollStartPosition = _isVertical ? _screensContainer.localPosition.y : _screensContainer.localPosition.x;
			_screensContainer.localPosition = PositionForPage(_currentPage);
			_lerp_target = _screensContainer.localPosition;
		}

		private Vector3 PositionForPage(int page)
		{
			Vector3 position = _screensContainer.localPosition;
			if (_isVertical)
			{
				position.y = _scrollStartPosition + page * _childSize;
			}
			else
			{
				position.x = _scrollStartPosition - page * _childSize;
			}
			return position;
		}

		private int PageForPosition(Vector3 position)
		{
			if (_childSize <= 0 || _screens == 0)
			{
				return _currentPage;
			}
			float offset = _isVertical ? position.y - _scrollStartPosition : _scrollStartPosition - position.x;
			return Mathf.Clamp(Mathf.RoundToInt(offset / _childSize), 0, _screens - 1);
		}

		public void ChangePage(int page)
		{
			GoToScreen(page);
		}

		public void GoToScreen(int screenIndex)
		{
			// The library only moves to an index below its page count; this stub also accepts any
			// index from zero up when the content has no pages.
			if (screenIndex < 0 || (_screens > 0 && screenIndex >= _screens))
			{
				return;
			}
			_lerp = true;
			CurrentPage = screenIndex;
			_lerp_target = PositionForPage(_currentPage);
			StartScreenChange();
		}

		public void StartScreenChange()
		{
			OnSelectionChangeStartEvent.Invoke();
		}

		protected virtual void Update()
		{
			if (!_lerp)
			{
				return;
			}
			_screensContainer.localPosition = Vector3.Lerp(_screensContainer.localPosition, _lerp_target, transitionSpeed * Time.unscaledDeltaTime);
			if (Vector3.Distance(_screensContainer.localPosition, _lerp_target) < 0.1f)
			{
				_screensContainer.localPosition = _lerp_target;
				_scroll_rect.velocity = Vector2.zero;
				_lerp = false;
				OnSelectionChangeEndEvent.Invoke(_currentPage);
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			_lerp = false;
			StartScreenChange();
		}

		public void OnDrag(PointerEventData eventData)
		{
			CurrentPage = PageForPosition(_screensContainer.localPosition);
		}

		/// On release the snap settles on the page nearest the content's position.
		public void OnEndDrag(PointerEventData eventData)
		{
			GoToScreen(PageForPosition(_screensContainer.localPosition));
		}
	}
}
