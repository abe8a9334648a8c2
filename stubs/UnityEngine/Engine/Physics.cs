// Stand-in for the Unity engine (UnityEngine): LayerMask, Collider, MeshCollider, Collider2D, PolygonCollider2D, Physics and Physics2D.
// Overlap queries test the world bounds (axis-aligned boxes) of enabled colliders on active objects. Layer names: Unity's built-in
// ones, and any other name gets the next free user layer (8..31) the first time it is asked for.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly List<string> _names = new List<string>
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
		};

		public int value { get; set; }

		public static implicit operator int(LayerMask mask)
		{
			return mask.value;
		}

		public static implicit operator LayerMask(int value)
		{
			return new LayerMask { value = value };
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			int layer = _names.IndexOf(layerName);
			// A name not yet known gets a new layer here, until 32 names exist, unlike Unity,
			// which returns -1 for any name not set up as a layer.
			if (layer < 0 && _names.Count < 32)
			{
				_names.Add(layerName);
				layer = _names.Count - 1;
			}
			return layer;
		}

		public static int GetMask(params string[] layerNames)
		{
			return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
		}
	}

	public class Collider : Component
	{
		internal static readonly List<Collider> All = new List<Collider>();

		public Collider()
		{
			All.Add(this);
		}

		public bool enabled { get; set; } = true;

		internal virtual Mesh ShapeMesh
		{
			get
			{
				var filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = ShapeMesh;
				// Without a mesh the collider is a point at its transform's position, whereas
				// Unity sizes collider bounds from the collider's own shape.
				return mesh != null ? mesh.WorldBounds(transform) : new Bounds(transform.position, Vector3.zero);
			}
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		internal override Mesh ShapeMesh
		{
			get { return sharedMesh != null ? sharedMesh : base.ShapeMesh; }
		}
	}

	public class Collider2D : Component
	{
		internal static readonly List<Collider2D> All = new List<Collider2D>();

		public Collider2D()
		{
			All.Add(this);
		}

		public bool enabled { get; set; } = true;

		public virtual Bounds bounds
		{
			get
			{
				var filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? filter.sharedMesh.WorldBounds(transform) : new Bounds(transform.position, Vector3.zero);
			}
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = new Vector2[0];

		public override Bounds bounds
		{
			get
			{
				if (points.Length == 0)
					return base.bounds;
				var mesh = new Mesh { vertices = points.Select(p => new Vector3(p.x, p.y, 0f)).ToArray() };
				return mesh.WorldBounds(transform);
			}
		}
	}

	public static class Physics
	{
		public const int AllLayers = -1;

		internal static bool Hit(Component collider, bool enabled, int layerMask)
		{
			return collider != null && enabled && collider.gameObject.activeInHierarchy && (layerMask & (1 << collider.gameObject.layer)) != 0;
		}

		internal static float DistanceSquared(Bounds bounds, Vector3 point)
		{
			Vector3 min = bounds.min, max = bounds.max;
			var closest = new Vector3(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y), Mathf.Clamp(point.z, min.z, max.z));
			return (closest - point).sqrMagnitude;
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
		{
			Collider.All.RemoveAll(c => c == null);
			int count = 0;
			foreach (Collider collider in Collider.All)
			{
				if (count < results.Length && Hit(collider, collider.enabled, layerMask) && DistanceSquared(collider.bounds, position) <= radius * radius)
					results[count++] = collider;
			}
			return count;
		}
	}

	public static class Physics2D
	{
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = Physics.AllLayers)
		{
			Collider2D.All.RemoveAll(c => c == null);
			int count = 0;
			foreach (Collider2D collider in Collider2D.All)
			{
				if (count < results.Length && Physics.Hit(collider, collider.enabled, layerMask))
				{
					Bounds b = collider.bounds;
					var flat = new Bounds(new Vector3(b.center.x, b.center.y, 0f), new Vector3(b.size.x, b.size.y, 0f));
					if (Physics.DistanceSquared(flat, new Vector3(point.x, point.y, 0f)) <= radius * radius)
						results[count++] = collider;
				}
			}
			return count;
		}
	}
}
