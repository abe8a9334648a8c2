// Stand-in for the Zendesk support SDK (ZendeskSDK): keeps the configuration and identity it is given; the support screens it is asked to show are kept in ZDKConfig.ScreensShown.
using System.Collections.Generic;
using UnityEngine;

namespace ZendeskSDK
{
	public class ZDKConfig
	{
		public static readonly List<string> ScreensShown = new List<string>();
		public static string ZendeskUrl;
		public static string ApplicationId;
		public static string OauthClientId;
		public static bool AnonymousIdentity;

		public static void Initialize(GameObject gameObject, string zendeskUrl, string applicationId, string oauthClientId)
		{
			ZendeskUrl = zendeskUrl;
			ApplicationId = applicationId;
			OauthClientId = oauthClientId;
		}

		public static void AuthenticateAnonymousIdentity()
		{
			AnonymousIdentity = true;
		}
	}

	public class ZDKRequests
	{
		public static void ShowRequestCreation()
		{
			ZDKConfig.ScreensShown.Add("RequestCreation");
		}

		public static void ShowRequestList()
		{
			ZDKConfig.ScreensShown.Add("RequestList");
		}
	}

	public class ZDKHelpCenter
	{
		public static void ShowHelpCenter()
		{
			ZDKConfig.ScreensShown.Add("HelpCenter");
		}
	}
}
