using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a scene with the example's host, as the program does.</summary>
public static class TestScene
{
	public static void StartGame(bool debugMode = true)
	{
		Host.Setup(debugMode);
		Engine.LoadScene(Host.GameScene);
		Host.Overrides.Clear();
	}

	/// <summary>Runs frames until the map views are built and the players are registered.</summary>
	public static void StartMatch(bool debugMode = true)
	{
		StartGame(debugMode);
		Engine.Frames(5);
	}

	/// <summary>Logs in through the menu and plays the play button's part for this map: the room is joined and the game scene loads on the next frame.</summary>
	public static void EnterArena(int mapID)
	{
		StartMenu();
		MainMenu.instance.OnPlayButtonClicked(mapID);
	}

	/// <summary>Enters an arena room of this map and runs frames until its match is set up.</summary>
	public static void StartArenaMatch(int mapID)
	{
		EnterArena(mapID);
		Engine.Frames(6);
	}

	/// <summary>Plays input lines, each at the start of its own frame, then runs more frames.</summary>
	public static void Play(int framesAfter, params string[] steps)
	{
		foreach (string step in steps)
		{
			Engine.BeforeFrame = () => Host.Run(step);
			Engine.Frame();
		}
		Engine.BeforeFrame = null;
		Engine.Frames(framesAfter);
	}

	/// <summary>Puts these cards in the local player's hand; the hand views follow on the next tick.</summary>
	public static void SetHand(params int[] cardIDs)
	{
		Local.Hand = cardIDs.Select(id => Card(id)).ToList();
		Engine.Frames(1);
	}

	/// <summary>Loads the menu scene; the backend seed can still be changed before the first frame.</summary>
	public static void LoadMenu()
	{
		Host.Setup(false);
		Engine.LoadScene(Host.MenuScene);
	}

	/// <summary>Loads the menu and runs frames until the login and the data sets are through.</summary>
	public static void StartMenu()
	{
		LoadMenu();
		Engine.Frames(10);
	}

	public static int Sent(string eventKey)
	{
		return GameSparks.Core.GameSparksBackend.Sent.Count(line => line == eventKey || line.StartsWith(eventKey + " "));
	}

	public static City City(string name) { return Host.Get<City>(name); }

	public static Player Local { get { return InputController.instance.localPlayerController.player; } }

	public static Card Card(int id) { return Mod.Instance.GetCardByID(id); }
}
