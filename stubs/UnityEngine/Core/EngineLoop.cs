// Stand-in for the Unity engine (UnityEngine): the frame loop (EngineLoop, stand-in only, driven by the host and
// tests), Time, and AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
		private static readonly List<Action> s_afterFrame = new List<Action>();
		private static bool s_inFrame;

		public static int FrameCount { get; private set; }

		public static event Action BeforeUpdate;

		// Runs the action once, as the next frame starts (the stand-ins' answers that come back later).
		internal static void Later(Action action)
		{
			Action handler = null;
			handler = () =>
			{
				BeforeUpdate -= handler;
				action();
			};
			BeforeUpdate += handler;
		}

		public static void Frame(float deltaTime = 1f / 30f)
		{
			s_inFrame = true;
			FrameCount++;
			Time.Advance(deltaTime);
			BeforeUpdate?.Invoke();
			AsyncOperation[] operations;
			lock (s_operations)
			{
				operations = s_operations.ToArray();
			}
			foreach (AsyncOperation operation in operations)
			{
				if (operation._frame < FrameCount && operation.Run())
				{
					lock (s_operations)
					{
						s_operations.Remove(operation);
					}
				}
			}
			Lifecycle.RunStarts();
			Lifecycle.RunAll("Update");
			Lifecycle.ResumeCoroutines(false);
			Lifecycle.RunAll("LateUpdate");
			Lifecycle.ResumeCoroutines(true);
			foreach (KeyValuePair<Object, float> item in s_destroyQueue.ToArray())
			{
				if (item.Value <= Time.time)
				{
					s_destroyQueue.Remove(item);
					Object.DestroyImmediate(item.Key);
				}
			}
			s_inFrame = false;
			foreach (Action action in s_afterFrame.ToArray())
			{
				s_afterFrame.Remove(action);
				action();
			}
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				Frame();
			}
		}

		public static void RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				Frame();
			}
		}

		internal static void QueueDestroy(Object obj, float at)
		{
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, at));
		}

		internal static void Schedule(AsyncOperation operation)
		{
			lock (s_operations)
			{
				operation._frame = FrameCount;
				s_operations.Add(operation);
			}
		}

		internal static void OutsideFrame(Action action)
		{
			if (s_inFrame)
			{
				s_afterFrame.Add(action);
			}
			else
			{
				action();
			}
		}
	}

	public static class Time
	{
		private static float s_levelLoadTime;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// This is the sum of the frame steps passed to EngineLoop.Frame, not wall-clock time as in
		/// Unity, so it stands still between frames and ignores time spent outside them.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
		public static int frameCount { get { return EngineLoop.FrameCount; } }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}

		internal static void LevelLoaded()
		{
			s_levelLoadTime = time;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		private Action<AsyncOperation> _completed;
		internal int _frame;
		internal Action _work;
		internal bool _waitsForActivation;

		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// Stored but never read in this stub, while Unity uses it to order pending async
		/// operations.
		/// </summary>
		public int priority { get; set; }

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone)
				{
					value(this);
				}
				else
				{
					_completed += value;
				}
			}
			remove { _completed -= value; }
		}

		public AsyncOperation()
		{
		}

		internal AsyncOperation(Action work, bool waitsForActivation)
		{
			_work = work;
			_waitsForActivation = waitsForActivation;
			EngineLoop.Schedule(this);
		}

		// Marks the operation done from any thread; isDone and completed follow on the next frame.
		internal void Complete()
		{
			EngineLoop.Schedule(this);
		}

		internal bool Run()
		{
			if (_waitsForActivation && !allowSceneActivation)
			{
				progress = 0.9f;
				return false;
			}
			_work?.Invoke();
			progress = 1f;
			isDone = true;
			_completed?.Invoke(this);
			return true;
		}
	}
}
