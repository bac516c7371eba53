/*
 * Sends a player's name through TrueSync slots (command id in 0, player in 1, name in 2). On
 * execution it sets the name on the player, shows it in the in-game top bar, and copies the local
 * human player's deck into the game stats.
 */
using TrueSync;
using UnityEngine;

public class RegisterPlayerNameCommand : PlayerCommand
{
    private string playerName = string.Empty;

    public RegisterPlayerNameCommand(int playerID, string playerName) : base(playerID)
    {
        this.playerName = playerName;
    }

    public RegisterPlayerNameCommand() : base(TrueSyncInput.GetInt(1))
    {
        this.playerName = TrueSyncInput.GetString(2);
    }

    public override bool InitializeCommand()
    {
        TrueSyncInput.SetInt(0, (int) PlayerCommandFactory.PLAYER_COMMAND_IDS.REGISTER_PLAYER);
        TrueSyncInput.SetInt(1, this.PlayerID);
        TrueSyncInput.SetString(2, this.playerName);
        return true;
    }

    public override bool ExecuteCommand()
    {
        Player playerToSet = this.Player;
        playerToSet.Name = playerName;

        // Only player IDs 1 and 2 have a top-bar label; any other ID gets its name set without any
        // label changing.
        if (playerToSet.PlayerID == 1)
        {
            IngameTopBarPanel.instance.player1Name.text = playerToSet.Name;
        }
        if (playerToSet.PlayerID == 2)
        {
            IngameTopBarPanel.instance.player2Name.text = playerToSet.Name;
        }

        //store our deck in the stats
        if (playerToSet.PlayerID == InputController.instance.localPlayerController.PlayerID && !playerToSet.AiPlayer && playerToSet.Deck != null)
        {
            GameStateManager.instance.stats.playerDeck = new Deck(playerToSet.Deck);
        }

        return true;
    }

}
