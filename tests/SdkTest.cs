using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine and the SDK keep their state in statics, as in Unity, so each test is one session of a fresh
/// install: it starts with no PlayerPrefs and ends with Application.Quit.
/// </summary>
public abstract class SdkTest : IDisposable
{
	protected static readonly AdServer server = new AdServer(0, Path.Combine(AppContext.BaseDirectory, "creatives"));
	protected static readonly string prefsFile = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

	protected SdkTest()
	{
		Application.Quit();
		File.Delete(prefsFile);
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.port);
		Screen.SetResolution(800, 480, true);
		while (server.hits.TryDequeue(out _))
		{
		}
	}

	public void Dispose()
	{
		Application.Quit();
	}

	/// <summary>
	/// Runs frames of 20 ms in real time until the condition holds, for ten seconds at the most.
	/// </summary>
	protected static bool RunUntil(Func<bool> condition, float seconds = 10)
	{
		for (int i = 0; i < seconds * 50 && !condition(); i++)
		{
			Thread.Sleep(20);
			Engine.Step(0.02f);
		}
		return condition();
	}

	protected static void RunFrames(int count, float deltaTime = 0.02f)
	{
		for (int i = 0; i < count; i++)
			Engine.Step(deltaTime);
	}
}
