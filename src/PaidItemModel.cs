/*
 * Describes a purchasable item as read from or written to JSON: a time type, a count, a price
 * string, and optional per-platform store IDs and localization.
 */
using Newtonsoft.Json;

using System;

[Serializable]
public class PaidItemModel
{
  [Serializable]
  public class PaidItemStoreIdModel
  {
      [JsonProperty("android")]
      public string Android;
      [JsonProperty("ios")]
      public string Ios;

      /// <summary>
      /// ID returns the Android value on every platform; Ios is never read here.
      /// </summary>
      [JsonIgnore]
      public string ID => Android;
  }

  [JsonProperty("type")]
  public GameEnums.PaidItemsTimeType Type;

  /// <summary>
  /// Count is a byte, so it holds only 0 to 255.
  /// </summary>
  [JsonProperty("count")]
  public byte Count;

  [JsonProperty("price")]
  public string Price;

  /// <summary>
  /// When StoreId is null, the store_id key is left out of the written JSON.
  /// </summary>
  [JsonProperty("store_id", NullValueHandling = NullValueHandling.Ignore)]
  public PaidItemStoreIdModel StoreId;

  [JsonProperty("localization", NullValueHandling = NullValueHandling.Ignore)]
  public string Localization;
}
