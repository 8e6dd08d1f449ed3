/*
 * Decodes a GIF held in a byte array into a GifImage of Unity textures, one per frame, along with
 * the canvas size, per-frame delays and a looping flag. getFromBytes walks the blocks in order. It
 * reads the optional global color table through ReadColorTable and hands each image descriptor to
 * ReadImageBlock, which LZW-decodes the indices with a CodeTable and paints them with one of the
 * GenerateTexture overloads. A graphic control block just before an image sets that frame's
 * transparency and delay, and the previous frame's disposal method decides which earlier pixels
 * the new texture starts from. Callers set bytes, run getFromBytes as a coroutine, then poll
 * isDone and isError.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimatedGifDrawer
{
	/// <summary>
	/// Holds the image while it is being built and is set back to null on any error, so it is only
	/// usable once isDone is true and isError is false.
	/// </summary>
	public GifImage result;

	public byte[] bytes;

	/// <summary>
	/// Set to true on every exit from getFromBytes, whether it succeeds or fails; isErrorInt tells
	/// the two apart.
	/// </summary>
	private bool isDoneInt;

	private bool isErrorInt;

	public bool isDone
	{
		get
		{
			return this.isDoneInt;
		}
	}

	public bool isError
	{
		get
		{
			return this.isErrorInt;
		}
	}

	/// <summary>
	/// Works as an iterator that yields once after each frame preceded by a graphic control block,
	/// so a caller can spread decoding over several steps; frames with no control block are added
	/// without a yield. Any truncated or unrecognised block ends it with result null and both flags
	/// set.
	/// </summary>
	public IEnumerator getFromBytes()
	{
		// 13 bytes is the 6-byte signature plus the 7-byte logical screen descriptor read below.
		if (this.bytes == null || this.bytes.Length < 13)
		{
			this.isDoneInt = true;
			this.isErrorInt = true;
			yield break;
		}
		string header = string.Empty;
		for (int i = 0; i < 6; i++)
		{
			header += (char)this.bytes[i];
		}
		if (!header.Contains("GIF"))
		{
			this.isDoneInt = true;
			this.isErrorInt = true;
			yield break;
		}
		int backgroundColorIndex = this.bytes[11];
		Color32[] globalColorTable = null;
		// Starts at the packed flags byte so ReadColorTable can take the table size from it;
		// ReadColorTable then skips the background index and aspect ratio bytes, leaving index at
		// 13 before the table, the same position the else branch sets directly.
		uint index = 10u;
		this.result = new GifImage();
		// Width and height are little-endian 16-bit values at bytes 6 to 9, e.g. bytes 64 then 1
		// give 1 * 256 + 64 = 320.
		this.result.canvasSize = new Vector2((this.bytes[7] << 8) + this.bytes[6], (this.bytes[9] << 8) + this.bytes[8]);
		bool hasGlobalColorTable = (128 & this.bytes[10]) != 0;
		if (hasGlobalColorTable)
		{
			globalColorTable = AnimatedGifDrawer.ReadColorTable(this.bytes, ref index, true);
			if (globalColorTable == null)
			{
				this.result = null;
				this.isDoneInt = true;
				this.isErrorInt = true;
				yield break;
			}
		}
		else
		{
			index = 13u;
		}
		bool ended = false;
		while (!ended)
		{
			if (index >= this.bytes.Length)
			{
				this.result = null;
				this.isDoneInt = true;
				this.isErrorInt = true;
				yield break;
			}
			// Each top-level block starts with one byte: 59 is the trailer, 33 an extension and 44
			// an image descriptor; anything else is an error.
			byte sectionIntroducer = this.bytes[index++];
			if (sectionIntroducer == 59)
			{
				ended = true;
				this.isDoneInt = true;
			}
			else if (sectionIntroducer == 33)
			{
				if (index >= this.bytes.Length)
				{
					this.result = null;
					this.isDoneInt = true;
					this.isErrorInt = true;
					yield break;
				}
				byte extensionType = this.bytes[index++];
				if (extensionType == 255)
				{
					// The pre-increment skips the block size byte, so the 11 bytes checked and
					// read are the application identifier and its authentication code.
					if (!AnimatedGifDrawer.HasBytes(this.bytes, ++index, 11u))
					{
						this.result = null;
						this.isDoneInt = true;
						this.isErrorInt = true;
						yield break;
					}
					string applicationName = string.Empty;
					for (int i = 0; i < 11; i++)
					{
						applicationName += (char)this.bytes[index++];
					}
					// Any application block whose name contains NETSCAPE marks the image as
					// looping; the loop count inside its sub-block is skipped, not read.
					if (applicationName.Contains("NETSCAPE"))
					{
						this.result.loops = true;
					}
					// Sub-blocks are a length byte followed by that many bytes, ending at a zero
					// length byte; e.g. lengths 3 then 0 move index by 4 and stop on the zero,
					// which the increment after the bounds check steps past.
					while (index < this.bytes.Length && this.bytes[index] != 0)
					{
						index += this.bytes[index] + 1u;
					}
					if (index >= this.bytes.Length)
					{
						this.result = null;
						this.isDoneInt = true;
						this.isErrorInt = true;
						yield break;
					}
					index++;
				}
				else if (extensionType == 249)
				{
					if (!AnimatedGifDrawer.HasBytes(this.bytes, index, 7u))
					{
						this.result = null;
						this.isDoneInt = true;
						this.isErrorInt = true;
						yield break;
					}
					AnimatedGifDrawer.GraphicControl graphicControl = new AnimatedGifDrawer.GraphicControl();
					// Skips the block size byte; the packed byte then holds the disposal method in
					// bits 2-4 and the transparency flag in bit 0.
					index++;
					graphicControl.disposalMethod = (GifImage.GifFrame.DisposalMethod)((this.bytes[index] & 28) >> 2);
					graphicControl.transparency = (this.bytes[index++] & 1) != 0;
					// The delay is a little-endian count of hundredths of a second, so 10 becomes
					// 0.1 seconds; a zero delay is replaced by 0.016.
					graphicControl.delayTime = ((this.bytes[index + 1] << 8) + this.bytes[index]) / 100f;
					if (graphicControl.delayTime == 0f)
					{
						graphicControl.delayTime = 0.016f;
					}
					index += 2u;
					graphicControl.transparentColIndex = this.bytes[index++];
					// Steps over the block terminator.
					index++;
					// A comment extension between the control block and its image is skipped, so
					// the control block still applies to that image.
					if (index + 1u < this.bytes.Length && this.bytes[index] == 33 && this.bytes[index + 1] == 254)
					{
						index += 2u;
						while (index < this.bytes.Length && this.bytes[index] != 0)
						{
							index += this.bytes[index] + 1u;
						}
						if (index >= this.bytes.Length)
						{
							this.result = null;
							this.isDoneInt = true;
							this.isErrorInt = true;
							yield break;
						}
						index++;
					}
					if (index >= this.bytes.Length)
					{
						this.result = null;
						this.isDoneInt = true;
						this.isErrorInt = true;
						yield break;
					}
					// A plain text extension after the control block is skipped, and the control
					// values are then lost because the loop goes on without them.
					if (this.bytes[index] == 33)
					{
						index++;
						if (index >= this.bytes.Length)
						{
							this.result = null;
							this.isDoneInt = true;
							this.isErrorInt = true;
							yield break;
						}
						if (this.bytes[index++] == 1)
						{
							if (AnimatedGifDrawer.SkipPlainText(this.bytes, ref index) == uint.MaxValue)
							{
								this.result = null;
								this.isDoneInt = true;
								this.isErrorInt = true;
								yield break;
							}
						}
						else
						{
							// Any other extension is read again from its introducer by the loop.
							index -= 2u;
						}
					}
					else if (this.bytes[index++] == 44)
					{
						// The image that follows is decoded with this control block, and the yield
						// after adding it hands control back to the caller once per such frame.
						GifImage.GifFrame frame = AnimatedGifDrawer.ReadImageBlock(this.bytes, globalColorTable, backgroundColorIndex, ref index, this.result, graphicControl);
						if (frame == null)
						{
							this.result = null;
							this.isDoneInt = true;
							this.isErrorInt = true;
							yield break;
						}
						this.result.frames.Add(frame);
						yield return true;
					}
				}
				else if (extensionType == 254)
				{
					while (index < this.bytes.Length && this.bytes[index] != 0)
					{
						index += this.bytes[index] + 1u;
					}
					if (index >= this.bytes.Length)
					{
						this.result = null;
						this.isDoneInt = true;
						this.isErrorInt = true;
						yield break;
					}
					index++;
				}
				else if (extensionType == 1)
				{
					if (AnimatedGifDrawer.SkipPlainText(this.bytes, ref index) == uint.MaxValue)
					{
						this.result = null;
						this.isDoneInt = true;
						this.isErrorInt = true;
						yield break;
					}
				}
			}
			else if (sectionIntroducer == 44)
			{
				// An image with no preceding control block gets no transparency and keeps the
				// default delay and disposal method of a new GifFrame.
				GifImage.GifFrame frame = AnimatedGifDrawer.ReadImageBlock(this.bytes, globalColorTable, backgroundColorIndex, ref index, this.result, null);
				if (frame == null)
				{
					this.result = null;
					this.isDoneInt = true;
					this.isErrorInt = true;
					yield break;
				}
				this.result.frames.Add(frame);
			}
			else
			{
				this.result = null;
				this.isDoneInt = true;
				this.isErrorInt = true;
				yield break;
			}
		}
		this.isDoneInt = true;
		yield break;
	}

	/// <summary>
	/// Tells whether count bytes starting at nextToRead lie inside the array; the sum is widened to
	/// long so a large uint cannot wrap around and pass the check.
	/// </summary>
	private static bool HasBytes(byte[] bytes, uint nextToRead, uint count)
	{
		return (long)nextToRead + count <= bytes.Length;
	}

	/// <summary>
	/// Skips a plain text extension that starts at its block size byte: first the fixed header
	/// block (size byte plus that many bytes), then the data sub-blocks up to the zero terminator.
	/// Returns the position after the terminator, also left in nextToRead, or uint.MaxValue if the
	/// data runs out; e.g. a header size of 12 at position p moves to p + 13 before the sub-blocks.
	/// </summary>
	private static uint SkipPlainText(byte[] bytes, ref uint nextToRead)
	{
		if (nextToRead >= bytes.Length)
		{
			return uint.MaxValue;
		}
		nextToRead += bytes[nextToRead] + 1u;
		while (nextToRead < bytes.Length && bytes[nextToRead] != 0)
		{
			nextToRead += bytes[nextToRead] + 1u;
		}
		if (nextToRead >= bytes.Length)
		{
			return uint.MaxValue;
		}
		nextToRead += 1u;
		return nextToRead;
	}

	/// <summary>
	/// Decodes one image starting just after its 44 introducer and leaves nextToRead after its
	/// data. It reads the 9-byte descriptor and an optional local color table, which replaces
	/// colorTable for this frame only. It then decodes the LZW data, undoes interlacing and builds
	/// a full-canvas texture. Returns null on truncated data, a bad color table or a minimum code
	/// size above 11.
	/// </summary>
	private static GifImage.GifFrame ReadImageBlock(byte[] bytes, Color32[] colorTable, int bgColIndex, ref uint nextToRead, GifImage gif, AnimatedGifDrawer.GraphicControl gc = null)
	{
		if (!AnimatedGifDrawer.HasBytes(bytes, nextToRead, 9u))
		{
			return null;
		}
		GifImage.GifFrame gifFrame = new GifImage.GifFrame();
		// The four descriptor fields are little-endian 16-bit values, in the order left, top,
		// width, height.
		uint left = ((uint)bytes[nextToRead + 1] << 8) + bytes[nextToRead];
		nextToRead += 2u;
		uint top = ((uint)bytes[nextToRead + 1] << 8) + bytes[nextToRead];
		nextToRead += 2u;
		uint width = ((uint)bytes[nextToRead + 1] << 8) + bytes[nextToRead];
		nextToRead += 2u;
		uint height = ((uint)bytes[nextToRead + 1] << 8) + bytes[nextToRead];
		nextToRead += 2u;
		// In the packed byte, bit 6 marks interlacing and bit 7 a local color table;
		// ReadColorTable consumes the packed byte itself, while the else branch steps over it.
		bool interlaced = (bytes[nextToRead] & 64) != 0;
		if ((bytes[nextToRead] & 128) != 0)
		{
			colorTable = AnimatedGifDrawer.ReadColorTable(bytes, ref nextToRead, false);
			if (colorTable == null)
			{
				return null;
			}
		}
		else
		{
			nextToRead += 1u;
		}
		Texture2D texture2D = null;
		if (nextToRead >= bytes.Length)
		{
			return null;
		}
		byte lzwMinimumCodeSize = bytes[nextToRead++];
		if (lzwMinimumCodeSize > 11)
		{
			return null;
		}
		// Decoded indices are capped at width times height, so surplus codes cannot grow the list
		// past the frame.
		long pixelCount = (long)width * height;
		List<int> indices = new List<int>();
		// codeSize is one less than the current code width in bits, as the codeSize + 1 test below
		// shows, so codes start at lzwMinimumCodeSize + 1 bits.
		int codeSize = lzwMinimumCodeSize;
		int bitPosition = 0;
		int code = 0;
		CodeTable codeTable = new CodeTable(lzwMinimumCodeSize);
		while (nextToRead < bytes.Length && bytes[nextToRead] > 0)
		{
			// blockEnd is the position of the block's last data byte, so the inner loop reads from
			// just after the length byte up to blockEnd inclusive.
			uint blockEnd = bytes[nextToRead] + nextToRead;
			nextToRead += 1u;
			while (nextToRead <= blockEnd && nextToRead < bytes.Length)
			{
				if (!codeTable.HasDataEnded())
				{
					// Bits are taken least significant first and packed into code least
					// significant first; code and bitPosition carry over between bytes, so a code
					// can straddle byte and sub-block boundaries.
					for (int i = 0; i < 8; i++)
					{
						code += ((bytes[nextToRead] & (1 << i)) != 0) ? (1 << bitPosition) : 0;
						bitPosition++;
						if (bitPosition == codeSize + 1)
						{
							bitPosition = 0;
							int[] values = codeTable.getValue(code);
							code = 0;
							if (values != null)
							{
								for (int k = 0; k < values.Length && indices.Count < pixelCount; k++)
								{
									indices.Add(values[k]);
								}
								// Widens codes by one bit once the last key fills the current
								// width, e.g. with minimum size 2 codes start at 3 bits and become
								// 4 bits when key 7 is added; the last-key-below-2048 test stops
								// growth at 12 bits.
								if (codeTable.GetLastKey() < 2048 && codeTable.GetLastKey() == (1 << (codeSize + 1)) - 1)
								{
									codeSize++;
								}
							}
							else
							{
								// A null value comes from the clear code, which resets the table
								// and here the width, from the end code, which stops decoding, or
								// from a code the table cannot resolve. break only leaves this
								// byte's bit loop, and the outer loops still step over the
								// remaining sub-blocks.
								if (codeTable.HasDataEnded())
								{
									break;
								}
								codeSize = lzwMinimumCodeSize;
							}
						}
					}
				}
				nextToRead += 1u;
			}
		}
		// Deinterlacing runs only when every pixel was decoded; otherwise the rows stay in stored
		// order.
		if (interlaced && indices.Count == pixelCount)
		{
			// Rows are stored in four passes: every 8th row from row 0, every 8th from 4, every 4th
			// from 2, then every 2nd from 1.
			int[] passStart = { 0, 4, 2, 1 };
			int[] passStep = { 8, 8, 4, 2 };
			// Takes the decoded rows in stored order and places each at its real row; for height 5
			// the stored rows land on rows 0, 4, 2, 1, 3.
			int[] rows = new int[pixelCount];
			int storedRow = 0;
			for (int pass = 0; pass < 4; pass++)
			{
				for (int row = passStart[pass]; row < height; row += passStep[pass])
				{
					indices.CopyTo(storedRow++ * (int)width, rows, row * (int)width, (int)width);
				}
			}
			indices = new List<int>(rows);
		}
		if (gc != null)
		{
			gifFrame.delayTime = gc.delayTime;
			// The disposal method of the previously decoded frame, not this one, decides what this
			// frame is drawn over; with no previous frame the restore-to-background branch draws
			// on a new texture.
			GifImage.GifFrame.DisposalMethod disposalMethod = (gif.frames.Count > 0) ? gif.frames[gif.frames.Count - 1].disposalMethod : GifImage.GifFrame.DisposalMethod.RestoreToBackground;
			switch (disposalMethod)
			{
			case GifImage.GifFrame.DisposalMethod.RestoreToPrevious:
			{
				// Looks back for the latest frame that does not itself restore to previous and
				// draws over its texture; if every earlier frame restores to previous, the frame
				// is drawn on a new texture.
				int i = gif.frames.Count - 1;
				while (i >= 0)
				{
					if (gif.frames[i].disposalMethod != GifImage.GifFrame.DisposalMethod.RestoreToPrevious)
					{
						break;
					}
					i--;
				}
				if (i < 0)
				{
					if (gc.transparency)
					{
						texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height, gc);
					}
					else
					{
						texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height);
					}
				}
				else if (gif != null && gif.frames.Count > 0)
				{
					texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height, gc, gif.frames[i].tex);
				}
				else if (gc.transparency)
				{
					texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height, gc);
				}
				else
				{
					texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height);
				}
				break;
			}
			case GifImage.GifFrame.DisposalMethod.NoneSpec:
			// The new frame is drawn over a copy of the previous frame's finished texture, so only
			// the frame rectangle gets new pixels.
			case GifImage.GifFrame.DisposalMethod.DoNotDispose:
				if (gif != null && gif.frames.Count > 0)
				{
					texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height, gc, gif.frames[gif.frames.Count - 1].tex);
				}
				else if (gc.transparency)
				{
					texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height, gc);
				}
				else
				{
					texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height);
				}
				break;
			// Restore-to-background and any 3-bit disposal value above 3 land here: the frame goes
			// on a new texture, and the transparent index becomes clear when transparency is set.
			default:
				if (gc.transparency)
				{
					texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height, gc);
				}
				else
				{
					texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height);
				}
				break;
			}
		}
		else
		{
			// Frames without a control block are drawn on a new texture with no transparent index.
			texture2D = AnimatedGifDrawer.GenerateTexture(colorTable, gif.canvasSize, indices, left, top, width, height);
		}
		// Steps over the zero-length terminator that ends the image data sub-blocks.
		nextToRead += 1u;
		// Apply uploads the pixels set through SetPixel and SetPixels32 so the texture can be
		// drawn.
		texture2D.Apply();
		gifFrame.tex = texture2D;
		if (gc != null)
		{
			// Stored so the next frame's decode can read it; frames without a control block keep
			// the default NoneSpec.
			gifFrame.disposalMethod = gc.disposalMethod;
		}
		return gifFrame;
	}

	/// <summary>
	/// Starts from a copy of previous and paints only the frame's non-transparent pixels, so
	/// transparent ones show the earlier frame; indices outside the color table are skipped as
	/// well.
	/// </summary>
	private static Texture2D GenerateTexture(Color32[] colorTable, Vector2 canvasSize, List<int> indexList, uint left, uint top, uint width, uint height, AnimatedGifDrawer.GraphicControl gc, Texture2D previous)
	{
		uint pixelIndex = 0u;
		Texture2D texture2D = new Texture2D((int)canvasSize.x, (int)canvasSize.y);
		texture2D.SetPixels32(previous.GetPixels32());
		// rowOffset turns GIF rows, counted from the top, into texture rows, counted from the
		// bottom: y = canvas height - 1 - top - row, e.g. canvas height 10, top 2, row 0 gives y
		// 7.
		int rowOffset = (int)(canvasSize.y - height - top);
		foreach (int colorIndex in indexList)
		{
			if ((!gc.transparency || colorIndex != gc.transparentColIndex) && colorTable != null && colorIndex < colorTable.Length)
			{
				texture2D.SetPixel((int)(left + pixelIndex % width), (int)(height - 1 - pixelIndex / width + rowOffset), colorTable[colorIndex]);
			}
			pixelIndex++;
		}
		texture2D.filterMode = FilterMode.Point;
		return texture2D;
	}

	/// <summary>
	/// Called only when the control block sets the transparency flag: pixels with the transparent
	/// index are written as fully transparent black on a new texture rather than skipped.
	/// </summary>
	private static Texture2D GenerateTexture(Color32[] colorTable, Vector2 canvasSize, List<int> indexList, uint left, uint top, uint width, uint height, AnimatedGifDrawer.GraphicControl gc)
	{
		uint pixelIndex = 0u;
		Texture2D texture2D = new Texture2D((int)canvasSize.x, (int)canvasSize.y);
		Color32 clear = new Color32(0, 0, 0, 0);
		int rowOffset = (int)(canvasSize.y - height - top);
		foreach (int colorIndex in indexList)
		{
			if (colorIndex == gc.transparentColIndex || (colorTable != null && colorIndex < colorTable.Length))
			{
				texture2D.SetPixel((int)(left + pixelIndex % width), (int)(height - 1 - pixelIndex / width + rowOffset), (colorIndex == gc.transparentColIndex) ? clear : colorTable[colorIndex]);
			}
			pixelIndex++;
		}
		texture2D.filterMode = FilterMode.Point;
		return texture2D;
	}

	/// <summary>
	/// Paints indices on a new texture with every colour opaque; an index beyond the color table
	/// leaves that pixel untouched.
	/// </summary>
	private static Texture2D GenerateTexture(Color32[] colorTable, Vector2 canvasSize, List<int> indexList, uint left, uint top, uint width, uint height)
	{
		int pixelIndex = 0;
		Texture2D texture2D = new Texture2D((int)canvasSize.x, (int)canvasSize.y);
		int rowOffset = (int)(canvasSize.y - height - top);
		foreach (int colorIndex in indexList)
		{
			if (colorTable != null && colorIndex < colorTable.Length)
			{
				texture2D.SetPixel((int)(left + pixelIndex % width), (int)(height - 1 - pixelIndex / width + rowOffset), colorTable[colorIndex]);
			}
			pixelIndex++;
		}
		texture2D.filterMode = FilterMode.Point;
		return texture2D;
	}

	/// <summary>
	/// The low three bits N of the packed byte give 2^(N+1) entries, e.g. N = 7 gives 256 colours
	/// read as 768 RGB bytes, each made opaque. For the global table, the background index and
	/// aspect ratio bytes after the packed byte are skipped too. Returns null if the table would
	/// run past the end of the array.
	/// </summary>
	private static Color32[] ReadColorTable(byte[] bytes, ref uint nextToRead, bool isGlobal = false)
	{
		int size;
		if (isGlobal)
		{
			size = 2 << (7 & bytes[nextToRead++]);
			nextToRead += 2u;
		}
		else
		{
			size = 2 << (7 & bytes[nextToRead++]);
		}
		if (!AnimatedGifDrawer.HasBytes(bytes, nextToRead, (uint)(size * 3)))
		{
			return null;
		}
		Color32[] colors = new Color32[size];
		for (int i = 0; i < size; i++)
		{
			byte r = bytes[nextToRead++];
			byte g = bytes[nextToRead++];
			byte b = bytes[nextToRead++];
			colors[i] = new Color32(r, g, b, byte.MaxValue);
		}
		return colors;
	}

	/// <summary>
	/// Values parsed from a graphic control extension and passed to ReadImageBlock for the image
	/// that follows.
	/// </summary>
	private class GraphicControl
	{
		public bool transparency;

		public GifImage.GifFrame.DisposalMethod disposalMethod;

		public float delayTime;

		public int transparentColIndex;
	}
}
