/*
 * Stops a player's flow on a connection: command id, player id, connection id and segment index
 * travel in TrueSync slots 0 to 3. On execution the connection is looked up on the current map and
 * deactivated from the end city the player owns and flows from, then the tutorial is notified.
 */
using TrueSync;
using UnityEngine;

public class RemoveConnectionCommand : PlayerCommand
{
    private int connectionID = -1;
    private int segmentIndex = -1;

    public int ConnectionID
    {
        get
        {
            return this.connectionID;
        }
    }
    public int SegmentIndex
    {
        get
        {
            return this.segmentIndex;
        }
    }


    public RemoveConnectionCommand(int playerID, int connectionID, int segmentIndex) : base(playerID)
    {
        this.connectionID = connectionID;
        this.segmentIndex = segmentIndex;
    }

    public RemoveConnectionCommand() : base(TrueSyncInput.GetInt(1))
    {
        this.connectionID = TrueSyncInput.GetInt(2);
        this.segmentIndex = TrueSyncInput.GetInt(3);
    }

    public override bool InitializeCommand()
    {
        TrueSyncInput.SetInt(0, (int) PlayerCommandFactory.PLAYER_COMMAND_IDS.REMOVE_CONNECTION);
        TrueSyncInput.SetInt(1, this.PlayerID);
        TrueSyncInput.SetInt(2, this.connectionID);
        TrueSyncInput.SetInt(3, this.segmentIndex);

        return true;
    }

    /// <summary>
    /// Stops the flow the commanding player has on the connection, from the end he owns; reports
    /// whether a flow was stopped.
    /// </summary>
    public override bool ExecuteCommand()
    {
        Connection connection = GameStateManager.instance.gameState.GetMap().GetConnectionByID(connectionID);
        bool deactivated = false;
        // City A is checked first, so if the player owns both ends and both are active, this call
        // stops only the flow from A.
        if (connection.GetCityA().OwnerID == PlayerID && connection.IsActive(connection.CityA))
        {
            deactivated = connection.Deactivate(connection.CityA);
        }
        else if (connection.GetCityB().OwnerID == PlayerID && connection.IsActive(connection.CityB))
        {
            deactivated = connection.Deactivate(connection.CityB);
        }

        // The tutorial controller is told of the command even when nothing was deactivated; only
        // the return value reports whether a flow stopped.
        TutorialController.Instance.OnPlayerAction(this);

        return deactivated;
    }
}
