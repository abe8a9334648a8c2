// Stand-in for the Unity engine (UnityEngine): RectTransform (anchors, pivot, anchored position and size; rect computed from the parent rect).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		private Rect ParentRect { get { return _parent is RectTransform p ? p.rect : Rect.zero; } }

		private Vector2 AnchorReference
		{
			get
			{
				Rect p = ParentRect;
				return p.position + Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot), p.size);
			}
		}

		public override Vector3 localPosition
		{
			get
			{
				Vector2 p = AnchorReference + anchoredPosition;
				return new Vector3(p.x, p.y, _localPosition.z);
			}
			set
			{
				anchoredPosition = (Vector2)value - AnchorReference;
				_localPosition.z = value.z;
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 delta = sizeDelta;
			delta[i] = size - ParentRect.size[i] * (anchorMax[i] - anchorMin[i]);
			sizeDelta = delta;
		}

		internal override void CopyFrom(Transform other)
		{
			base.CopyFrom(other);
			if (other is RectTransform r)
			{
				anchorMin = r.anchorMin;
				anchorMax = r.anchorMax;
				pivot = r.pivot;
				anchoredPosition = r.anchoredPosition;
				sizeDelta = r.sizeDelta;
			}
		}
	}
}
