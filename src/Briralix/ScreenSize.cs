/*
 * Stores this object's RectTransform size in GameConfig one frame after start, once layout has
 * run, unless the saved app version is 1.0.0.
 */
using UnityEngine;
using System.Collections;
using Zenject;
using Briralix.Polygon2d;

namespace Briralix
{
    public class ScreenSize : MonoBehaviour
    {
        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
        
        private IEnumerator Start()
        {
            if (_runtimeGameConfig.UserData.AppVersion != "1.0.0")
            {
                yield return null;
                GameConfig.SetScreenSize(GetComponent<RectTransform>().rect.size);
            }
        }
    }
}
