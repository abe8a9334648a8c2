// Stand-in for the Unity engine (UnityEngine): Screen and ScreenOrientation (the host sets width, height, dpi and safeArea; a phone held in portrait by default).
namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
		public static float dpi = 420f;
		public static bool autorotateToPortrait = true;
		public static bool autorotateToPortraitUpsideDown;
		public static bool autorotateToLandscapeLeft;
		public static bool autorotateToLandscapeRight;

		private static Rect? _safeArea;
		private static ScreenOrientation _orientation = ScreenOrientation.Portrait;

		public static ScreenOrientation orientation
		{
			get
			{
				if (_orientation != ScreenOrientation.AutoRotation)
					return _orientation;
				return width > height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
			}
			set { _orientation = value; }
		}

		public static Rect safeArea
		{
			get { return _safeArea ?? new Rect(0f, 0f, width, height); }
			set { _safeArea = value; }
		}
	}
}
