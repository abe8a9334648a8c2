/*
 * Renders a camera into a temporary render texture enlarged by 1/0.55, then copies a
 * width-by-height rectangle into a new Texture2D, offset by about 0.22 of the enlarged size. The
 * active render texture, the camera target and its enabled state are changed for the render and
 * restored afterwards.
 */
using UnityEngine;

namespace Briralix
{
	public class ScreenCaptureManager
	{
		const float SizeKoef = 0.55f;
		const float ZoneCoef = 0.22222222f;
		
		public Texture2D OnScreenCaptureFromCamera(Vector2Int resolution, TextureFormat textureFormat, Camera camera = null, bool mipMaps = false)
		{
			return OnScreenCaptureFromCamera(resolution[0], resolution[1], textureFormat, camera, mipMaps);
		}
		
		static private Texture2D OnScreenCaptureFromCamera(int width, int height, TextureFormat textureFormat, Camera camera = null, bool mipMaps = false)
        {
            // Falls back to Camera.main and returns null when neither exists.
            if (camera == null)
                camera = Camera.main;
            if (camera == null)
                return null;

            var wasEnabled = camera.enabled;
            if (wasEnabled == false)
                camera.enabled = true;
            
            var size = GetSize(width, height);
            // For 1000x500 the size is 1818x909 and the zone is 404,202, so the read rectangle
            // spans 404..1404 by 202..702 and lies inside the render.
            var zone = new float[] { size[0] * ZoneCoef, size[1] * ZoneCoef };
            var renderTexture = RenderTexture.GetTemporary(size[0], size[1]);
            renderTexture.Create();
            var previousRenderTexture = RenderTexture.active;
            // ReadPixels copies from RenderTexture.active, so this must be set before reading.
            RenderTexture.active = renderTexture;
            camera.targetTexture = renderTexture;
            camera.Render();
            var result = new Texture2D(width, height, textureFormat, mipMaps);
            result.ReadPixels(new Rect(zone[0], zone[1], result.width, result.height), 0, 0);

            camera.targetTexture = null;
            RenderTexture.active = Application.isPlaying ? previousRenderTexture : null;
            RenderTexture.ReleaseTemporary(renderTexture);

            if (wasEnabled == false)
                camera.enabled = false;

            return result;
        }
		
		static private int[] GetSize(int width, int height)
        {
            return new int[] { (int)(width / SizeKoef), (int)(height / SizeKoef) };
        }
	}
}
