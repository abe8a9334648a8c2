// Stand-in for the Unity engine (UnityEngine): coroutine handles and the yield instructions
// (Coroutine, WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, WaitUntil, WaitWhile, CustomYieldInstruction).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _routine;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal object _waitingOn;
		internal float _resumeAt;
		internal int _stepFrame;
		internal bool _stepAtEndOfFrame;
		internal bool _done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_routine = routine;
			_stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float _waitUntil = -1f;

		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public override bool keepWaiting
		{
			get
			{
				if (_waitUntil < 0f)
				{
					// Time.realtimeSinceStartup in this stub only moves when EngineLoop runs a
					// frame, while in Unity it follows the wall clock.
					_waitUntil = Time.realtimeSinceStartup + waitTime;
				}
				bool wait = Time.realtimeSinceStartup < _waitUntil;
				if (!wait)
				{
					_waitUntil = -1f;
				}
				return wait;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> _predicate;

		public WaitUntil(Func<bool> predicate) { _predicate = predicate; }

		public override bool keepWaiting { get { return !_predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> _predicate;

		public WaitWhile(Func<bool> predicate) { _predicate = predicate; }

		public override bool keepWaiting { get { return _predicate(); } }
	}
}
