// Stand-in for Firebase Analytics (Firebase.Analytics): events and the user id are kept in public static fields a test can read back.
using System.Collections.Generic;

namespace Firebase.Analytics
{
	public class Parameter
	{
		public readonly string Name;
		public readonly string Value;

		public Parameter(string parameterName, string parameterValue)
		{
			Name = parameterName;
			Value = parameterValue;
		}
	}

	public class LoggedEvent
	{
		public string Name;
		public Parameter[] Parameters;
	}

	public static class FirebaseAnalytics
	{
		public static readonly List<LoggedEvent> LoggedEvents = new List<LoggedEvent>();
		public static string UserId;

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			LoggedEvents.Add(new LoggedEvent { Name = name, Parameters = parameters });
		}

		public static void SetUserId(string userId)
		{
			UserId = userId;
		}
	}
}
