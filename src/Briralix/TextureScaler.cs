/*
 * Resizes a Texture2D on the CPU into a new texture of the same format without mipmaps, reading
 * and writing pixels as Color32 raw data. Each destination pixel maps to a source position by
 * scaling its column and row, then takes the nearest source pixel, a bilinear blend of four
 * neighbours, or the mean of a window about one source step wide. Any exception is logged and null
 * is returned.
 */
using System;
using ModestTree;
using Unity.Collections;
using UnityEngine;

namespace Briralix
{
    public class TextureScaler
    {
        public enum ImageFilterMode : byte
        {
            Nearest,
            Biliner,
            Average
        }

        /// <summary>
        /// size[0] is used as the width and size[1] as the height.
        /// </summary>
        public static Texture2D ResizeTexture(Texture2D pSource, int[] size, ImageFilterMode pFilterMode, float factor = 1)
        {
            return ResizeTexture(pSource, size[0], size[1], pFilterMode, factor);
        }
        
        public static Texture2D ResizeTexture(Texture2D pSource, int xWidth, int xHeight, ImageFilterMode pFilterMode, float factor = 1)
        {
            try
            {
                int       i;
                var       texColors     = pSource.GetRawTextureData<Color32>();
                var       sourceSize    = new Vector2(pSource.width, pSource.height);
                var       newImg        = new Texture2D(xWidth, xHeight, pSource.format, false);
                // Pixels are addressed row by row: index i lies at column i % width and row i /
                // width, and the source uses the same layout.
                var       numColors     = xWidth* xHeight;
                var       newColors     = newImg.GetRawTextureData<Color32>();
                // Source pixels per destination pixel; resizing 4x4 to 2x2 gives (2, 2), so both
                // half steps are 1.
                var       sourceStep    = new Vector2(sourceSize.x / xWidth, sourceSize.y / xHeight);
                float     halfStepX     = sourceStep.x * 0.5f;
                float     halfStepY     = sourceStep.y * 0.5f;
                Vector2   sourcePosition = new Vector2();
                for (i = 0; i < numColors; i++)
                {
                    var dx = i % (float)xWidth;
                    var dy = Mathf.Floor(i / (float)xWidth);
                    // Positions scale from the pixel index, not its centre; in the 4x4 to 2x2
                    // case, i = 3 is column 1, row 1, and maps to (2, 2).
                    sourcePosition.x = (dx / xWidth) * sourceSize.x;
                    sourcePosition.y = (dy / xHeight) * sourceSize.y;
                    switch (pFilterMode)
                    {
                        case ImageFilterMode.Nearest:
                        {
                            // Rounding is kept within the last column and row of the source.
                            sourcePosition.x = Mathf.Min(Mathf.Round(sourcePosition.x), sourceSize.x - 1);
                            sourcePosition.y = Mathf.Min(Mathf.Round(sourcePosition.y), sourceSize.y - 1);
                            // For (2, 2) in a 4-wide source this reads index 2 * 4 + 2 = 10.
                            var j = (int)((sourcePosition.y * sourceSize.x) + sourcePosition.x);
                            newColors[i] = texColors[j];
                            break;
                        }
                        case ImageFilterMode.Biliner:
                        {
                            // Fractions weight the four neighbours; Ceil is kept within the last
                            // row and column.
                            var fracX     = sourcePosition.x - Mathf.Floor(sourcePosition.x);
                            var fracY     = sourcePosition.y - Mathf.Floor(sourcePosition.y);
                            // c1 and c2 share the floored row, c3 and c4 the ceiled one; scaling
                            // width 3 to 2, column 1 maps to x = 1.5 and blends columns 1 and 2
                            // half and half, while a whole-number position gives fraction 0 and
                            // reads c1 alone.
                            var c1        = (int)(Mathf.Floor(sourcePosition.y) * sourceSize.x + Mathf.Floor(sourcePosition.x));
                            var c2        = (int)(Mathf.Floor(sourcePosition.y) * sourceSize.x + Mathf.Min(Mathf.Ceil(sourcePosition.x), sourceSize.x - 1));
                            var c3        = (int)(Mathf.Min(Mathf.Ceil(sourcePosition.y), sourceSize.y - 1) * sourceSize.x + Mathf.Floor(sourcePosition.x));
                            var c4        = (int)(Mathf.Min(Mathf.Ceil(sourcePosition.y), sourceSize.y - 1) * sourceSize.x + Mathf.Min(Mathf.Ceil(sourcePosition.x), sourceSize.x - 1));
                            var color     = Color.Lerp(Color.Lerp(texColors[c1], texColors[c2], fracX), Color.Lerp(texColors[c3], texColors[c4], fracX), fracY);
                            newColors[i] = color;
                            break;
                        }
                        case ImageFilterMode.Average:
                        {
                            int       j;
                            // Window of about one source pixel step, centred and clamped to the
                            // image.
                            var       xMin = (int) Mathf.Max(Mathf.Floor(sourcePosition.x - halfStepX), 0);
                            // For (2, 2) with half step 1 this covers columns 1 to 2 and rows 1 to
                            // 2, four pixels, since the upper bounds are exclusive in the loops
                            // below.
                            var       xMax = (int) Mathf.Min(Mathf.Ceil(sourcePosition.x  + halfStepX), sourceSize.x);
                            var       yMin = (int) Mathf.Max(Mathf.Floor(sourcePosition.y - halfStepY), 0);
                            var       yMax = (int) Mathf.Min(Mathf.Ceil(sourcePosition.y  + halfStepY), sourceSize.y);
                            Color     readColor = new Color();
                            var       blocks    = 0.0f;
                            for (j = yMin; j < yMax; j++)
                            {
                                for (int x = xMin; x < xMax; x++)
                                {
                                    readColor += texColors[(int)((j * sourceSize.x) + x)];
                                    ++blocks;
                                }
                            }
                            // Dividing by the number of pixels read gives their mean.
                            readColor /= blocks;
                            // factor scales every averaged colour except exact white, alpha
                            // included, since Color times float scales all four channels; the
                            // default 1 leaves colours unchanged.
                            if (readColor != Color.white)
                            {
                                readColor *= factor;
                            }
                            // Assigning a Color into the Color32 buffer converts it back to bytes.
                            newColors[i] = readColor;
                            break;
                        }
                    }
                }
                return newImg;

            }
            catch (Exception e)
            {
                DebugManager.LogException(e);
                return null;
            }
        }
    }
}
