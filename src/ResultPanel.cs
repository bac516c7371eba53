using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end-of-match panel: win, draw or loss for the local player, and the way back to the lobby.
/// </summary>
public class ResultPanel : MonoBehaviour
{
    public static ResultPanel instance;

    public GameObject panel;
    public Text resultText;
    public Button leaveButton;

    private bool opened = false;

    void Awake()
    {
        instance = this;
        leaveButton.onClick.AddListener(OnLeaveButtonClicked);
    }

    /// <summary>
    /// Called every tick once the match is over; only the first call opens the panel.
    /// </summary>
    public void Open()
    {
        if (opened)
        {
            return;
        }
        opened = true;
        panel.SetActive(true);

        int winnerID = GameStateManager.instance.winnerID;
        if (winnerID == Player.neutralPlayerID)
        {
            resultText.text = "REMIS";
        }
        else if (winnerID == InputController.instance.localPlayerController.PlayerID)
        {
            resultText.text = "ZWYCIĘSTWO";
        }
        else
        {
            resultText.text = "PORAŻKA";
        }
        Debug.Log("Result: " + resultText.text);
    }

    public void OnLeaveButtonClicked()
    {
        InputController.instance.localPlayerController.QuitToLobby();
    }
}
