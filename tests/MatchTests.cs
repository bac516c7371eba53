/*
 * Drives whole matches in the game scene frame by frame. It covers map loading, units walking and
 * capturing, and roads opened and cut by dragged input. It also covers hand cards applied to
 * cities, roads and the map, the AI's moves and scoring, and the end of a match. TestScene.Play
 * runs each input step at the start of its own frame, so the frame counts after each step decide
 * what has happened by the time the asserts run. Some tests add component overrides, such as
 * stopAI, before the scene starts, because the overrides are cleared once it has loaded.
 */
using System.Linq;
using GameSparks.Core;
using TrueSync;
using UnityEngine;
using Xunit;

public class MatchTests
{
	/// <summary>
	/// Read afresh on each use, so it follows whichever scene the current test has loaded.
	/// </summary>
	private static GameMap Map { get { return GameStateManager.GetMap(); } }

	[Fact]
	public void DebugModeLoadsTheDebugMapAndBuildsItsViews()
	{
		TestScene.StartMatch();

		Assert.Same(Host.Get<CampaignModel>("DebugMaps").Maps[0], GameStateManager.instance.gameState.MapConfig);
		Assert.Equal(6, Object.FindObjectsOfType<ConnectionView>().Length);
		Assert.Equal(5, Object.FindObjectsOfType<CityView>().Length);
		Assert.False(Host.Scene["LoadingScreen.doors"].activeSelf);
		Assert.Equal(4, TestScene.Local.Hand.Count);
	}

	[Fact]
	public void ThePlayButtonEntersAnArenaRoomOfItsMapAndLoadsTheGameScene()
	{
		TestScene.StartMenu();
		// A stored deck under the key for user-42 is set before the click; the hand checked at the
		// end must hold exactly its cards 1 and 2.
		PlayerPrefs.SetString("deckuser-42", "{\"deck\":[1,2]}");

		// The scene switch, the room's map type and the start marks are checked before any further
		// frame runs; the map itself is only in place after five more frames.
		TestScene.Play(0, "click PlayButton");

		Assert.Equal(Host.GameScene, Engine.ActiveScene);
		Assert.Equal((int)MatchTypeEnum.Arena, PhotonNetwork.room.CustomProperties["mapType"]);
		Assert.Equal(Time.realtimeSinceStartup, SessionData.WaitForOpponentStart);
		Assert.Equal(Time.realtimeSinceStartup, SessionData.SceneLoadStart);
		Engine.Frames(5);
		Assert.Same(Host.Get<MapView>("Map2"), GameStateManager.instance.gameState.MapConfig.mapObject);
		Assert.Equal(Host.Scene["Map2"].GetComponentsInChildren<City>().Length, Map.GetCities().Count);
		Assert.Equal(new[] { 1, 2 }, TestScene.Local.Hand.Select(c => c.CardTypeID).OrderBy(id => id));
	}

	[Fact]
	public void AnUnknownArenaMapIDGivesMapZero()
	{
		// There is no arena map 7, so the match falls back to map zero, Map1.
		TestScene.StartArenaMatch(7);

		Assert.Same(Host.Get<MapView>("Map1"), GameStateManager.instance.gameState.MapConfig.mapObject);
		Assert.True(Host.Scene["Map1"].activeSelf);
	}

	[Fact]
	public void ProducedUnitsWalkFightAndCaptureCities()
	{
		// With the AI stopped, only the local player's road acts, so Riverside's capture comes
		// from units sent out of Northport.
		Host.Overrides.Add(("Mod", "Mod", "stopAI", true));
		TestScene.StartMatch();
		City riverside = Map.GetCityByID(2);
		Engine.Frames(20);
		// The twenty frames before this let Northport produce units before its road to Riverside
		// is opened.
		Map.GetCityByID(1).GetConnectionToCity(2).Activate(1, 1, 2);

		// Three hundred frames give the units time to walk, fight and take the city.
		Engine.Frames(300);

		Assert.Equal(1, riverside.OwnerID);
		Assert.True(GameStateManager.instance.stats.cityCaptures >= 1);
		Assert.Contains("Conquer", Host.Get<IngameTopBarPanel>("IngameTopBarPanel").playerStarAnimator.triggers);
		Assert.True(Map.Units.Count > 0);
	}

	[Fact]
	public void DeadUnitsLeaveAPooledDeathEffectAndReturnTheirView()
	{
		TestScene.StartMatch();
		Engine.Frames(20);
		Unit unit = Map.Units.First();
		GameObject view = unit.UnitView.gameObject;
		// Ten times the unit's full hit points makes sure one hit kills it.
		unit.ApplyDamage(unit.HitPoints * 10, 1);

		// Two frames are enough for the unit to leave the map and for its view to be switched off
		// and returned to the pool.
		Engine.Frames(2);

		Assert.DoesNotContain(unit, Map.Units);
		Assert.False(view.activeSelf);
		Assert.True(GameStateManager.instance.poolSize >= 1);
		// Exactly one death effect exists, taken from the pool under the key checked next.
		GameObject effect = Object.FindObjectsOfType<ParticleSystemAutoDestroy>().Single().gameObject;
		Assert.Equal("ps_dead_effect_1", effect.GetComponent<ParticleSystemAutoDestroy>().poolKey);
		// Ten frames later the effect has finished and is switched off rather than destroyed.
		Engine.Frames(10);
		Assert.False(effect.activeSelf);
	}

	/// <summary>Once Northport has units, the human drags a road from it to Riverside.</summary>
	private static Connection DragRoadFromNorthportToRiverside()
	{
		TestScene.StartMatch();
		Connection road = Map.GetCityByID(1).GetConnectionToCity(2);
		Engine.Frames(20);
		TestScene.Play(1, "press Northport", "move Riverside", "release Riverside");
		return road;
	}

	[Fact]
	public void DraggingFromAnOwnCityToALinkedOneOpensTheRoadAndUnitsFlow()
	{
		Connection road = DragRoadFromNorthportToRiverside();

		Assert.True(road.IsActive(1));
		// Polls for up to 60 frames and stops as soon as a unit owned by player 1 stands on any
		// node of the road.
		bool flowed = false;
		for (int i = 0; i < 60 && !flowed; i++)
		{
			Engine.Frame();
			flowed = road.ConnectionNodes.Any(n => n.WalkingUnits.Any(u => u.OwnerID == 1));
		}
		Assert.True(flowed);
	}

	[Fact]
	public void CuttingARoadStopsItsFlow()
	{
		Connection road = DragRoadFromNorthportToRiverside();
		Assert.True(road.IsActive(1));

		// Pressing and releasing segment 1 of road 100 cuts the road.
		TestScene.Play(2, "press segment:100:1", "release segment:100:1");

		Assert.False(road.IsActive(1));
	}

	[Fact]
	public void ARoadCardSentForARoadAppliesAndLaterCommandsStillRun()
	{
		TestScene.StartMatch();
		Connection road = Map.GetConnectionByID(100);
		int width = road.Segments[0].MaxMoveStackSize;
		TestScene.Local.ActionPoints = 10;
		TestScene.SetHand(4, 1, 2, 3);

		// The card is sent straight through the controller for road 100 rather than dragged. The
		// Barracks drag two frames later must still apply, which shows later commands kept
		// running.
		InputController.instance.localPlayerController.ApplyCardToConnection(4, 100);
		Engine.Frames(2);
		TestScene.Play(2, "drag-card Barracks Northport");

		// The road card widens the first segment by two, and Barracks lifts Northport's maximum
		// hit points to 150.
		Assert.Equal(width + 2, road.Segments[0].MaxMoveStackSize);
		Assert.Equal(150, Map.GetCityByID(1).MaxHitpoints.AsInt());
	}

	[Fact]
	public void HandCardsDroppedOnCitiesAndTheMapApplyAndAreReplaced()
	{
		TestScene.StartMatch();
		City own = Map.GetCityByID(1), enemy = Map.GetCityByID(5), lowmarsh = Map.GetCityByID(4);
		Player local = TestScene.Local;

		local.ActionPoints = 10;
		// SetHand runs a frame, so the hand views match the new cards before the drag.
		TestScene.SetHand(3, 4, 2, 9);
		TestScene.Play(2, "drag-card Barracks Northport");
		Assert.Equal(150, own.MaxHitpoints.AsInt());
		// Barracks spends four of the ten action points.
		Assert.Equal(6, local.ActionPoints.AsInt());
		Assert.DoesNotContain(local.Hand, c => c.CardTypeID == 3);
		// The played card is gone yet the hand is back at four, so a replacement was drawn.
		Assert.Equal(4, local.Hand.Count);

		local.ActionPoints = 10;
		int width = own.GetConnectionToCity(2).Segments[0].MaxMoveStackSize;
		TestScene.SetHand(4, 2, 9, 5);
		TestScene.Play(2, "drag-card Highway Northport");
		Assert.Equal(width + 2, own.GetConnectionToCity(2).Segments[0].MaxMoveStackSize);

		// A player-1 unit is built by hand, so Rush, dropped on a map point rather than a city,
		// has a known target.
		Unit unit = new Unit(Mod.Instance.GetUnitClass(1), 1, new TSVector(0, 0, 0), 1);
		local.ActionPoints = 10;
		TestScene.SetHand(9, 2, 5, 6);
		TestScene.Play(2, "drag-card Rush 0.2,0.1");
		// Rush doubles the speed factor, colours the unit yellow and costs two points.
		Assert.Equal(2, unit.GetSpeedEffectsFactor().AsInt());
		Assert.Equal(Color.yellow, unit.UnitView.unitRenderer.color);
		Assert.Equal(8, local.ActionPoints.AsInt());

		local.ActionPoints = 10;
		TestScene.SetHand(6, 2, 5, 8);
		// Nuke on an own city and Tanks on an enemy city are both refused, so no action points are
		// spent.
		TestScene.Play(2, "drag-card Nuke Northport", "drag-card Tanks Southwick");
		Assert.Equal(10, local.ActionPoints.AsInt());
		TestScene.Play(2, "drag-card Nuke Southwick");
		// Nuke on the enemy city leaves it at zero hit points and shakes the main camera.
		Assert.Equal(0, enemy.Hitpoints.AsInt());
		Assert.NotEqual(0, Host.Get<CameraShaker>("Main Camera").shakeAmount);

		// With only four points, the Missile card is not played: the points and the hand stay as
		// they were.
		local.ActionPoints = 4;
		TestScene.SetHand(8, 2, 5, 1);
		TestScene.Play(2, "drag-card Missile Lowmarsh");
		Assert.Equal(4, local.ActionPoints.AsInt());
		Assert.Contains(local.Hand, c => c.CardTypeID == 8);
		TestScene.Play(2, "drag-card Tanks Lowmarsh");
		Assert.Null(lowmarsh.Production);
		int queued = own.productionQueue.Count;
		// Clicking a card and then a city is the other way to play: it adds one unit to
		// Northport's queue and clears the selection.
		TestScene.Play(2, "click-card Riflemen", "click-map Northport");
		Assert.Equal(queued + 1, own.productionQueue.Count);
		Assert.Null(IngameCardBehaviour.selectedItem);

		// The rush lasts its 20 seconds of game time.
		Engine.Frames(200);
		Assert.Equal(1, unit.GetSpeedEffectsFactor().AsInt());
	}

	[Fact]
	public void CancelProductionAndBioBombHitTheEnemyCity()
	{
		TestScene.StartMatch();
		City enemy = Map.GetCityByID(5);
		TestScene.Local.ActionPoints = 10;
		TestScene.SetHand(5, 7, 1, 2);

		// Sabotage clears Southwick's production; BioBomb then must damage a player-2 unit
		// standing on Southwick's center node.
		TestScene.Play(2, "drag-card Sabotage Southwick");
		Assert.Null(enemy.Production);

		Unit near = new Unit(Mod.Instance.GetUnitClass(1), 2, enemy.CenterNode.Position, 1);
		TestScene.Local.ActionPoints = 10;
		TestScene.Play(2, "drag-card BioBomb Southwick");
		Assert.True(near.CurrentHitPoints < near.HitPoints);
	}

	/// <summary>Plays a debug match with the engine's own random seeded as given and returns the cards and roads it logged.</summary>
	private static string PlayAIMatch(int engineSeed)
	{
		TestScene.StartGame();
		// Seeds Unity's own random, so two runs with different seeds differ only if the AI draws
		// from it.
		UnityEngine.Random.InitState(engineSeed);
		var log = new System.IO.StringWriter();
		// Console output is captured for 305 frames; standard output is then restored with
		// AutoFlush so later writes still appear.
		System.Console.SetOut(log);
		Engine.Frames(305);
		System.Console.SetOut(new System.IO.StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
		// Keeps only the lines about established roads and cards applied to cities, in order, so
		// two runs compare line by line.
		return string.Join("\n", log.ToString().Split('\n').Where(l => l.Contains("Connection established") || l.Contains("applied to city")));
	}

	[Fact]
	public void TheAIRegistersItsNameOpensRoadsAndPlaysProductionCards()
	{
		string moves = PlayAIMatch(1);
		Player ai = InputController.instance.opponentPlayerController.player;

		Assert.True(ai.AiPlayer);
		Assert.Equal("General Bot", ai.Name);
		Assert.Equal("General Bot", Host.Get<IngameTopBarPanel>("IngameTopBarPanel").player2Name.text);
		// At least one road out of a player-2 city is open in the direction leaving that city.
		Assert.Contains(Map.GetConnections(), c => (c.GetCityA().OwnerID == 2 && c.CityAToBActive) || (c.GetCityB().OwnerID == 2 && c.CityBToAActive));
		Assert.Contains("applied to city Southwick", moves);
		// The AI draws and decides with the synced random alone, as every peer must.
		Assert.Equal(moves, PlayAIMatch(2));
	}

	[Fact]
	public void TheAIScoresAnEnemyUnitOnceAtTheDistanceOfTheFirstCityThatReachesIt()
	{
		Host.Overrides.Add(("Mod", "Mod", "stopAI", true));
		TestScene.StartMatch();
		ActionsController ai = InputController.instance.opponentPlayerController;
		ai.player.ActionPoints = 10;
		City northport = Map.GetCityByID(1), riverside = Map.GetCityByID(2), southwick = Map.GetCityByID(5);
		southwick.Production = null;
		// The player-1 unit is made at Northport's center, but it is only put into a stack inside
		// the score function.
		Unit enemy = new Unit(Mod.Instance.GetUnitClass(1), 1, northport.CenterNode.Position, 1);
		// Values a Tanks production action for the city with the enemy unit in the given stack, or
		// in none. It then takes the unit out again, so every call starts from the same state.
		System.Func<City, UnitStack, float> score = (city, stack) =>
		{
			var tanks = new AiProductionAction(city, (Production)TestScene.Card(2));
			if (stack != null) Assert.True(stack.AddUnit(enemy));
			tanks.UpdateActionValue(ai);
			// Stack?. covers the call with no stack, where the unit was never added.
			enemy.Stack?.RemoveUnit(enemy);
			return tanks.ActionValue.AsFloat();
		};

		// Northport lies two roads from Southwick, behind Riverside and behind Hilltop: it weighs half of Riverside.
		float none = score(southwick, null);
		// Subtracting the empty score leaves the unit's own share; the last argument compares to
		// three decimal places.
		Assert.Equal(score(southwick, riverside.Stack) - none, 2 * (score(southwick, northport.Stack) - none), 3);

		// From Riverside, Northport's second road counts at Northport's weight, though its first was counted already.
		riverside.ChangeOwner(2);
		none = score(riverside, null);
		// A unit on segment 1 of road 101 must add exactly what it adds at Northport itself.
		Assert.Equal(score(riverside, northport.Stack) - none, score(riverside, Map.GetConnectionByID(101).Segments[1]) - none, 3);
	}

	[Fact]
	public void EliminationEndsTheMatchAndOpensTheResultPanel()
	{
		TestScene.StartMatch();
		// Giving Southwick to player 1 leaves player 2 eliminated within three frames.
		Map.GetCityByID(5).ChangeOwner(1);

		Engine.Frames(3);

		Assert.True(GameStateManager.instance.gameOver);
		Assert.Equal(1, GameStateManager.instance.winnerID);
		Assert.True(Host.Scene["ResultPanel.panel"].activeSelf);
		Assert.Equal("ZWYCIĘSTWO", Host.Get<ResultPanel>("ResultPanel").resultText.text);
	}

	[Fact]
	public void TimeOutInARoomGivesTheMajorityHolderTheWinAndSubmitsTheScore()
	{
		TestScene.StartArenaMatch(0);
		// Player 2 also takes Riverside and Hilltop, so it holds the majority when the clock, set
		// to 0.05, runs out.
		Map.GetCityByID(2).ChangeOwner(2);
		Map.GetCityByID(3).ChangeOwner(2);
		GameStateManager.instance.timeLeft = (FP)0.05;

		Engine.Frames(3);

		Assert.True(GameStateManager.instance.gameOver);
		Assert.Equal(2, GameStateManager.instance.winnerID);
		Assert.Equal("PORAŻKA", Host.Get<ResultPanel>("ResultPanel").resultText.text);
		// In a room, the result goes to the backend both as a match stat and as a score.
		Assert.Contains(GameSparksBackend.Sent, line => line.StartsWith("submit_match_stat"));
		Assert.Contains(GameSparksBackend.Sent, line => line.StartsWith("register_score"));
	}

	[Fact]
	public void LeavingTheRoomOrResumingTheAppLoadsTheMenu()
	{
		TestScene.StartArenaMatch(0);
		// Leave does nothing while the match runs; once gameOver is set and a frame passes, the
		// same click loads the menu.
		TestScene.Play(2, "click LeaveButton");
		Assert.Equal(Host.GameScene, Engine.ActiveScene);
		GameStateManager.instance.gameOver = true;
		Engine.Frames(1);

		TestScene.Play(2, "click LeaveButton");

		Assert.Equal(Host.MenuScene, Engine.ActiveScene);

		TestScene.StartMatch();
		// Pausing and resuming the app also returns to the menu.
		TestScene.Play(1, "pause", "resume");
		Assert.Equal(Host.MenuScene, Engine.ActiveScene);
	}
}
