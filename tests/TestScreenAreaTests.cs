/*
 * Checks that the preview draws its texture once, over a rectangle given as fractions of the
 * screen.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Job 9, the screen-area preview.
/// </summary>
public class TestScreenAreaTests : SdkTest
{
	[Fact]
	public void DrawsItsTextureOverTheFractionsOfTheScreen()
	{
		TestScreenArea area = new GameObject("Preview").AddComponent<TestScreenArea>();
		area.screenArea = new Rect(0.5f, 0.25f, 0.5f, 0.5f);
		area.tex = new Texture2D(4, 4);

		RunFrames(1);

		(Rect rect, Texture2D texture) = Assert.Single(GUI.drawn);
		Assert.Same(area.tex, texture);
		// On the 800x480 screen: x 0.5×800=400, y 0.25×480=120, size 400 by 240.
		Assert.Equal(new Rect(400, 120, 400, 240), rect);
	}
}
