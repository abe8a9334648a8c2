// Stand-in for the native vibration plugin (global VibroWrapper): Available (default true) says whether the device can vibrate; vibrations played are kept in VibroWrapper.Played.
using System.Collections.Generic;

public static class VibroWrapper
{
	public static bool Available = true;
	public static readonly List<string> Played = new List<string>();

	public static bool IsVibroAvailable()
	{
		return Available;
	}

	public static void PlayVibroLight()
	{
		if (Available)
		{
			Played.Add("light");
		}
	}

	public static void PlayVibroHeavy()
	{
		if (Available)
		{
			Played.Add("heavy");
		}
	}
}
