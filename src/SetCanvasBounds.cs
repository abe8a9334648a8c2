/*
 * At Zenject initialisation, fits every listed panel's anchors to the safe area from ScreenManager
 * by converting its pixel rectangle into screen fractions.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class SetCanvasBounds : MonoBehaviour, IInitializable
{
    [SerializeField] private List<RectTransform> panels;

    public void Initialize()
    {
        var safeAreaInfo = ScreenManager.GetSafeArea();
        ApplySafeArea(safeAreaInfo);
    }

    private void ApplySafeArea(Rect area)
    {
        var anchorMin = area.position;
        var anchorMax = area.position + area.size;
        // Example: a safe area starting at x=88 on a 2436-pixel-wide screen gives anchorMin.x of
        // about 0.036.
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;

        foreach (var panel in panels)
        {
            panel.anchorMin = anchorMin;
            panel.anchorMax = anchorMax;
        }
    }
}
