using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Syvotor;
using UnityEngine;
using Xunit;

/// <summary>
/// Records each callback in the order it came, with the error text on failures, so a test can
/// assert the exact sequence.
/// </summary>
public class TestBanner : DBannerAd
{
	public readonly List<string> calls = new List<string>();
	protected override void OnAdShown() { calls.Add("shown"); }
	protected override void OnAdFailed(string error) { calls.Add("failed: " + error); }
	protected override void OnAdClicked() { calls.Add("clicked"); }
}

/// <summary>
/// OnAdClicked is not overridden, so clicks on the interstitial leave no entry.
/// </summary>
public class TestInterstitial : DInterstitialAd
{
	public readonly List<string> calls = new List<string>();
	protected override void OnAdShown() { calls.Add("shown"); }
	protected override void OnAdFailed(string error) { calls.Add("failed: " + error); }
	protected override void OnCloseAd() { calls.Add("closed"); }
}

/// <summary>
/// Jobs 1 to 4, start-up, banner, interstitial and click, as a scene joins the SDK, against the ad network
/// stand-in, whose sample creatives are a 320x50 banner and a 300x250 interstitial GIF.
/// </summary>
public class AdTests : SdkTest
{
	/// <summary>
	/// adPos is a fraction of the screen: on 800x480, (0, 0.8, 1, 0.2) gives an 800x96 space from y
	/// 384.
	/// </summary>
	private static TestBanner Banner(Rect adPos)
	{
		TestBanner banner = new GameObject("Banner").AddComponent<TestBanner>();
		banner.publisherId = "p";
		banner.adPos = adPos;
		banner.adAlignment = AdAlignment.BottomCenter;
		return banner;
	}

	/// <summary>
	/// Prints at most one decimal with the invariant culture, so 614.39996 reads 614.4 whatever the
	/// machine's locale.
	/// </summary>
	private static string Box(Rect rect)
	{
		return string.Format(CultureInfo.InvariantCulture, "{0:0.#} {1:0.#} {2:0.#} {3:0.#}", rect.x, rect.y, rect.width, rect.height);
	}

	[Fact]
	public void StartUpTakesTheRoutersSizesAndExchange()
	{
		// Only creating the banner starts start-up; no LoadAd is called.
		Banner(new Rect(0, 0.8f, 1, 0.2f));

		Assert.True(RunUntil(() => UrlBuilder.GetInstance("p").isReady));
		UrlBuilder settings = UrlBuilder.GetInstance();
		Assert.Equal(new[] { 320 }, settings.bWidths);
		Assert.Equal(new[] { 50 }, Assert.Single(settings.bHeights));
		Assert.Equal(new[] { 300 }, settings.iWidths);
		Assert.Equal(new[] { 250 }, Assert.Single(settings.iHeights));
		Assert.Equal("http://exchange.sampleads.example/ad", UrlBuilder.EXCHANGE_URL);
	}

	[Fact]
	public void WithTheNetworkDownStartUpIsReadyAndLoadsFail()
	{
		// Port 0 takes a free port and stopping the listener leaves nothing there, so every
		// request through this proxy fails to connect.
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
		closed.Stop();
		TestBanner banner = Banner(new Rect(0, 0.8f, 1, 0.2f));

		banner.LoadAd();

		Assert.True(RunUntil(() => banner.calls.Count > 0));
		Assert.StartsWith("failed: www error: ", Assert.Single(banner.calls));
		// bWidths still holds 728 first though the router was never reached.
		Assert.Equal(728, UrlBuilder.GetInstance().bWidths[0]);
	}

	[Fact]
	public void BannerIsDrawnInItsSpaceCountedAndClosed()
	{
		TestBanner banner = Banner(new Rect(0, 0.8f, 1, 0.2f));

		banner.LoadAd();

		Assert.True(RunUntil(() => banner.calls.Count > 0));
		Assert.Equal("shown", Assert.Single(banner.calls));
		// The 800x96 space holds the 320x50 ad 1.92 times, centred along its bottom.
		Assert.Equal("92.8 384 614.4 96", Box(GUI.drawn[0].rect));
		Assert.Equal(50, GUI.drawn[0].texture.height);
		Assert.True(RunUntil(() => server.hits.Count > 0));
		// The impression carries the drawn width as float text, 614.39996, not rounded.
		Assert.StartsWith("imps.sampleads.example?size=614.39996x96&id=p&", Assert.Single(server.hits));

		banner.CloseAd();
		// CloseAd shows on the next frame, which draws nothing.
		RunFrames(1);
		Assert.Empty(GUI.drawn);
	}

	[Fact]
	public void AutoRefreshLoadsAgainAfterTheIntervalOfAtLeastFifteenSeconds()
	{
		TestBanner banner = Banner(new Rect(0, 0.8f, 1, 0.2f));
		banner.autoRefresh = true;
		banner.refreshAfterSeconds = 5;

		Assert.True(RunUntil(() => banner.calls.Count > 0));
		// Seventy frames of 0.2 s add 14 s without a second load, so the 5 seconds asked for is
		// not used. Six more pass 15 s.
		RunFrames(70, 0.2f);
		Assert.Single(banner.calls);
		RunFrames(6, 0.2f);
		Assert.True(RunUntil(() => banner.calls.Count > 1));
		Assert.Equal(new[] { "shown", "shown" }, banner.calls);
	}

	[Fact]
	public void BannerSpaceMustBeOnTheScreenAndLargeEnough()
	{
		// 0.5 + 0.6 reaches past the right edge; 0.3 of 800 is 240, narrower than the 320 ad.
		TestBanner outside = Banner(new Rect(0.5f, 0, 0.6f, 0.2f));
		TestBanner small = Banner(new Rect(0, 0, 0.3f, 0.2f));
		Assert.True(RunUntil(() => UrlBuilder.GetInstance("p").isReady));

		outside.LoadAd();
		small.LoadAd();

		// Both failures are asserted without running a frame, so they come during LoadAd itself.
		Assert.Equal("failed: Ad space outside the screen", Assert.Single(outside.calls));
		Assert.Equal("failed: Ad space too small", Assert.Single(small.calls));
	}

	[Fact]
	public void CloseAdDuringALoadShowsNothing()
	{
		TestBanner banner = Banner(new Rect(0, 0.8f, 1, 0.2f));
		Assert.True(RunUntil(() => UrlBuilder.GetInstance("p").isReady));

		banner.LoadAd();
		RunFrames(2);
		banner.CloseAd();

		// Under the shorter limit RunUntil gives false: no callback came at all.
		Assert.False(RunUntil(() => banner.calls.Count > 0, 1));
		Assert.Empty(GUI.drawn);
	}

	[Fact]
	public void InterstitialFillsTheScreenPlaysAndClosesWithEscape()
	{
		TestInterstitial ad = new GameObject("Interstitial").AddComponent<TestInterstitial>();
		ad.publisherId = "p";
		ad.backdrop = new Texture2D(300, 200);
		ad.repeatBackdrop = true;

		ad.LoadAd();

		Assert.True(RunUntil(() => ad.calls.Count > 0));
		Assert.Equal("shown", Assert.Single(ad.calls));
		// Nine tiles of backdrop, the 300x250 ad scaled 1.92 times and centred left of the close button's strip,
		// the ad's button, and the close button with the texture from Resources.
		Assert.Equal(9, GUI.drawn.Count(drawn => drawn.texture == ad.backdrop));
		// Three by three 300x200 tiles cover 800x480, so drawn[8] is the tile at the bottom right.
		Assert.Equal("600 400 300 200", Box(GUI.drawn[8].rect));
		Assert.Equal("66.6 0 576 480", Box(GUI.drawn[9].rect));
		Assert.Equal("710 30 40 24", Box(GUI.drawn[11].rect));
		Assert.Equal(32, GUI.drawn[11].texture.width);

		// The GIF's frames take turns, half a second each.
		Texture2D first = GUI.drawn[9].texture;
		ad.repeatBackdrop = false;
		// Without repeat the backdrop is one stretched draw, so the ad moves to drawn[1]. The 0.6
		// s frame passes the half second.
		RunFrames(1, 0.6f);
		Assert.NotSame(first, GUI.drawn[1].texture);
		Assert.Equal("0 0 800 480", Box(GUI.drawn[0].rect));

		Engine.PressKey(KeyCode.Escape);
		RunFrames(1);
		// Escape closes in the frame it is pressed; the draws stop a frame later.
		Assert.Equal(new[] { "shown", "closed" }, ad.calls);
		RunFrames(1);
		Assert.Empty(GUI.drawn);
	}

	[Fact]
	public void InterstitialFallsBackToBannerSizesAndReportsTheExchangesError()
	{
		// A 250-high interstitial cannot fit 200 pixels, so the request asks for 320x50. The
		// exchange's error_msg follows "Ad status not ok, ".
		Screen.SetResolution(400, 200, true);
		TestInterstitial ad = new GameObject("Interstitial").AddComponent<TestInterstitial>();
		ad.publisherId = "p";

		ad.LoadAd();

		Assert.True(RunUntil(() => ad.calls.Count > 0));
		Assert.Equal("failed: Ad status not ok, no interstitial ad of size 320x50", Assert.Single(ad.calls));
	}

	[Fact]
	public void AnAnswerThatIsNoAdFailsTheLoadAndTheNextLoadGoesOn()
	{
		TestBanner banner = Banner(new Rect(0, 0.8f, 1, 0.2f));
		Assert.True(RunUntil(() => UrlBuilder.GetInstance("p").isReady));
		// The router's answer has no status.
		UrlBuilder.EXCHANGE_URL = "http://ad.sampleads.example/get_sizes";

		banner.LoadAd();
		Assert.True(RunUntil(() => banner.calls.Count > 0));
		// Restored before the second load, which shows the failed answer left nothing blocking.
		UrlBuilder.EXCHANGE_URL = "http://exchange.sampleads.example/ad";
		banner.LoadAd();

		Assert.True(RunUntil(() => banner.calls.Count > 1));
		Assert.StartsWith("failed: ", banner.calls[0]);
		Assert.Equal("shown", banner.calls[1]);
	}

	[Fact]
	public void TapOnTheAdOpensItsPageAndSendsTheClickPixel()
	{
		TestBanner banner = Banner(new Rect(0, 0.8f, 1, 0.2f));
		banner.LoadAd();
		Assert.True(RunUntil(() => banner.calls.Count > 0 && server.hits.Count > 0));

		// y 300 is above the space that starts at 384, so no click; y 430 falls inside the ad from
		// x 92.8 to 707.2.
		Engine.Tap(400, 300);
		RunFrames(1);
		Engine.Tap(400, 430);
		RunFrames(1);

		Assert.Equal(new[] { "shown", "clicked" }, banner.calls);
		Assert.Equal("http://www.advertiser.example/landing?ad=banner/320x50.png", Application.openedURL);
		Assert.True(RunUntil(() => server.hits.Count > 1));
		// The click pixel ends with the landing URL, escaped, as its url parameter.
		Assert.EndsWith("&url=http%3A%2F%2Fwww.advertiser.example%2Flanding%3Fad%3Dbanner%2F320x50.png", server.hits.Last());
		Assert.StartsWith("clicks.sampleads.example?size=614.39996x96&", server.hits.Last());
	}
}
