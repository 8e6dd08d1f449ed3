using System;
using System.IO;
using Syvotor;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 5, the animated GIF creative, through AnimatedGifDrawer and GifImage as AdLoader and GifAdvertisement use
/// them.
/// </summary>
public class GifTests : SdkTest
{
	private const uint RED = 0xFF0000, GREEN = 0x00FF00, BLUE = 0x0000FF, WHITE = 0xFFFFFF;

	private static GifImage Decode(byte[] bytes)
	{
		AnimatedGifDrawer drawer = new AnimatedGifDrawer();
		drawer.bytes = bytes;
		var steps = drawer.getFromBytes();
		while (!drawer.isDone)
			steps.MoveNext();
		return drawer.isError ? null : drawer.result;
	}

	/// <summary>
	/// The pixel's colour as 0xRRGGBB, with x from the left and y from the top, as the GIF gives them.
	/// </summary>
	private static uint Pixel(GifImage gif, int frame, int x, int y)
	{
		Texture2D tex = gif.frames[frame].tex;
		Color32 c = tex.GetPixels32()[(tex.height - 1 - y) * tex.width + x];
		return c.a == 0 ? 0xFF000000 : (uint)(c.r << 16 | c.g << 8 | c.b);
	}

	[Fact]
	public void TwoFrameLoopingGifDecodesTheRightWayUp()
	{
		GifImage gif = Decode(new GifWriter("GIF89a", 2, 2, RED, GREEN, BLUE, WHITE).Loop()
			.Control(0, 10).Image(0, 0, 2, 2, new[] { 0, 1, 2, 3 })
			.Control(0, 25).Image(0, 0, 2, 2, new[] { 3, 2, 1, 0 }).End());

		Assert.Equal(2, gif.frames.Count);
		Assert.Equal(new Vector2(2, 2), gif.canvasSize);
		Assert.True(gif.loops);
		Assert.Equal(0.1f, gif.frames[0].delayTime);
		Assert.Equal(0.25f, gif.frames[1].delayTime);
		Assert.Equal(new[] { RED, GREEN, BLUE, WHITE }, new[] { Pixel(gif, 0, 0, 0), Pixel(gif, 0, 1, 0), Pixel(gif, 0, 0, 1), Pixel(gif, 0, 1, 1) });
		Assert.Equal(new[] { WHITE, GREEN }, new[] { Pixel(gif, 1, 0, 0), Pixel(gif, 1, 0, 1) });

		// No global colour table, and rows stored by the interlace passes: 0, 4, 2, then 1 and 3.
		gif = Decode(new GifWriter("GIF89a", 1, 5).Image(0, 0, 1, 5, new[] { 0, 1, 2, 1, 3 }, new uint[] { RED, GREEN, BLUE, WHITE }, true).End());
		Assert.Equal(new[] { RED, GREEN, BLUE, WHITE, GREEN }, new[] { Pixel(gif, 0, 0, 0), Pixel(gif, 0, 0, 1), Pixel(gif, 0, 0, 2), Pixel(gif, 0, 0, 3), Pixel(gif, 0, 0, 4) });
	}

	[Fact]
	public void LaterFramesDrawOverWhatTheDisposalLeaves()
	{
		const int DO_NOT_DISPOSE = 1, RESTORE_TO_PREVIOUS = 3;
		GifImage gif = Decode(new GifWriter("GIF89a", 2, 2, RED, GREEN, BLUE, WHITE)
			.Control(DO_NOT_DISPOSE, 10).Image(0, 0, 2, 2, new[] { 0, 0, 0, 0 })
			// Transparent index 3 over a red canvas; a local colour table.
			.Control(RESTORE_TO_PREVIOUS, 10, 3).Image(0, 0, 2, 1, new[] { 1, 3 }, new uint[] { WHITE, BLUE, RED, GREEN })
			// The frame before is undone, so this one draws over the red canvas.
			.Control(0, 10).Image(1, 1, 1, 1, new[] { 2 })
			// No disposal given: the frame before stays.
			.Control(0, 10).Image(0, 0, 1, 1, new[] { 3 }).End());

		Assert.Equal(new[] { BLUE, RED, RED, RED }, new[] { Pixel(gif, 1, 0, 0), Pixel(gif, 1, 1, 0), Pixel(gif, 1, 0, 1), Pixel(gif, 1, 1, 1) });
		Assert.Equal(new[] { RED, RED, RED, BLUE }, new[] { Pixel(gif, 2, 0, 0), Pixel(gif, 2, 1, 0), Pixel(gif, 2, 0, 1), Pixel(gif, 2, 1, 1) });
		Assert.Equal(new[] { WHITE, RED, RED, BLUE }, new[] { Pixel(gif, 3, 0, 0), Pixel(gif, 3, 1, 0), Pixel(gif, 3, 0, 1), Pixel(gif, 3, 1, 1) });

		// A transparent pixel with nothing kept below it is clear.
		GifImage first = Decode(new GifWriter("GIF89a", 2, 1, RED, GREEN, BLUE, WHITE).Control(0, 10, 1).Image(0, 0, 2, 1, new[] { 1, 2 }).End());
		Assert.Equal(new[] { 0xFF000000, BLUE }, new[] { Pixel(first, 0, 0, 0), Pixel(first, 0, 1, 0) });
	}

	[Fact]
	public void GifWrittenByARealEncoderDecodes()
	{
		// The ad network stand-in's sample: two 300x250 frames, red over blue then blue over red, 0.5 s each.
		GifImage gif = Decode(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "creatives", "interstitial", "300x250.gif")));

		Assert.Equal(2, gif.frames.Count);
		Assert.Equal(new Vector2(300, 250), gif.canvasSize);
		Assert.True(gif.loops);
		Assert.Equal(0.5f, gif.frames[1].delayTime);
		Assert.Equal(new[] { RED, RED, BLUE, BLUE }, new[] { Pixel(gif, 0, 0, 0), Pixel(gif, 0, 299, 124), Pixel(gif, 0, 0, 125), Pixel(gif, 0, 299, 249) });
		Assert.Equal(new[] { BLUE, RED }, new[] { Pixel(gif, 1, 0, 0), Pixel(gif, 1, 299, 249) });
	}

	[Fact]
	public void CorruptedFilesAreErrors()
	{
		byte[] gif = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "creatives", "interstitial", "300x250.gif"));
		Assert.Null(Decode(gif[..(gif.Length / 2)]));
		Assert.Null(Decode(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "creatives", "banner", "320x50.png"))));
	}

	[Fact]
	public void FramesPlayByTheirDelayTimes()
	{
		byte[] once = new GifWriter("GIF89a", 1, 1, RED, GREEN, BLUE, WHITE).Control(0, 10).Image(0, 0, 1, 1, new[] { 0 }).Control(0, 20).Image(0, 0, 1, 1, new[] { 1 }).End();
		byte[] looping = new GifWriter("GIF89a", 1, 1, RED, GREEN, BLUE, WHITE).Loop()
			.Control(0, 10).Image(0, 0, 1, 1, new[] { 0 }).Control(0, 20).Image(0, 0, 1, 1, new[] { 1 }).End();

		Assert.Equal(new[] { 0, 1, 1 }, Play(once, 0.15f, 0.2f));
		Assert.Equal(new[] { 0, 1, 0 }, Play(looping, 0.15f, 0.2f));
		// GIF87a has no graphic control, so no delay times.
		Assert.Equal(new[] { 0, 1 }, Play(new GifWriter("GIF87a", 1, 1, RED, GREEN, BLUE, WHITE)
			.Image(0, 0, 1, 1, new[] { 0 }).Image(0, 0, 1, 1, new[] { 1 }).End(), 0.02f));
	}

	/// <summary>
	/// The frame that a GIF ad shows at the start and after each of the frames of the given lengths.
	/// </summary>
	private static int[] Play(byte[] bytes, params float[] frameLengths)
	{
		GifImage gif = Decode(bytes);
		GifAdvertisement ad = new GifAdvertisement("{}", "click", "creative", gif.canvasSize, gif);
		int[] shown = new int[frameLengths.Length + 1];
		shown[0] = gif.frames.FindIndex(frame => frame.tex == ad.tex);
		for (int i = 0; i < frameLengths.Length; i++)
		{
			RunFrames(1, frameLengths[i]);
			ad.Update();
			shown[i + 1] = gif.frames.FindIndex(frame => frame.tex == ad.tex);
		}
		return shown;
	}
}
