/*
 * A serializable entry for one colour key that groups the image items drawn with it. It reports
 * how many are finished and passes number-opacity changes on to each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class LayerSymbolItem : Briralix.Polygon2d.LayerSymbolItem
{
}

namespace Briralix.Polygon2d
{
    [Serializable]
    public class LayerSymbolItem
    {
        public string Key;

        public Color Color;

        public int TextureId;

        public bool AutoSelect = true;

        [SerializeField]
        private List<LayerImageItem> _imageItems = new List<LayerImageItem>();

        public bool IsComplete { get; set; }

        public GameEnums.SymbolItems ItemType;

        public List<LayerImageItem> GetImageItems { get { return _imageItems; } }

        /// <summary>
        /// The share of completed items, e.g. 3 of 4 gives 0.75. With no items the float division
        /// is 0/0, which is NaN.
        /// </summary>
        public float Progress { get { return _imageItems.Count(i => i.IsComplete) / (float)_imageItems.Count; } }

        public bool HasItems { get { return _imageItems.Count > 0; } }
        public int ItemsCount { get { return _imageItems.Count; } }

        public void AddItem(LayerImageItem item)
        {
            // Adding an item already in the list does nothing.
            if (!_imageItems.Contains(item))         
                _imageItems.Add(item);
        }

        public void SetOpacity(float opacity, bool force = true)
        {
            foreach (var img in _imageItems)
            {
                // With force the opacity applies at once; otherwise each item fades toward it.
                if (force) img.SetNumberOpacity(opacity);
                else img.ChangeNumberOpacity(opacity);
            }
        }
    }
}
