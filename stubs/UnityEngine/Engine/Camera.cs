// Stand-in for the Unity engine (UnityEngine): Camera, an orthographic projection over the Screen size (or its target texture); Render fills the target with the background colour.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private static readonly List<Camera> _cameras = new List<Camera>();
		private float? _aspect;

		public Camera()
		{
			_cameras.Add(this);
		}

		public static Camera main
		{
			get
			{
				_cameras.RemoveAll(c => c == null);
				var active = _cameras.Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();
				// Falls back to any enabled camera in an active hierarchy when none is tagged
				// MainCamera; Unity returns null in that case.
				return active.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? active.FirstOrDefault();
			}
		}

		/// <summary>
		/// Defaults to true in this stub, while a new Unity camera is perspective; setting it to
		/// false changes nothing, since every point conversion below uses the orthographic
		/// projection.
		/// </summary>
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask { get; set; } = -1;

		private Vector2 TargetSize
		{
			get { return targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height); }
		}

		public Rect pixelRect
		{
			get
			{
				Vector2 s = TargetSize;
				return new Rect(rect.x * s.x, rect.y * s.y, rect.width * s.x, rect.height * s.y);
			}
			set
			{
				Vector2 s = TargetSize;
				rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y);
			}
		}

		public float aspect
		{
			get { return _aspect ?? pixelRect.width / pixelRect.height; }
			set { _aspect = value; }
		}

		public void Render()
		{
			if (targetTexture != null)
			{
				Color32 c = backgroundColor;
				Color32[] pixels = targetTexture.Pixels;
				for (int i = 0; i < pixels.Length; i++)
					pixels[i] = c;
			}
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var local = new Vector3((position.x * 2f - 1f) * orthographicSize * aspect, (position.y * 2f - 1f) * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / (orthographicSize * aspect) + 1f) / 2f, (local.y / orthographicSize + 1f) / 2f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return ViewportToWorldPoint(new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}
	}
}
