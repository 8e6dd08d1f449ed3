/*
 * Checks the query strings UrlBuilder builds for ad requests, init calls and impression and click
 * pixels. Targeting fields appear only when set or allowed. The hashing, device-type and ad-size
 * helpers are checked as well.
 */
using Syvotor;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 7, request URLs and targeting, and job 8, the helpers.
/// </summary>
public class UrlTests : SdkTest
{
	[Fact]
	public void ExchangeUrlCarriesSizeIdAndTargeting()
	{
		string url = UrlBuilder.BuildExchangeUrl("pub 1", new Vector2(320, 50), Gender.Male, 30, true);

		// The space in the id is form-encoded as +, and the 800x480 screen that SdkTest sets gives
		// orientation h.
		Assert.StartsWith(UrlBuilder.EXCHANGE_URL + "?size=320x50&id=pub+1&orientation=h&devtime=", url);
		// The final true yields ad_type=b; with false, as below, it is i.
		Assert.Contains("&age=30&ad_type=b&gender=m&firstlaunch=true&start_time=", url);
		Assert.EndsWith("&native_browser=1&psa=0&format=json&st=Unity_app&sdkver=1.0&ua=Unity-LinuxPlayer%2Fstand-in", url);
	}

	[Fact]
	public void GenderAgeAndLocationOnlyWhenSetAndAllowed()
	{
		// Gender.Unknown and age -1 leave both fields out.
		string unset = UrlBuilder.BuildExchangeUrl("p", new Vector2(320, 50), Gender.Unknown, -1, false);
		Assert.DoesNotContain("&gender=", unset);
		Assert.DoesNotContain("&age=", unset);
		Assert.Contains("&ad_type=i&gender=f&", UrlBuilder.BuildExchangeUrl("p", new Vector2(320, 50), Gender.Female, -1, false));

		Input.location.lastData = new LocationInfo { latitude = 1.5f, longitude = -2, timestamp = 7, horizontalAccuracy = 10 };
		try
		{
			SystemInfo.supportsLocationService = true;
			Input.location.isEnabledByUser = false;
			Assert.DoesNotContain("&loc=", UrlBuilder.BuildInitUrl("p"));
			Input.location.isEnabledByUser = true;
			// Location goes in only when it is both supported and enabled by the user; the comma
			// between 1.5 and -2 is escaped as %2C.
			Assert.Contains("?id=p&loc=1.5%2C-2&loc_age=7&loc_prec=10&orientation=h&", UrlBuilder.BuildInitUrl("p"));
			SystemInfo.supportsLocationService = false;
			Assert.DoesNotContain("&loc=", UrlBuilder.BuildInitUrl("p"));
		}
		finally
		{
			Input.location.isEnabledByUser = false;
		}
	}

	[Fact]
	public void FirstLaunchOnlyInTheFirstSession()
	{
		Assert.Contains("&firstlaunch=true", UrlBuilder.BuildInitUrl("p"));
		Assert.Contains("&firstlaunch=true", UrlBuilder.BuildInitUrl("p"));

		// Quit ends the session but keeps the prefs file, so this call belongs to a second session
		// and firstlaunch is dropped; 480x800 makes orientation v.
		Application.Quit();
		Screen.SetResolution(480, 800, true);
		string url = UrlBuilder.BuildInitUrl("p");
		Assert.DoesNotContain("&firstlaunch=", url);
		Assert.Contains("&orientation=v&", url);
	}

	[Fact]
	public void PixelUrlsEscapeWhatTheyCarry()
	{
		string impression = UrlBuilder.BuildImpressionPixelUrl("p", new Vector2(300, 250), "{\"a\": 1}", Gender.Unknown, -1);
		Assert.StartsWith("http://imps.sampleads.example/pixel.gif?size=300x250&id=p&", impression);
		// Braces, quotes and colon become %XX and the space becomes +.
		Assert.EndsWith("&json=%7B%22a%22%3A+1%7D", impression);

		string click = UrlBuilder.BuildClickPixelUrl("p", new Vector2(300, 250), "http://x.example/?a=1&b=2", Gender.Unknown, -1);
		Assert.StartsWith("http://clicks.sampleads.example/pixel.gif?size=300x250&id=p&", click);
		// The click target is escaped whole, so its own query cannot mix with the pixel's.
		Assert.EndsWith("&url=http%3A%2F%2Fx.example%2F%3Fa%3D1%26b%3D2", click);
	}

	[Fact]
	public void HelpersHashDeviceTypeAndSnap()
	{
		// These are the SHA-1 and MD5 digests of abc in lowercase hex.
		Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", UrlBuildUtils.Sha1("abc"));
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", UrlBuildUtils.Md5Sum("abc"));

		try
		{
			SystemInfo.deviceModel = "iPhone10,3";
			Assert.Equal("smartphone", UrlBuildUtils.GetDevType());
			SystemInfo.deviceModel = "iPad7,1";
			Assert.Equal("tablet", UrlBuildUtils.GetDevType());
			SystemInfo.deviceModel = "Pixel 8";
			Assert.Equal("other", UrlBuildUtils.GetDevType());
		}
		finally
		{
			SystemInfo.deviceModel = "PC";
		}

		// The built-in tables, which UrlBuilder's Start fills.
		UrlBuilder.GetInstance("p");
		RunFrames(1);
		// The flag picks the table. Each expected size fits inside the request, and when nothing
		// fits the result is zero by zero.
		Assert.Equal(new Vector2(320, 54), UrlBuildUtils.SnapAdSize(new Vector2(350, 60), true));
		Assert.Equal(new Vector2(300, 250), UrlBuildUtils.SnapAdSize(new Vector2(700, 400), false));
		Assert.Equal(new Vector2(728, 90), UrlBuildUtils.SnapAdSize(new Vector2(800, 200), false));
		Assert.Equal(new Vector2(0, 0), UrlBuildUtils.SnapAdSize(new Vector2(100, 10), true));
	}
}
