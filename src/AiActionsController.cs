
/*
 * Drives computer opponents by reacting to commands from other players. RegisterEnemyCommand
 * counts their connection commands and the action point cost of their cards, and OnSyncedUpdate
 * turns those counts into randomly delayed replies. A timer also forces a connection move when it
 * runs out. Each reply rebuilds a list of AiAction candidates, scores and sorts them best first,
 * then skips a random number of the top ones by difficulty before issuing one through the
 * ActionsController request methods.
 */
using System.Collections.Generic;
using System.Linq;

using TrueSync;

using UnityEngine;

/*
This AI is a hybrid approach. We will explore a set of possible actions, 
evaluate the rating and take the action with the highest rating. 
To generate possible actions, we will for example iterate over all 
connections the AI has from owned cities.
*/

[System.Serializable]
public abstract class AiAction : System.IComparable<AiAction> {

	/// <summary>
	/// Set by UpdateActionValue; CompareTo subtracts this action's value from the other's, so
	/// List.Sort puts the highest value first.
	/// </summary>
	protected FP actionValue;
	public abstract void ExecuteAction(ActionsController playerController);

	public void UpdateActionValue(ActionsController playerController){
		actionValue = CalculateActionValue(playerController);
	}

	protected virtual FP CalculateActionValue(ActionsController playerController){
		return FP.One;
	}

	/// <summary>
	/// With enemy DPS 10 against 100 own hitpoints (10 s) and own DPS 20 against 100 enemy
	/// hitpoints (5 s), this returns 10 - 5 = 5; a positive result means the own unit outlasts the
	/// enemy.
	/// </summary>
	protected FP GetUnitCounterValue(UnitClass enemyUC, UnitClass ownUC){

		FP enemyModifierForOwnUnit = enemyUC.GetDamageModifier(ownUC.ClassID);
		FP ownModifierForEnemyUnit = ownUC.GetDamageModifier(enemyUC.ClassID);
		FP dpsToOwn = enemyUC.Damage * enemyModifierForOwnUnit * enemyUC.AttackSpeed;
		FP dpsToEnemy = ownUC.Damage * ownModifierForEnemyUnit * ownUC.AttackSpeed;
		FP timeToKillOwn = ownUC.Hitpoints / dpsToOwn;
		FP timeToKillEnemy = enemyUC.Hitpoints / dpsToEnemy;

		return timeToKillOwn - timeToKillEnemy;
	}

	public FP ActionValue {
		get {
			return actionValue;
		}
	}

	public int CompareTo(AiAction other)
	{
		FP difference = other.ActionValue - ActionValue;
		return TSMath.Sign(difference);
	}

}

[System.Serializable]
public class AiConfig 
{
	public int playerID;
    public string playerName;
	public List<int> deckCardIds;
	[Tooltip("A list of actions the AI will execute in reaction to the player's actions.")]
	public List<AiAction> firstActions;

	[Tooltip("If set, the AI will issue commands independently every x seconds.")]
	public FP actionsPerSecond = FP.Zero;

	[Tooltip("If set, the AI will execute n actions for each command the player gives.")]
	public FP aiActionsPerPlayerAction = FP.One;

	[Tooltip("Set AI Difficulty")]
	public AiActionsController.AIDifficulty difficulty;
}

public class AiActionsController : ActionsController {

	private FP lastAiActionTime = FP.Zero;
	private FP aiActionInterval = 2;
	private FP aiActionsPerPlayerAction = FP.Zero;
	private int playerCardActionCount = 0;
	private int playerConnectionActionCount = 0;
	private bool initNeeded = true;
	private FP executeCardActionIn = 0;
	private FP executeConnectionActionIn = 0;
    private FP timePassedAfterLastConnection = 0;

	private List<AiAction> possibleProductionActions;
	private List<AiAction> possibleConnectionActions;


	public enum AIDifficulty
	{
		//Easier AI for tutorial
		TUTORIAL_EASY = -75,
		TUTORIAL_NORMAL = -50,
		TUTORIAL_HARD = -25,

		BEGINNER = 0,
		EASY = 1,
		NORMAL = 2,
		HARD = 3,
		VERYHARD = 4,
		INSANE = 5
	}

	private AIDifficulty difficulty = AIDifficulty.BEGINNER;
	private bool executeAIForActionPoint = false;

	public AIDifficulty Difficulty
	{
		get
		{
			return difficulty;
		}
	}

	/// <summary>
	/// Hacky way to get AI difficulty
	/// </summary>
	public int ELO
	{
		// Each regular difficulty maps to a rating 30 apart, starting at 1400; tutorial levels
		// fall to the default of 1400.
		get
		{   
			switch(difficulty)
			{
				case AIDifficulty.BEGINNER:
					return 1400;
				case AIDifficulty.EASY:
					return 1430;
                case AIDifficulty.NORMAL:
					return 1460;
                case AIDifficulty.HARD:
					return 1490;
                case AIDifficulty.VERYHARD:
					return 1520;
                case AIDifficulty.INSANE:
					return 1550;
				default: 
					return 1400;
			}
		}
	}
	
    /// <summary>
    /// INHERITANCE
    /// </summary>
	public new void Start(){
		base.Start();
	}

	public override void OnSyncedStart()
	{
       
		base.OnSyncedStart();
	}
	public override void OnSyncedStartLocalPlayer()
	{
		base.OnSyncedStartLocalPlayer();
	}

	// normalize the different skill levels into one value
	private int DifficultyValue {
		get {
			// Inverts the enum so a larger value means an easier AI: BEGINNER gives 5, INSANE
			// gives 0, and TUTORIAL_EASY gives 5 - (-75) = 80, clamped to 5. It widens reply
			// delays and skip counts and shrinks card budgets.
			return Mathf.Clamp(5 - (int)difficulty, 0, 5);
		}
	}
	
	public override void OnSyncedUpdate(){
		base.OnSyncedUpdate();
		
		if(initNeeded)
		{
            // Initialization waits until a tutorial is running or the local player's leaderboard
            // rating is nonzero, because InitAiPlayer may read that rating to pick the difficulty.
            if (TutorialController.Instance.TutorialEnabled || (InputController.instance.localPlayerController != null
		        && InputController.instance.localPlayerController.player != null
				&& InputController.instance.localPlayerController.player.LeaderboardEntry != null
				&& InputController.instance.localPlayerController.player.LeaderboardEntry.elo != 0))
			{

				InitAiPlayer();
				initNeeded = false;
				// Starts the forced-connection timer between 5 and 20, against a threshold of 15 +
				// DifficultyValue.
				timePassedAfterLastConnection = TSRandom.Range(5, 20); //reset...
			}
		}

		if(initNeeded) return;
		if(Mod.Instance.StopAI) return;
		if(GameStateManager.instance.gameOver) return;
		if(TutorialController.Instance != null && TutorialController.Instance.TutorialEnabled && TutorialController.Instance.CurrentStep.disableAI) return;

        int diffValue = DifficultyValue;

		timePassedAfterLastConnection += TrueSyncManager.DeltaTime;

        // Forced connection move: for NORMAL (value 3) it fires after more than 18 seconds of
        // synced time and also clears any pending connection reply.
        if (timePassedAfterLastConnection > 15 + diffValue)
        {
              ExecuteConnectionAI();
              playerConnectionActionCount = 0;
              executeConnectionActionIn = 0;
        }

        //Trick
        if (this.player.ActionPoints >= 10 && playerCardActionCount <= 5)
        {
            // With at least 10 action points and a small card counter, the AI pays DifficultyValue
            // points and sets the counter to 10 - DifficultyValue; for NORMAL, that costs 3 and
            // gives 7, which starts the card reply timer below.
            player.ActionPoints -= diffValue;
            playerCardActionCount = 10 - diffValue;
        }

        if (playerConnectionActionCount > 0)
        {
            // The first tick only draws a delay between 0.001 + 0.2·d and 1 + d (0.601 to 4 for d
            // = 3); later ticks count it down and reply once it drops below zero.
            if (executeConnectionActionIn <= 0)
            {
                executeConnectionActionIn = TSRandom.Range(0.001f + diffValue * 0.2f, 1 + diffValue * 1);
            }
            else if (executeConnectionActionIn > 0)
            {
                executeConnectionActionIn -= TrueSyncManager.DeltaTime;
                if (executeConnectionActionIn < 0)
                {
                    playerConnectionActionCount = 0;
                    ExecuteConnectionAI();
                }
            }
        }

        if (playerCardActionCount >= 5)
        {
            if (executeCardActionIn <= 0)
            {
                executeCardActionIn = TSRandom.Range(0.001f + diffValue * 0.2f, 1 + diffValue * 1);
            }
            else if (executeCardActionIn > 0)
            {
                executeCardActionIn -= TrueSyncManager.DeltaTime;
                if (executeCardActionIn < 0)
                {
                    // The returned value replaces the counter; if nothing fit the budget, the
                    // counter is unchanged and a new delay is drawn on the next tick.
                    playerCardActionCount = ExecuteProductionAI(playerCardActionCount);
                }
            }
        }
	}
	
    /// <summary>
    /// ADDED FOR AI
    /// </summary>
	public void ExecuteConnectionAI()
	{
        // Restarts the timer between 0 and 10, so the next forced move comes after 5 + d to 15 + d
        // seconds.
        timePassedAfterLastConnection = TSRandom.Range(0, 10);

		UpdatePossibleConnectionActions();
		
		// Skips a random number of best-ranked candidates, bounded by DifficultyValue / 2 in
		// integer division (2 for BEGINNER, 0 for VERYHARD and INSANE); if there are no more
		// candidates than skips, nothing is issued.
		int noOfFreeActionsAvailable = TSRandom.Range(0, DifficultyValue / 2);
		foreach(AiConnectionAction action in possibleConnectionActions){
			if(noOfFreeActionsAvailable > 0){
				noOfFreeActionsAvailable --;
				continue;
			}
			
			action.ExecuteAction(this);
			break;
		}
	}
	
	public int ExecuteProductionAI(int expectedAPCost)
	{
		UpdatePossibleProductionActions();

		// Same skipping as for connections, but bounded by the full DifficultyValue.
		int noOfFreeActionsAvailable = TSRandom.Range(0, DifficultyValue);
		foreach(AiProductionAction action in possibleProductionActions)
		{
			if(noOfFreeActionsAvailable > 0){
				noOfFreeActionsAvailable --;
				continue;
			}
			
			// Only a card cheaper than the counted budget is played, and the remainder also loses
			// DifficultyValue + 1: budget 7, cost 3 and d = 3 leave 7 - 3 - 3 - 1 = 0.
			if(action.Production.ActionPointCosts < expectedAPCost)
			{
				action.ExecuteAction(this);
				return expectedAPCost - action.Production.ActionPointCosts.AsInt() - DifficultyValue - 1;
			}
		}

        return expectedAPCost;
	}

	protected override void RegisterEnemyCommand(PlayerCommand command)
	{
		// Name and leaderboard registrations are not moves and are ignored.
		if(command.GetType() == typeof(RegisterPlayerNameCommand) || command.GetType() == typeof(RegisterPlayerLeaderboardDataCommand))
		{
			return;
		}

		if(command.GetType() == typeof(EstablishConnectionCommand) || command.GetType() == typeof(RemoveConnectionCommand))
		{
			playerConnectionActionCount++;
		}
		
		if(command is IApplyCardCommand)
		{
			// Card commands add their action point cost, so the AI's card budget mirrors what the
			// opponent spends.
			playerCardActionCount += ((IApplyCardCommand)command).GetAppliedCard().ActionPointCosts.AsInt();
		}
	}
	
	private void UpdatePossibleProductionActions()
	{
		// Candidates are rebuilt from the current map each time, scored, then sorted best first.
		possibleProductionActions = new List<AiAction>();
		AddPossibleProductionActions(possibleProductionActions);
		possibleProductionActions.ForEach(action => action.UpdateActionValue(this));
		possibleProductionActions.Sort();
	}
	
	private void UpdatePossibleConnectionActions()
	{
		possibleConnectionActions = new List<AiAction>();
		AddPossibleConnectionActions(possibleConnectionActions);
		possibleConnectionActions.ForEach(action => action.UpdateActionValue(this));
		possibleConnectionActions.Sort();
	}
	
	private void UpdatePossibleActions()
	{
		UpdatePossibleProductionActions();
		UpdatePossibleConnectionActions();
	}

	private void AddPossibleConnectionActions(List<AiAction> possibleActions)
	{
		GameMap map = GameStateManager.GetMap();
		int playerId = this.PlayerID;

		List<Connection> connections = map.GetConnections();
		foreach(Connection connection in connections)
		{
			if(connection.GetCityA().OwnerID == playerId)
			{
				// Each owned endpoint yields a move toward the other end, so a connection between
				// two owned cities gives two candidates.
				possibleActions.Add(new AiConnectionAction(connection.CityA, connection.CityB));
			}
			if(connection.GetCityB().OwnerID == playerId)
			{
				possibleActions.Add(new AiConnectionAction(connection.CityB, connection.CityA));
			}
		}
	}

    private void AddPossibleProductionActions(List<AiAction> possibleActions)
    {
        GameMap map = GameStateManager.GetMap();
        int playerId = this.PlayerID;

        //filter for productions first;
        List<Production> productions = new List<Production>();
        foreach (Card card in player.Hand)
        {
            if (card is Production)
            {
                productions.Add(card as Production);
            }
        }
        if(productions.Count == 0) return;

        foreach (City city in map.GetCities())
        {
            if (city.OwnerID != playerId) continue;

            // Cities already producing are left out; every other owned city gets one candidate per
            // production card.
            if(city.productionQueue.Count > 0)
            {
                continue;
            }

            foreach (Production production in productions)
            {
                possibleActions.Add(new AiProductionAction(city, production));
            }
        }
    }

	public void InitAiPlayer()
	{
        MapConfig mapConfig = GameStateManager.instance.gameState.MapConfig;

		AiConfig aiConfig = null;
        if (mapConfig != null && mapConfig.aiConfigs != null)
        {
            foreach (AiConfig config in mapConfig.aiConfigs)
            {
                if (config.playerID == this.PlayerID)
                {
                    aiConfig = config;
                }
            }
        }

		player.AiPlayer = true;

		if(aiConfig!= null && aiConfig.playerName != null && aiConfig.playerName != string.Empty)
		{
			player.Name = aiConfig.playerName;
		}else{
			player.Name = "Seargent Enpeacee";
		}

        // Card IDs from the config become the deck in order; with none, Mod's debug deck is used.
        if (aiConfig != null && aiConfig.deckCardIds != null && aiConfig.deckCardIds.Count > 0)
        {
            player.Deck = new List<Card>();
            foreach (int i in aiConfig.deckCardIds)
            {
                player.Deck.Add(Mod.Instance.GetCardByID(i));
            }
        }else
        {
            player.Deck = Mod.Instance.CreateDebugDeck;
        }
        
		if(aiConfig != null)
		{
			if(aiConfig.actionsPerSecond > FP.Zero)
			{
				this.aiActionInterval = FP.One / aiConfig.actionsPerSecond;
			}else{
				this.aiActionInterval = FP.Zero;
				this.aiActionsPerPlayerAction = aiConfig.aiActionsPerPlayerAction;
			}

			this.difficulty = aiConfig.difficulty;
		}else{
			this.difficulty = AIDifficulty.BEGINNER;
			this.aiActionInterval = 2;
		}
		
		if(PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties != null)
		{
			object useDefaultDifficulty;
			// A missing defaultDifficulty counts as true and a missing randomName as false, so
			// only a room that sets defaultDifficulty to false overrides the configured
			// difficulty.
			if (!PhotonNetwork.room.CustomProperties.TryGetValue("defaultDifficulty", out useDefaultDifficulty))
			{
				useDefaultDifficulty = true;
			}
		
			object randomName;
			if (!PhotonNetwork.room.CustomProperties.TryGetValue("randomName", out randomName))
			{
				randomName = false;
			}
			
			if(!(bool)useDefaultDifficulty){
				// Bands of 20 rating points pick the difficulty: 1455 is below 1460 but not 1440,
				// giving NORMAL; 1500 and above gives INSANE.
				int currentElo = InputController.instance.localPlayerController.player.LeaderboardEntry.elo;
				if(currentElo < 1420)
					difficulty = AIDifficulty.BEGINNER;
				else if(currentElo < 1440)
					difficulty = AIDifficulty.EASY;
				else if(currentElo < 1460)
					difficulty = AIDifficulty.NORMAL;
				else if(currentElo < 1480)
					difficulty = AIDifficulty.HARD;
				else if(currentElo < 1500)
					difficulty = AIDifficulty.VERYHARD;
				else
					difficulty = AIDifficulty.INSANE;
			}

            if ((bool)randomName)
            {
                player.Name = Mod.Instance.RandomAIName();
            }
		}

		this.player.GetHand();

		// The name goes out as a RegisterPlayerNameCommand through the command queue, which is
		// still sent while the game is paused.
		RegisterPlayerName(player.Name);
	}
}
