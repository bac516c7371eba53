using UnityEngine;
using UnityEngine.UI;
using TrueSync;

/// <summary>
/// A card of the mod: played on a city, a road or the map. Subclasses say where it applies and what
/// it does; the base refuses everywhere.
/// </summary>
[System.Serializable]
public class Card {

    public enum CardRarity {
        COMMON = 0,
        RARE = 1,
        LEGENDARY = 2
    }

    [SerializeField] private int cardTypeID;
    [SerializeField] private string name;
    [SerializeField] private string popupTitle;
    [SerializeField] private string description;
    [SerializeField] private string specialEffect = "";
    [SerializeField] private CardRarity rarity;
    [SerializeField] private FP actionPointCosts;
    [SerializeField] private bool isEnabled = true;

    [Tooltip("true for an upgrade token, which is spent to upgrade the card that names it")]
    [SerializeField] private bool isCraftingUpgradeCard;

    [Tooltip("the upgrade token consumed when this card is upgraded")]
    [SerializeField] private int upgradeCardID;

    [Tooltip("weight of this card when a gift is drawn")]
    [SerializeField] private int giftChanceFactor = 1;

    private int opponentCardLevel = -1;

    public int CardTypeID { get { return cardTypeID; } }
    public string Name { get { return name; } }
    public string PopupTitle { get { return string.IsNullOrEmpty(popupTitle) ? name : popupTitle; } }
    public string Description { get { return description; } }
    public string SpecialEffect { get { return specialEffect ?? string.Empty; } }
    public CardRarity Rarity { get { return rarity; } }
    public FP ActionPointCosts { get { return actionPointCosts; } }
    public bool IsEnabled { get { return isEnabled; } }
    public int UpgradeCardID { get { return upgradeCardID; } }
    public int GiftChanceFactor { get { return giftChanceFactor; } }

    /// <summary>
    /// The local player's level of this card, from the private account data; 1 until it is known.
    /// </summary>
    public int CardLevel {
        get {
            if (DataManager.Instance == null || DataManager.Instance.PlayerPrivateAccountData.Data == null) {
                return 1;
            }
            PrivateDetails details = DataManager.Instance.PlayerPrivateAccountData.Data.details;
            if (details != null && details.privateData != null && details.privateData.cardLevels != null) {
                foreach (CardLevelData entry in details.privateData.cardLevels) {
                    if (entry.id == cardTypeID) {
                        return entry.level;
                    }
                }
            }
            return 1;
        }
    }

    /// <summary>
    /// The level the opponent plays this card at; a negative value means the card's own level.
    /// </summary>
    public int OpponentCardLevel {
        get { return opponentCardLevel < 0 ? CardLevel : opponentCardLevel; }
        set { opponentCardLevel = value; }
    }

    public bool IsCraftingUpgradeCard() {
        return isCraftingUpgradeCard;
    }

    /// <summary>
    /// For an upgrade token: the card it upgrades, or null.
    /// </summary>
    public Card GetOriginal() {
        foreach (Card c in Mod.Instance.GetAllCards) {
            if (!c.IsCraftingUpgradeCard() && c.UpgradeCardID == cardTypeID) {
                return c;
            }
        }
        return null;
    }

    /// <summary>
    /// A card can be upgraded when the player holds the tokens the next level costs.
    /// </summary>
    public bool CanBeUpgraded() {
        if (IsCraftingUpgradeCard()) {
            return false;
        }
        UpgradeCostEntry cost = Mod.Instance.GetUpgradeCostsForCardLevel(CardLevel + 1, Rarity);
        return DataManager.Instance.PlayerInventoryData.Data.GetInventoryAmount(upgradeCardID) >= cost.Tokens;
    }

    /// <summary>
    /// 0=upgrade card, 1=production, 2=building, 3=special attack, 4=command
    /// </summary>
    public virtual int GetCategoryID() {
        return 0;
    }

    public virtual bool ApplyToCity(City city) {
        return false;
    }

    public virtual bool ApplyToConnection(Connection connection) {
        return false;
    }

    public virtual bool ApplyToMap(TSVector position, int playerID) {
        return false;
    }

    public virtual bool IsApplicableToEnemyCity() {
        return false;
    }

    public virtual bool ShouldPlayOnMap() {
        return false;
    }

    /// <summary>
    /// Fills a card view: costs, name, details, amount, level icon and level stars.
    /// </summary>
    public void InitializeView(GameObject view, Text apText, Text nameText, Text detailsText, bool showDetails, bool showAmount,
        Text amountText, int amount, Image background, Image levelIcon, GameObject starContainer, GameObject starPrefab) {
        if (apText != null) {
            apText.text = ActionPointCosts.AsInt() + "";
        }
        if (nameText != null) {
            nameText.text = Name;
        }
        if (detailsText != null) {
            detailsText.text = showDetails ? Description : "";
        }
        if (amountText != null) {
            amountText.text = amount + "";
            amountText.gameObject.SetActive(showAmount || amount > 0);
        }
        if (background != null) {
            background.sprite = Mod.Instance.GetCardBackgroundForType(this);
        }
        if (levelIcon != null) {
            levelIcon.sprite = Mod.Instance.GetIconForLevel(CardLevel);
        }
        if (starContainer != null && starPrefab != null) {
            Utils.DestroyAllChildren(starContainer);
            for (int i = 0; i < CardLevel; i++) {
                GameObject star = GameObject.Instantiate(starPrefab);
                star.transform.SetParent(starContainer.transform, false);
            }
        }
    }
}
