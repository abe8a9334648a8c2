// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions): ScrollRectEnsureVisible scrolls its ScrollRect so an item is in view or in the middle of it, and back again.
using System;
using System.Collections;

namespace UnityEngine.UI.Extensions
{
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollRectEnsureVisible : MonoBehaviour
	{
		public float AnimTime = 0.15f;

		[NonSerialized] private ScrollRect _scrollRect;
		[NonSerialized] private Vector2 _savedPosition;
		[NonSerialized] private Coroutine _animation;

		public RectTransform mScrollTransform => (RectTransform)transform;

		private ScrollRect ScrollRect => _scrollRect != null ? _scrollRect : _scrollRect = GetComponent<ScrollRect>();

		/// Scrolls so the target's centre meets the view's centre; ResetPosition goes back.
		public void CenterOnItem(RectTransform target)
		{
			_savedPosition = ScrollRect.normalizedPosition;
			Vector3 center = mScrollTransform.InverseTransformPoint(target.TransformPoint(target.rect.center));
			ScrollBy((Vector2)center - mScrollTransform.rect.center, true);
		}

		/// Centres an item given by its anchored position in the content (top-left anchors).
		public void ScrollToItem(Vector2 itemPosition, bool animate)
		{
			RectTransform content = ScrollRect.content;
			Vector2 local = itemPosition + new Vector2(content.rect.xMin, content.rect.yMax);
			Vector3 center = mScrollTransform.InverseTransformPoint(content.TransformPoint(local));
			ScrollBy((Vector2)center - mScrollTransform.rect.center, animate);
		}

		/// Scrolls the least needed for the item's rect to lie inside the view.
		public void ScrollToItem(RectTransform item, bool animate)
		{
			Rect view = mScrollTransform.rect;
			Rect rect = item.rect;
			Vector2 min = mScrollTransform.InverseTransformPoint(item.TransformPoint(rect.min));
			Vector2 max = mScrollTransform.InverseTransformPoint(item.TransformPoint(rect.max));
			Vector2 distance = new Vector2(Outside(min.x, max.x, view.xMin, view.xMax), Outside(min.y, max.y, view.yMin, view.yMax));
			ScrollBy(distance, animate);
		}

		private static float Outside(float min, float max, float viewMin, float viewMax)
		{
			return min < viewMin ? min - viewMin : max > viewMax ? max - viewMax : 0;
		}

		public void ResetPosition()
		{
			ScrollTo(_savedPosition, true);
		}

		private void ScrollBy(Vector2 distance, bool animate)
		{
			Vector2 hidden = ScrollRect.content.rect.size - mScrollTransform.rect.size;
			Vector2 position = ScrollRect.normalizedPosition;
			if (ScrollRect.horizontal && hidden.x > 0)
			{
				position.x += distance.x / hidden.x;
			}
			if (ScrollRect.vertical && hidden.y > 0)
			{
				position.y += distance.y / hidden.y;
			}
			if (ScrollRect.movementType != ScrollRect.MovementType.Unrestricted)
			{
				position = new Vector2(Mathf.Clamp01(position.x), Mathf.Clamp01(position.y));
			}
			ScrollTo(position, animate);
		}

		private void ScrollTo(Vector2 position, bool animate)
		{
			if (_animation != null)
			{
				StopCoroutine(_animation);
				_animation = null;
			}
			ScrollRect.StopMovement();
			if (animate && AnimTime > 0 && gameObject.activeInHierarchy)
			{
				_animation = StartCoroutine(Animate(ScrollRect.normalizedPosition, position));
			}
			else
			{
				ScrollRect.normalizedPosition = position;
			}
		}

		private IEnumerator Animate(Vector2 from, Vector2 to)
		{
			for (float time = 0; time < AnimTime; time += Time.unscaledDeltaTime)
			{
				ScrollRect.normalizedPosition = Vector2.Lerp(from, to, time / AnimTime);
				yield return null;
			}
			ScrollRect.normalizedPosition = to;
			_animation = null;
		}
	}
}
