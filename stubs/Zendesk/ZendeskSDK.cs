// Stand-in for the Zendesk support SDK (ZendeskSDK): keeps the configuration and identity it is given; the support screens it is asked to show are kept in ZDKConfig.ScreensShown.
// The desk's replies not read yet are ZENDESK_UNREAD_REPLIES on the device, until the request list is shown.
using System;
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

		private static int? _unreadReplies;

		public static void ShowRequestList()
		{
			ZDKConfig.ScreensShown.Add("RequestList");
			_unreadReplies = 0;
		}

		// The answer comes back on the next frame.
		public static void GetUnreadReplies(Action<int> callback)
		{
			EngineLoop.Later(() =>
			{
				int.TryParse(Environment.GetEnvironmentVariable("ZENDESK_UNREAD_REPLIES"), out var replies);
				callback(_unreadReplies ?? replies);
			});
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
