// Stand-in for the Unity engine (UnityEngine): Input, Touch, TouchPhase and KeyCode. The host feeds it: Input.SimulateTap(screenPos) touches the
// screen on the next frame (touch Began and mouse button down) and lifts on the frame after (touch Ended, mouse button up);
// Input.SimulateKeyDown(key) presses a key for one frame. State advances in EngineLoop.BeforeUpdate.
using System.Collections.Generic;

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
		private static readonly Queue<Vector2> _pendingTaps = new Queue<Vector2>();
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
			_pendingTaps.Enqueue(screenPos);
		}

		public static void SimulateKeyDown(KeyCode key)
		{
			_pendingKeys.Enqueue(key);
		}

		private static void Advance()
		{
			_mouseDown = false;
			_mouseUp = false;
			_keyDown = _pendingKeys.Count > 0 ? _pendingKeys.Dequeue() : KeyCode.None;
			if (_touches.Count > 0)
			{
				if (_touches[0].phase == TouchPhase.Ended)
				{
					_touches.Clear();
				}
				else
				{
					Touch touch = _touches[0];
					touch.phase = TouchPhase.Ended;
					_touches[0] = touch;
					_mouseHeld = false;
					_mouseUp = true;
					return;
				}
			}
			if (_pendingTaps.Count > 0)
			{
				Vector2 position = _pendingTaps.Dequeue();
				_touches.Add(new Touch { position = position, phase = TouchPhase.Began });
				mousePosition = position;
				_mouseHeld = true;
				_mouseDown = true;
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
