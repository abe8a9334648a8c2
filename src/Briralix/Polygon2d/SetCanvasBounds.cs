/*
 * Converts the safe area from pixels to 0–1 anchor fractions of the screen and applies them to
 * every listed panel. Example: on a 1080×2340 screen with a safe area from y=100 and height 2140,
 * anchorMin.y ≈ 0.043 and anchorMax.y ≈ 0.957.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class SetCanvasBounds : MonoBehaviour, IInitializable
    {
        [SerializeField]
        private List<RectTransform> panels;

        public void Initialize()
        {
            Rect safeArea = ScreenManager.GetSafeArea();
            ApplySafeArea(safeArea);
        }

        private void ApplySafeArea(Rect area)
        {
            Vector2 anchorMin = area.position;
            Vector2 anchorMax = area.position + area.size;
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;

            foreach (var rectTransform in panels)
            {
                rectTransform.anchorMin = anchorMin;
                rectTransform.anchorMax = anchorMax;
            }
        }
    }
}
