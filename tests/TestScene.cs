using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a scene with the example's host, as the program does.</summary>
public static class TestScene
{
	public static void StartGame(bool debugMode = true, Room room = null)
	{
		Host.Setup(debugMode, room);
		Engine.LoadScene(Host.GameScene);
	}

	/// <summary>Runs frames until the map views are built and the players are registered.</summary>
	public static void StartMatch(bool debugMode = true, Room room = null)
	{
		StartGame(debugMode, room);
		Engine.Frames(5);
	}

	public static City City(string name) { return Host.Get<City>(name); }

	public static Player Local { get { return InputController.instance.localPlayerController.player; } }

	public static Card Card(int id) { return Mod.Instance.GetCardByID(id); }
}
