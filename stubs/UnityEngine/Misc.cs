// Part of the engine stand-in (UnityEngine): log, clock (the host calls Time.Step once a frame),
// screen, platform, random numbers, player preferences kept in a file, Resources read from the
// Resources folder of the game, and the enums the game's code names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum TextClipping { Overflow, Clip }

	public enum TextureWrapMode { Repeat, Clamp }

	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		/// <summary>Called by the host once a frame with the real seconds passed.</summary>
		public static void Step(float dt)
		{
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}

	// Size from SCREEN_WIDTH / SCREEN_HEIGHT; default 960x640, the landscape retina phone the GUI
	// was laid out for (320 GUI units high, drawn 2X).
	public static class Screen
	{
		public static int width { get { return FromEnv("SCREEN_WIDTH", 960); } }
		public static int height { get { return FromEnv("SCREEN_HEIGHT", 640); } }

		static int FromEnv(string name, int fallback)
		{
			int v;
			return int.TryParse(Environment.GetEnvironmentVariable(name), out v) && v > 0 ? v : fallback;
		}
	}

	public static class Application
	{
		/// <summary>PERSISTENT_DATA_PATH, else the current directory.</summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				return string.IsNullOrEmpty(p) ? Directory.GetCurrentDirectory() : p;
			}
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
	}

	public static class Random
	{
		static readonly System.Random rng = new System.Random();

		/// <summary>min inclusive, max exclusive (min when max &lt;= min).</summary>
		public static int Range(int min, int max)
		{
			return max <= min ? min : rng.Next(min, max);
		}

		/// <summary>0 to 1 inclusive.</summary>
		public static float value { get { return (float)(rng.Next(0, 0x1000000 + 1) / (double)0x1000000); } }
	}

	// Kept in the file PLAYERPREFS_FILE (default playerprefs.txt in the current directory), one
	// "key<TAB>value" a line with \\, \t, \n, \r escaped; written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string FilePath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
				return string.IsNullOrEmpty(p) ? Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.txt") : p;
			}
		}

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0)
								values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
						}
				}
				return values;
			}
		}

		public static string GetString(string key) { return GetString(key, string.Empty); }

		public static string GetString(string key, string defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? string.Empty;
			Save();
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in Values)
				sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}

	// Text assets are the files Resources/<path>.txt|.xml|.json|.bytes of the game's folder (found
	// from UNITY_RESOURCES, else the nearest directory above the program or the current directory
	// holding both "Resources" and "src"). Art, fonts, sounds and materials are blank placeholders
	// of the type asked for, named after the path (a texture is a blank 64x64).
	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".xml", ".json", ".bytes" };
		static string root;

		static string Root
		{
			get
			{
				if (root == null)
				{
					root = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
					if (string.IsNullOrEmpty(root))
						root = FindRoot(AppContext.BaseDirectory) ?? FindRoot(Directory.GetCurrentDirectory()) ?? "Resources";
				}
				return root;
			}
		}

		static string FindRoot(string start)
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && Directory.Exists(Path.Combine(d.FullName, "src")))
					return Path.Combine(d.FullName, "Resources");
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (type == null || type == typeof(TextAsset) || type == typeof(Object))
			{
				foreach (string ext in textExtensions)
				{
					string file = Path.Combine(Root, path + ext);
					if (File.Exists(file))
					{
						TextAsset asset = new TextAsset();
						asset.name = path;
						asset.text = File.ReadAllText(file, Encoding.UTF8);
						return asset;
					}
				}
				if (type == typeof(TextAsset))
					return null;
			}
			Object placeholder;
			if (type == null || type == typeof(Object) || typeof(Texture).IsAssignableFrom(type))
			{
				placeholder = new Texture2D(64, 64);
			}
			else
				placeholder = (Object)Activator.CreateInstance(type);
			placeholder.name = path;
			return placeholder;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
