/*
 * Wraps the global image-progress data together with its save file name.
 */
using Newtonsoft.Json;
using Briralix;

[System.Serializable]
public class ProgressImagesModel
{
  [JsonIgnore]
  public const string FileName = "ProgressImages.save";

  /// <summary>
  /// Null global data is left out of the written JSON.
  /// </summary>
  [JsonProperty("progress_images_global", NullValueHandling = NullValueHandling.Ignore)]
  public ProgressImagesGlobalModel ProgressImagesGlobal;
}
