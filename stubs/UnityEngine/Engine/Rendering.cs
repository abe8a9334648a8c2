// Stand-in for the Unity engine (UnityEngine): Shader, Material, Mesh, MeshFilter, Renderer, MeshRenderer and Graphics (state only: nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader shader;
			// Any name yields a shader, made on first request and reused after that, unlike Unity,
			// which returns null for a shader it cannot find.
			if (!_shaders.TryGetValue(name, out shader))
				_shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Material : Object
	{
		private Dictionary<string, object> _properties;

		public Material()
		{
			_properties = new Dictionary<string, object>();
		}

		public Material(Shader shader)
			: this()
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			_properties = new Dictionary<string, object>(source._properties);
		}

		public Shader shader { get; set; }

		internal override Object CloneAsset()
		{
			var copy = (Material)base.CloneAsset();
			copy._properties = new Dictionary<string, object>(_properties);
			return copy;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		private T Get<T>(string name)
		{
			object value;
			return _properties.TryGetValue(name, out value) ? (T)value : default(T);
		}

		public void SetColor(string name, Color value)
		{
			_properties[name] = value;
		}

		public Color GetColor(string name)
		{
			return Get<Color>(name);
		}

		public void SetFloat(string name, float value)
		{
			_properties[name] = value;
		}

		public void SetVector(string name, Vector4 value)
		{
			_properties[name] = value;
		}
	}

	public class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private int[] _triangles = new int[0];
		private Color[] _colors = new Color[0];

		public Bounds bounds { get; set; }

		public int vertexCount
		{
			get { return _vertices.Length; }
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set
			{
				_vertices = (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public int[] triangles
		{
			get { return (int[])_triangles.Clone(); }
			set { _triangles = (int[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])_colors.Clone(); }
			set { _colors = (Color[])value.Clone(); }
		}

		public void SetColors(List<Color> inColors)
		{
			_colors = inColors.ToArray();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			var min = new Vector3(_vertices.Min(v => v.x), _vertices.Min(v => v.y), _vertices.Min(v => v.z));
			var max = new Vector3(_vertices.Max(v => v.x), _vertices.Max(v => v.y), _vertices.Max(v => v.z));
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		internal Bounds WorldBounds(Transform transform)
		{
			Vector3 min = bounds.min, max = bounds.max;
			var lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var hi = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < 8; i++)
			{
				Vector3 p = transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
				lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
				hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
			}
			return new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	public class MeshFilter : Component
	{
		private Mesh _mesh;
		[NonSerialized] private bool _ownMesh;

		public Mesh sharedMesh
		{
			get { return _mesh; }
			set
			{
				_mesh = value;
				_ownMesh = false;
			}
		}

		public Mesh mesh
		{
			get
			{
				if (!_ownMesh && _mesh != null)
				{
					_mesh = Instantiate(_mesh);
					_ownMesh = true;
				}
				return _mesh;
			}
			set { sharedMesh = value; }
		}
	}

	public class Renderer : Component
	{
		private Material[] _materials = new Material[0];
		[NonSerialized] private bool _ownMaterials;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }

		public Bounds bounds
		{
			get
			{
				var filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? filter.sharedMesh.WorldBounds(transform) : new Bounds(transform.position, Vector3.zero);
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set
			{
				_materials = (Material[])value.Clone();
				_ownMaterials = false;
			}
		}

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		public Material[] materials
		{
			get
			{
				if (!_ownMaterials)
				{
					_materials = _materials.Select(m => m == null ? null : new Material(m)).ToArray();
					_ownMaterials = true;
				}
				return (Material[])_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		public Material material
		{
			get { return materials.FirstOrDefault(); }
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			var from = source as RenderTexture;
			// Only a RenderTexture source of the same size is copied, pixel for pixel. The
			// material is ignored, and any other source leaves dest unchanged, unlike Unity, which
			// draws the source through the material and scales it to fit.
			if (from != null && dest != null && from.width == dest.width && from.height == dest.height)
				from.Pixels.CopyTo(dest.Pixels, 0);
		}
	}
}
