// Stand-in for the Unity engine (UnityEngine), not the engine: immediate-mode GUI that records what each frame
// draws, so that a host can print it and a test can read it. A button is true once for a tap inside it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyle
	{
	}

	public static class GUI
	{
		/// <summary>
		/// What the last frame drew, in order: each rectangle with its texture (null for a button without one).
		/// </summary>
		public static readonly List<(Rect rect, Texture2D texture)> drawn = new List<(Rect rect, Texture2D texture)>();

		public static void DrawTexture(Rect position, Texture2D image)
		{
			drawn.Add((position, image));
		}

		public static void Box(Rect position, Texture2D image)
		{
			drawn.Add((position, image));
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return Button(position, (Texture2D)null, style);
		}

		public static bool Button(Rect position, Texture2D image, GUIStyle style)
		{
			drawn.Add((position, image));
			return Engine.TakeTap(position);
		}
	}
}
