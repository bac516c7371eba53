using UnityEngine;
using TrueSync;

/// <summary>
/// Apply card to connection command.
/// </summary>
public class ApplyCardToConnectionCommand : PlayerCommand, IApplyCardCommand
{
    /// <summary>
    /// -1 marks a field that is not set.
    /// </summary>
    private int cardTypeID = -1;
    private int connectionID = -1;
    
    /// <summary>
    /// Create new apply new card to connection command.
    /// </summary>
    /// <param name="cardTypeID">Card type identifier.</param>
    /// <param name="playerID">Player identifier.</param>
    /// <param name="connectionID">Connection identifier.</param>
    public ApplyCardToConnectionCommand (int cardTypeID, int playerID, int connectionID) : base(playerID)
    {
        this.cardTypeID = cardTypeID;
        this.connectionID = connectionID;
    }
    
    /// <summary>
    /// Fetch apply new card to connection command from TrueSync.
    /// </summary>
    public ApplyCardToConnectionCommand () : this(TrueSyncInput.GetInt(2), TrueSyncInput.GetInt(1), TrueSyncInput.GetInt(3))
    {
    }
    
    /// <summary>
    /// Initialize TrueSync command variables.
    /// </summary>
    /// <returns>Initialization was successful.</returns>
    public override bool InitializeCommand()
    {
        // Slot layout: 0 command ID, 1 player, 2 card, 3 connection. It must match the
        // parameterless constructor.
        TrueSyncInput.SetInt(0, (int) PlayerCommandFactory.PLAYER_COMMAND_IDS.APPLY_CARD_TO_CONNECTION);
        TrueSyncInput.SetInt(1, PlayerID);
        TrueSyncInput.SetInt(2, cardTypeID);
        TrueSyncInput.SetInt(3, connectionID);
        
        return true;
    }

    public Card GetAppliedCard () {
        return Mod.Instance.GetCardByID(cardTypeID);
    }
    
    /// <summary>
    /// Execute apply new card command.
    /// </summary>
    /// <returns>Execution was successful.</returns>
    public override bool ExecuteCommand ()
    {   
        Player player = this.Player;
        Connection connection = GameStateManager.instance.gameState.Map.GetConnectionByID(connectionID);
        Card card = Mod.Instance.GetCardByID(cardTypeID);
        
        // Only the exact RoadUpgrade type passes; subclasses do not. Short-circuiting means
        // ApplyToConnection is never called for other cards.
        if (card.GetType() == typeof(RoadUpgrade) && card.ApplyToConnection(connection)) {
            // Points and hand change only for players with a deck; the card has already been
            // applied either way.
            if (player.Deck != null) {
                player.ActionPoints -= card.ActionPointCosts;
                player.PlayCardFromHand(card);
            }
            
            UnityEngine.Debug.Log("Card with name " + card.Name + " applied to connection between " + connection.GetCityA().CityName + " and " + connection.GetCityB().CityName);
            return true;
        }
        
        return false;
    }
}

/// <summary>
/// Apply card to map command.
/// </summary>
public class ApplyCardToMapCommand : PlayerCommand, IApplyCardCommand
{
    private int x;
    private int y;
    private int cardTypeID = -1;
    
    /// <summary>
    /// Create new apply new card to map command.
    /// </summary>
    /// <param name="cardTypeID">Card type identifier.</param>
    /// <param name="playerID">Player identifier.</param>
    /// <param name="x">The map x location.</param>
    /// <param name="y">The map y location.</param>
    public ApplyCardToMapCommand (int cardTypeID, int playerID, int x, int y) : base(playerID)
    {
        this.cardTypeID = cardTypeID;
        this.x = x;
        this.y = y;
    }
    
    /// <summary>
    /// Fetch apply new card to map command from TrueSync.
    /// </summary>
    public ApplyCardToMapCommand () : this(TrueSyncInput.GetInt(1), TrueSyncInput.GetInt(2),
        TrueSyncInput.GetInt(3), TrueSyncInput.GetInt(4))
    {
    }
    
    /// <summary>
    /// Initialize TrueSync command variables.
    /// </summary>
    /// <returns>Initialization was successful.</returns>
    public override bool InitializeCommand()
    {
        // Unlike the other commands, this layout puts the card in slot 1 and the player in slot 2.
        TrueSyncInput.SetInt(0, (int) PlayerCommandFactory.PLAYER_COMMAND_IDS.APPLY_CARD_TO_MAP);
        TrueSyncInput.SetInt(1, cardTypeID);
        TrueSyncInput.SetInt(2, PlayerID);
        TrueSyncInput.SetInt(3, x);
        TrueSyncInput.SetInt(4, y);
        
        return true;
    }

    public Card GetAppliedCard () {
        return Mod.Instance.GetCardByID(cardTypeID);
    }

    /// <summary>
    /// Execute apply new card command.
    /// </summary>
    /// <returns>Execution was successful.</returns>
    public override bool ExecuteCommand ()
    {
        Player player = this.Player;
        // Integer coordinates become a TSVector with z = 0, so only whole-number map positions can
        // be sent.
        TSVector position = new TSVector(x, y, 0);
        Card card = Mod.Instance.GetCardByID(cardTypeID);
        
        // Only the exact SpecialCommand type is accepted.
        if (card.GetType() == typeof(SpecialCommand) && card.ApplyToMap(position,player.PlayerID)) {
            if (player.Deck != null) {
                player.ActionPoints -= card.ActionPointCosts;
                player.PlayCardFromHand(card);
            }
            
            UnityEngine.Debug.Log("Card with name " + card.Name + " applied to map position " + x + " : " + y);
            return true;
        }
        
        return false;
    }
}

/// <summary>
/// Apply card to province command.
/// </summary>
public class ApplyCardToProvinceCommand : PlayerCommand, IApplyCardCommand 
{
    private int cardTypeID = -1;
    private int cityID = -1;
    private int cardLevel = -1;
    
    /// <summary>
    /// Create new apply new card to province command.
    /// </summary>
    /// <param name="cardTypeID">Card type identifier.</param>
    /// <param name="playerID">Player identifier.</param>
    /// <param name="cityID">City identifier.</param>
    public ApplyCardToProvinceCommand (int playerID, int cardTypeID, int cityID, int cardLevel) : base(playerID)
    {
        this.cardTypeID = cardTypeID;
        this.cityID = cityID;
        this.cardLevel = cardLevel;
    }
    
    /// <summary>
    /// Fetch apply new card to province command from TrueSync.
    /// </summary>
    public ApplyCardToProvinceCommand () : base(TrueSyncInput.GetInt(1))
    {
        cardTypeID = TrueSyncInput.GetInt(2);
        cityID = TrueSyncInput.GetInt(3);
        cardLevel = TrueSyncInput.GetInt(4);
    }
    
    /// <summary>
    /// Initialize TrueSync command variables.
    /// </summary>
    /// <returns>Initialization was successful.</returns>
    public override bool InitializeCommand()
    {
        // Slot layout: 0 command ID, 1 player, 2 card, 3 city, 4 level.
        TrueSyncInput.SetInt(0, (int) PlayerCommandFactory.PLAYER_COMMAND_IDS.APPLY_CARD_ON_PROVINCE);
        TrueSyncInput.SetInt(1, PlayerID);
        TrueSyncInput.SetInt(2, cardTypeID);
        TrueSyncInput.SetInt(3, cityID);
        TrueSyncInput.SetInt(4, cardLevel);
        
        return true;
    }
    
    /// <summary>
    /// Execute apply new card command.
    /// </summary>
    /// <returns>Execution was successful.</returns>
    public override bool ExecuteCommand ()
    {
        Player player = this.Player;
        int playerID = player.PlayerID;
        City city = GameStateManager.instance.gameState.Map.GetCityByID(cityID);
        Card card = Mod.Instance.GetCardByID(cardTypeID);
        
        // Check if card is really applicable
        if (city.OwnerID != playerID && !card.IsApplicableToEnemyCity()) {
            return false;
        }
        
        if (city.OwnerID == playerID && card.IsApplicableToEnemyCity()) {
            return false;
        }
        
        // check if player has enough action points
        if (player.ActionPoints < card.ActionPointCosts) {
            return false;
        }

        // set level of card according to the card level of the real player on the remote side for the opponent controller player, so it won't get weaker with a higher card level than the local player
        if (playerID == InputController.instance.opponentPlayerController.PlayerID) {
            // opponent is an AI
            if (player.AiPlayer) {
                // negative values don't modifiy the card level
                card.OpponentCardLevel = -1;
            } 
            // local player card level
            else {
                card.OpponentCardLevel = cardLevel;
            }
        }
        
        if (card.ApplyToCity(city)) {
            if (player.Deck != null) {
                player.ActionPoints -= card.ActionPointCosts;
                player.PlayCardFromHand(card);
            }
            
            UnityEngine.Debug.Log("Card with name " + card.Name + " applied to city " + city.CityName);
            
            // Usage stats count only cards played by the local human player.
            if (player.PlayerID == InputController.instance.localPlayerController.PlayerID && !player.AiPlayer) {
                GameStateManager.instance.stats.InsertCardUsage(card.CardTypeID);
            }
            
            // The tutorial is notified only when the card was applied.
            TutorialController.Instance.OnPlayerAction(this);
            
            return true;
        }
        return false;
    }

    public Card GetAppliedCard () {
        return Mod.Instance.GetCardByID(CardTypeID);
    }

    public int CardTypeID
    {
        get {
            return cardTypeID;
        }
    }

    public int CityID
    {
        get {
            return cityID;
        }
    }
}

/// <summary>
/// Establish connection command.
/// </summary>
public class EstablishConnectionCommand : PlayerCommand
{
    private int source = -1;
    private int target = -1;
    
    /// <summary>
    /// Create new establish connection command.
    /// </summary>
    /// <param name="playerID">Player identifier.</param>
    /// <param name="source">Source city.</param>
    /// <param name="target">Target city.</param>
    public EstablishConnectionCommand (int playerID, int source, int target) : base(playerID)
    {
        this.source = source;
        this.target = target;
    }
    
    /// <summary>
    /// Fetch establish connection command from TrueSync.
    /// </summary>
    public EstablishConnectionCommand () : base(TrueSyncInput.GetInt(1))
    {
        this.source = TrueSyncInput.GetInt(2);
        this.target = TrueSyncInput.GetInt(3);
    }
    
    /// <summary>
    /// Initialize TrueSync command variables.
    /// </summary>
    /// <returns>Initialization was successful.</returns>
    public override bool InitializeCommand()
    {
        TrueSyncInput.SetInt(0, (int) PlayerCommandFactory.PLAYER_COMMAND_IDS.ESTABLISH_CONNECTION);
        TrueSyncInput.SetInt(1, PlayerID);
        TrueSyncInput.SetInt(2, source);
        TrueSyncInput.SetInt(3, target);
        return true;
    }
    
    /// <summary>
    /// Execute establish connection command.
    /// </summary>
    /// <returns>Execution was successful.</returns>
    public override bool ExecuteCommand ()
    {
        Player player = this.Player;
        City c = GameStateManager.instance.gameState.GetMap().GetCityByID(source);

        // The first connection leading to the target is used. If no connection links source and
        // target, the result is false.
        foreach (Connection con in c.Connections) {
            
            if (con.IsConnectedTo(target)) {
                
                // The tutorial is notified before Activate, so it also sees attempts that Activate
                // refuses.
                TutorialController.Instance.OnPlayerAction(this);
                
                return con.Activate(player.PlayerID, this.source, this.target);
            }
        }
        
        return false;
    }
    
    public int Source
    {
        get {
            return source;
        }
    }
    
    public int Target
    {
        get {
            return target;
        }
    }
}

/// <summary>
/// Player command.
/// </summary>
public class PlayerCommand : IExecutableCommand
{
	/// <summary>
	/// Subclasses override both virtual methods; this base type writes no input and executes
	/// nothing.
	/// </summary>
	private int playerID;
    
    /// <summary>
    /// Creates a new dummy command.
    /// </summary>
    /// <param name="playerID">Player identifier.</param>
    public PlayerCommand (int playerID)
    {
		this.playerID = playerID;
    }
    
    public virtual bool InitializeCommand ()
    {
        return false;
    }
    
    public virtual bool ExecuteCommand ()
    {
        return false;
    }
    
    protected Player Player
    {
        get {
			// Looked up on every access rather than cached.
			return GameStateManager.instance.gameState.GetPlayerByID(playerID);
        }
    }
    
    public int PlayerID
    {
        get {
            return this.playerID;
        }
    }
}
