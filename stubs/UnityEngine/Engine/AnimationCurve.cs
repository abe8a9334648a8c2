// Stand-in for the Unity engine (UnityEngine): AnimationCurve and Keyframe, evaluated as Hermite splines like Unity's.
using System;
using System.Linq;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }

		public Keyframe(float time, float value)
			: this(time, value, 0f, 0f)
		{
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		private Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return _keys.ToArray(); }
			set { _keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
		}

		public float Evaluate(float time)
		{
			if (_keys.Length == 0)
				return 0f;
			if (time <= _keys[0].time)
				return _keys[0].value;
			Keyframe last = _keys[_keys.Length - 1];
			if (time >= last.time)
				return last.value;
			int i = 1;
			while (_keys[i].time < time)
				i++;
			Keyframe a = _keys[i - 1];
			Keyframe b = _keys[i];
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
				return a.value;
			float dt = b.time - a.time;
			float t = (time - a.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}
}
