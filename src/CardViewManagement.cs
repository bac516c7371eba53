/*
 * Displays one card in the deck management screen and passes its button clicks to the
 * DeckManagementPanel. Initialize stores the card and lets it fill in the text, icon and
 * level-star fields; the name can then be switched to the card's popup title.
 */
using UnityEngine;
using UnityEngine.UI;
using TrueSync;

public class CardViewManagement : MonoBehaviour {
    public Text energyNeedText;
    public Image levelIcon;
    public Text cardNameText;
    public Text detailsText;
    public Text amountText;
    [Tooltip("Value: Number of incrediences availble / needed")]
	
	public Card assignedCard;
    
    /// <summary>
    /// When set, the name field shows PopupTitle instead of the name InitializeView wrote.
    /// </summary>
    public bool usePopupName;

    public GameObject levelStarContainer;
    public GameObject levelStarPrefab;


    public void Initialize(Card card, int amount)
    {
        assignedCard = card;
        // The card fills in its own view. The given amount goes to amountText, and the same prefab
        // is used to build the level stars under levelStarContainer.
        card.InitializeView(gameObject, energyNeedText, cardNameText, detailsText, false, false, amountText, amount, null, levelIcon, levelStarContainer, levelStarPrefab);
        if (usePopupName)
        {
            cardNameText.text = card.PopupTitle;
        }
    }

    public void OnUseButtonClicked()
    {
        // The click passes along whichever card the last call to Initialize stored.
        MainMenu.instance.deckManagementPanel.GetComponent<DeckManagementPanel>().OnCardButtonClicked(assignedCard);
    }
}
