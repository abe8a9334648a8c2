/*
 * Reports screen traits: a diagonal size from pixels and DPI, a tablet or phone split at 6 units,
 * an Android density fetched once and cached, and an aspect check.
 */
using UnityEngine;

namespace Briralix
{
	public static class DisplayInfo
	{
		private static float s_density = -1;
		public static float GetScreenSize()
		{
			var dpi = Screen.dpi;
			if (Mathf.Abs(dpi) < 0.001f) // if Screen.dpi == 0
				dpi = 96f;

			return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
		}
		
		public static bool IsTablet => GetScreenSize() > 6f;
		public static bool IsPhone => !IsTablet;

		public static float Density
		{
			get
			{
				// A negative value means not yet fetched, so the Java call runs only on first
				// access.
				if (s_density < 0)
				{
					var tools = new AndroidJavaClass("com.screen_tools.ScreenTools");
					s_density = tools.CallStatic<float>("getScreenDensity");
				}
				return s_density;
			}
		}

		public static bool Check34Screen() => (float) Screen.width / Screen.height >= 2f / 3;
	}
}
