/*
 * Sets up the local player on synced start. It registers itself with InputController and takes any
 * other PlayerActionsController as the opponent; in single-player debug or vs-AI mode it spawns an
 * AI controller when there is none. It then sets the player's name, colors, deck, action points
 * and hand, and queues leaderboard data: fixed values in debug mode, otherwise fetched and
 * registered in OnLeaderboardEntryFetched. On each synced update it opens the result panel once
 * the game is over.
 */
using System.Diagnostics;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Responses;
using TrueSync;

public class PlayerActionsController : ActionsController {

    public override void OnSyncedStartLocalPlayer()
    {
        base.OnSyncedStartLocalPlayer();
        
        // Store instance in helper class
        InputController.instance.localPlayerController = this;
        // Every instance other than this one is stored as the opponent; with more than two, the
        // last one found wins.
        PlayerActionsController[] actions = FindObjectsOfType<PlayerActionsController>();
        for (int i = 0; i < actions.Length; i++) {
            if (InputController.instance.localPlayerController != actions[i]) {
                InputController.instance.opponentPlayerController = actions[i];
            }
        }

        if (DebugController.Instance.IsSinglePlayerDebugMode() 
            || GameStateManager.instance.IsVsAI) {
            // The AI is spawned only when no human opponent was found, and it gets this
            // controller's owner.
            if (InputController.instance.opponentPlayerController == null) {
                GameObject ai = TrueSyncManager.SyncedInstantiate(InputController.instance.aiActionsControllerPrefab.gameObject);
                InputController.instance.opponentPlayerController = ai.GetComponent<AiActionsController>();
                InputController.instance.opponentPlayerController.owner = this.owner;
            }
        }

        // Register player name
        if (DataManager.Instance) {
            RegisterPlayerName(DataManager.Instance.GetPlayerName());
        } else if (GameSparksManager.Instance && GameSparksManager.Instance.IsLoggedIn()) {
            RegisterPlayerName("Debug Player " + PlayerID);
        } else {
            RegisterPlayerName("Player");
        }

        // swap player colors with the first player
        if (player.PlayerID != 1) {
            Player opPlayer = GameStateManager.instance.gameState.GetPlayerByID(1);
            player.SwapPlayerColors(opPlayer);
        }

        // In the tutorial the map config's deck is used when present, with the unlocked card count
        // set to its size, and action points start at the maximum. Outside the tutorial action
        // points are left as they are.
        if (TutorialController.Instance.TutorialEnabled) {
            MapConfig config = GameStateManager.instance.gameState.MapConfig;
            if (config != null) {
                TutorialController.Instance.UnlockedCards = config.PlayerDeck.Count;
                player.Deck = config.PlayerDeck;
            } else {
                player.Deck = Mod.Instance.StoredDeck;
            }
            player.ActionPoints = Mod.Instance.MaximumActionPoint;
        } else {
            player.Deck = Mod.Instance.StoredDeck;
        }

        // Needs the deck assigned above, so it must stay after it.
        player.GetHand();

        // With neither debug mode nor a DataManager, no leaderboard data is registered.
        if (DebugController.Instance.IsSinglePlayerDebugMode()) {
            RegisterPlayerLeaderboardData(new LeaderboardEntryData(10, 1, 0, 0, 43, 1400));
        } else if (DataManager.Instance) {
            DataManager.Instance.LeaderBoardEntryData.RequestData(OnLeaderboardEntryFetched);
        }
    }

    public void OnLeaderboardEntryFetched (LeaderboardData data) {
        RegisterPlayerLeaderboardData(data.leaderboardEntry);
    }

    /// <summary>
    /// Registers the local player's leader board data to all other connected clients.
    /// </summary>
    /// <param name="data">Data.</param>
    public void RegisterPlayerLeaderboardData (LeaderboardEntryData data) {
        // Queued as a command, not applied directly; the player ID is read when the command is
        // queued.
        commandsQueue.Enqueue(new RegisterPlayerLeaderboardDataCommand(player.PlayerID, data));
    }

    public void Start () {
        base.Start();
    }

	public override void OnSyncedStart() {

        base.OnSyncedStart ();
    }

    /// <summary>
    /// Checks if the game is over -> open result panel.
    /// </summary>
    public override void OnSyncedUpdate() {
 
        base.OnSyncedUpdate();

        // Open is called on every synced tick while gameOver is set, not just once.
        if (GameStateManager.instance.gameOver) {
            ResultPanel.instance.Open ();
            return;
        }
	}

    /// <summary>
    /// Raises the left room event.
    /// </summary>
    private void OnLeftRoom ()
    {
        PhotonNetwork.LoadLevel("CoW MAX/Scenes/Menu");
    }
}
