using System.Collections.Generic;
using System.Text;

/// <summary>
/// Writes small GIF files for the tests: four-colour tables, and image data as LZW codes of three bits, a clear
/// code before every two pixels so that the code size never grows.
/// </summary>
public class GifWriter
{
	private readonly List<byte> bytes = new List<byte>();

	public GifWriter(string version, int width, int height, params uint[] globalColors)
	{
		bytes.AddRange(Encoding.ASCII.GetBytes(version));
		Short(width);
		Short(height);
		bytes.AddRange(new byte[] { (byte)(globalColors.Length > 0 ? 0xF1 : 0), 0, 0 });
		Colors(globalColors);
	}

	public GifWriter Loop()
	{
		bytes.AddRange(new byte[] { 0x21, 0xFF, 11 });
		bytes.AddRange(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
		bytes.AddRange(new byte[] { 3, 1, 0, 0, 0 });
		return this;
	}

	/// <summary>
	/// A graphic control extension: disposal method, delay in hundredths of a second, transparent index or -1.
	/// </summary>
	public GifWriter Control(int disposal, int delay, int transparent = -1)
	{
		bytes.AddRange(new byte[] { 0x21, 0xF9, 4, (byte)(disposal << 2 | (transparent >= 0 ? 1 : 0)) });
		Short(delay);
		bytes.AddRange(new byte[] { (byte)(transparent >= 0 ? transparent : 0), 0 });
		return this;
	}

	/// <summary>
	/// An image; when interlaced, the indices are given in the order of the four passes.
	/// </summary>
	public GifWriter Image(int left, int top, int width, int height, int[] indices, uint[] localColors = null, bool interlaced = false)
	{
		bytes.Add(0x2C);
		Short(left);
		Short(top);
		Short(width);
		Short(height);
		bytes.Add((byte)((localColors == null ? 0 : 0x81) | (interlaced ? 0x40 : 0)));
		if (localColors != null)
			Colors(localColors);

		List<int> codes = new List<int>();
		for (int i = 0; i < indices.Length; i++)
		{
			if (i % 2 == 0)
				codes.Add(4);
			codes.Add(indices[i]);
		}
		codes.Add(5);
		List<byte> data = new List<byte>();
		for (int bit = 0; bit < codes.Count * 3; bit++)
		{
			if (bit % 8 == 0)
				data.Add(0);
			if ((codes[bit / 3] >> (bit % 3) & 1) != 0)
				data[bit / 8] |= (byte)(1 << (bit % 8));
		}
		bytes.Add(2);
		bytes.Add((byte)data.Count);
		bytes.AddRange(data);
		bytes.Add(0);
		return this;
	}

	public byte[] End()
	{
		bytes.Add(0x3B);
		return bytes.ToArray();
	}

	private void Short(int value)
	{
		bytes.Add((byte)value);
		bytes.Add((byte)(value >> 8));
	}

	private void Colors(uint[] colors)
	{
		foreach (uint color in colors)
			bytes.AddRange(new byte[] { (byte)(color >> 16), (byte)(color >> 8), (byte)color });
	}
}
