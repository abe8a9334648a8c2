// Stand-in for the Unity engine's UI (UnityEngine.UI): layout components that really place their children (vertical, horizontal, grid), size fitters, LayoutElement, LayoutRebuilder, and CanvasScaler (its match mode only).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int horizontal => left + right;

		public int vertical => top + bottom;
	}
}

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] private bool m_IgnoreLayout;
		[SerializeField] private float m_MinWidth = -1;
		[SerializeField] private float m_MinHeight = -1;
		[SerializeField] private float m_PreferredWidth = -1;
		[SerializeField] private float m_PreferredHeight = -1;

		public bool ignoreLayout
		{
			get => m_IgnoreLayout;
			set => m_IgnoreLayout = value;
		}

		public float minWidth
		{
			get => m_MinWidth;
			set => m_MinWidth = value;
		}

		public float minHeight
		{
			get => m_MinHeight;
			set => m_MinHeight = value;
		}

		public float preferredWidth
		{
			get => m_PreferredWidth;
			set => m_PreferredWidth = value;
		}

		public float preferredHeight
		{
			get => m_PreferredHeight;
			set => m_PreferredHeight = value;
		}
	}

	/// Sizes a layout reads from a rect: a LayoutElement's values win, then a layout group's or a
	/// text's preferred size; anything else has none (0).
	internal static class LayoutSizes
	{
		internal static float Axis(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

		internal static bool Ignored(RectTransform rect)
		{
			var element = rect.GetComponent<LayoutElement>();
			return element != null && element.enabled && element.ignoreLayout;
		}

		/// <summary>
		/// In this stub, only an enabled LayoutElement gives a minimum, and anything else gives 0.
		/// Unity also counts a layout group's own minimum, built from its children's minimums,
		/// padding and spacing.
		/// </summary>
		internal static float Min(RectTransform rect, int axis)
		{
			var element = rect.GetComponent<LayoutElement>();
			float min = element != null && element.enabled ? (axis == 0 ? element.minWidth : element.minHeight) : -1;
			return Mathf.Max(0, min);
		}

		/// <summary>
		/// An Image has no size here, unlike Unity's Image, which reports its sprite's size as
		/// preferred.
		/// </summary>
		internal static float Preferred(RectTransform rect, int axis)
		{
			float preferred = 0;
			var group = rect.GetComponent<LayoutGroup>();
			var text = rect.GetComponent<Text>();
			if (group != null && group.enabled)
			{
				preferred = group.GetPreferredSize(axis);
			}
			else if (text != null && text.enabled)
			{
				preferred = axis == 0 ? text.preferredWidth : text.preferredHeight;
			}
			var element = rect.GetComponent<LayoutElement>();
			if (element != null && element.enabled)
			{
				float own = axis == 0 ? element.preferredWidth : element.preferredHeight;
				if (own >= 0)
				{
					preferred = own;
				}
			}
			return Mathf.Max(Min(rect, axis), preferred);
		}

		/// Puts a child at a distance from its parent's top (y) or left (x) edge, anchored top-left.
		internal static void SetChildAlongAxis(RectTransform child, int axis, float position, float size)
		{
			child.anchorMin = Vector2.up;
			child.anchorMax = Vector2.up;
			Vector2 sizeDelta = child.sizeDelta;
			Vector2 anchored = child.anchoredPosition;
			if (axis == 0)
			{
				sizeDelta.x = size;
				anchored.x = position + size * child.pivot.x;
			}
			else
			{
				sizeDelta.y = size;
				anchored.y = -position - size * (1f - child.pivot.y);
			}
			child.sizeDelta = sizeDelta;
			child.anchoredPosition = anchored;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding
		{
			get => m_Padding;
			set => m_Padding = value;
		}

		protected RectTransform rectTransform => transform as RectTransform;

		/// The active children that take part in the layout.
		protected List<RectTransform> rectChildren
		{
			get
			{
				var children = new List<RectTransform>();
				foreach (Transform child in transform)
				{
					var rect = child as RectTransform;
					if (rect != null && child.gameObject.activeInHierarchy && !LayoutSizes.Ignored(rect))
					{
						children.Add(rect);
					}
				}
				return children;
			}
		}

		/// Share of the free space put before the children on an axis, from the alignment.
		protected float AlignmentOnAxis(int axis)
		{
			return axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f;
		}

		protected float InnerSize(int axis)
		{
			Rect rect = rectTransform.rect;
			return axis == 0 ? rect.width - m_Padding.horizontal : rect.height - m_Padding.vertical;
		}

		public abstract float GetPreferredSize(int axis);

		public abstract void SetLayout();

		/// <summary>
		/// This stub lays the group out every frame. Unity lays a group out only after it is marked
		/// dirty, during the canvas update.
		/// </summary>
		protected virtual void LateUpdate()
		{
			SetLayout();
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true;
		[SerializeField] protected bool m_ChildForceExpandHeight = true;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;

		public float spacing
		{
			get => m_Spacing;
			set => m_Spacing = value;
		}

		protected abstract int MainAxis { get; }

		private bool Controls(int axis) => axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;

		private bool Expands(int axis) => axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;

		private float ChildSize(RectTransform child, int axis)
		{
			return Controls(axis) ? LayoutSizes.Preferred(child, axis) : LayoutSizes.Axis(child.rect.size, axis);
		}

		public override float GetPreferredSize(int axis)
		{
			var children = rectChildren;
			float size = 0;
			foreach (var child in children)
			{
				float childSize = ChildSize(child, axis);
				size = axis == MainAxis ? size + childSize : Mathf.Max(size, childSize);
			}
			if (axis == MainAxis && children.Count > 1)
			{
				size += m_Spacing * (children.Count - 1);
			}
			return size + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
		}

		public override void SetLayout()
		{
			var children = rectChildren;
			int main = MainAxis;
			int cross = 1 - main;
			float inner = InnerSize(main);
			float crossInner = InnerSize(cross);
			float total = GetPreferredSize(main) - (main == 0 ? m_Padding.horizontal : m_Padding.vertical);
			// Free space is shared evenly among all children, and only when the group both
			// controls and force-expands that axis. Unity shares it out by flexible sizes, which
			// this stub lacks.
			float extra = Controls(main) && Expands(main) && children.Count > 0 ? Mathf.Max(0, inner - total) / children.Count : 0;
			float position = (main == 0 ? m_Padding.left : m_Padding.top) + Mathf.Max(0, inner - total - extra * children.Count) * AlignmentOnAxis(main);
			foreach (var child in children)
			{
				// A child always gets at least its preferred size here, so children can overrun
				// the group. Unity shrinks controlled children toward their minimum when space is
				// short.
				float size = ChildSize(child, main) + extra;
				LayoutSizes.SetChildAlongAxis(child, main, position, size);
				position += size + m_Spacing;

				float crossSize = Controls(cross) && Expands(cross) ? crossInner : ChildSize(child, cross);
				float crossPosition = (cross == 0 ? m_Padding.left : m_Padding.top) + (crossInner - crossSize) * AlignmentOnAxis(cross);
				LayoutSizes.SetChildAlongAxis(child, cross, crossPosition, crossSize);
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override int MainAxis => 0;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override int MainAxis => 1;
	}

	/// Cells fill rows from the upper left.
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint
		{
			Flexible,
			FixedColumnCount,
			FixedRowCount
		}

		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] protected int m_ConstraintCount = 2;

		public Vector2 cellSize
		{
			get => m_CellSize;
			set => m_CellSize = value;
		}

		public Vector2 spacing
		{
			get => m_Spacing;
			set => m_Spacing = value;
		}

		public Constraint constraint
		{
			get => m_Constraint;
			set => m_Constraint = value;
		}

		public int constraintCount
		{
			get => m_ConstraintCount;
			set => m_ConstraintCount = Mathf.Max(1, value);
		}

		private int Columns(int count, bool fromWidth)
		{
			switch (m_Constraint)
			{
				case Constraint.FixedColumnCount:
					return m_ConstraintCount;
				case Constraint.FixedRowCount:
					return Mathf.Max(1, Mathf.CeilToInt(count / (float)m_ConstraintCount));
				default:
					return fromWidth
						? Mathf.Max(1, Mathf.FloorToInt((InnerSize(0) + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)))
						: Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(count)));
			}
		}

		public override float GetPreferredSize(int axis)
		{
			int count = rectChildren.Count;
			if (axis == 0)
			{
				int columns = Mathf.Min(count, Columns(count, false));
				return m_Padding.horizontal + columns * m_CellSize.x + Mathf.Max(0, columns - 1) * m_Spacing.x;
			}
			int rows = Mathf.CeilToInt(count / (float)Columns(count, true));
			return m_Padding.vertical + rows * m_CellSize.y + Mathf.Max(0, rows - 1) * m_Spacing.y;
		}

		public override void SetLayout()
		{
			var children = rectChildren;
			int columns = Columns(children.Count, true);
			int usedColumns = Mathf.Min(columns, children.Count);
			int rows = Mathf.CeilToInt(children.Count / (float)columns);
			float width = usedColumns * m_CellSize.x + Mathf.Max(0, usedColumns - 1) * m_Spacing.x;
			float height = rows * m_CellSize.y + Mathf.Max(0, rows - 1) * m_Spacing.y;
			float startX = m_Padding.left + (InnerSize(0) - width) * AlignmentOnAxis(0);
			float startY = m_Padding.top + (InnerSize(1) - height) * AlignmentOnAxis(1);
			for (int i = 0; i < children.Count; i++)
			{
				LayoutSizes.SetChildAlongAxis(children[i], 0, startX + (m_CellSize.x + m_Spacing.x) * (i % columns), m_CellSize.x);
				LayoutSizes.SetChildAlongAxis(children[i], 1, startY + (m_CellSize.y + m_Spacing.y) * (i / columns), m_CellSize.y);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		/// Sets the rect's size on each fitted axis to its min or preferred size.
		public void SetLayout()
		{
			var rect = (RectTransform)transform;
			if (m_HorizontalFit != FitMode.Unconstrained)
			{
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_HorizontalFit == FitMode.MinSize ? LayoutSizes.Min(rect, 0) : LayoutSizes.Preferred(rect, 0));
			}
			if (m_VerticalFit != FitMode.Unconstrained)
			{
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_VerticalFit == FitMode.MinSize ? LayoutSizes.Min(rect, 1) : LayoutSizes.Preferred(rect, 1));
			}
		}

		protected virtual void LateUpdate()
		{
			SetLayout();
		}
	}

	public static class LayoutRebuilder
	{
		/// Sizes fitters from the leaves up, then places children from the root down.
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			Fit(layoutRoot);
			Place(layoutRoot);
		}

		/// Unity rebuilds a marked layout before the frame is drawn; here it is rebuilt at once,
		/// from the topmost layout group above the rect.
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			RectTransform root = rect;
			var parent = rect.parent as RectTransform;
			while (parent != null && parent.GetComponent<LayoutGroup>() != null)
			{
				root = parent;
				parent = parent.parent as RectTransform;
			}
			ForceRebuildLayoutImmediate(root);
		}

		private static void Fit(RectTransform rect)
		{
			foreach (Transform child in rect)
			{
				if (child is RectTransform childRect && child.gameObject.activeInHierarchy)
				{
					Fit(childRect);
				}
			}
			var fitter = rect.GetComponent<ContentSizeFitter>();
			if (fitter != null && fitter.isActiveAndEnabled)
			{
				fitter.SetLayout();
			}
		}

		private static void Place(RectTransform rect)
		{
			var group = rect.GetComponent<LayoutGroup>();
			if (group != null && group.isActiveAndEnabled)
			{
				group.SetLayout();
			}
			foreach (Transform child in rect)
			{
				if (child is RectTransform childRect && child.gameObject.activeInHierarchy)
				{
					Place(childRect);
				}
			}
		}
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScreenMatchMode
		{
			MatchWidthOrHeight,
			Expand,
			Shrink
		}

		/// <summary>
		/// The mode is only stored, and nothing here changes the canvas scale factor. Unity's
		/// scaler sets that factor from the screen size.
		/// </summary>
		[SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;

		public ScreenMatchMode screenMatchMode
		{
			get => m_ScreenMatchMode;
			set => m_ScreenMatchMode = value;
		}
	}
}
