/*
 * Resamples Texture2D images to a new size, either on the CPU from pixel arrays or on the GPU
 * through a temporary RenderTexture. ResizeTexture maps every target pixel back to a source
 * position and fills it by nearest, bilinear or box-average sampling. Both ResizePro overloads
 * blit the source into a RenderTexture of the target size and read it back, one into the same
 * texture and one into a new texture. downsampleLanczos3 weights nearby source pixels with
 * lanczos_filter, which is built from Sinc and clean.
 */
using System;
using UnityEngine;

public class TextureScaler
{
    /// <summary>
    /// The switch below has no default branch, so a value outside these three leaves every target
    /// pixel at an all-zero Color.
    /// </summary>
    public enum ImageFilterMode
    {
        Nearest,
        Biliner,
        Average
    }

    /// <summary>
    /// Returns a new xWidth by xHeight texture with the source format and no mipmaps. If anything
    /// throws, for example when the source pixels can't be read, it returns null instead. factor
    /// only affects Average.
    /// </summary>
    public static Texture2D ResizeTexture(Texture2D pSource, int xWidth, int xHeight, ImageFilterMode pFilterMode, float factor = 1f)
    {
        try
        {
            int i;

            // Mip level 0 as a flat row-major array, bottom row first, so every index below is y *
            // width + x.
            Color[] newColors = pSource.GetPixels(0);
            Vector2 sourceSize = new Vector2(pSource.width, pSource.height);
            Texture2D newTexture = new Texture2D(xWidth, xHeight, pSource.format, false);
            int newColorsLength =  xWidth * xHeight;
            Color[] targetPixels = new Color[newColorsLength];
            // Source pixels covered by one target pixel on each axis. Shrinking 8x8 to 4x4 gives
            // 2, and enlarging gives values below 1.
            Vector2 pixelSize = new Vector2(sourceSize.x / xWidth, sourceSize.y / xHeight);

            float halfPixelX = pixelSize.x * 0.5f;
            float halfPixelY = pixelSize.y * 0.5f;

            Vector2 calcedPixel = new Vector2();

            switch (pFilterMode)
            {
                case ImageFilterMode.Nearest:
                    {
                        for (i = 0; i < newColorsLength; i++)
                        {
                            // Splits the flat index into target column and row. With xWidth 4, i =
                            // 9 gives column 1, row 2.
                            float multX = (i % xWidth);
                            float multY = Mathf.Floor(i / xWidth);

                            // Scales the target position to source coordinates. Column 1 of 2 over
                            // a 4-wide source maps to source column 2.
                            calcedPixel.x = (multX / xWidth) * sourceSize.x;
                            calcedPixel.y = (multY / xHeight) * sourceSize.y;
                            // Rounding up can land one past the last source column or row, so the
                            // result is clamped to the last one.
                            calcedPixel.x = Mathf.Min(Mathf.Round(calcedPixel.x), sourceSize.x - 1);
                            calcedPixel.y = Mathf.Min(Mathf.Round(calcedPixel.y), sourceSize.y - 1);

                            int index = (int)((calcedPixel.y * sourceSize.x) + calcedPixel.x);
                            targetPixels[i] = newColors[index];
                        }
                    }
                    break;
                case ImageFilterMode.Biliner:
                    {
                        for (i = 0; i < newColorsLength; i++)
                        {
                            float multX = (i % xWidth);
                            float multY = Mathf.Floor(i / xWidth);

                            calcedPixel.x = (multX / (float)xWidth) * sourceSize.x;
                            calcedPixel.y = (multY / (float)xHeight) * sourceSize.y;

                            // Fractional parts in [0,1) become the blend weights, so at x = 2.5
                            // the left and right samples count half each.
                            float xPixelPos = calcedPixel.x - Mathf.Floor(calcedPixel.x);
                            float yPixelPos = calcedPixel.y - Mathf.Floor(calcedPixel.y);

                            int lowerLeft = (int)((Mathf.Floor(calcedPixel.y) * sourceSize.x) + Mathf.Floor(calcedPixel.x));
                            // Ceil is clamped to the last column or row, so positions near the far
                            // edge reuse the edge pixel.
                            int lowerRight = (int)((Mathf.Floor(calcedPixel.y) * sourceSize.x) + Mathf.Min(Mathf.Ceil(calcedPixel.x), sourceSize.x - 1));
                            int upperLeft = (int)((Mathf.Min(Mathf.Ceil(calcedPixel.y), sourceSize.y - 1) * sourceSize.x) + Mathf.Floor(calcedPixel.x));
                            int upperRight = (int)((Mathf.Min(Mathf.Ceil(calcedPixel.y), sourceSize.y - 1) * sourceSize.x) + Mathf.Min(Mathf.Ceil(calcedPixel.x), sourceSize.x - 1));

                            // Blends along the lower and upper rows first, then between those two
                            // results.
                            targetPixels[i] = Color.Lerp(Color.Lerp(newColors[lowerLeft], newColors[lowerRight], xPixelPos), Color.Lerp(newColors[upperLeft], newColors[upperRight], xPixelPos), yPixelPos);
                        }
                    }
                    break;
                case ImageFilterMode.Average:
                    {
                        for (i = 0; i < newColorsLength; i++)
                        {
                            float multX = (i % xWidth);
                            float multY = Mathf.Floor(i / xWidth);

                            calcedPixel.x = (multX / (float)xWidth) * sourceSize.x;
                            calcedPixel.y = (multY / (float)xHeight) * sourceSize.y;

                            // The box spans half a target pixel on either side of the mapped
                            // position, clamped to the source. For an 8-wide source shrunk to 4,
                            // target column 1 maps to 2; start is floor(1) = 1 and end is ceil(3)
                            // = 3 (exclusive), so source columns 1 and 2 are averaged.
                            int startPosX = (int)Mathf.Max(Mathf.Floor(calcedPixel.x - halfPixelX), 0);
                            int endPosX = (int)Mathf.Min(Mathf.Ceil(calcedPixel.x + halfPixelX), sourceSize.x);

                            int startPosY = (int)Mathf.Max(Mathf.Floor(calcedPixel.y - halfPixelY), 0);
                            int endPosY = (int)Mathf.Min(Mathf.Ceil(calcedPixel.y + halfPixelY), sourceSize.y);

                            Color tmpColor = new Color();
                            float tmpFloat = 0f;
                            for (int j = startPosY; j < endPosY; j++)
                            {
                                for (int k = startPosX; k < endPosX; k++)
                                {
                                    tmpColor += newColors[(int)((j * sourceSize.x) + k)];
                                    tmpFloat += 1f;
                                }
                            }
                            tmpColor /= tmpFloat;
                            // Averages that are exactly white stay as they are. All others, alpha
                            // included, are multiplied by factor, and the default of 1 leaves them
                            // unchanged.
                            if (tmpColor != Color.white)
                            {
                                tmpColor *= factor;
                            }
                            
                            targetPixels[i] = tmpColor;
                        }
                    }
                    break;
            }

            newTexture.SetPixels(targetPixels);
            newTexture.Apply();
            return newTexture;
        }
        catch (Exception e)
        {
            // Any failure ends the resize, and the caller gets null rather than a partly filled
            // texture.
            DebugManager.LogException(e);
                
            return null;
        }
    }

    /// <summary>
    /// Resizes the texture.
    /// </summary>
    /// <param name='texture'>
    /// The texture to resize.
    /// </param>
    /// <param name='width'>
    /// New width.
    /// </param>
    /// <param name='height'>
    /// New height.
    /// </param>
    /// <param name='hasMipMap'>
    /// Indicates whether the mipmaps will be (re)generated; defaults to <c>true</c>.
    /// </param>
    public static void ResizePro(Texture2D texture, int width, int height, bool hasMipMap = true)
    {
        // early exit if texture is null
        if (texture == null)
        {
            Debug.LogWarning("ResizePro: Texture is null.");
            return;
        }

        if (!SystemInfo.supportsRenderTextures)
        {
            Debug.LogWarning("ResizePro: System does not suport RenderTextures");
            return;
        }

        // Sizes below 1 are raised to 1, so the RenderTexture and the resize always get a valid
        // size.
        if (width < 1)
        {
            width = 1;
        }

        if (height < 1)
        {
            height = 1;
        }

        // bilinear filter the incoming texture
        RenderTexture rt = RenderTexture.GetTemporary(width, height);
        rt.Create();
        // ReadPixels reads from whichever RenderTexture is active, so the current one is saved
        // here and put back at the end.
        var oldRt = RenderTexture.active;
        RenderTexture.active = rt;
        // A pooled temporary texture may hold old contents, and the blit overwrites all of it.
        rt.DiscardContents();
        Graphics.Blit(texture, rt);

        // resize the texture
        texture.Resize(width, height, texture.format, hasMipMap);
        texture.filterMode = FilterMode.Bilinear;
        try
        {
            texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            texture.Apply();
        }
        catch
        {
            // A read failure is only logged. The active RenderTexture is still restored and the
            // temporary one released below.
            Debug.LogError("Texture '" + texture.name + "' is not readable, the texture memory can not be accessed from scripts. You can make the texture readable in the Texture Import Settings.");
        }

        // In play mode the previously active target comes back; outside play mode it is cleared to
        // null.
        RenderTexture.active = Application.isPlaying ? oldRt : null;
        RenderTexture.ReleaseTemporary(rt);
    }

    /// <summary>
    /// Does the same GPU resize as the overload above, but writes into a new texture returned
    /// through dstTexture and leaves the source as it was. dstTexture is null when the source is
    /// null or RenderTextures are unsupported.
    /// </summary>
    public static void ResizePro(Texture2D texture, int width, int height, out Texture2D dstTexture, bool hasMipMap = true)
    {
        // early exit if texture is null
        if (texture == null)
        {
            dstTexture = null;
            Debug.LogWarning("ResizePro: Texture is null.");
            return;
        }

        if (!SystemInfo.supportsRenderTextures)
        {
            dstTexture = null;
            Debug.LogWarning("ResizePro: System does not suport RenderTextures");
            return;
        }

        if (width < 1)
        {
            width = 1;
        }

        if (height < 1)
        {
            height = 1;
        }

        // bilinear filter the incoming texture
        RenderTexture rt = RenderTexture.GetTemporary(width, height);
        rt.Create();
        RenderTexture oldRt = RenderTexture.active;
        RenderTexture.active = rt;
        rt.DiscardContents();
        Graphics.Blit(texture, rt);

        // resize the texture
        Texture2D returnTexture = new Texture2D(width, height, texture.format, hasMipMap);
        returnTexture.filterMode = FilterMode.Bilinear;
        dstTexture = returnTexture;
        // Reads from rt, because rt is still the active RenderTexture at this point.
        dstTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        dstTexture.Apply();

        RenderTexture.active = Application.isPlaying ? oldRt : null;
        RenderTexture.ReleaseTemporary(rt);
    }

    public static Texture2D downsampleLanczos3(Texture2D texture, int width, int height)
    {
        Texture2D outputTexture = new Texture2D(width, height, texture.format, false);
        // Height and width are passed in the rows and columns slots, matching row-major pixel
        // data.
        outputTexture.SetPixels(downsampleLanczos3(texture.GetPixels(), texture.height, texture.width, height, width));
        outputTexture.Apply();
        return outputTexture;
    }

    static Color[] downsampleLanczos3(Color[] image, int oldRowCnt, int oldColCnt, int newRowCnt, int newColCnt)
    {
        int oldRow, oldCol, newRow, newCol;
        int opp_i, opp_j;
        float t;
        Color[] newImage = new Color[newRowCnt * newColCnt];

        // Source rows and columns per target pixel. Shrinking 100 rows to 50 gives 2, so target
        // row 3 is centred on source row 6.
        float rowRatio = ((float)oldRowCnt) / ((float)newRowCnt);
        float colRatio = ((float)oldColCnt) / ((float)newColCnt);

        // Every target pixel is written; taps outside the source repeat the nearest edge pixel.
        for (newRow = 0; newRow < newRowCnt; newRow++)
        {
            float rowOrig = ((float)newRow) * rowRatio;
            oldRow = (int)Mathf.Floor(rowOrig);

            for (newCol = 0; newCol < newColCnt; newCol++)
            {
                float colOrig = ((float)newCol) * colRatio;
                oldCol = (int)Mathf.Floor(colOrig);

                for (opp_i = oldRow - 3 + 1; opp_i <= oldRow + 3; opp_i++)
                {
                    // The row weight depends only on opp_i, so it is computed once per row of
                    // taps. Taps 3 or more away get weight 0.
                    t = lanczos_filter(rowOrig - opp_i, 3);
                    for (opp_j = oldCol - 3 + 1; opp_j < oldCol + 3; opp_j++)
                    {
                        // Tap indices are clamped into the source. Each weighted sample adds to
                        // the target pixel, which starts as an all-zero Color.
                        newImage[(newRow * newColCnt) + newCol] += image[(Mathf.Clamp(opp_i, 0, oldRowCnt - 1) * oldColCnt) + Mathf.Clamp(opp_j, 0, oldColCnt - 1)] * t *
                                                                   lanczos_filter(colOrig - opp_j, 3);
                    }
                }
            }
        }

        return newImage;
    }

    /// <summary>
    /// Returns sinc(t) * sinc(t / a) for |t| &lt; a and 0 beyond. t = 0 gives 1, and whole-number
    /// distances give values near 0.
    /// </summary>
    private static float lanczos_filter(float t, int a)
    {
        if (t < 0)
        {
            t = -t;
        }

        if (t < a)
        {
            // In float arithmetic sin(pi) is not exactly 0, so clean snaps products below
            // 0.0000125 in magnitude to 0.
            return clean(Sinc(t) * Sinc(t / a));
        }

        return 0;
    }

    private static float clean(float t)
    {
        if (Mathf.Abs(t) < 0.0000125f)
        {
            return 0;
        }
        else
        {
            return t;
        }
    }

    private static float Sinc(float x)
    {
        x = x * Mathf.PI;
        // Close to zero, sin(x)/x would divide by a tiny or zero x, so the series 1 - x^2/6 +
        // x^4/120 is used instead.
        if (x < 0.01f && x > -0.01f)
        {
            return 1 + ((x * x) * ((-1 / 6f) + ((x * x) * (1 / 120f))));
        }

        return Mathf.Sin(x) / x;
    }
}
