/*
 * On each full viewer tween, writes a JSON summary of the current asset image to the export path
 * and then loads the viewer for the next entry of the configured image list, so the exports chain
 * from one image to the next. The image comes from the most recent InitializeAssetImageSignal, so
 * that signal has to arrive before a full tween.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class AssetImagesExporter : IInitializable
    {
        [Serializable]
        public class LayerImageInfoModel
        {
            [JsonProperty("id")] public string Id;
            [JsonProperty("colors")] public int Colors;
            [JsonProperty("elements")] public int Elements;
            [JsonProperty("properties")] public Dictionary<string, int> Properties = new Dictionary<string, int>();
        }

        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject] private readonly SignalBus _signalBus;

        private AssetImage _assetImage;
        /// <summary>
        /// Static, so the position in the image list is shared by every exporter instance instead
        /// of starting over with each one.
        /// </summary>
        private static int _currentIndex;

        public void Initialize()
        {
            _signalBus.Subscribe<InitializeAssetImageSignal>(OnInitializeAssetImage);
            _signalBus.Subscribe<PlayViewerTweenSignal>(OnPlayViewerTween);
        }

        private void OnInitializeAssetImage(InitializeAssetImageSignal signal)
        {
            _assetImage = signal.AssetImage;
        }

        private void OnPlayViewerTween(PlayViewerTweenSignal signal)
        {
            if (signal.Full)
            {
                var info = new LayerImageInfoModel();
                info.Id = RuntimeGameConfig.ImageItemKey;
                info.Elements = _assetImage.GetImageElements().Count;
                info.Colors = _assetImage.GetSymbols().Count;
                foreach (var symbol in _assetImage.GetSymbols())
                {
                    var color = ColorUtility.ToHtmlStringRGBA(symbol.Color);
                    // Symbols with the same RGBA hex share one entry: two symbols at FF0000FF with
                    // 3 and 5 items give 8, while Colors still counts both symbols.
                    if (info.Properties.ContainsKey(color))
                        info.Properties[color] += symbol.GetImageItems.Count;
                    else
                        info.Properties.Add(ColorUtility.ToHtmlStringRGBA(symbol.Color), symbol.GetImageItems.Count);
                }

                _runtimeGameConfig.SaveText(GameEnums.GameConfigs.export_path, info.Id + ".info.json",
                    JsonConvert.SerializeObject(info), true);

                // The post-increment advances one image per full tween; once the index reaches the
                // list's count, no further viewer is loaded and the chain stops.
                if (_currentIndex < _runtimeGameConfig.Images.Images.Count)
                {
                    SceneLoader.Instance.LoadViewer(_runtimeGameConfig.Images.Images.ElementAt(_currentIndex++).Key,
                        false, "exporter");
                }
            }
        }
    }
}
