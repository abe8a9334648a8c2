// Stand-in for the Unity engine (UnityEngine): Font, TextAnchor, FontStyle and the immediate-mode GUI (GUI.Button, which is never pressed here).
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public class Font : Object
	{
		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}
}
