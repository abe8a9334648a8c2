/*
 * Two JSON shapes for per-image progress keyed by string ID: the global form keeps only a
 * timestamp and a completion flag, while the local form also holds an elapsed time and a mask of
 * float arrays keyed by integer.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using UnityEngine;
using Briralix;

[Serializable]
public class ProgressImagesGlobalModel
{
  [Serializable]
  public class SavedImageModel
  {
      [JsonProperty("timestamp")]
      public long Timestamp;
      [JsonProperty("completed")]
      public bool Completed;
  }

  [JsonProperty("images")]
  public Dictionary<string, SavedImageModel> Images = new Dictionary<string, SavedImageModel>();
}
public class ProgressImagesLocalModel
{
    [System.Serializable]
    public class SavedImageModel // Progress Image Model
    {
        [JsonProperty("timestamp")]
        public long Timestamp = 0;
        [JsonProperty("completed")]
        public bool Completed = false;
        [JsonProperty("time")]
        public float Time = 0f;
        /// <summary>
        /// JSON object keys are strings, so Newtonsoft writes each int key as text and parses it
        /// back to int on read.
        /// </summary>
        [JsonProperty("mask")]
        public Dictionary<int, float[]> Mask = new Dictionary<int, float[]>();
    }

    [JsonProperty("images")]
    public Dictionary<string, SavedImageModel> Images = new Dictionary<string, SavedImageModel>();
}
