/*
 * Persists per-user state as JSON: app version and first start time, subscriptions, unlocked music
 * and images, completed images, read news, tutorial and daily-reward progress, the last colored
 * image, and rewarded-ad limits. The rewarded limits are integer counters keyed by remote-config
 * enum, with helpers that tolerate a null dictionary and missing keys.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]

public class UserDataModel
{

  [System.Serializable]
  public class SubscriptionModel
  {
      [JsonProperty("timestamp")]
      public DateTime Timestamp;

      [JsonProperty("time")]
      public double Time;
  }

  /// <summary>
  /// Pairs a timestamp with the count of rewards granted for each limit key.
  /// </summary>
  [Serializable]
  public class RewardedLimitModel
  {
      [JsonProperty("timestamp")]
      public DateTime Timestamp = DateTime.MinValue;

      /// <summary>
      /// Starts with the two daily limit keys set to zero.
      /// </summary>
      [JsonProperty("rewarded")]
      public Dictionary<GameEnums.RemoteConfigs, int> Rewarded = new Dictionary<GameEnums.RemoteConfigs, int>
    {
      { GameEnums.RemoteConfigs.image_unlock_reward_limit_per_day, 0},
      { GameEnums.RemoteConfigs.booster_unlock_reward_limit_per_day, 0}
    };

      /// <summary>
      /// Reading is not side-free: a null dictionary is recreated, and a missing key is inserted
      /// with 0 before 0 is returned.
      /// </summary>
      public int GetValue(GameEnums.RemoteConfigs key)
      {
          if(Rewarded == null)
          {
              Rewarded = new Dictionary<GameEnums.RemoteConfigs, int>();
          }
          if(!Rewarded.ContainsKey(key))
          {
              Rewarded.Add(key, 0);
              return 0;
          }
          return Rewarded[key];
      }

      /// <summary>
      /// Adds the key if it is missing, otherwise overwrites its count.
      /// </summary>
      public void SetValue(GameEnums.RemoteConfigs key, int value)
      {
          if(Rewarded == null)
          {
              Rewarded = new Dictionary<GameEnums.RemoteConfigs, int>();
          }
          if(!Rewarded.ContainsKey(key))
          {
              Rewarded.Add(key, value);
          }
          else
          {
              Rewarded[key] = value;
          }
      }

      /// <summary>
      /// A missing key starts at the given value rather than at zero plus the value; for example,
      /// incrementing a missing key by 1 gives 1, and a second call gives 2.
      /// </summary>
      public void IncValue(GameEnums.RemoteConfigs key, int value)
      {
          if(Rewarded == null)
          {
              Rewarded = new Dictionary<GameEnums.RemoteConfigs, int>();
          }
          if(!Rewarded.ContainsKey(key))
          {
              Rewarded.Add(key, value);
          }
          else
          {
              Rewarded[key] += value;
          }
      }
  }

  public const string FileName = "UserData.save";

  /// <summary>
  /// Set from the running app at construction; a loaded JSON value replaces it.
  /// </summary>
  [JsonProperty("app_version")]
  public string AppVersion = Application.version;

  /// <summary>
  /// A new instance records the current UTC time, and loading JSON that contains first_start
  /// replaces it.
  /// </summary>
  [JsonProperty("first_start", NullValueHandling = NullValueHandling.Ignore)]
  public DateTime FirstStart = DateTime.UtcNow;

  [JsonProperty("subscriptions", NullValueHandling = NullValueHandling.Ignore)]
  public Dictionary<string, SubscriptionModel> Subscriptions = new Dictionary<string, SubscriptionModel>();

  [JsonProperty("unlocked_musics", NullValueHandling = NullValueHandling.Ignore)]
  public Dictionary<string, DateTime> UnlockedMusics = new Dictionary<string, DateTime>();

  [JsonProperty("completed_images", NullValueHandling = NullValueHandling.Ignore)]
  public Dictionary<string, DateTime> CompletedImages = new Dictionary<string, DateTime>();

  [JsonProperty("last_daily_reward_time")]
  public DateTime LastDailyRewardTime = DateTime.MinValue;

  [JsonProperty("rewarded_limit")]
  public RewardedLimitModel RewardedLimit = new RewardedLimitModel();

  [JsonProperty("read_news")]
  public Dictionary<string, DateTime> ReadNews = new Dictionary<string, DateTime>();

  [JsonProperty("tutorial_complete")]
  public int TutorialComplete = 0;

  /// <summary>
  /// Newtonsoft writes each Tuple as an object with Item1 and Item2 fields.
  /// </summary>
  [JsonProperty("unlocked_images", NullValueHandling = NullValueHandling.Ignore)]
  public Dictionary<string, Tuple<string, DateTime>> UnlockedImages = new Dictionary<string, Tuple<string, DateTime>>();

  [JsonProperty("day_one_time")]
  public int DayOneTime = 0;

  /// <summary>
  /// Null until an image ID is stored.
  /// </summary>
  [JsonProperty("last_coloring_image_id")]
  public string LastColoringImageId = null;
}
