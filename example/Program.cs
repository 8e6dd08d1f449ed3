// The start: does the host's part, as a Unity scene and its player would, and no more. It makes an 800x480 screen
// with a banner along the bottom fifth and an interstitial, runs frames in real time through the engine stand-in,
// and reads the player's input from standard input, a line each:
//   banner | interstitial | close banner | close interstitial | tap X Y | escape | wait SECONDS | quit
// Start it with http_proxy pointing at the AdServer stand-in (README).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Syvotor;
using UnityEngine;

public class ExampleBanner : DBannerAd
{
	protected override void OnAdShown() { Console.WriteLine("banner: OnAdShown"); }
	protected override void OnAdFailed(string error) { Console.WriteLine("banner: OnAdFailed " + error); }
	protected override void OnAdClicked() { Console.WriteLine("banner: OnAdClicked"); }
}

public class ExampleInterstitial : DInterstitialAd
{
	protected override void OnAdShown() { Console.WriteLine("interstitial: OnAdShown"); }
	protected override void OnAdFailed(string error) { Console.WriteLine("interstitial: OnAdFailed " + error); }
	protected override void OnAdClicked() { Console.WriteLine("interstitial: OnAdClicked"); }
	protected override void OnCloseAd() { Console.WriteLine("interstitial: OnCloseAd"); }
}

public static class Program
{
	public static void Main(string[] args)
	{
		Screen.SetResolution(800, 480, true);
		ExampleBanner banner = new GameObject("Banner").AddComponent<ExampleBanner>();
		banner.publisherId = args[0];
		banner.adPos = new Rect(0, 0.8f, 1, 0.2f);
		banner.adAlignment = AdAlignment.BottomCenter;
		banner.autoRefresh = true;
		ExampleInterstitial interstitial = new GameObject("Interstitial").AddComponent<ExampleInterstitial>();
		interstitial.publisherId = args[0];

		BlockingCollection<string> input = new BlockingCollection<string>();
		new Thread(() =>
		{
			string read;
			while ((read = Console.ReadLine()) != null)
				input.Add(read);
			input.CompleteAdding();
		}) { IsBackground = true }.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double lastFrame = 0;
		double waitUntil = -1;
		while (true)
		{
			Thread.Sleep(16);
			double now = clock.Elapsed.TotalSeconds;
			Engine.Step((float)(now - lastFrame));
			lastFrame = now;
			if (now < waitUntil)
				continue;
			if (waitUntil >= 0)
			{
				waitUntil = -1;
				foreach ((Rect rect, Texture2D texture) in GUI.drawn)
					Console.WriteLine("  drew ({0}, {1}, {2}, {3}) {4}", rect.x, rect.y, rect.width, rect.height,
						texture == null ? "button" : "texture " + texture.width + "x" + texture.height);
			}

			string line;
			if (!input.TryTake(out line))
			{
				if (!input.IsCompleted)
					continue;
				line = "quit";
			}
			Console.WriteLine("> " + line);
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (words.Length > 0 && words[0] != "close" ? words[0] : string.Join(" ", words))
			{
				case "banner": banner.LoadAd(); break;
				case "interstitial": interstitial.LoadAd(); break;
				case "close banner": banner.CloseAd(); break;
				case "close interstitial": interstitial.CloseAd(); break;
				case "tap": Engine.Tap(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)); break;
				case "escape": Engine.PressKey(KeyCode.Escape); break;
				case "wait": waitUntil = now + double.Parse(words[1], CultureInfo.InvariantCulture); break;
				case "quit": Application.Quit(); return;
				default: Console.WriteLine("unknown: " + line); break;
			}
		}
	}
}
