// This program does the engine's part: it builds what the engine's scene would hold (the object
// carrying Game, GameDataBehaviour, CyleroBehaviour and two audio sources, the main camera, the
// "SfxSeed" object) and runs the frame loop. Commands come from standard input, one a line (end
// of input = quit); coordinates are screen pixels, top-left origin, as `screen` prints them:
//   screen                  what the last frame drew: kind x y w h text-or-texture-path
//   click TEXT              the first button/toggle/grid cell showing TEXT fires in the next frame
//   tap X Y                 mouse down and up at X Y
//   drag X1 Y1 X2 Y2        mouse down at X1 Y1, moved to X2 Y2, up
//   type N TEXT             the Nth text field drawn returns TEXT from now on
//   frames N                run N frames
//   quit
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
	// Frames run after each command so the game can react.
	const int ReactFrames = 30;

	// Longest wait for pending web requests after a command, in seconds.
	const double WebWait = 10;

	static MonoBehaviour[] behaviours;

	/// <summary>Builds the scene objects and runs Start; returns the Game component.</summary>
	public static Game BuildScene()
	{
		GameObject go = new GameObject("Game");
		Game game = go.AddComponent<Game>();
		go.AddComponent<GameDataBehaviour>();
		go.AddComponent<CyleroBehaviour>();
		go.AddComponent<AudioSource>();		// music (Game.bgmSource)
		go.AddComponent<AudioSource>();		// effects (Game.sfxSource)
		Camera.mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
		new GameObject("SfxSeed").AddComponent<AudioSource>();
		behaviours = go.GetComponents<MonoBehaviour>();
		Call("Start");
		return game;
	}

	/// <summary>One frame: FixedUpdate, Update, coroutines, then the GUI pass.</summary>
	public static void Frame()
	{
		Time.Step(1 / 30f);
		Call("FixedUpdate");
		Call("Update");
		MonoBehaviour.StepCoroutines();
		GUI.BeginFrame();
		Call("OnGUI");
		GUI.EndFrame();
	}

	/// <summary>Runs n frames, then more while web requests are pending (up to WebWait seconds).</summary>
	public static void Run(int n)
	{
		DateTime end = DateTime.Now.AddSeconds(WebWait);
		Frames(n);
		while (WWW.Pending > 0 && DateTime.Now < end)
		{
			Thread.Sleep(10);
			Frame();
			if (WWW.Pending == 0)
			{
				// The answer may lead to another request.
				Frames(n);
			}
		}
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Frame();
		}
	}

	// The engine calls its magic methods by name, private ones too, and logs what they throw.
	static void Call(string method)
	{
		foreach (MonoBehaviour b in behaviours)
		{
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m == null)
			{
				continue;
			}
			try
			{
				m.Invoke(b, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}
	}

	static void Mouse(float x, float y, bool down, int frames)
	{
		Input.SetMouse(x, y, down);
		Frames(frames);
	}

	static float ParseFloat(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	/// <summary>Runs one command line; false on quit.</summary>
	public static bool Command(string line)
	{
		string[] w = line.Trim().Split(new char[] { ' ' }, 2);
		string rest = w.Length > 1 ? w[1] : "";
		string[] a = rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (w[0])
			{
				case "":
					return true;
				case "quit":
					return false;
				case "screen":
					Console.Write(GUI.Dump());
					return true;
				case "click":
					if (!GUI.Click(rest))
					{
						Console.WriteLine("no button shows \"" + rest.Trim() + "\"");
						return true;
					}
					break;
				case "tap":
					Mouse(ParseFloat(a[0]), ParseFloat(a[1]), false, 1);
					Mouse(ParseFloat(a[0]), ParseFloat(a[1]), true, 2);
					Mouse(ParseFloat(a[0]), ParseFloat(a[1]), false, 1);
					break;
				case "drag":
					Mouse(ParseFloat(a[0]), ParseFloat(a[1]), false, 1);
					Mouse(ParseFloat(a[0]), ParseFloat(a[1]), true, 1);
					for (int i = 1; i <= 10; i++)
					{
						Mouse(ParseFloat(a[0]) + (ParseFloat(a[2]) - ParseFloat(a[0])) * i / 10, ParseFloat(a[1]) + (ParseFloat(a[3]) - ParseFloat(a[1])) * i / 10, true, 1);
					}
					Mouse(ParseFloat(a[2]), ParseFloat(a[3]), false, 1);
					break;
				case "type":
					string[] t = rest.Split(new char[] { ' ' }, 2);
					if (!GUI.Type(int.Parse(t[0]), t.Length > 1 ? t[1] : ""))
					{
						Console.WriteLine("no text field " + t[0]);
						return true;
					}
					break;
				case "frames":
					Run(int.Parse(a[0]));
					return true;
				default:
					Console.WriteLine("commands: screen | click TEXT | tap X Y | drag X1 Y1 X2 Y2 | type N TEXT | frames N | quit");
					return true;
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
		{
			Console.WriteLine("bad arguments: " + line);
			return true;
		}
		Run(ReactFrames);
		return true;
	}

	public static void Main()
	{
		BuildScene();
		Run(ReactFrames);
		string line;
		while ((line = Console.ReadLine()) != null && Command(line))
		{
		}
	}
}
