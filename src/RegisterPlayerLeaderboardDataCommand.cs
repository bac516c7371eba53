/*
 * Carries one player's leaderboard figures through TrueSync input slots. The data constructor
 * fills the fields, and InitializeCommand writes the command id to slot 0, the player id to slot 1
 * and the six figures to slots 2 to 7. The parameterless constructor reads them back in the same
 * order on the receiving side, and ExecuteCommand then stores a new LeaderboardEntryData on the
 * player.
 */
using TrueSync;
using UnityEngine;

public class RegisterPlayerLeaderboardDataCommand : PlayerCommand
{
    private int score;
    private int win;
    private int lost;
    private int draw;
    private int rank;
    private int elo;

    public RegisterPlayerLeaderboardDataCommand(int playerID, LeaderboardEntryData data) : base(playerID)
    {
        this.score = data.score;
        this.win = data.win;
        this.lost = data.lost;
        this.draw = data.draw;
        this.rank = data.rank;
        this.elo = data.elo;
    }

    /// <summary>
    /// Each slot read here must match its write in InitializeCommand; a shift of one would, for
    /// example, load the win count into score.
    /// </summary>
    public RegisterPlayerLeaderboardDataCommand() : base(TrueSyncInput.GetInt(1))
    {
        this.score = TrueSyncInput.GetInt(2);
        this.win = TrueSyncInput.GetInt(3);
        this.lost = TrueSyncInput.GetInt(4);
        this.draw = TrueSyncInput.GetInt(5);
        this.rank = TrueSyncInput.GetInt(6);
        this.elo = TrueSyncInput.GetInt(7);
    }

    public override bool InitializeCommand()
    {
        TrueSyncInput.SetInt(0, (int) PlayerCommandFactory.PLAYER_COMMAND_IDS.REGISTER_PLAYER_LEADERBOARD_DATA);
        TrueSyncInput.SetInt(1, this.PlayerID);
        TrueSyncInput.SetInt(2, this.score);
        TrueSyncInput.SetInt(3, this.win);
        TrueSyncInput.SetInt(4, this.lost);
        TrueSyncInput.SetInt(5, this.draw);
        TrueSyncInput.SetInt(6, this.rank);
        TrueSyncInput.SetInt(7, this.elo);

        return true;
    }

    public override bool ExecuteCommand()
    {
        Player playerToSet = this.Player;
        playerToSet.LeaderboardEntry = new LeaderboardEntryData(score, win, lost, draw, rank, elo);
        return true;
    }
}
