using System;
using UnityEngine;

namespace Briralix
{
	/// <summary>
	/// The game's log front: every call hands on to UnityEngine.Debug.
	/// </summary>
	public static class DebugManager
	{
		/// <summary>
		/// Set by AnalyticsManager once Firebase initialization has finished, whether or not it succeeded.
		/// </summary>
		public static bool InitializedAnalytics;

		public static void Log(object message)
		{
			Debug.Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Debug.LogFormat(format, args);
		}

		public static void LogWarning(object message)
		{
			Debug.LogWarning(message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Debug.LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Debug.LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Debug.LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Debug.LogError(exception);
		}

		public static void LogExceptionFormat(Exception exception, string format, params object[] args)
		{
			Debug.LogError(string.Format(format, args) + "\n" + exception);
		}
	}
}
