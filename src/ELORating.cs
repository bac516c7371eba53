/*
 * Computes an Elo-style rating update for one player after a match, from both scores, the result,
 * a rating scale and a K-factor; the short overload uses scale 400 and K 20.
 */
using UnityEngine;

public class ELORating {

    public enum MatchResult
    {
        WIN = 0,
        LOST = 1,
        DRAW = 2,
    }

    public ELORating()
    {

    }

    public static int GetPlayersNewScore(int playerScore, int opponentScore, MatchResult result, int diff, int kFactor)
    {
        float s_a = playerScore;
        float s_b = opponentScore;
        float q_b_a = s_b - s_a;
        // Expected score. Equal ratings give 0.5, so with K 20 a win is +10, a draw 0 and a loss
        // −10. A 1600 player against 1200 gets 1/1.1 ≈ 0.909, so a win is +2, a draw −8 and a loss
        // −18.
        float e_a = 1 / (1 + (Mathf.Pow(10, q_b_a / diff)));

        int winDelta = Mathf.RoundToInt(kFactor * (1 - e_a));
        int drawDelta = Mathf.RoundToInt(kFactor * (.5f - e_a));
        int lostDelta = Mathf.RoundToInt(kFactor * (0 - e_a));
        switch (result)
        {
            case MatchResult.WIN:
                return playerScore + winDelta;
            case MatchResult.DRAW:
                return playerScore + drawDelta;
            case MatchResult.LOST:
                return playerScore + lostDelta;
            default:
                return playerScore;
        }
    }

    public static int GetPlayersNewScore(int playerScore, int opponentScore, MatchResult result)
    {
        return GetPlayersNewScore(playerScore, opponentScore, result, 400, 20);
    }
}
