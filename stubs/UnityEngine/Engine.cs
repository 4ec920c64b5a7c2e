// A stand-in for the Unity engine, which these machines lack: only the members that src/S8Debug.cs
// calls, plus GUI.RunPass, the engine's side of a GUI pass, for the host program to call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(string message)
		{
			Console.WriteLine("[Log] " + message);
		}

		public static void LogWarning(string message)
		{
			Console.WriteLine("[Warning] " + message);
		}

		public static void LogError(string message)
		{
			Console.WriteLine("[Error] " + message);
		}
	}

	public class Object
	{
		public static void DontDestroyOnLoad(Object target)
		{
			// The stand-in loads no scenes, so there is nothing for the object to survive.
		}

		public static void Destroy(Object target)
		{
			GameObject.live.Remove(target as GameObject);
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject>	live		= new List<GameObject>();
		internal readonly List<MonoBehaviour>		components	= new List<MonoBehaviour>();

		// Nothing in the stand-in looks an object up by name, so the name is not kept.
		public GameObject(string name)
		{
			live.Add(this);
		}

		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component				= new T();
			component.gameObject	= this;
			components.Add(component);
			Send(component, "Awake");
			return component;
		}

		// Messages such as Awake and OnGUI are found by name, private methods included, as the engine does.
		internal static void Send(MonoBehaviour component, string message)
		{
			MethodInfo method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null)
			{
				method.Invoke(component, null);
			}
		}
	}

	public class MonoBehaviour : Object
	{
		public GameObject	gameObject	{ get; internal set; }
	}

	public static class Screen
	{
		// The host may set the screen size.
		public static int	width	= 1000;
		public static int	height	= 800;
	}

	public static class Application
	{
		// A playing game, unless the host clears it.
		public static bool	isPlaying	= true;
	}

	public static class Time
	{
		private static readonly DateTime	start	= Process.GetCurrentProcess().StartTime;

		public static float realtimeSinceStartup
		{
			get { return (float) (DateTime.Now - start).TotalSeconds; }
		}
	}

	public static class Mathf
	{
		public static int Clamp(int value, int min, int max)
		{
			return Math.Min(Math.Max(value, min), max);
		}
	}

	public enum TextAnchor
	{
		MiddleCenter
	}

	public class GUIStyle
	{
		public TextAnchor	alignment;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment;
		}
	}

	public class GUISkin
	{
		public GUIStyle		textArea	= new GUIStyle();
	}

	public struct Rect
	{
		public float	x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x		= x;
			this.y		= y;
			this.width	= width;
			this.height	= height;
		}
	}

	public struct Color
	{
		public static readonly Color	clear	= new Color();
	}

	public static class GUI
	{
		private static (float x, float y)?	tap;
		public static GUISkin				skin			= new GUISkin();
		public static Color					backgroundColor;

		// Drawing is printing: the rect and the text go to standard output.
		public static void TextArea(Rect position, string text, GUIStyle style)
		{
			Console.WriteLine("[GUI] TextArea {0},{1} {2}x{3} {4}: {5}", position.x, position.y, position.width, position.height, style.alignment, text);
		}

		public static bool Button(Rect position, string text)
		{
			return tap.HasValue && tap.Value.x >= position.x && tap.Value.x < position.x + position.width
				&& tap.Value.y >= position.y && tap.Value.y < position.y + position.height;
		}

		// The host's side: one GUI pass, which sends OnGUI to every component of every live GameObject,
		// with a tap at a screen point if one is given.
		public static void RunPass((float x, float y)? tapAt = null)
		{
			tap = tapAt;
			foreach (GameObject gameObject in GameObject.live.ToList())
			{
				foreach (MonoBehaviour component in gameObject.components)
				{
					GameObject.Send(component, "OnGUI");
				}
			}
			tap = null;
		}
	}
}
