// The host's part of the engine: registers the scenes built from the data files, starts one, runs
// frames at a fixed step, plays a user's input from a script and prints a state summary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TrueSync;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
	public const string MenuScene = "Menu";
	public const string GameScene = "Game";
	public static string DataDir = Path.Combine(AppContext.BaseDirectory, "data");

	/// <summary>The loader of the scene loaded last, to find its objects by name.</summary>
	public static SceneLoader Scene;
	public static bool DebugMode;
	/// <summary>Field values (object, component, field, value) that replace the data file's in the next scenes.</summary>
	public static readonly List<(string, string, string, object)> Overrides = new List<(string, string, string, object)>();

	/// <summary>Resets the engine and the stand-ins, and registers the scenes.</summary>
	public static void Setup(bool debugMode, string seedFile = null, string prefsFile = null)
	{
		Engine.Reset();
		ForgetSingletons();
		Facebook.Unity.FB.Reset();
		NotificationManager.Shown.Clear();
		UnityEngine.Random.InitState(1);
		TSRandom.Init(1);
		Time.FrameStep = 0.1f;
		TrueSyncManager.DeltaTime = (FP)Time.FrameStep;
		DebugMode = debugMode;
		PlayerPrefs.FilePath = prefsFile;
		GameSparks.Core.GameSparksBackend.Load(File.ReadAllText(seedFile ?? Path.Combine(DataDir, "seed.json")));
		PhotonNetwork.room = null;
		PhotonNetwork.offlineMode = false;
		Engine.RegisterScene(GameScene, () => Build("game.json"));
		Engine.RegisterScene(MenuScene, () => Build("menu.json"));
	}

	/// <summary>A new start of the program: no script keeps an object of the last run in a static field.</summary>
	private static void ForgetSingletons()
	{
		foreach (Type type in typeof(Mod).Assembly.GetTypes())
		{
			if (type.IsGenericTypeDefinition) continue;
			foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && !field.IsLiteral) field.SetValue(null, null);
			}
		}
	}

	private static void Build(string file)
	{
		Scene = new SceneLoader();
		Scene.Override("DebugController", "DebugController", "isGameScene", DebugMode && file == "game.json");
		foreach (var (objectName, component, field, value) in Overrides) Scene.Override(objectName, component, field, value);
		Scene.Load(Path.Combine(DataDir, file));
	}

	public static T Get<T>(string objectName) where T : Component { return Scene[objectName].GetComponent<T>(); }

	// ---- input, as the engine's input and event systems deliver it ----

	public static Vector3 WorldPoint(string target)
	{
		if (target.StartsWith("segment:"))
		{
			string[] parts = target.Split(':');
			int connectionID = int.Parse(parts[1]), index = int.Parse(parts[2]);
			SegmentView segment = UnityEngine.Object.FindObjectsOfType<SegmentView>()
				.Where(s => s.connectionID == connectionID).OrderBy(s => s.transform.GetSiblingIndex()).ElementAt(index);
			return segment.transform.position;
		}
		if (target.Contains(','))
		{
			float[] xz = target.Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			return new Vector3(xz[0], 0, xz[1]);
		}
		return Scene[target].transform.position;
	}

	public static void MoveMouse(string target)
	{
		Input.mousePosition = Camera.main.WorldToScreenPoint(WorldPoint(target));
	}

	/// <summary>A hand card by its position, or by its name written without spaces.</summary>
	private static IngameCardBehaviour HandCard(string card)
	{
		List<IngameCardBehaviour> hand = UnityEngine.Object.FindObjectsOfType<CardContainerView>()[0].cardViews;
		return int.TryParse(card, out int index) ? hand[index] : hand.First(c => c.assignedCard.Name.Replace(" ", "") == card);
	}

	/// <summary>Begins a drag on a hand card, moves it over the target and drops it on the map.</summary>
	public static void DragCard(string handCard, string target)
	{
		IngameCardBehaviour card = HandCard(handCard);
		card.OnBeginDrag(new PointerEventData());
		MoveMouse(target);
		UnityEngine.Object.FindObjectsOfType<CardSlotView>()[0].OnDrop(new PointerEventData());
		card.OnEndDrag(new PointerEventData());
	}

	/// <summary>Clicks a button of a card view under a container (the view by position or card name): its own ("card") or a named one.</summary>
	public static void ClickCardButton(string container, string cardName, string button)
	{
		CardUIView[] views = Scene[container].GetComponentsInChildren<CardUIView>();
		CardUIView view = int.TryParse(cardName, out int index) ? views[index] : views.First(v => v.AssignedCard.Name.Replace(" ", "") == cardName);
		Button target = button == "card" ? view.GetComponent<Button>() : (Button)typeof(CardUIView).GetField(button).GetValue(view);
		if (!target.Click()) Console.WriteLine("[input] " + button + " of " + cardName + " is not clickable");
	}

	public static void Run(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		Console.WriteLine("[input] " + string.Join(" ", words));
		switch (words[0])
		{
			case "press":
				MoveMouse(words[1]);
				Input.SetMouseButton(0, true);
				break;
			case "move":
				MoveMouse(words[1]);
				break;
			case "release":
				MoveMouse(words[1]);
				Input.SetMouseButton(0, false);
				break;
			case "drag-card":
				DragCard(words[1], words[2]);
				break;
			case "click-card":
				HandCard(words[1]).OnPointerClick(new PointerEventData());
				break;
			case "click-map":
				MoveMouse(words[1]);
				Input.SetMouseButton(0, true);
				Input.SetMouseButton(0, false);
				break;
			case "click":
				if (!Scene[words[1]].GetComponent<Button>().Click()) Console.WriteLine("[input] " + words[1] + " is not clickable");
				break;
			case "click-card-button":
				ClickCardButton(words[1], words[2], words.Length > 3 ? words[3] : "card");
				break;
			case "set":
				// The animation drives a script's field.
				Component component = Scene[words[1]].GetComponent(SceneLoader.FindType(words[2]));
				System.Reflection.FieldInfo field = component.GetType().GetField(words[3]);
				field.SetValue(component, Newtonsoft.Json.Linq.JToken.Parse(words[4]).ToObject(field.FieldType));
				break;
			case "activate":
				// The animation shows or hides an object.
				Scene[words[1]].SetActive(words.Length < 3 || bool.Parse(words[2]));
				break;
			case "tap":
				Input.SetMouseButton(0, true);
				Input.SetMouseButton(0, false);
				break;
			case "type":
				Scene[words[1]].GetComponent<Text>().text = string.Join(" ", words.Skip(2));
				break;
			case "state":
				// The animation reaches a state the scripts wait for.
				Scene[words[1]].GetComponent<Animator>().Play(string.Join(" ", words.Skip(2)));
				break;
			case "event":
				// An animation event calls a method of the animated object's scripts.
				Scene[words[1]].SendMessage(words[2]);
				break;
			case "key":
				foreach (string key in words.Skip(1)) Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), key));
				break;
			case "release-keys":
				foreach (string key in words.Skip(1)) Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), key));
				break;
			case "pause":
				Engine.Broadcast("OnApplicationPause", true);
				break;
			case "resume":
				Engine.Broadcast("OnApplicationPause", false);
				break;
			case "quit":
				Engine.Broadcast("OnApplicationQuit");
				break;
			case "leave-room":
				PhotonNetwork.LeaveRoom();
				break;
			default:
				throw new ArgumentException("Unknown input step: " + line);
		}
	}

	/// <summary>Runs frames, playing each script line ("frame command args") at the start of its frame.</summary>
	public static void Play(int frames, IEnumerable<string> script)
	{
		var steps = script.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
			.Select(l => (frame: int.Parse(l.Substring(0, l.IndexOf(' '))), command: l.Substring(l.IndexOf(' ') + 1))).ToList();
		for (int frame = 1; frame <= frames; frame++)
		{
			int current = frame;
			Engine.BeforeFrame = () =>
			{
				foreach (var step in steps.Where(s => s.frame == current)) Run(step.command);
			};
			Engine.Frame();
		}
		Engine.BeforeFrame = null;
	}

	/// <summary>Runs frames while requests are out, so their answers arrive (at most about five seconds).</summary>
	public static void Settle()
	{
		for (int i = 0; i < 500 && Engine.WaitingForNetwork; i++)
		{
			System.Threading.Thread.Sleep(10);
			Engine.Frame();
		}
	}

	public static void PrintSummary()
	{
		Console.WriteLine("=== summary at " + Time.time.ToString("F1") + " s (" + Engine.ActiveScene + ")");
		if (MainMenu.instance)
		{
			DataManager data = DataManager.Instance;
			Console.WriteLine("menu open: " + MainMenu.instance.menuPanel.activeSelf + ", player " + data.GetPlayerName() + " (" + data.GetGameSparksID() + ")");
			if (data.PlayerPrivateAccountData.Data != null) Console.WriteLine("gold: " + data.PlayerPrivateAccountData.Data.details.privateData.softCurrency);
			if (data.PlayerInventoryData.Data != null) Console.WriteLine("inventory: " + data.PlayerInventoryData.Data.cards.Length + " cards");
			Console.WriteLine("deck: [" + string.Join(", ", Mod.Instance.StoredDeck.Select(c => c.Name)) + "]");
			Console.WriteLine("scheduled events: " + data.ScheduledEvents.Count + ", notifications shown: " + NotificationManager.Shown.Count);
			return;
		}
		if (GameStateManager.instance == null || !GameStateManager.instance || GameStateManager.GetMap() == null || GameStateManager.GetMap().GetCities() == null)
		{
			return;
		}
		foreach (City city in GameStateManager.GetMap().GetCities())
		{
			Console.WriteLine("city " + city.name + " (" + city.LocationID + "): owner " + city.OwnerID + ", hp " + city.Hitpoints + "/" + city.MaxHitpoints
				+ ", units " + city.NumOfUnits + ", production " + (city.Production == null ? "none" : city.Production.Name));
		}
		foreach (Connection road in GameStateManager.GetMap().GetConnections())
		{
			if (road.CityAToBActive || road.CityBToAActive)
			{
				Console.WriteLine("road " + road.ConnectionID + " " + road.GetCityA().name + (road.CityAToBActive ? " -> " : "") + (road.CityBToAActive ? " <- " : "") + road.GetCityB().name);
			}
		}
		foreach (ActionsController controller in UnityEngine.Object.FindObjectsOfType<ActionsController>())
		{
			Player p = controller.player;
			if (p == null) continue;
			Console.WriteLine("player " + p.PlayerID + " " + p.Name + (p.AiPlayer ? " (AI)" : "") + ": action points " + p.ActionPoints
				+ ", hand [" + string.Join(", ", (p.Hand ?? new List<Card>()).Select(c => c == null ? "?" : c.Name)) + "]");
		}
		Console.WriteLine("units on the map: " + GameStateManager.GetMap().Units.Count);
		Console.WriteLine("time left: " + GameStateManager.instance.timeLeft + " s, game over: " + GameStateManager.instance.gameOver
			+ ", winner: " + GameStateManager.instance.winnerID);
	}
}
