/*
 * Builds the query strings for ad requests and for impression and click pixels. The first
 * GetInstance(id) creates one persistent component. Its Start fills the banner and interstitial
 * size tables and spawns a DInitializer that carries the id. Each Build method puts a fixed base
 * address before the output of BuildUrl. BuildUrl joins the parameters of each call with a block
 * of constant parameters that is computed on first use and then reused.
 */
using System;
using UnityEngine;

namespace Syvotor
{
	public class UrlBuilder : MonoBehaviour
	{
		private const string SDK_VERSION = "1.0";
		private const string ROUTER_URL = "http://ad.sampleads.example:2000/get_sizes";
		internal static string EXCHANGE_URL = "http://dmx.sampleads.example/";
		private const string IMPRESSION_PIXEL_BASE_URL = "http://imps.sampleads.example/pixel.gif";
		private const string CLICK_PIXEL_BASE_URL = "http://clicks.sampleads.example/pixel.gif";
		
		private static UrlBuilder instance;
		internal int[] bWidths;
		internal int[][] bHeights;
		internal int[] iWidths;
		internal int[][] iHeights;
		internal bool isReady;
	
		private string constantParams;
		/// <summary>
		/// The value -1 means the constant parameters are not built yet; after that it holds the
		/// first-launch flag read from storage.
		/// </summary>
		private int firstTime = -1;
		private string id = string.Empty;

		public static UrlBuilder GetInstance(string id)
		{
			if (instance == null)
			{
				GameObject urlBuilderGO = new GameObject("D'Ad SDK Master object");

				DontDestroyOnLoad(urlBuilderGO);
				urlBuilderGO.AddComponent<UrlBuilder>();
				instance = urlBuilderGO.GetComponent<UrlBuilder>();
			}

			// Every call overwrites the stored id, so the initializer made in Start gets whichever
			// id was set last before Start ran.
			instance.id = id;
	
			return instance;
		}

		public static UrlBuilder GetInstance()
		{
			// Returns null until GetInstance(id) has run, and again after application quit clears
			// it.
			return instance;
		}

		void Start()
		{
			// The size tables are filled here and not when the component is added, so SnapAdSize
			// sees them only after this Start has run.
			InitArrays();

			GameObject initializerGO = new GameObject("D'Initializer");
			initializerGO.AddComponent<DInitializer>();
                        
			initializerGO.GetComponent<DInitializer>().id = this.id;
		}

		void OnApplicationQuit()
		{
			instance = null;
		}

		public static string BuildInitUrl(string id)
		{
			return ROUTER_URL + GetInstance(id).BuildUrl(id, Vector2.zero, Gender.Unknown, -1);
		}

		public static string BuildExchangeUrl(string id, Vector2 adSize, Gender gender, int age, bool isBanner)
		{
			return EXCHANGE_URL + GetInstance(id).BuildUrl(id, adSize, gender, age, isBanner ? "b" : "i");
		}

		public static string BuildImpressionPixelUrl(string id, Vector2 adSize, string json, Gender gender, int age)
		{
			return IMPRESSION_PIXEL_BASE_URL + GetInstance(id).BuildUrl(id, adSize, gender, age) + "&json=" + WWW.EscapeURL(json);
		}

		public static string BuildClickPixelUrl(string id, Vector2 adSize, string clickUrl, Gender gender, int age)
		{
			return CLICK_PIXEL_BASE_URL + GetInstance(id).BuildUrl(id, adSize, gender, age) + "&url=" + WWW.EscapeURL(clickUrl);
		}

		public string BuildUrl(string id, Vector2 adSize, Gender gender, int age, string adType = "")
		{
			string url = string.Empty;
	
			if (adSize.x > 0)
				url += "?size=" + WWW.EscapeURL(adSize.x + "x" + adSize.y);
	
			// The first parameter gets "?": the size when a positive width is given, otherwise the
			// id.
			url += (url == string.Empty ? "?" : "&") + "id=" + WWW.EscapeURL(id);
	
   			if (SystemInfo.supportsLocationService
				&& Input.location.isEnabledByUser)
			{
				url += "&loc=" + WWW.EscapeURL(Input.location.lastData.latitude + "," + Input.location.lastData.longitude);
				url += "&loc_age=" + WWW.EscapeURL(Input.location.lastData.timestamp.ToString());
				url += "&loc_prec=" + WWW.EscapeURL(Input.location.lastData.horizontalAccuracy.ToString());
			}
			// Both landscape values count as horizontal; every other value is sent as "v".
			url += "&orientation=" + (Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeRight ? "h" : "v");
			// Milliseconds since the Unix epoch, in UTC.
			url += "&devtime=" + WWW.EscapeURL(((long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString());
	
			if (age > 0)
				url += "&age=" + age;
			if (adType != string.Empty)
				url += "&ad_type=" + adType;
			if (gender != Gender.Unknown)
				url += "&gender=" + (gender == Gender.Male ? "m" : "f");
	
			if (firstTime == -1)
			{
				constantParams = string.Empty;
	
				// The stored flag defaults to 1 and is set to 0 at once, so only the session that
				// first reads it sends firstlaunch=true, and it does so in every request it
				// builds.
				firstTime = PlayerPrefs.GetInt("firstTimeAd QWERUIOP", 1);
				PlayerPrefs.SetInt("firstTimeAd QWERUIOP", 0);
				PlayerPrefs.Save();
				// Primera vez
				if (firstTime == 1)
				{
					constantParams += "&firstlaunch=true";
				}
				// Estimates the launch time as the current epoch milliseconds minus the time since
				// startup, e.g. 90000 ms now and 30 s of running gives 60000.
				constantParams += "&start_time=" + ((long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds - (long)(Time.realtimeSinceStartup * 1000));
				constantParams += "&native_browser=1"; // Indica que siempre se usa el navegador nativo
				constantParams += "&psa=0&format=json"; // No PSAs, Se usa Json
				constantParams += "&st=Unity_app";
				constantParams += "&sdkver=" + WWW.EscapeURL(SDK_VERSION);
				constantParams += "&ua=" + WWW.EscapeURL("Unity-" + Application.platform + "/" + Application.unityVersion);
			}
	
			return url + constantParams;
		}

		private void InitArrays()
		{
			// The widths, and the heights for each width, are in descending order, so the first
			// match in SnapAdSize is the largest fit; bh[i] lists the heights allowed with bw[i].
			int[] bw = { 728, 320, 300, 216, 168, 120 };
			int[][] bh = { 
				new int[] { 90 },
				new int[] { 54, 50, 48 },
				new int[] { 75, 54, 50, 48 },
				new int[] { 54, 36 },
				new int[] { 42, 28 },
				new int[] { 30, 20 }
			};
			bWidths = bw;
			bHeights = bh;

			iWidths = new int[]{ 300 };
			iHeights = new int[][]{ new int[] { 250 } };
		}
	}
}
