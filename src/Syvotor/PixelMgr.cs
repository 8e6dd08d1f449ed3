using UnityEngine;
using System.Collections.Generic;

namespace Syvotor
{
	/// <summary>
	/// Queues tracking URLs, sends one per frame in order, and saves unsent ones in PlayerPrefs
	/// across sessions.
	/// </summary>
	public class PixelMgr : MonoBehaviour 
	{
		private const string PIXEL_QTY_PREFS_KEY = "__DsavedPixelsQty QWERUIOP";
		private const string PIXEL_URL_PREFS_KEY = "__DsavedPixelsURL QWERUIOP N:";

		private List<string> pixelsToSend;
		private WWW www;

		private static PixelMgr instance = null;
		public static PixelMgr GetInstance()
		{
			if (instance == null)
			{
				GameObject obj = new GameObject("Pixel manager");
				obj.AddComponent<PixelMgr>();
				instance = obj.GetComponent<PixelMgr>();

				DontDestroyOnLoad(obj);
			}

			return instance;
		}

		public void AddPixelToSend(string pixel_url)
		{
			pixelsToSend.Add(pixel_url);
			enabled = true;
		}

		// Use this for initialization
		void Awake() 
		{
			pixelsToSend = new List<string>();
		}

		// Use this for initialization
		void Start() 
		{
			// Restored entries and their count are deleted as they are read, so each saved URL is
			// loaded once, even if the app is killed before OnApplicationQuit; they come before
			// anything queued earlier in this session only if Awake ran first.
			int pixel_qty = PlayerPrefs.GetInt(PIXEL_QTY_PREFS_KEY, 0);
			for(int i = 0; i < pixel_qty; i++)
			{
				pixelsToSend.Add(PlayerPrefs.GetString(PIXEL_URL_PREFS_KEY + i.ToString()));
				PlayerPrefs.DeleteKey(PIXEL_URL_PREFS_KEY + i.ToString());
			}
			PlayerPrefs.DeleteKey(PIXEL_QTY_PREFS_KEY);

			// Stays disabled when the queue is empty (nothing saved, nothing added before Start), so
			// Update costs nothing until AddPixelToSend re-enables it.
			if (pixelsToSend.Count > 0)
				enabled = true;
			else
				enabled = false;

			PlayerPrefs.Save();
		}

		// Update is called once per frame
		void Update() 
		{
			if (www != null)
			{
				if (!www.isDone)
					return;

				// A failed request goes to the back of the queue and sending pauses until the next
				// AddPixelToSend, so a dead network does not retry every frame.
				if (www.error != null)
				{
					pixelsToSend.Add(www.url);
					enabled = false;
					www.Dispose();
					www = null;
					return;
				}

				www.Dispose();
				www = null;
			}

			if (pixelsToSend.Count > 0)
			{
				// Only one request is in flight at a time; the next starts once this one finishes.
				www = new WWW(pixelsToSend[0]);
				pixelsToSend.RemoveAt(0);
			}
			else
				enabled = false;
		}

		void OnDestroy()
		{
			EndPixelMgr();
		}

		void OnApplicationQuit()
		{
			EndPixelMgr();
		}

		private void EndPixelMgr()
		{
			// Runs once even though both OnApplicationQuit and OnDestroy call it, because instance
			// is cleared first.
			if (instance != null)
			{
				instance = null;

				// An unfinished or failed request is re-queued so it is saved rather than lost.
				if (www != null && (!www.isDone || www.error != null))
				{
					pixelsToSend.Add(www.url);
					www.Dispose();
					www = null;
				}

				// Keys are written as prefix plus index 0..n-1, matching how Start reads them
				// back.
				int i = 0;
				foreach(string str in pixelsToSend)
				{
					PlayerPrefs.SetString(PIXEL_URL_PREFS_KEY + i.ToString(), str);
					i++;
				}
				PlayerPrefs.SetInt(PIXEL_QTY_PREFS_KEY, i);

				PlayerPrefs.Save();
			}
		}
	}
}
