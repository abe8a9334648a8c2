/*
 * A MonoBehaviour that needs a Camera on its GameObject and exposes a public Camera field.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
    [RequireComponent(typeof(Camera))]
    public class ScreenshotCamera : MonoBehaviour
    {
        public Camera Camera;
    }
}
