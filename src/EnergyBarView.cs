/*
 * Mirrors the local player's action points onto a text, a fill bar and a full indicator each
 * frame. The first instance to start is registered as a static singleton.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBarView : MonoBehaviour
{
    #region ATTRIBUTES

    public static EnergyBarView instance;

    public Text remainingEnergyText;
    public Image energyBarFillImage;
    public Image apFullIndicator;

    #endregion

    private void Start()
    {
        // Only the first instance to start is registered. Later instances still run Update but are
        // not reachable through instance.
        if (instance == null)
        {
            instance = this;
        }
    }


    #region UNITY METHODS

    void Update()
    {
        // Nothing is drawn until the input controller, its local player controller and that
        // controller's player all exist.
        if (InputController.instance != null && InputController.instance.localPlayerController != null && InputController.instance.localPlayerController.player != null)
        {
            remainingEnergyText.text = (int)InputController.instance.localPlayerController.player.ActionPoints + "";

            // The fill is current over maximum action points, so 5 of 10 fills half the bar.
            energyBarFillImage.fillAmount = (float)(InputController.instance.localPlayerController.player.ActionPoints / Mod.Instance.MaximumActionPoint);

            // The indicator is toggled only when its active state must change.
            if (InputController.instance.localPlayerController.player.ActionPoints >= Mod.Instance.MaximumActionPoint)
            {
                if (!apFullIndicator.gameObject.activeSelf)
                {
                    apFullIndicator.gameObject.SetActive(true);
                }
            }
            else
            {
                if (apFullIndicator.gameObject.activeSelf)
                {
                    apFullIndicator.gameObject.SetActive(false);
                }
            }
        }
    }

    #endregion
}
