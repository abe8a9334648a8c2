// Stand-in for the Unity engine (UnityEngine): SystemInfo, describing the machine the game runs on.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}
	}
}
