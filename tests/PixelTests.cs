/*
 * Checks the tracking-pixel queue across sessions. Pixels left unsent at quit are sent in the next
 * session. A failed send moves that pixel to the back of the queue and stops sending until another
 * pixel is added.
 */
using System.IO;
using System.Linq;
using Syvotor;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 6, tracking pixels, against the ad network stand-in.
/// </summary>
public class PixelTests : SdkTest
{
	private const string PIXEL = "http://imps.sampleads.example/pixel.gif?n=";

	[Fact]
	public void UnsentPixelsAreSavedOnQuitAndSentInTheNextSession()
	{
		PixelMgr.GetInstance().AddPixelToSend(PIXEL + "saved");
		Application.Quit();
		Assert.Empty(server.hits);

		PixelMgr.GetInstance().AddPixelToSend(PIXEL + "new");

		Assert.True(RunUntil(() => server.hits.Count > 1));
		Assert.Equal(new[] { "imps.sampleads.example?n=new", "imps.sampleads.example?n=saved" }, server.hits);

		// Killed now, with no OnApplicationQuit: the next session finds PlayerPrefs as Start saved them.
		string saved = File.ReadAllText(prefsFile);
		// Restoring the copy after Quit undoes whatever quitting wrote, so the next session reads
		// only what Start saved, and after one frame it has nothing to send.
		Application.Quit();
		File.WriteAllText(prefsFile, saved);
		PixelMgr pixels = PixelMgr.GetInstance();
		RunFrames(1);
		Assert.False(pixels.enabled);
	}

	[Fact]
	public void AFailedPixelGoesToTheBackAndSendingWaitsForTheNextOne()
	{
		PixelMgr pixels = PixelMgr.GetInstance();
		pixels.AddPixelToSend("http://imps.sampleads.example/missing.gif");
		pixels.AddPixelToSend(PIXEL + "1");

		// The tests treat a disabled manager as one that has stopped sending.
		Assert.True(RunUntil(() => !pixels.enabled));
		Assert.Empty(server.hits);

		pixels.AddPixelToSend(PIXEL + "2");

		// The queue is 1, missing, 2: pixel 1 goes out, the missing one fails again and 2 waits
		// behind it.
		Assert.True(RunUntil(() => !pixels.enabled));
		Assert.Equal(new[] { "imps.sampleads.example?n=1" }, server.hits.ToArray());
	}
}
