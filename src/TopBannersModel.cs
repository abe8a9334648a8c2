/*
 * Describes a set of top banners loaded from JSON and keyed by string, with a shared duration for
 * the animation that switches between them. Each banner holds display data plus a UTC show window
 * and an app-version range, and IsAvailable combines both to decide whether it can be shown right
 * now. As a DBModel, it never asks callers to wait, and on its first version check it seeds its
 * Timestamp from the versions model.
 */
using Newtonsoft.Json;
using Briralix;
using System.Collections.Generic;
using System;
using UnityEngine;

[System.Serializable]
public class TopBannersModel : DBModel
{
    [JsonIgnore]
    public const string FileName = "TopBanners.save";

    [Serializable]
    public class TopBannerModel
    {
        [Serializable]
        public class PlatformStringParamModel
        {
            [JsonProperty("android")]
            public string Android { get; set; }

            [JsonProperty("ios")]
            public string Ios { get; set; }

            /// <summary>
            /// Both platform values start equal to the argument, which defaults to "0".
            /// </summary>
            public PlatformStringParamModel(string value = "0")
            {
                Android = value;
                Ios = value;
            }

            /// <summary>
            /// Value returns the Android entry on every platform; Ios is never read here.
            /// </summary>
            [JsonIgnore]
            public string Value => Android;
        }

        [JsonProperty("key")]
        public string Key;

        [JsonProperty("type")]
        public GameEnums.TopBannerType Type;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("android")]
        public string AndroidFile { get; set; }

        [JsonProperty("ios")]
        public string IosFile { get; set; }

        /// <summary>
        /// File returns AndroidFile on every platform.
        /// </summary>
        [JsonIgnore]
        public string File => AndroidFile;


        [JsonProperty("priority")]
        public long Priority;

        [JsonProperty("showDuration")]
        public float ShowDuration = 2.0f;

        [JsonProperty("minAppVersion", NullValueHandling = NullValueHandling.Ignore)]
        public PlatformStringParamModel MinAppVersion = new PlatformStringParamModel("0.0");

        /// <summary>
        /// If MinAppVersion is null or its Value does not parse as a Version, the exception is
        /// logged and the running app version is returned, so the lower bound always passes in that
        /// case.
        /// </summary>
        [JsonIgnore]
        private Version GetMinAppVersion
        {
            get
            {
                try
                {
                    return new Version(MinAppVersion.Value);
                }
                catch(Exception ex)
                {
                    Briralix.DebugManager.LogException(ex);
                    return new Version(Application.version);
                }
            }
        }

        [JsonProperty("maxAppVersion", NullValueHandling = NullValueHandling.Ignore)]
        public PlatformStringParamModel MaxAppVersion = new PlatformStringParamModel(string.Format("{0}.{0}", byte.MaxValue));

        /// <summary>
        /// Uses the same fallback as GetMinAppVersion, so a bad upper bound also equals the running
        /// version and passes.
        /// </summary>
        [JsonIgnore]
        private Version GetMaxAppVersion
        {
            get
            {
                try
                {
                    return new Version(MaxAppVersion.Value);
                }
                catch(Exception ex)
                {
                    Briralix.DebugManager.LogException(ex);
                    return new Version(Application.version);
                }
            }
        }

        [JsonProperty("showToUserWithSubscription")]
        public bool ShowToUserWithSubscription;

        /// <summary>
        /// Together with EndShowTime's default of MaxValue, this leaves the show window open at
        /// both ends.
        /// </summary>
        [JsonProperty("startShowTime", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime StartShowTime = DateTime.MinValue;

        [JsonProperty("endShowTime", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime EndShowTime = DateTime.MaxValue;

        [JsonProperty("linkTo")]
        public string LinkTo;

        [JsonProperty("event_id")]
        public string EventId;

        [JsonProperty("localization", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, Dictionary<string, string>> Localization = new Dictionary<string, Dictionary<string, string>>();

        [JsonIgnore]
        public bool IsAvailable
        {
            get
            {
                try
                {
                    // Both ends of the window are inclusive. DateTime comparison ignores Kind, so
                    // the stored times are compared with UtcNow exactly as given.
                    if(DateTime.UtcNow >= StartShowTime && DateTime.UtcNow <= EndShowTime)
                    {
                        // If Application.version does not parse, this throws, and the catch below
                        // makes the banner unavailable.
                        Version curVersion = new Version(Application.version);
                        // Example: app version 1.5 with bounds 1.0 and 255.255 falls inside the
                        // range; with a maximum of 1.4, it does not.
                        if(curVersion >= GetMinAppVersion && curVersion <= GetMaxAppVersion)
                        {
                            return true;
                        }
                    }
                }
                catch(Exception e)
                {
                    DebugManager.LogException(e);
                }

                return false;
            }
        }
    }

    [JsonProperty("banners", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, TopBannerModel> Banners = new Dictionary<string, TopBannerModel>();

    [JsonProperty("switchBannerAnimationDuration")]
    public float SwitchBannerAnimationDuration;

    /// <summary>
    /// Returns null when Banners is null or lacks the key; a null key makes ContainsKey throw.
    /// </summary>
    public TopBannerModel GetItem(string key)
    {
        if(Banners != null && Banners.ContainsKey(key))
        {
            return Banners[key];
        }

        return null;
    }

    #region IModel implementation
    /// <summary>
    /// Always returns false, so callers never wait for banner data.
    /// </summary>
    public override bool NeedWaiting()
    {
        return false;
    }

    /// <summary>
    /// Timestamp is seeded from versions.TopBanners only while it is still zero.
    /// </summary>
    public override void CheckVersion(VersionsModel versions)
    {
        if(Timestamp == 0 && versions != null)
        {
            Timestamp = versions.TopBanners;
        }
    }
    #endregion
}
