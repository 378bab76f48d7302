// Stand-in for the Unity player: starts the game server stand-in on 127.0.0.1, points the game at it,
// instantiates the scene root and runs the frames at 60 a second until stopped or --seconds have passed.
// What the screen shows is printed whenever it changes (there is no display).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
	const float kFrameTime = 1.0f / 60.0f;

	static int Main(string[] args)
	{
		double seconds = -1;
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--seconds")
			{
				seconds = double.Parse(args[i + 1], CultureInfo.InvariantCulture);
			}
		}
		string dataDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
		if (string.IsNullOrEmpty(dataDir))
		{
			dataDir = Path.Combine(Directory.GetCurrentDirectory(), ".run");
		}
		Directory.CreateDirectory(dataDir);
		int port;
		int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out port);

		GameServer.Server server = new GameServer.Server(Path.Combine(dataDir, "server-state.json"));
		server.Start(port);
		Environment.SetEnvironmentVariable("GAME_API_URL", server.BaseUrl);
		PlayerLoopHost.PlayerPrefsPath = Path.Combine(dataDir, "playerprefs.json");
		Console.WriteLine("Player: server stand-in at " + server.BaseUrl + ", data in " + dataDir);

		bool stop = false;
		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };

		GameObject scene = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Scene"));
		string shown = null;
		Stopwatch clock = Stopwatch.StartNew();
		long frames = 0;
		while (!stop && (seconds < 0 || clock.Elapsed.TotalSeconds < seconds))
		{
			PlayerLoopHost.RunFrame(kFrameTime);
			frames++;
			string screen = describeScreen(scene);
			if (screen != shown)
			{
				Console.WriteLine("Player: on screen: " + (shown = screen));
			}
			double wait = frames * kFrameTime - clock.Elapsed.TotalSeconds;
			if (wait > 0)
			{
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
		}
		PlayerPrefs.Save();
		server.Stop();
		return 0;
	}

	/// The screens shown: the UI elements under the game's UI root and the other root hierarchies, each with its
	/// shown parts when it hides some (e.g. "MainMenu2v2 [PickUsername]").
	static string describeScreen(GameObject scene)
	{
		List<string> screens = new List<string>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			bool isScreen = t.parent == null ? t.gameObject != scene && t.childCount > 0 : NewGuiManager.instance && t.parent == NewGuiManager.instance.transform;
			if (!isScreen)
			{
				continue;
			}
			List<string> shownParts = new List<string>();
			bool hidesSome = false;
			foreach (Transform child in t)
			{
				if (child.gameObject.activeSelf)
				{
					shownParts.Add(child.name);
				}
				else
				{
					hidesSome = true;
				}
			}
			screens.Add(t.name.Replace("(Clone)", "") + (hidesSome ? " [" + string.Join(", ", shownParts) + "]" : ""));
		}
		return screens.Count > 0 ? string.Join(", ", screens) : "(nothing)";
	}
}
