// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions): UI_ScrollRectOcclusion switches off the content items of a ScrollRect that lie outside the view, once the layout components are off.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
	public class UI_ScrollRectOcclusion : MonoBehaviour
	{
		[NonSerialized] public ScrollRect _scrollRect;
		[NonSerialized] public RectTransform _content;

		private readonly List<RectTransform> _items = new List<RectTransform>();
		[NonSerialized] private LayoutGroup _layoutGroup;
		[NonSerialized] private ContentSizeFitter _contentSizeFitter;
		[NonSerialized] private bool _isVertical;
		[NonSerialized] private bool _isHorizontal;
		[NonSerialized] private float _marginX;
		[NonSerialized] private float _marginY;
		[NonSerialized] private bool _listening;
		[NonSerialized] private bool _gridComponentsOn = true;

		private void Awake()
		{
			if (_scrollRect == null)
			{
				_scrollRect = GetComponent<ScrollRect>();
				_content = _scrollRect != null ? _scrollRect.content : null;
			}
			if (_scrollRect != null)
			{
				CheckGrids();
			}
		}

		public void CheckGrids()
		{
			_isVertical = _scrollRect.vertical;
			_isHorizontal = _scrollRect.horizontal;
			_layoutGroup = _content != null ? _content.GetComponent<LayoutGroup>() : null;
			_contentSizeFitter = _content != null ? _content.GetComponent<ContentSizeFitter>() : null;
		}

		/// Takes the content's children when no item was added, freezes the layout where it put
		/// them, sets the margins from the view and the first item, and culls.
		public void ReInit()
		{
			if (_scrollRect == null)
			{
				Debug.LogError("UI_ScrollRectOcclusion => No ScrollRect component found");
				return;
			}
			if (_items.Count == 0)
			{
				foreach (Transform child in _content)
				{
					_items.Add((RectTransform)child);
				}
			}
			if (_items.Count == 0)
			{
				return;
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
			SetStatusGridComponents(false);
			Rect view = ((RectTransform)_scrollRect.transform).rect;
			Rect item = _items[0].rect;
			_marginY = view.height / 2f + item.height;
			_marginX = view.width / 2f + item.width;
			if (!_listening)
			{
				_scrollRect.onValueChanged.AddListener(OnScroll);
				_listening = true;
			}
			OnScroll(_scrollRect.normalizedPosition);
		}

		public void AddItem(RectTransform item, bool disable, bool first = false)
		{
			_items.Add(item);
			if (disable && !_gridComponentsOn)
			{
				item.gameObject.SetActive(IsVisible(item));
			}
		}

		public void ClearItems()
		{
			_items.Clear();
		}

		/// Where the next item goes: one step on from the last one, by the layout's cell or
		/// spacing; the content's origin while the layout still places items.
		public Vector2 GetPosition()
		{
			if (_gridComponentsOn || _items.Count == 0)
			{
				return Vector2.zero;
			}
			RectTransform last = _items[_items.Count - 1];
			Vector2 size = last.rect.size;
			var grid = _layoutGroup as GridLayoutGroup;
			if (grid != null)
			{
				int columns = grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount ? grid.constraintCount : int.MaxValue;
				if (_items.Count % columns == 0)
				{
					RectTransform rowStart = _items[_items.Count - columns];
					return rowStart.anchoredPosition - new Vector2(0, grid.cellSize.y + grid.spacing.y);
				}
				return last.anchoredPosition + new Vector2(grid.cellSize.x + grid.spacing.x, 0);
			}
			var line = _layoutGroup as HorizontalOrVerticalLayoutGroup;
			float spacing = line != null ? line.spacing : 0;
			return _layoutGroup is HorizontalLayoutGroup
				? last.anchoredPosition + new Vector2(size.x + spacing, 0)
				: last.anchoredPosition - new Vector2(0, size.y + spacing);
		}

		/// With the layout off, the content is sized to reach the farthest item plus the padding.
		public void UpdateContentSize()
		{
			if (_gridComponentsOn || _items.Count == 0)
			{
				return;
			}
			float width = 0;
			float height = 0;
			foreach (var item in _items)
			{
				Rect rect = item.rect;
				width = Mathf.Max(width, item.anchoredPosition.x + rect.width * (1f - item.pivot.x));
				height = Mathf.Max(height, -item.anchoredPosition.y + rect.height * item.pivot.y);
			}
			RectOffset padding = _layoutGroup != null ? _layoutGroup.padding : new RectOffset();
			Vector2 sizeDelta = _content.sizeDelta;
			if (_isHorizontal)
			{
				sizeDelta.x = width + padding.right;
			}
			if (_isVertical)
			{
				sizeDelta.y = height + padding.bottom;
			}
			_content.sizeDelta = sizeDelta;
		}

		/// Off: the layout components stop and items keep where they were put. On: every item is
		/// shown again and the layout takes over.
		public void SetStatusGridComponents(bool status)
		{
			_gridComponentsOn = status;
			if (_layoutGroup != null)
			{
				_layoutGroup.enabled = status;
			}
			if (_contentSizeFitter != null)
			{
				_contentSizeFitter.enabled = status;
			}
			if (status)
			{
				foreach (var item in _items)
				{
					if (item != null)
					{
						item.gameObject.SetActive(true);
					}
				}
			}
		}

		private void OnScroll(Vector2 position)
		{
			if (_gridComponentsOn || !enabled)
			{
				return;
			}
			foreach (var item in _items)
			{
				if (item != null)
				{
					item.gameObject.SetActive(IsVisible(item));
				}
			}
		}

		/// Visible within half the view plus one item of the view's centre.
		private bool IsVisible(RectTransform item)
		{
			Vector3 local = _scrollRect.transform.InverseTransformPoint(item.position);
			return (!_isVertical || Mathf.Abs(local.y) <= _marginY) && (!_isHorizontal || Mathf.Abs(local.x) <= _marginX);
		}
	}
}
