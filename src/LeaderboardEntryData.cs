/// <summary>
/// The player's leaderboard row; the field names are the backend's JSON keys.
/// </summary>
[System.Serializable]
public class LeaderboardEntryData
{
	public int score;
	public int win;
	public int lost;
	public int draw;
	public int rank;
	public int elo;

	public LeaderboardEntryData() { }

	public LeaderboardEntryData(int score, int win, int lost, int draw, int rank, int elo)
	{
		this.score = score;
		this.win = win;
		this.lost = lost;
		this.draw = draw;
		this.rank = rank;
		this.elo = elo;
	}
}
