// Stand-in for the Unity engine (UnityEngine): Random.
namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random _random = new System.Random();

		public static float value
		{
			// Stays below 1, unlike Unity, whose value can be 1.
			get { return (float)_random.NextDouble(); }
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			return maxExclusive <= minInclusive ? minInclusive : _random.Next(minInclusive, maxExclusive);
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}
	}
}
