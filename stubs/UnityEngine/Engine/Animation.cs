// Stand-in for the Unity engine (UnityEngine): Animator (parameters and state kept, nothing animates) and ParticleSystem (playing state).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1f;

		public void SetTrigger(string name)
		{
			_parameters[name] = true;
		}

		public void SetBool(string name, bool value)
		{
			_parameters[name] = value;
		}

		public void SetInteger(string name, int value)
		{
			_parameters[name] = value;
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
