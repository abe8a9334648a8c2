/*
 * Holds remote config values as strings, keyed by the RemoteConfigs enum.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

[Serializable]
public class RemoteConfigModel
{
  [JsonIgnore]
  public const string FileName = "RemoteConfig.save";


  /// <summary>
  /// Newtonsoft writes the enum keys as their names.
  /// </summary>
  [JsonProperty("configs", NullValueHandling = NullValueHandling.Ignore)]
  public Dictionary<GameEnums.RemoteConfigs, string> Configs = new Dictionary<GameEnums.RemoteConfigs, string>();
}
