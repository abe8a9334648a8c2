/*
 * Server-supplied version numbers for each data set, plus remote config for each platform. The
 * DBModel subclasses each read one version in CheckVersion to seed their Timestamp. Every version
 * defaults to 1, so a set whose version is missing from the JSON still gets a nonzero Timestamp.
 */
using System;
using Newtonsoft.Json;
using Briralix;

[Serializable]
public class VersionsModel
{
	public const string FileName = "Versions.save";

	/// <summary>
	/// The JSON may set this to null; GetVersions replaces it with a fresh node so the accessors
	/// below never see null.
	/// </summary>
	[JsonProperty("versions")]
	private VersionsNodeModel Versions = new VersionsNodeModel();
	[JsonIgnore]
	private VersionsNodeModel GetVersions
	{
		get
		{
			if(Versions == null)
				Versions = new VersionsNodeModel();

			return Versions;
		}
	}

	[JsonIgnore]
	public long Categories { get { return GetVersions.Categories; } }
	[JsonIgnore]
	public long Collections { get { return GetVersions.Collections; } }
	[JsonIgnore]
	public long Images { get { return GetVersions.Images; } }
	[JsonIgnore]
	public long Localization { get { return GetVersions.Localization; } }
	[JsonIgnore]
	public long Musics { get { return GetVersions.Musics; } }
	[JsonIgnore]
	public long PaidItems { get { return GetVersions.PaidItems; } }
	[JsonIgnore]
	public long OurGames {get { return GetVersions.OurGames; } }
	[JsonIgnore]
	public long Servers { get { return GetVersions.Servers; } }
	[JsonIgnore]
	public long Events { get { return GetVersions.Events; } }
	[JsonIgnore]
	public long LocalPushes { get { return GetVersions.LocalPushes; } }
	[JsonIgnore]
	public long News { get { return GetVersions.News; } }
	[JsonIgnore]
	public long TopBanners{ get { return GetVersions.TopBanners; } }
	/// <summary>
	/// Always the Android config; this class exposes no accessor for the iOS entry.
	/// </summary>
	[JsonIgnore]
	public ConfigModel Config
	{
		get
		{
			return GetVersions.ConfigAndroid;
		}
	}


	[Serializable]
	public class VersionsNodeModel
	{
		[JsonProperty("categories")]
		public long Categories = 1;
		[JsonProperty("collections")]
		public long Collections = 1;
		[JsonProperty("images")]
		public long Images = 1;
		[JsonProperty("localization")]
		public long Localization = 1;
		[JsonProperty("musics")]
		public long Musics = 1;
		[JsonProperty("paid_items")]
		public long PaidItems = 1;
		[JsonProperty("our_games")]
		public long OurGames = 1;
		[JsonProperty("servers")]
		public long Servers = 1;
		[JsonProperty("events")]
		public long Events = 1;
		/// <summary>
		/// The JSON key "notifications" feeds LocalPushes.
		/// </summary>
		[JsonProperty("notifications")]
		public long LocalPushes = 1;
		[JsonProperty("news")]
		public long News = 1;
		[JsonProperty("top_banners")]
		public long TopBanners = 1;
		[JsonProperty("config_ios", NullValueHandling = NullValueHandling.Ignore)]
		public ConfigModel ConfigIos = new ConfigModel();
		[JsonProperty("config_android", NullValueHandling = NullValueHandling.Ignore)]
		public ConfigModel ConfigAndroid = new ConfigModel();
	}

	/// <summary>
	/// Remote feature flags; each is nullable so an absent value can be told apart from false.
	/// </summary>
	[Serializable]
	public class ConfigModel
	{
		public const string FileName = "Configs.save";

		#region New Config

		[JsonProperty("enable_premium_images", NullValueHandling = NullValueHandling.Ignore)]
		public bool? EnablePremiumImages;

		[JsonProperty("show_banner_after_gdpr", NullValueHandling = NullValueHandling.Ignore)]
		public bool? ShowBannerAfterGdpr;

		[JsonProperty("open_tutorial", NullValueHandling = NullValueHandling.Ignore)]
		public bool? OpenTutorial;

		[JsonProperty("show_free_trial_button_after_gdpr", NullValueHandling = NullValueHandling.Ignore)]
		public bool? ShowFreeTrialButtonAfterGdpr;

		/// <summary>
		/// An absent flag reads as true here and in the next two getters; only
		/// GetShowFreeTrialButtonAfterGdpr defaults to false.
		/// </summary>
		[JsonIgnore]
		public bool GetEnablePremiumImages
		{
			get
			{
				if(EnablePremiumImages == null)
					return true;
				return EnablePremiumImages.Value;
			}
		}

		[JsonIgnore]
		public bool GetShowBannerAfterGdpr
		{
			get
			{
				if(ShowBannerAfterGdpr == null)
					return true;
				return ShowBannerAfterGdpr.Value;
			}
		}

		[JsonIgnore]
		public bool GetOpenTutorial
		{
			get
			{
				if(OpenTutorial == null)
					return true;
				return OpenTutorial.Value;
			}
		}

		[JsonIgnore]
		public bool GetShowFreeTrialButtonAfterGdpr
		{
			get
			{
				if(ShowFreeTrialButtonAfterGdpr == null)
					return false;
				return ShowFreeTrialButtonAfterGdpr.Value;
			}
		}

		#endregion

		/// <summary>
		/// Copies each flag from config only where this one is still unset, or copies every flag in
		/// debug mode. Example: a local OpenTutorial of false and an incoming true keeps false
		/// outside debug mode; copying in a null incoming value leaves the flag unset.
		/// </summary>
		public void SetConfig(ConfigModel config)
		{
			if(EnablePremiumImages == null || DebugModeManager.isDebugBuild)
				EnablePremiumImages = config.EnablePremiumImages;
			if(ShowBannerAfterGdpr == null || DebugModeManager.isDebugBuild)
				ShowBannerAfterGdpr = config.ShowBannerAfterGdpr;
			if(OpenTutorial == null || DebugModeManager.isDebugBuild)
				OpenTutorial = config.OpenTutorial;
			if(ShowFreeTrialButtonAfterGdpr == null || DebugModeManager.isDebugBuild)
				ShowFreeTrialButtonAfterGdpr = config.ShowFreeTrialButtonAfterGdpr;
		}
	}
}
