using System.Collections.Generic;
using UnityEngine;
using Melmera.Tracking;

/// <summary>
/// Runs the tutorial. Its steps are the tutorial maps' configs and the menu steps; each step's
/// actions run in turn: wait for the prerequisites, tell the text before, point at what to do, wait
/// for that very command or click, tell the text after. A finished step gives its rewards, saves and
/// tracks the status and hands on to the next step; the last one ends the tutorial.
/// </summary>
public class TutorialController : MonoBehaviour
{
	private enum ActionState { NONE, WAITING_FOR_PREREQUISITES, TEXT_BEFORE, WAITING_FOR_ACTION, TEXT_AFTER }

	private static TutorialController instance;

	[SerializeField]
	private List<TutorialStep> menuSteps;

	// The tutorial room's map for a game step the menu doesn't hold: the game steps are in the game
	// scene's map configs.
	[SerializeField]
	private int tutorialMapID;

	private Dictionary<int, TutorialStep> gameSteps = new Dictionary<int, TutorialStep>();
	private bool tutorialEnabled = false;
	private bool statusLoaded = false;
	private int currentStepID = 0;
	private int actionIndex = 0;
	private int textPage = 0;
	private ActionState state = ActionState.NONE;
	private TutorialUIElement currentUIElement;

	public static TutorialController Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public bool TutorialEnabled
	{
		get { return tutorialEnabled; }
	}

	public int UnlockedCards { get; set; }

	public TutorialStep CurrentStep
	{
		get { return FindStep(currentStepID); }
	}

	public int NumSteps
	{
		get { return menuSteps.Count + gameSteps.Count; }
	}

	public List<TutorialStep> GetMenuSteps()
	{
		return menuSteps;
	}

	private TutorialStep FindStep(int stepID)
	{
		if (!gameSteps.ContainsKey(stepID) && GameStateManager.instance != null)
		{
			CollectGameSteps();
		}
		if (gameSteps.ContainsKey(stepID))
		{
			return gameSteps[stepID];
		}
		return menuSteps.Find(s => s.stepID == stepID);
	}

	private void CollectGameSteps()
	{
		foreach (MapConfig config in GameStateManager.instance.tutorialMaps.Maps)
		{
			if (config.IsTutorialMap)
			{
				gameSteps[config.TutorialConfig.stepID] = config.TutorialConfig;
			}
		}
	}

	/// <summary>
	/// The saved status: DebugController's step when its tutorial switch is on, else the backend's
	/// status, else the prefs the last status update wrote. Returns whether the tutorial is finished.
	/// </summary>
	private bool LoadStatus()
	{
		if (DebugController.Instance != null && DebugController.Instance.TutorialEnabled)
		{
			currentStepID = DebugController.Instance.TutorialStep;
			return false;
		}
		if (DataManager.Instance != null && DataManager.Instance.TutorialStatusData.Data != null)
		{
			TutorialStatus status = DataManager.Instance.TutorialStatusData.Data.tutorialStatus;
			currentStepID = status.nextStep;
			return status.hasFinished == 1;
		}
		currentStepID = PlayerPrefs.GetInt("tutorialNextStep", 0);
		return PlayerPrefs.GetInt("tutorialFinished", 0) == 1;
	}

	/// <summary>
	/// Called when a tutorial map is chosen, after LoadMap has already asked TutorialEnabled, so it
	/// starts the map's step itself.
	/// </summary>
	public void EnableTutorial()
	{
		if (tutorialEnabled)
		{
			return;
		}
		tutorialEnabled = true;
		OnMapLoad();
	}

	/// <summary>
	/// The step to play is the saved one when it is a game step on the loaded tutorial map (menu
	/// steps have negative map IDs), else the map config's own step.
	/// </summary>
	public void OnMapLoad()
	{
		CollectGameSteps();
		MapConfig mapConfig = GameStateManager.instance.gameState.MapConfig;
		TutorialStep saved = FindStep(currentStepID);
		if (saved == null || saved.mapID != mapConfig.MapID)
		{
			currentStepID = mapConfig.TutorialConfig.stepID;
		}
		StartStep();
	}

	void Update()
	{
		// In the menu, a tutorial that stopped at a menu step goes on once the menu is open; one that
		// stopped at a game step enters the tutorial room.
		if (!tutorialEnabled && !statusLoaded && MainMenu.instance != null && MainMenu.instance.menuPanel.activeSelf
			&& TutorialUIElementsList.Instance != null)
		{
			statusLoaded = true;
			bool finished = LoadStatus();
			TutorialStep step = CurrentStep;
			if (!finished && step != null && step.StepType == TutorialStep.StepTypes.MENU)
			{
				tutorialEnabled = true;
				StartStep();
			}
			else if (!finished)
			{
				MainMenu.instance.EnterRoom(MatchTypeEnum.Tutorial, step == null ? tutorialMapID : step.mapID);
			}
		}

		if (tutorialEnabled && state == ActionState.WAITING_FOR_PREREQUISITES && PrerequisitesHold(Action))
		{
			ShowAction();
		}
	}

	private TutorialAction Action
	{
		get { return CurrentStep.TutorialActions[actionIndex]; }
	}

	private void StartStep()
	{
		actionIndex = 0;
		StartAction();
	}

	private void StartAction()
	{
		state = ActionState.WAITING_FOR_PREREQUISITES;
		if (PrerequisitesHold(Action))
		{
			ShowAction();
		}
	}

	private bool PrerequisitesHold(TutorialAction action)
	{
		foreach (TutorialPrerequisite prerequisite in action.prerequisites)
		{
			if (!Holds(prerequisite))
			{
				return false;
			}
		}
		return true;
	}

	private bool Holds(TutorialPrerequisite p)
	{
		City city = p.cityID >= 0 && GameStateManager.GetMap() != null ? GameStateManager.GetMap().GetCityByID(p.cityID) : null;
		switch (p.type)
		{
			case TutorialPrerequisite.Type.OWNS_CITY:
				return city.OwnerID == p.playerID;
			case TutorialPrerequisite.Type.CONNECTION_ACTIVE:
				if (p.enforced && !city.HasActiveConnectionToCity(p.otherCityID))
				{
					city.GetConnectionToCity(p.otherCityID).Activate(city.OwnerID, city.LocationID, p.otherCityID);
				}
				return city.HasActiveConnectionToCity(p.otherCityID);
			case TutorialPrerequisite.Type.CONNECTION_INACTIVE:
				return !city.HasActiveConnectionToCity(p.otherCityID);
			case TutorialPrerequisite.Type.HAS_NO_UNITS:
				return city.NumOfUnits == 0;
			case TutorialPrerequisite.Type.HAS_UNITS:
				return city.NumOfUnits >= p.numUnits;
			case TutorialPrerequisite.Type.REACHED_CITY_CAPACITY:
				return city.IsFull();
			case TutorialPrerequisite.Type.TIME_LEFT:
				return GameStateManager.instance.timeLeft <= p.timeLeft;
			case TutorialPrerequisite.Type.HAS_SOFT_CURRENCY:
				return DataManager.Instance.PlayerPrivateAccountData.Data.details.privateData.softCurrency >= p.softCurrency;
			case TutorialPrerequisite.Type.HAS_CARD:
				return DataManager.Instance.PlayerInventoryData.Data.GetInventoryAmount(p.cardTypeID) >= p.cardAmount;
		}
		return true;
	}

	private void ShowAction()
	{
		textPage = 0;
		if (Action.textBefore != null && Action.textBefore.Length > 0)
		{
			state = ActionState.TEXT_BEFORE;
			ShowText(Action.textBefore[0]);
		}
		else if (Action.instructionOnly)
		{
			CompleteAction();
		}
		else
		{
			PointAtTarget();
		}
	}

	private void ShowText(string text)
	{
		Debug.Log("Tutor: " + text);
		PauseGame(true);
		TutorialAnimationController.instance.PlayTextAnimation(text);
	}

	private void PauseGame(bool paused)
	{
		if (CurrentStep.StepType == TutorialStep.StepTypes.GAME && GameStateManager.instance != null)
		{
			GameStateManager.instance.IsPaused = paused;
		}
	}

	/// <summary>
	/// Shows the player what to do: the card and the city, the two cities of a road, the road to
	/// cut, or the one menu button left unlocked.
	/// </summary>
	private void PointAtTarget()
	{
		state = ActionState.WAITING_FOR_ACTION;
		PauseGame(false);
		TutorialAnimationController.instance.PlayHideTutorAnim();
		TutorialAction action = Action;
		if (CurrentStep.StepType == TutorialStep.StepTypes.MENU)
		{
			currentUIElement = TutorialUIElementsList.Instance.GetTutorialUIElement(CurrentStep.stepID, action.actionID);
			TutorialUIElementsList.Instance.DeactivateUIElements();
			currentUIElement.Activate();
			TutorialAnimationController.instance.PlayMenuButtonAnimation(currentUIElement);
			return;
		}
		switch (action.playerCommandID)
		{
			case PlayerCommandFactory.PLAYER_COMMAND_IDS.APPLY_CARD_ON_PROVINCE:
				if (action.unitClassID >= 0)
				{
					TutorialAnimationController.instance.PlayUnitCardAnimation(action.unitClassID, action.cityID);
				}
				else
				{
					TutorialAnimationController.instance.PlayCardAnimation(action.cardTypeID, action.cityID);
				}
				break;
			case PlayerCommandFactory.PLAYER_COMMAND_IDS.ESTABLISH_CONNECTION:
				TutorialAnimationController.instance.PlayHandPointerAnim(action.connectionSource, action.connectionTarget);
				break;
			case PlayerCommandFactory.PLAYER_COMMAND_IDS.REMOVE_CONNECTION:
				TutorialAnimationController.instance.PlayCutConnectionAnim(action.connectionSource, action.connectionTarget);
				break;
		}
	}

	/// <summary>
	/// A command of the local player completes the action it was asked for, with its city, card
	/// or road; anything else completes nothing.
	/// </summary>
	public void OnPlayerAction(PlayerCommand command)
	{
		if (!tutorialEnabled || state != ActionState.WAITING_FOR_ACTION || CurrentStep.StepType != TutorialStep.StepTypes.GAME)
		{
			return;
		}
		TutorialAction action = Action;
		if (command.PlayerID != InputController.instance.localPlayerController.PlayerID
			|| PlayerCommandFactory.GetPlayerCommandType((int)action.playerCommandID) != command.GetType())
		{
			return;
		}
		ApplyCardToProvinceCommand cardCommand = command as ApplyCardToProvinceCommand;
		if (cardCommand != null && ((action.cityID >= 0 && cardCommand.CityID != action.cityID)
			|| (action.cardTypeID >= 0 && cardCommand.CardTypeID != action.cardTypeID)
			|| (action.unitClassID >= 0 && !(cardCommand.GetAppliedCard() is Production && ((Production)cardCommand.GetAppliedCard()).UnitClassID == action.unitClassID))))
		{
			return;
		}
		EstablishConnectionCommand road = command as EstablishConnectionCommand;
		if (road != null && (road.Source != action.connectionSource || road.Target != action.connectionTarget))
		{
			return;
		}
		RemoveConnectionCommand cut = command as RemoveConnectionCommand;
		if (cut != null)
		{
			Connection connection = GameStateManager.GetMap().GetConnectionByID(cut.ConnectionID);
			if (!connection.IsConnectedTo(action.connectionSource) || !connection.IsConnectedTo(action.connectionTarget))
			{
				return;
			}
		}
		CompleteAction();
	}

	/// <summary>
	/// The continue button turns the text's pages; in the menu, the unlocked element's click
	/// completes its action.
	/// </summary>
	public void OnTutorialActionCompleted()
	{
		if (!tutorialEnabled)
		{
			return;
		}
		if (state == ActionState.TEXT_BEFORE || state == ActionState.TEXT_AFTER)
		{
			string[] texts = state == ActionState.TEXT_BEFORE ? Action.textBefore : Action.textAfter;
			textPage++;
			if (textPage < texts.Length)
			{
				ShowText(texts[textPage]);
			}
			else if (state == ActionState.TEXT_AFTER)
			{
				NextAction();
			}
			else if (Action.instructionOnly)
			{
				CompleteAction();
			}
			else
			{
				PointAtTarget();
			}
		}
		else if (state == ActionState.WAITING_FOR_ACTION && CurrentStep.StepType == TutorialStep.StepTypes.MENU)
		{
			CompleteAction();
		}
	}

	private void CompleteAction()
	{
		TutorialAnimationController.instance.StopHandPointerAnim();
		if (currentUIElement != null)
		{
			currentUIElement.Deactivate();
			TutorialUIElementsList.Instance.RestoreUIElements();
			currentUIElement = null;
		}
		if (Action.unlockedCardID >= 0)
		{
			UnlockedCards++;
			InputController.instance.localPlayerController.player.Hand.Add(Mod.Instance.GetCardByID(Action.unlockedCardID));
		}
		textPage = 0;
		if (Action.textAfter != null && Action.textAfter.Length > 0)
		{
			state = ActionState.TEXT_AFTER;
			ShowText(Action.textAfter[0]);
		}
		else
		{
			NextAction();
		}
	}

	private void NextAction()
	{
		actionIndex++;
		if (actionIndex < CurrentStep.TutorialActions.Count)
		{
			StartAction();
		}
		else
		{
			FinishStep();
		}
	}

	/// <summary>
	/// Gives the step's gifts, gold and XP, saves and tracks the status, and moves on: a game step
	/// on this map goes on here, any other step after the way back to the menu.
	/// </summary>
	private void FinishStep()
	{
		TutorialStep step = CurrentStep;
		state = ActionState.NONE;
		PauseGame(false);
		TutorialAnimationController.instance.PlayHideTutorAnim();
		foreach (TutorialGift gift in step.GiftedCards)
		{
			GameSparksManager.Instance.AddCardToInventory(gift.cardTypeID, Random.Range(gift.min, gift.max + 1));
		}
		if (step.softCurrencyReward > 0)
		{
			GameSparksManager.Instance.CreditCurrency("soft_currency", step.softCurrencyReward, "tutorial");
		}
		if (step.xpReward > 0)
		{
			GameSparksManager.Instance.AwardXP(step.xpReward);
		}
		TrackingController.Instance.SendTutorialActivity(DataManager.Instance.GetGameSparksID(), step.stepID, true);

		TutorialStep next = FindStep(step.nextStepID);
		if (next == null || step.nextStepID == step.stepID)
		{
			GameSparksManager.Instance.UpdateTutorialStatus(true, step.nextStepID);
			SessionData.OnTutorialCompleted();
			tutorialEnabled = false;
			return;
		}
		GameSparksManager.Instance.UpdateTutorialStatus(false, next.stepID);
		currentStepID = next.stepID;
		if (next.StepType == TutorialStep.StepTypes.GAME && next.mapID == step.mapID)
		{
			StartStep();
		}
		else if (step.StepType == TutorialStep.StepTypes.GAME)
		{
			tutorialEnabled = false;
			statusLoaded = false;
			PhotonNetwork.LeaveRoom();
		}
		else
		{
			StartStep();
		}
	}
}
