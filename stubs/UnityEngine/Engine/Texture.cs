// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D with real pixels (PNG/JPG through StbImageSharp and StbImageWriteSharp), RenderTexture, Sprite and their enums.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using Unity.Collections;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		BGRA32 = 14,
		R8 = 63
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private byte[] _data;

		public Texture2D()
			: this(1, 1)
		{
		}

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Reinitialize(width, height, textureFormat, mipChain);
		}

		internal override Object CloneAsset()
		{
			var copy = (Texture2D)base.CloneAsset();
			copy._data = (byte[])_data.Clone();
			return copy;
		}

		public TextureFormat format { get; private set; }
		public int mipmapCount { get; private set; }

		public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			mipmapCount = hasMipMap ? (int)Math.Floor(Math.Log(Math.Max(Math.Max(width, height), 1), 2)) + 1 : 1;
			_data = new byte[width * height * BytesPerPixel(format)];
			return true;
		}

		private static int BytesPerPixel(TextureFormat format)
		{
			switch (format)
			{
				case TextureFormat.Alpha8:
				case TextureFormat.R8:
					return 1;
				case TextureFormat.RGB24:
					return 3;
			}
			return 4;
		}

		private Color32 Read(int i)
		{
			int o = i * BytesPerPixel(format);
			switch (format)
			{
				case TextureFormat.Alpha8: return new Color32(255, 255, 255, _data[o]);
				case TextureFormat.R8: return new Color32(_data[o], 0, 0, 255);
				case TextureFormat.RGB24: return new Color32(_data[o], _data[o + 1], _data[o + 2], 255);
				case TextureFormat.ARGB32: return new Color32(_data[o + 1], _data[o + 2], _data[o + 3], _data[o]);
				case TextureFormat.BGRA32: return new Color32(_data[o + 2], _data[o + 1], _data[o], _data[o + 3]);
			}
			return new Color32(_data[o], _data[o + 1], _data[o + 2], _data[o + 3]);
		}

		private void Write(int i, Color32 c)
		{
			int o = i * BytesPerPixel(format);
			switch (format)
			{
				case TextureFormat.Alpha8: _data[o] = c.a; return;
				case TextureFormat.R8: _data[o] = c.r; return;
				case TextureFormat.RGB24: _data[o] = c.r; _data[o + 1] = c.g; _data[o + 2] = c.b; return;
				case TextureFormat.ARGB32: _data[o] = c.a; _data[o + 1] = c.r; _data[o + 2] = c.g; _data[o + 3] = c.b; return;
				case TextureFormat.BGRA32: _data[o] = c.b; _data[o + 1] = c.g; _data[o + 2] = c.r; _data[o + 3] = c.a; return;
			}
			_data[o] = c.r; _data[o + 1] = c.g; _data[o + 2] = c.b; _data[o + 3] = c.a;
		}

		private int Wrap(int v, int size)
		{
			return wrapMode == TextureWrapMode.Repeat ? ((v % size) + size) % size : Math.Clamp(v, 0, size - 1);
		}

		public Color GetPixel(int x, int y)
		{
			return Read(Wrap(y, height) * width + Wrap(x, width));
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				Write(y * width + x, color);
		}

		public Color32[] GetPixels32(int miplevel = 0)
		{
			var pixels = new Color32[width * height];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = Read(i);
			int w = width, h = height;
			// Mip levels are not stored: each call averages 2x2 blocks down from level 0, so
			// SetPixel changes show at every level at once, unlike Unity, whose mip data changes
			// only on Apply.
			for (int level = 0; level < miplevel; level++)
			{
				int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
				var next = new Color32[nw * nh];
				for (int y = 0; y < nh; y++)
				{
					for (int x = 0; x < nw; x++)
					{
						int r = 0, g = 0, b = 0, a = 0, n = 0;
						for (int dy = 0; dy < 2 && y * 2 + dy < h; dy++)
						{
							for (int dx = 0; dx < 2 && x * 2 + dx < w; dx++)
							{
								Color32 c = pixels[(y * 2 + dy) * w + x * 2 + dx];
								r += c.r; g += c.g; b += c.b; a += c.a; n++;
							}
						}
						next[y * nw + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
					}
				}
				pixels = next;
				w = nw;
				h = nh;
			}
			return pixels;
		}

		public Color[] GetPixels()
		{
			return Array.ConvertAll(GetPixels32(), c => (Color)c);
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < width * height; i++)
				Write(i, colors[i]);
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels32(Array.ConvertAll(colors, c => (Color32)c));
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
		}

		public void LoadRawTextureData(byte[] data)
		{
			if (data.Length < _data.Length)
				throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
			Array.Copy(data, _data, _data.Length);
		}

		public byte[] GetRawTextureData()
		{
			return (byte[])_data.Clone();
		}

		public NativeArray<T> GetRawTextureData<T>() where T : struct
		{
			return new NativeArray<T>(_data);
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			RenderTexture rt = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y;
					// Pixels outside the active RenderTexture read as transparent black, and so
					// does every pixel when none is active, unlike Unity, which reads from the
					// screen when no RenderTexture is active.
					Color32 c = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.Pixels[sy * rt.width + sx] : new Color32(0, 0, 0, 0);
					SetPixel(destX + x, destY + y, c);
				}
			}
		}

		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			ImageResult image;
			try
			{
				// StbImageSharp also decodes formats beyond PNG and JPG, such as BMP and TGA,
				// which Unity's LoadImage does not accept.
				image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			// The texture always ends up RGBA32, whereas Unity loads JPG data into RGB24.
			Reinitialize(image.Width, image.Height, TextureFormat.RGBA32, mipmapCount > 1);
			int row = width * 4;
			for (int y = 0; y < height; y++)
				Array.Copy(image.Data, (height - 1 - y) * row, _data, y * row, row);
			return true;
		}

		private byte[] TopDownRgba()
		{
			Color32[] pixels = GetPixels32();
			var bytes = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[(height - 1 - y) * width + x];
					int o = (y * width + x) * 4;
					bytes[o] = c.r; bytes[o + 1] = c.g; bytes[o + 2] = c.b; bytes[o + 3] = c.a;
				}
			}
			return bytes;
		}

		public byte[] EncodeToPNG()
		{
			using (var stream = new MemoryStream())
			{
				new ImageWriter().WritePng(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}

		public byte[] EncodeToJPG(int quality = 75)
		{
			using (var stream = new MemoryStream())
			{
				new ImageWriter().WriteJpg(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
				return stream.ToArray();
			}
		}
	}

	public class RenderTexture : Texture
	{
		private Color32[] _pixels;

		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		internal Color32[] Pixels
		{
			get { return _pixels ?? (_pixels = new Color32[width * height]); }
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
		{
			// Each call makes a new texture, whereas Unity reuses pooled ones.
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			temp.Release();
		}

		public bool Create()
		{
			return true;
		}

		public void Release()
		{
			_pixels = null;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;

		public Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				var center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit,
				name = texture.name
			};
		}
	}
}
