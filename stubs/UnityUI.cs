// Stand-in for the Unity engine's UI and scene manager (UnityEngine.UI, UnityEngine.SceneManagement),
// headless: nothing is drawn. Not Unity's code; only what the game's scripts and the host call.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = new Color(1, 1, 1, 1);
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Image : Graphic
	{
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static string pending;
		static Scene active;

		/// <summary>Stand-in only: the host registers how each scene is built.</summary>
		public static void Register(string name, Action build) { scenes[name] = build; }

		/// <summary>Loads at the end of the frame.</summary>
		public static void LoadScene(string sceneName) { pending = sceneName; }

		public static Scene GetActiveScene() => active;

		internal static void LoadPending()
		{
			if (pending == null)
			{
				return;
			}
			Engine.UnloadAll();
			active.name = pending;
			pending = null;
			scenes[active.name]();
			Engine.Awaken(Engine.live);
		}
	}
}
