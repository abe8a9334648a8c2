// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local and world position, rotation, scale) and Space.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		private Quaternion _localRotation = Quaternion.identity;
		private Vector3 _localScale = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return _children.Count; } }

		public virtual Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = _localRotation * Vector3.Scale(_localScale, point) + localPosition;
			return _parent == null ? p : _parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = _parent == null ? point : _parent.InverseTransformPoint(point);
			p = Quaternion.Inverse(_localRotation) * (p - localPosition);
			return new Vector3(Divide(p.x, _localScale.x), Divide(p.y, _localScale.y), Divide(p.z, _localScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		private static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _parent)
			{
				return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (_parent != null)
			{
				_parent._children.Remove(this);
			}
			if (parent == null)
			{
				gameObject._scene = root.gameObject._scene;
			}
			_parent = parent;
			if (parent != null)
			{
				parent._children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
				_localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			Lifecycle.HierarchyChanged(gameObject, wasActive);
		}

		public Transform GetChild(int index) { return _children[index]; }

		/// <summary>
		/// A root transform always reports 0 in this stub, whereas Unity gives its place among the
		/// scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return _parent == null ? 0 : _parent._children.IndexOf(this); }

		/// <summary>
		/// Does nothing on a root transform in this stub; Unity reorders a root among the scene's
		/// root objects.
		/// </summary>
		public void SetSiblingIndex(int index)
		{
			if (_parent != null)
			{
				List<Transform> siblings = _parent._children;
				siblings.Remove(this);
				siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
			}
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public Transform Find(string n)
		{
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				current = current._children.Find(c => c.name == part);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

		internal virtual void CopyFrom(Transform other)
		{
			_localPosition = other._localPosition;
			_localRotation = other._localRotation;
			_localScale = other._localScale;
		}

		internal override void DestroyNow() { Debug.LogError("Destroying the transform component is not allowed."); }
	}
}
