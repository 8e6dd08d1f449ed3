// Stand-in for the Unity engine (UnityEngine), not the engine: the part of the player loop that the SDK relies on.
// The host (a scene and player: example/, tests/) calls Step for each frame and gives the player's taps and keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private class Coroutine
		{
			public MonoBehaviour owner;
			public IEnumerator routine;
			public int frame;
		}

		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<Object> toDestroy = new List<Object>();
		private static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		private static Vector2? nextTap;
		private static Vector2? tap;
		private static int frame;

		/// <summary>
		/// One frame: Start for behaviours that have not started, Update, coroutines, then OnGUI, on enabled
		/// behaviours of live objects. What is destroyed goes at the end of each pass.
		/// </summary>
		public static void Step(float deltaTime)
		{
			frame++;
			Time.deltaTime = deltaTime;
			tap = nextTap;
			nextTap = null;
			keys.Clear();
			keys.UnionWith(nextKeys);
			nextKeys.Clear();

			foreach (MonoBehaviour behaviour in behaviours.ToArray())
			{
				if (behaviour != null && behaviour.enabled && !behaviour.started)
				{
					behaviour.started = true;
					IEnumerator routine = Send(behaviour, "Start") as IEnumerator;
					if (routine != null)
						Resume(new Coroutine { owner = behaviour, routine = routine, frame = frame });
				}
			}
			Pass("Update");
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				WWW www = coroutine.routine.Current as WWW;
				if (coroutine.frame != frame && (www == null || www.isDone))
					Resume(coroutine);
			}
			Flush();

			GUI.drawn.Clear();
			Pass("OnGUI");
			Flush();
			tap = null;
			keys.Clear();
		}

		/// <summary>
		/// A tap at a point of the screen, in GUI pixels from the top-left corner, for the next frame.
		/// </summary>
		public static void Tap(float x, float y)
		{
			nextTap = new Vector2(x, y);
		}

		/// <summary>
		/// A key pressed down for the next frame.
		/// </summary>
		public static void PressKey(KeyCode key)
		{
			nextKeys.Add(key);
		}

		internal static bool TakeTap(Rect rect)
		{
			if (tap == null)
				return false;
			Vector2 point = tap.Value;
			if (point.x < rect.x || point.y < rect.y || point.x >= rect.xMax || point.y >= rect.yMax)
				return false;
			tap = null;
			return true;
		}

		internal static void Add(MonoBehaviour behaviour)
		{
			behaviours.Add(behaviour);
			Send(behaviour, "Awake");
		}

		internal static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null))
				toDestroy.Add(obj);
		}

		internal static void Quit()
		{
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
				Send(behaviour, "OnApplicationQuit");
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
				Destroy(behaviour.gameObject);
			Flush();
			PlayerPrefs.Unload();
		}

		private static void Pass(string message)
		{
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
			{
				if (behaviour != null && behaviour.enabled && behaviour.started && behaviour.gameObject != null)
					Send(behaviour, message);
			}
		}

		private static void Resume(Coroutine coroutine)
		{
			coroutine.frame = frame;
			coroutines.Remove(coroutine);
			try
			{
				if (coroutine.owner != null && coroutine.routine.MoveNext())
					coroutines.Add(coroutine);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		private static void Flush()
		{
			while (toDestroy.Count > 0)
			{
				Object obj = toDestroy[0];
				toDestroy.RemoveAt(0);
				if (obj.destroyed)
					continue;
				GameObject gameObject = obj as GameObject;
				if (gameObject != null)
					toDestroy.AddRange(gameObject.components);
				MonoBehaviour behaviour = obj as MonoBehaviour;
				if (behaviour != null)
				{
					Send(behaviour, "OnDestroy");
					behaviours.Remove(behaviour);
					behaviour.gameObject.components.Remove(behaviour);
				}
				obj.destroyed = true;
			}
		}

		/// <summary>
		/// Calls the message by name, public or not, as Unity does; an exception is printed and the frame goes on.
		/// </summary>
		private static object Send(MonoBehaviour behaviour, string message)
		{
			for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
					BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method == null)
					continue;
				try
				{
					return method.Invoke(behaviour, null);
				}
				catch (TargetInvocationException e)
				{
					Console.Error.WriteLine(e.InnerException);
					return null;
				}
			}
			return null;
		}
	}
}
