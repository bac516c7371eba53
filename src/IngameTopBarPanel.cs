using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match's top bar: both players' names and their star counters.
/// </summary>
public class IngameTopBarPanel : MonoBehaviour
{
    public static IngameTopBarPanel instance;

    public Text player1Name;
    public Text player2Name;
    public Animator playerStarAnimator;
    public Animator opponentStarAnimator;

    void Awake()
    {
        instance = this;
    }
}
