using UnityEngine;
using UnityEngine.UI;
using TrueSync;

/// <summary>
/// The match's top bar: both players' names, their star counters and the time left.
/// </summary>
public class IngameTopBarPanel : MonoBehaviour
{
    public static IngameTopBarPanel instance;

    public Text player1Name;
    public Text player2Name;
    public Text timeLeftText;
    public Animator playerStarAnimator;
    public Animator opponentStarAnimator;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if (timeLeftText != null && GameStateManager.instance != null)
        {
            int seconds = Mathf.CeilToInt(GameStateManager.instance.timeLeft.AsFloat());
            timeLeftText.text = (seconds / 60) + ":" + (seconds % 60).ToString("00");
        }
    }
}
