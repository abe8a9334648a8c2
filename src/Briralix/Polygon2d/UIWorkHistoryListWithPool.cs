/*
 * Pooled image list that tells its category scroll rect which list type it shows before running
 * the base key-based initialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Briralix.Polygon2d
{
    public class UIWorkHistoryListWithPool : UIImageListWithPool
    {
        [SerializeField] private UICategoryScrollRect _categoryScrollRect;

        public override void Initialize(string listType, List<string> keys, Action<bool> callback)
        {
            _categoryScrollRect.SetListType(listType);
            base.Initialize(listType, keys, callback);
        }
    }
}
