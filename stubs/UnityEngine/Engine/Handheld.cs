// Stand-in for the Unity engine (UnityEngine): Handheld, the phone's vibrator (vibrations are counted).
namespace UnityEngine
{
	public static class Handheld
	{
		public static int vibrationCount { get; private set; }

		public static void Vibrate()
		{
			vibrationCount++;
		}
	}
}
