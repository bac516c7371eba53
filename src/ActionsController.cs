/*
 * Queues a player's requested moves as commands, sends at most one per synced input tick, and
 * executes it when it comes back through TrueSync input. Commands whose player ID differs from
 * this controller's go to the RegisterEnemyCommand hook instead. A waitingForExecution flag,
 * checked on every controller in the scene, stops local controllers from sending another command
 * until the pending one returns. Action points regenerate each synced tick.
 */
using System.Collections.Generic;

using TrueSync;

using UnityEngine;

public class ActionsController : TrueSyncBehaviour
{
	public Player player = null;
	protected Queue<PlayerCommand> commandsQueue;
	private bool waitingForExecution = false;
    public void Start()
	{
		// Each controller claims the next sequential player ID in the order Start runs, and begins
		// with half of the maximum action points.
		int playerID = GameStateManager.instance.currentID;
		GameStateManager.instance.currentID++;
		
		player = GameStateManager.instance.gameState.GetPlayerByID(playerID);
		player.ActionPoints = Mod.Instance.MaximumActionPoint / 2;
		player.AiPlayer = false;
	}
    
	public override void OnSyncedUpdate()
	{
		// Regeneration is clamped: with a maximum of 10, 9.98 plus a tick's gain of 0.05 gives
		// 10.03, which is cut back to 10.
		if(player.ActionPoints < Mod.Instance.MaximumActionPoint){
			player.ActionPoints += TrueSyncManager.DeltaTime * Mod.Instance.ActionPointRegenerationRate;
			if(player.ActionPoints > Mod.Instance.MaximumActionPoint){
				player.ActionPoints = Mod.Instance.MaximumActionPoint;
			}
		}
    
        if (TrueSyncInput.GetAllInputs().Count > 0)
        {
            var commandType = TrueSyncInput.GetInt(0);
            // Input slot 0 holds the command type; 0 means no command this tick.
            if (commandType != 0)
            {
                PlayerCommand command = PlayerCommandFactory.GetPlayerCommand(commandType);
                if (command.PlayerID == PlayerID)
                {
                    command.ExecuteCommand();
                    // Clearing the flag here lets local controllers send their next queued
                    // command.
                    waitingForExecution = false;
                }
                else
                {
                    RegisterEnemyCommand(command);
                }
            }

        }
	}

	protected virtual void RegisterEnemyCommand(PlayerCommand command)
	{
	}

	public void EstablishConnection(int provinceA, int provinceB){
		commandsQueue.Enqueue(new EstablishConnectionCommand(player.PlayerID, provinceA, provinceB));
	}

	public void RemoveConnection(int connectionID, int segmentIndex)
	{
		commandsQueue.Enqueue(new RemoveConnectionCommand(player.PlayerID, connectionID, segmentIndex));
	}
	
	public void ApplyCardToProvince(int cardTypeID, int province, int cardLevel){
		commandsQueue.Enqueue(new ApplyCardToProvinceCommand(player.PlayerID, cardTypeID, province, cardLevel));
	}
	public void ApplyCardToConnection(int cardTypeID, int connectionID)
	{
		commandsQueue.Enqueue(new ApplyCardToConnectionCommand(cardTypeID, player.PlayerID, connectionID));
	}
	
	public void RegisterPlayerName(string playerName)
	{
		commandsQueue.Enqueue(new RegisterPlayerNameCommand(player.PlayerID, playerName));
	}
	
	public void ApplyCardToMap(int cardTypeID, int x, int y)
	{
		commandsQueue.Enqueue(new ApplyCardToMapCommand(cardTypeID, player.PlayerID, x, y));
	}

    public override void OnSyncedStart()
	{
     
		// The queue exists only from here on, so the request methods above need OnSyncedStart to
		// have run.
		commandsQueue = new Queue<PlayerCommand>();
		base.OnSyncedStart();

    }

	public override void OnSyncedInput()
	{
		base.OnSyncedInput();
		if (commandsQueue.Count > 0 && !IsLocalActionControllerExecutingCommand())
		{
            PlayerCommand command = commandsQueue.Dequeue();
            // The command is dequeued before this check, so while paused, anything but name and
            // leaderboard commands is dropped rather than kept.
            if (!GameStateManager.instance.IsPaused
                || command is RegisterPlayerNameCommand
                || command is RegisterPlayerLeaderboardDataCommand)
			{
				command.InitializeCommand();
				waitingForExecution = true;
			}
		}
	}

	public bool IsLocalActionControllerExecutingCommand(){
		foreach(var controller in FindObjectsOfType<ActionsController>())
		{
			if(controller.waitingForExecution && controller.IsLocalController())
				return true;
		}
		
		return false;
	}

	public bool IsLocalController(){
		// AI players count as local too, so human and AI controllers on this machine share one
		// pending-command slot.
		return player.AiPlayer || this == InputController.instance.localPlayerController;
	}

	public void QuitToLobby()
	{
        if (!PhotonNetwork.connected || PhotonNetwork.room == null) return;

		PhotonNetwork.LeaveRoom();
	}

    public int PlayerID
    {
        get { return player.PlayerID; }
    }
}
