/*
 * User settings saved as JSON: mostly plain flags, plus three computed properties excluded from
 * JSON that read or write the stored fields.
 */
using Newtonsoft.Json;
using Briralix;
using System;

[Serializable]
public class SettingsModel
{
  [JsonIgnore]
  public const string FileName = "Settings.save";

  /// <summary>
  /// GreenMode is true when either DisableAnimations or LowFps is set, and setting it writes the
  /// same value to both; for example, with only LowFps true, GreenMode reads true, and setting it
  /// to false clears both.
  /// </summary>
  [JsonIgnore]
  public bool GreenMode
  {
      get { return DisableAnimations || LowFps; }
      set { DisableAnimations = LowFps = value; }
  }
  /// <summary>
  /// The stored flag is inverted, so when hints_disable is absent from the JSON, its default of
  /// false leaves hints enabled.
  /// </summary>
  [JsonIgnore]
  public bool HintsEnable
  {
      get { return !_hintsDisable; }
      set { _hintsDisable = !value; }
  }

  /// <summary>
  /// Uses the same inversion as HintsEnable, backed by _doubleClickDisable.
  /// </summary>
  [JsonIgnore]
  public bool DoubleClickEnable
  {
      get { return !_doubleClickDisable; }
      set { _doubleClickDisable = !value; }
  }

  [JsonProperty("vibration_right")]
  public bool VibrationRight = false;

  [JsonProperty("vibration_wrong")]
  public bool VibrationWrong = false;


  [JsonProperty("sounds")]
  public bool Sounds = true;

  [JsonProperty("musics")]
  public bool Musics = true;

  [JsonProperty("one_hand_control")]
  public bool OneHandControl = true;

  [JsonProperty("numbers")]
  public bool Numbers = true;

  [JsonProperty("hide_completed")]
  public bool HideCompleted = false;

  /// <summary>
  /// Private, but still serialized because it carries JsonProperty.
  /// </summary>
  [JsonProperty("hints_disable")]
  private bool _hintsDisable = false;

  [JsonProperty("double_click_disable")]
  private bool _doubleClickDisable = false;

  [JsonProperty("sync_enable")]
  public bool SyncEnable = false;

  [JsonProperty("disable_animations")]
  public bool DisableAnimations = false;

  [JsonProperty("low_fps")]
  public bool LowFps = false;
}
