// Stand-in for the Unity engine's UI (UnityEngine.UI): Graphic and its kinds (Image, RawImage, Text) as state, and the text wrap modes of UnityEngine; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum HorizontalWrapMode
	{
		Wrap,
		Overflow
	}

	public enum VerticalWrapMode
	{
		Truncate,
		Overflow
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		internal static readonly List<Graphic> ActiveGraphics = new List<Graphic>();

		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] protected Material m_Material;
		[SerializeField] private bool m_RaycastTarget = true;

		private Color _fadeColor = Color.white;
		private Coroutine _fade;

		public virtual Color color
		{
			get => m_Color;
			set
			{
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual bool raycastTarget
		{
			get => m_RaycastTarget;
			set => m_RaycastTarget = value;
		}

		public virtual Material material
		{
			get => m_Material;
			set
			{
				m_Material = value;
				SetMaterialDirty();
			}
		}

		/// <summary>
		/// This is null in this stub. Unity's base graphic returns the white texture, and Unity's
		/// Image returns its sprite's texture.
		/// </summary>
		public virtual Texture mainTexture => null;

		public RectTransform rectTransform => transform as RectTransform;

		public Canvas canvas => GetComponentInParent<Canvas>();

		/// The tint a cross fade has reached (Unity keeps it on the canvas renderer).
		public Color canvasRendererColor => _fadeColor;

		protected override void OnEnable()
		{
			ActiveGraphics.Add(this);
			SetAllDirty();
		}

		protected override void OnDisable()
		{
			ActiveGraphics.Remove(this);
		}

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		/// <summary>
		/// These three dirty marks do nothing in this stub. Unity queues the graphic for a layout,
		/// mesh or material rebuild before the canvas draws.
		/// </summary>
		public virtual void SetLayoutDirty()
		{
		}

		public virtual void SetVerticesDirty()
		{
		}

		public virtual void SetMaterialDirty()
		{
		}

		/// Builds the mesh: one quad over the rect in the graphic's colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			var r = rectTransform.rect;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0));
			vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
			vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1));
			vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			if (!useAlpha)
			{
				targetColor.a = _fadeColor.a;
			}
			if (_fade != null)
			{
				StopCoroutine(_fade);
				_fade = null;
			}
			if (duration <= 0 || !isActiveAndEnabled)
			{
				_fadeColor = targetColor;
				return;
			}
			_fade = StartCoroutine(Fade(_fadeColor, targetColor, duration, ignoreTimeScale));
		}

		private IEnumerator Fade(Color from, Color to, float duration, bool ignoreTimeScale)
		{
			for (float t = 0; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
			{
				_fadeColor = Color.Lerp(from, to, t / duration);
				yield return null;
			}
			_fadeColor = to;
			_fade = null;
		}

		internal static bool ReceivesRaycasts(Component component)
		{
			foreach (var group in component.GetComponentsInParent<CanvasGroup>())
			{
				if (!group.blocksRaycasts)
				{
					return false;
				}
				if (group.ignoreParentGroups)
				{
					break;
				}
			}
			return true;
		}

		internal static bool Contains(RectTransform rectTransform, Vector2 screenPosition)
		{
			// Only the two transformed corners are compared, so a rotated rect is tested as the
			// axis-aligned box between them. Unity tests the point against the rotated rect
			// itself, through the event camera.
			var r = rectTransform.rect;
			Vector3 min = rectTransform.TransformPoint(new Vector3(r.xMin, r.yMin, 0));
			Vector3 max = rectTransform.TransformPoint(new Vector3(r.xMax, r.yMax, 0));
			return screenPosition.x >= Mathf.Min(min.x, max.x) && screenPosition.x <= Mathf.Max(min.x, max.x)
				&& screenPosition.y >= Mathf.Min(min.y, max.y) && screenPosition.y <= Mathf.Max(min.y, max.y);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		[SerializeField] private bool m_Maskable = true;

		public bool maskable
		{
			get => m_Maskable;
			set => m_Maskable = value;
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get => m_Sprite;
			set
			{
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public float fillAmount
		{
			get => m_FillAmount;
			set
			{
				m_FillAmount = Mathf.Clamp01(value);
				SetVerticesDirty();
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture
		{
			get => m_Texture;
			set
			{
				m_Texture = value;
				SetAllDirty();
			}
		}

		public override Texture mainTexture => m_Texture;

		public Rect uvRect
		{
			get => m_UVRect;
			set
			{
				m_UVRect = value;
				SetVerticesDirty();
			}
		}
	}

	public class Text : MaskableGraphic
	{
		private static readonly Regex RichTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private Font m_Font;
		[SerializeField] private int m_FontSize = 14;
		[SerializeField] private FontStyle m_FontStyle;
		[SerializeField] private TextAnchor m_Alignment;
		[SerializeField] private bool m_RichText = true;
		[SerializeField] private HorizontalWrapMode m_HorizontalOverflow;
		[SerializeField] private VerticalWrapMode m_VerticalOverflow;
		[SerializeField] private float m_LineSpacing = 1f;

		public virtual string text
		{
			get => m_Text;
			set
			{
				m_Text = value ?? string.Empty;
				SetVerticesDirty();
			}
		}

		public Font font
		{
			get => m_Font;
			set => m_Font = value;
		}

		public int fontSize
		{
			get => m_FontSize;
			set => m_FontSize = value;
		}

		public FontStyle fontStyle
		{
			get => m_FontStyle;
			set => m_FontStyle = value;
		}

		public TextAnchor alignment
		{
			get => m_Alignment;
			set => m_Alignment = value;
		}

		public bool supportRichText
		{
			get => m_RichText;
			set => m_RichText = value;
		}

		public HorizontalWrapMode horizontalOverflow
		{
			get => m_HorizontalOverflow;
			set => m_HorizontalOverflow = value;
		}

		public VerticalWrapMode verticalOverflow
		{
			get => m_VerticalOverflow;
			set => m_VerticalOverflow = value;
		}

		public float lineSpacing => m_LineSpacing;

		/// Rough metrics: a glyph is half the font size wide and a line 1.15 font sizes high.
		public virtual float preferredWidth
		{
			get
			{
				float width = 0;
				foreach (var line in VisibleText().Split('\n'))
				{
					width = Mathf.Max(width, line.Length * m_FontSize * 0.5f);
				}
				return width;
			}
		}

		public virtual float preferredHeight
		{
			get
			{
				int lines = 0;
				float width = rectTransform.rect.width;
				foreach (var line in VisibleText().Split('\n'))
				{
					float lineWidth = line.Length * m_FontSize * 0.5f;
					lines += m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0 ? Mathf.Max(1, Mathf.CeilToInt(lineWidth / width)) : 1;
				}
				return lines * m_FontSize * 1.15f * m_LineSpacing;
			}
		}

		private string VisibleText()
		{
			return m_RichText ? RichTag.Replace(m_Text, string.Empty) : m_Text;
		}
	}

	public class VertexHelper
	{
		private readonly List<Vector3> _positions = new List<Vector3>();
		private readonly List<Color32> _colors = new List<Color32>();
		private readonly List<Vector2> _uvs = new List<Vector2>();
		private readonly List<int> _indices = new List<int>();

		public int currentVertCount => _positions.Count;

		public void Clear()
		{
			_positions.Clear();
			_colors.Clear();
			_uvs.Clear();
			_indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			_positions.Add(position);
			_colors.Add(color);
			_uvs.Add(uv0);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			_indices.Add(idx0);
			_indices.Add(idx1);
			_indices.Add(idx2);
		}
	}
}
