// Stand-in for the Facebook SDK (Facebook.Unity): Init completes at once and calls back; app events, activations and purchases are kept in FB.LoggedEvents; nobody is signed in.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public class AppEvent
	{
		public string Name;
		public float? ValueToSum;
		public Dictionary<string, object> Parameters;
	}

	public static class FB
	{
		public static readonly List<AppEvent> LoggedEvents = new List<AppEvent>();

		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
			LogAppEvent("fb_mobile_activate_app");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			LoggedEvents.Add(new AppEvent { Name = logEvent, ValueToSum = valueToSum, Parameters = parameters });
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			var all = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
			all["fb_currency"] = currency;
			LogAppEvent("fb_mobile_purchase", logPurchase, all);
		}
	}
}
