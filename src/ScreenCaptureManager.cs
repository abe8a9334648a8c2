using UnityEngine;

public class ScreenCaptureManager
{
    #region Variables

    #region Private
    /// <summary>
    /// The camera renders at the requested size divided by 0.55, e.g. 1080x1920 becomes 1963x3490.
    /// </summary>
    private const float SizeKoef = 0.55f;
    /// <summary>
    /// The read starts at 0.2222 of the enlarged size, e.g. 436 by 775 for the example above.
    /// </summary>
    private const float ZoneCoef = 0.22222222f;
    #endregion

    #region Public
    #endregion

    private RenderTexture _renderTexture;

    #endregion

    #region Events
    #endregion

    #region Event handlers
    #endregion

    #region Public methods

    /// <summary>
    /// Create texture of current screen
    /// 
    /// Prefer Camera if escape back buffer invalid image.
    /// </summary>
    public Texture2D OnScreenCaptureFromCamera(int[] resolution, TextureFormat textureFormat, Camera camera = null, bool mipMaps = false)
    {
        return OnScreenCaptureFromCamera(resolution[0], resolution[1], textureFormat, camera, mipMaps);
    }

    /// <summary>
    /// Create texture of current screen
    ///
    /// Prefer Camera if escape back buffer invalid image.
    /// </summary>
    public Texture2D OnScreenCaptureFromCamera(int width, int height, TextureFormat textureFormat, Camera camera = null, bool mipMaps = false)
    {
        if (camera == null) { camera = Camera.main; }

        ///cambia a true para tomar la captura
        bool cameraWasDisable = !camera.enabled;
        if (cameraWasDisable)
        {
            camera.enabled = true;
        }

        int[] temSize = GetSize(width, height);
        float[] loc = new[] { temSize[0] * ZoneCoef, temSize[1] * ZoneCoef };

        // Any existing texture is replaced when the size differs; the 512 minimum makes the render
        // target larger than the temporary target for small requests.
        if (_renderTexture == null || _renderTexture.width != temSize[0] || _renderTexture.height != temSize[1])
        {
            _renderTexture = new RenderTexture(Mathf.Max(512, temSize[0]), Mathf.Max(512, temSize[1]),
                24);
        }

        RenderTexture rtTemp = RenderTexture.GetTemporary(temSize[0], temSize[1]);
        rtTemp.Create();

        RenderTexture current = RenderTexture.active;
        RenderTexture.active = rtTemp;
        rtTemp.DiscardContents();

        // The camera draws into the persistent target and is then blitted into the temporary one,
        // which is active so ReadPixels reads from it.
        camera.targetTexture = _renderTexture;
        camera.Render();
        Graphics.Blit(_renderTexture, rtTemp);
 
        Texture2D tTemp =
            new Texture2D(width, height, textureFormat, mipMaps);

        tTemp.ReadPixels(new Rect(loc[0], loc[1], tTemp.width, tTemp.height), 0, 0);

        //Otherwise, the render texture camera is never released sending more memory each time and increase memory consumption
        camera.targetTexture = null;

        //Release memory of temporal texture
        //Need to destroy this texture for ensure deletion
        Object.DestroyImmediate(_renderTexture);


        // In edit mode the active target is cleared rather than put back.
        RenderTexture.active = Application.isPlaying ? current : null;
        RenderTexture.ReleaseTemporary(rtTemp);

        // The camera's enabled state is put back to what it was before the capture.
        if (cameraWasDisable)
        {
            camera.enabled = false;
        }

        return tTemp;
    }
    #endregion

    #region Private methods

    private static int[] GetSize(int width, int height)
    {
        var size = new[] { (int)(width / SizeKoef), (int)(height / SizeKoef) };
        return size;
    }
    #endregion
}
