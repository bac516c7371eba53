// Starts a scene the way the engine would and runs it:
//   dotnet run --project example -- game|menu [--debug] [--frames N]
//       [--input SCRIPT] [--prefs FILE] [--seed FILE] [--app-link LINK]
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string scene = args.Length > 0 ? args[0] : "game";
		bool debug = false;
		int frames = 600;
		string input = null, prefs = null, seed = null, appLink = null;
		for (int i = 1; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--debug": debug = true; break;
				case "--frames": frames = int.Parse(args[++i]); break;
				case "--input": input = args[++i]; break;
				case "--prefs": prefs = args[++i]; break;
				case "--seed": seed = args[++i]; break;
				case "--app-link": appLink = args[++i]; break;
				default:
					Console.Error.WriteLine("unknown option " + args[i]);
					return 2;
			}
		}
		Host.Setup(debug, seed, prefs);
		// The deferred deep link Facebook hands the app at its first start.
		Facebook.Unity.FB.DeferredAppLink = appLink;
		Engine.LoadScene(scene == "menu" ? Host.MenuScene : Host.GameScene);
		Host.Play(frames, input == null ? new List<string>() : File.ReadAllLines(input));
		Host.Settle();
		PlayerPrefs.Save();
		Host.PrintSummary();
		return 0;
	}
}
