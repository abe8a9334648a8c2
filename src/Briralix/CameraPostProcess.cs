/*
 * Runs each frame this camera renders through _material with Graphics.Blit, in edit mode as well
 * as play mode.
 */
using UnityEngine;

namespace Briralix
{
    [ExecuteInEditMode]
    public class CameraPostProcess : MonoBehaviour
    {
        public Material _material;

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination, _material);
        }
    }
}
