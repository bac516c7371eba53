/*
 * Shows one card and routes its button presses. Awake wires the card's own tap button, if it has
 * one, and the four action buttons. InitUI must then run to store the card, fill the texts and
 * sprites and choose which buttons appear. Add and remove go straight to the deck manager, while
 * details and upgrade both open the deck screen's card popup for the stored card.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card as the UI shows it: name, costs, description, amount, rarity art, and for the deck
/// screen the add, remove, details and upgrade buttons. A tap on the card calls onCardTapped.
/// </summary>
public class CardUIView : MonoBehaviour
{
    public enum AmountType { NONE, OVERALL, CUSTOM }
    public enum ActionMode { NONE, ADD, REMOVE }

    public delegate void OnCardTapped();

    public Text nameText;
    public Text apText;
    public Text descriptionText;
    public Text amountText;
    public Image background;
    public Image rarityImage;
    public Image apImage;
    public Image levelIcon;
    public Button detailsButton;
    public Button upgradeButton;
    public Button addButton;
    public Button removeButton;

    public int customAmount;
    public OnCardTapped onCardTapped;

    private Card assignedCard;
    private ActionMode showActions = ActionMode.NONE;

    public Card AssignedCard
    {
        get { return assignedCard; }
    }

    public ActionMode ShowActions
    {
        get { return showActions; }
    }

    void Awake()
    {
        // The Button on the card itself is optional; without it, taps never reach onCardTapped.
        Button cardButton = GetComponent<Button>();
        if (cardButton != null)
        {
            cardButton.onClick.AddListener(OnCardClicked);
        }
        addButton.onClick.AddListener(OnAddClicked);
        removeButton.onClick.AddListener(OnRemoveClicked);
        detailsButton.onClick.AddListener(OnDetailsClicked);
        // Upgrade shares the details handler, so both buttons open the same popup.
        upgradeButton.onClick.AddListener(OnDetailsClicked);
    }

    /// <summary>
    /// Only stores the value; it is shown on the next InitUI call with AmountType.CUSTOM.
    /// </summary>
    public void SetCustomAmount(int amount)
    {
        customAmount = amount;
    }

    /// <summary>
    /// Fills the view; inGame is the match hand, which shows no rarity or level art.
    /// </summary>
    public void InitUI(Card card, bool showName, bool showCosts, bool showDescription, AmountType amountType, ActionMode actionMode, bool inGame = false)
    {
        assignedCard = card;
        showActions = actionMode;

        nameText.gameObject.SetActive(showName);
        nameText.text = card.Name;
        apText.gameObject.SetActive(showCosts);
        apText.text = card.ActionPointCosts.AsInt() + "";
        descriptionText.gameObject.SetActive(showDescription);
        descriptionText.text = card.Description;

        // With NONE the text is only hidden, so any earlier value stays in it.
        amountText.gameObject.SetActive(amountType != AmountType.NONE);
        if (amountType == AmountType.OVERALL)
        {
            // Counts the inventory entries with this card's type ID; three entries give "x3".
            amountText.text = "x" + DataManager.Instance.PlayerInventoryData.Data.GetInventoryAmount(card.CardTypeID);
        }
        else if (amountType == AmountType.CUSTOM)
        {
            amountText.text = "x" + customAmount;
        }

        // In the match hand the prefab's own sprites stay unchanged.
        if (!inGame)
        {
            bool isUpgrade = card.IsCraftingUpgradeCard();
            background.sprite = isUpgrade ? Mod.Instance.UpgradeCardBG : Mod.Instance.GetCardBackgroundForType(card);
            rarityImage.sprite = Mod.Instance.GetSpriteForRarity(card.Rarity, isUpgrade);
            apImage.sprite = Mod.Instance.GetAPSpriteForRarity(card.Rarity);
            levelIcon.sprite = Mod.Instance.GetIconForLevel(card.CardLevel);
        }

        addButton.gameObject.SetActive(actionMode == ActionMode.ADD);
        // Add is clickable only while the deck holds fewer copies than the player owns; owning 2
        // with 2 in the deck disables it.
        addButton.interactable = actionMode == ActionMode.ADD
            && DeckManager.Instance.GetAmountInDeck(card.CardTypeID) < DataManager.Instance.PlayerInventoryData.Data.GetInventoryAmount(card.CardTypeID);
        removeButton.gameObject.SetActive(actionMode == ActionMode.REMOVE);
        // Upgrade and details never show together, and with ActionMode.NONE neither shows.
        bool upgradable = actionMode != ActionMode.NONE && card.CanBeUpgraded();
        upgradeButton.gameObject.SetActive(upgradable);
        detailsButton.gameObject.SetActive(actionMode != ActionMode.NONE && !upgradable);
    }

    private void OnCardClicked()
    {
        // No listener may be set, so the delegate is checked first.
        if (onCardTapped != null)
        {
            onCardTapped();
        }
    }

    private void OnAddClicked()
    {
        // assignedCard is the card from the last InitUI call.
        DeckManager.Instance.AddToDeck(assignedCard);
    }

    private void OnRemoveClicked()
    {
        DeckManager.Instance.RemoveFromDeck(assignedCard);
    }

    private void OnDetailsClicked()
    {
        MainMenu.instance.deckManagementPanel.OnCardButtonClicked(assignedCard);
    }
}
