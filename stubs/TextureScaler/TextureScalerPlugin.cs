// Stand-in for the native texture scaler plugin (global TextureScalerPlugin): resizes raw RGBA32 pixels (one int a pixel) with a box filter and
// returns raw RGBA32 bytes of the new size. The last argument (0.9 in the game) has no known meaning and is not used.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

public static class TextureScalerPlugin
{
	public enum ImageFilterMode
	{
		Box
	}

	public static byte[] ResizeTextureBytes(NativeArray<int> data, int width, int height, int newWidth, int newHeight, ImageFilterMode mode, float quality)
	{
		var source = MemoryMarshal.AsBytes(data.ToArray().AsSpan()).ToArray();
		var result = new byte[newWidth * newHeight * 4];
		for (var y = 0; y < newHeight; y++)
		{
			int y0 = y * height / newHeight, y1 = Math.Max(y0 + 1, (y + 1) * height / newHeight);
			for (var x = 0; x < newWidth; x++)
			{
				int x0 = x * width / newWidth, x1 = Math.Max(x0 + 1, (x + 1) * width / newWidth);
				for (var c = 0; c < 4; c++)
				{
					var sum = 0;
					for (var sy = y0; sy < y1; sy++)
					{
						for (var sx = x0; sx < x1; sx++)
						{
							sum += source[(sy * width + sx) * 4 + c];
						}
					}
					result[(y * newWidth + x) * 4 + c] = (byte) (sum / ((y1 - y0) * (x1 - x0)));
				}
			}
		}
		return result;
	}
}
