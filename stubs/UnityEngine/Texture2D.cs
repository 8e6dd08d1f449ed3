// Stand-in for the Unity engine (UnityEngine), not the engine: a texture that keeps its pixels, row 0 at the
// bottom as in Unity, and Resources, which loads textures from the Resources folder beside the build output.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0
	}

	public class Texture2D : Object
	{
		private readonly Color32[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}

		public int width { get; private set; }
		public int height { get; private set; }
		public FilterMode filterMode { get; set; }

		/// <summary>
		/// Outside the texture the coordinates wrap, as with Unity's default Repeat wrap mode.
		/// </summary>
		public void SetPixel(int x, int y, Color32 color)
		{
			x = (x % width + width) % width;
			y = (y % height + height) % height;
			pixels[y * width + x] = color;
		}

		public void SetPixels32(Color32[] colors)
		{
			colors.CopyTo(pixels, 0);
		}

		/// <summary>
		/// Row by row from the bottom.
		/// </summary>
		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void Apply()
		{
		}

		/// <summary>
		/// Decodes a PNG or JPEG file.
		/// </summary>
		internal static Texture2D Decode(byte[] bytes)
		{
			ImageResult image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
			Texture2D texture = new Texture2D(image.Width, image.Height);
			for (int i = 0; i < image.Width * image.Height; i++)
			{
				int row = image.Height - 1 - i / image.Width;
				texture.pixels[row * image.Width + i % image.Width] = new Color32(image.Data[4 * i],
					image.Data[4 * i + 1], image.Data[4 * i + 2], image.Data[4 * i + 3]);
			}
			return texture;
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Loads path.png from Resources beside the build output; null when there is none.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
			if (!File.Exists(file))
				return null;
			return Texture2D.Decode(File.ReadAllBytes(file)) as T;
		}
	}
}
