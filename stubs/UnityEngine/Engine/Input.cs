// Stand-in for the Unity engine (UnityEngine): Input, Touch, TouchPhase and KeyCode. The host feeds it: Input.SimulateTap(screenPos) touches the
// screen on the next frame (touch Began and mouse button down) and lifts on the frame after (touch Ended, mouse button up);
// Input.SimulateTouches(from, to, steps) puts one finger per point down, moves them to `to` over `steps` frames (touch Moved) and
// lifts them (a drag, or with two fingers a pinch); the mouse follows the first finger. Input.SimulateKeyDown(key) presses a key
// for one frame. State advances in EngineLoop.BeforeUpdate.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		private static readonly Queue<Touch[]> _pendingFrames = new Queue<Touch[]>();
		private static readonly Queue<KeyCode> _pendingKeys = new Queue<KeyCode>();
		private static readonly List<Touch> _touches = new List<Touch>();
		private static bool _mouseHeld;
		private static bool _mouseDown;
		private static bool _mouseUp;
		private static KeyCode _keyDown;

		static Input()
		{
			EngineLoop.BeforeUpdate += Advance;
		}

		public static bool touchSupported { get; set; } = true;
		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition { get; private set; }

		public static int touchCount
		{
			get { return _touches.Count; }
		}

		public static Touch[] touches
		{
			get { return _touches.ToArray(); }
		}

		public static void SimulateTap(Vector2 screenPos)
		{
			SimulateTouches(new[] { screenPos }, new[] { screenPos }, 0);
		}

		public static void SimulateTouches(Vector2[] from, Vector2[] to, int steps)
		{
			_pendingFrames.Enqueue(from.Select(p => new Touch { position = p, phase = TouchPhase.Began }).ToArray());
			for (int step = 1; step <= steps; step++)
			{
				_pendingFrames.Enqueue(from.Select((p, i) => new Touch { position = Vector2.Lerp(p, to[i], (float)step / steps), phase = TouchPhase.Moved }).ToArray());
			}
			_pendingFrames.Enqueue(to.Select(p => new Touch { position = p, phase = TouchPhase.Ended }).ToArray());
			_pendingFrames.Enqueue(new Touch[0]);
		}

		public static void SimulateKeyDown(KeyCode key)
		{
			_pendingKeys.Enqueue(key);
		}

		private static void Advance()
		{
			_keyDown = _pendingKeys.Count > 0 ? _pendingKeys.Dequeue() : KeyCode.None;
			_touches.Clear();
			if (_pendingFrames.Count > 0)
			{
				_touches.AddRange(_pendingFrames.Dequeue());
			}
			_mouseDown = _touches.Count > 0 && _touches[0].phase == TouchPhase.Began;
			_mouseUp = _touches.Count > 0 && _touches[0].phase == TouchPhase.Ended;
			_mouseHeld = _touches.Count > 0 && !_mouseUp;
			if (_touches.Count > 0)
			{
				mousePosition = _touches[0].position;
			}
		}

		public static Touch GetTouch(int index)
		{
			return _touches[index];
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && _mouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && _mouseDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && _mouseUp;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return key != KeyCode.None && _keyDown == key;
		}

		public static float GetAxis(string axisName)
		{
			return 0f;
		}
	}
}
