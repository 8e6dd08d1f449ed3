// Stand-in for the Unity engine (UnityEngine), not the engine: the screen, input, device, application, time and
// PlayerPrefs. What a device would tell (the screen, the device model, location) is set by the host or a test.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Portrait = 1,
		Landscape = 3,
		LandscapeRight = 4
	}

	public static class Screen
	{
		public static int width { get; private set; } = 800;
		public static int height { get; private set; } = 480;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Landscape;

		/// <summary>
		/// The orientation follows: landscape when wider than high.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			orientation = width > height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
		}
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public struct LocationInfo
	{
		public float latitude;
		public float longitude;
		public double timestamp;
		public float horizontalAccuracy;
	}

	public class LocationService
	{
		public bool isEnabledByUser { get; set; }
		public LocationInfo lastData { get; set; }
	}

	public static class Input
	{
		public static readonly LocationService location = new LocationService();

		/// <summary>
		/// True during the frame after Engine.PressKey.
		/// </summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.keys.Contains(key);
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "PC";
		public static bool supportsLocationService { get; set; }
	}

	public enum RuntimePlatform
	{
		LinuxPlayer = 13
	}

	public static class Application
	{
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static string unityVersion
		{
			get { return "stand-in"; }
		}

		/// <summary>
		/// The last URL that OpenURL was given.
		/// </summary>
		public static string openedURL { get; private set; }

		public static void OpenURL(string url)
		{
			openedURL = url;
			Console.WriteLine("Application.OpenURL " + url);
		}

		/// <summary>
		/// Sends OnApplicationQuit, destroys everything and saves PlayerPrefs, which a new session reads again.
		/// </summary>
		public static void Quit()
		{
			Engine.Quit();
		}
	}

	public static class Time
	{
		private static readonly Stopwatch sinceStartup = Stopwatch.StartNew();

		public static float deltaTime { get; internal set; }

		public static float realtimeSinceStartup
		{
			get { return (float)sinceStartup.Elapsed.TotalSeconds; }
		}
	}

	/// <summary>
	/// Kept in PlayerPrefs.json beside the build output, each value tagged with its type.
	/// </summary>
	public static class PlayerPrefs
	{
		private static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
		private static Dictionary<string, string> prefs;

		private static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null)
					prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				return prefs;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			string value;
			return Prefs.TryGetValue(key, out value) && value.StartsWith("i:") ? int.Parse(value.Substring(2)) : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Prefs[key] = "i:" + value;
		}

		public static string GetString(string key)
		{
			string value;
			return Prefs.TryGetValue(key, out value) && value.StartsWith("s:") ? value.Substring(2) : string.Empty;
		}

		public static void SetString(string key, string value)
		{
			Prefs[key] = "s:" + value;
		}

		public static void DeleteKey(string key)
		{
			Prefs.Remove(key);
		}

		public static void Save()
		{
			File.WriteAllText(file, JsonSerializer.Serialize(Prefs));
		}

		internal static void Unload()
		{
			Save();
			prefs = null;
		}
	}
}
