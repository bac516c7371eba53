/*
 * Keeps the player's stored deck in line with their card inventory and saves it. Update polls the
 * inventory's LastUpdate timestamp, and a newer value runs OnInventoryFetched. That handler either
 * seeds a starter inventory or auto-fills the deck from starter, upgrade, Production and other
 * owned cards. Edits end by passing a Deck to StorePlayerHand, which sends it to GameSparksManager
 * and also writes it as JSON to PlayerPrefs. The counting helpers tally copies per card type ID,
 * either for Mod.Instance.StoredDeck or for a list the caller passes in.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeckManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the most recently awoken instance wins, and it is null until one has
    /// awoken.
    /// </summary>
    private static DeckManager _instance = null;
    public static DeckManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// LastUpdate value of the inventory last handled by OnInventoryFetched; it starts at 0, so the
    /// first positive timestamp triggers handling.
    /// </summary>
    long lastInventoryUpdate;

    void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // OnInventoryFetched records the timestamp it saw, so each new inventory value is handled
        // once. While Data is still null, it returns before recording, and this fires again next
        // frame.
        if (DataManager.Instance.PlayerInventoryData.LastUpdate > lastInventoryUpdate)
        {
            OnInventoryFetched();
        }
    }

    /// <summary>
    /// Clamps a card's deck count to the owned count by removing surplus copies one at a time, each
    /// removal storing the deck separately. Example: total 2 with 5 in deck gives difference 3,
    /// three RemoveFromDeck calls, and a return of 2.
    /// </summary>
    public int SanitizeDeckAmount(int totalAmount, int inDeckAmount, Card card)
    {
        if(totalAmount < inDeckAmount)
        {
            int difference = inDeckAmount - totalAmount;
            for (int i = 0; i < difference; i++)
            {
                RemoveFromDeck(card);
            }
            return inDeckAmount - difference;
        }
        return inDeckAmount;
    }

    public int GetAmountInDeck(int cardID)
    {
        
        List<Card> currentDeck = Mod.Instance.StoredDeck;
        return GetAmountInDeck(cardID, currentDeck);
    }

    public int GetAmountInDeck(int cardID, List<Card> explicitDeck)
    {

        // Builds the full tally and looks up one ID; an absent ID counts as 0.
        Dictionary<int, int> cardsInDeck = GetCardCountsInDeck(explicitDeck);
        if (cardsInDeck.ContainsKey(cardID))
        {
            return cardsInDeck[cardID];
        }
        return 0;
    }

    public Dictionary<int, int> GetCardCountsInDeck()
    {
        List<Card> currentDeck = Mod.Instance.StoredDeck;
        return GetCardCountsInDeck(currentDeck);
    }

    public Dictionary<int, int> GetCardCountsInDeck( List<Card> currentDeck)
    {
        // Example: type IDs [3, 3, 7] give {3: 2, 7: 1}; an empty deck gives an empty dictionary.
        Dictionary<int, int> cards = new Dictionary<int, int>();
        foreach (Card c in currentDeck)
        {
            if (cards.ContainsKey(c.CardTypeID))
            {
                cards[c.CardTypeID] = cards[c.CardTypeID] + 1;
            }
            else
            {
                cards[c.CardTypeID] = 1;
            }
        }
        return cards;
    }

    public void RemoveFromDeck(Card c)
    {
        List<Card> currentDeck = Mod.Instance.StoredDeck;
        List<Card> updatedDeck = new List<Card>();
        // Only the first card whose type ID matches is skipped, and the rest keep their order. If
        // none matches, the unchanged deck is still stored.
        bool foundFirst = false;
        foreach (Card curCard in currentDeck)
        {
            if (!foundFirst && curCard.CardTypeID == c.CardTypeID)
            {
                foundFirst = true;
                continue;
            }
            updatedDeck.Add(curCard);
        }
        Deck d = new Deck();
        List<int> cardTypeIDs = new List<int>();
        foreach (Card deckCard in updatedDeck)
        {
            cardTypeIDs.Add(deckCard.CardTypeID);
        }
        d.deck = cardTypeIDs.ToArray();
        StorePlayerHand(d);
    }

    //this shouldn't be needed anymore, as storeddeck automatically loads in a preferred deck
    [System.Obsolete]
    public bool IsAutoFillNeeded()
    {
        List<Card> currentDeck = Mod.Instance.StoredDeck;

        if (currentDeck == null)
        {
            currentDeck = new List<Card>();
        }

        PlayerInventoryData playerInventoryData = DataManager.Instance.PlayerInventoryData.Data;

        // Target is the smaller of the inventory entry count and DeckSize. With 7 entries the
        // target is 7, so a 5-card deck reports true.
        int inventorySize = Mathf.Min(playerInventoryData.cards.Length, DeckSize);

        return Mod.Instance.StoredDeck.Count < inventorySize;
    }

    public void AutoFillStoredDeck()
    {
        List<Card> currentDeck = Mod.Instance.StoredDeck;

        if (currentDeck == null)
        {
            currentDeck = new List<Card>();
        }else
        {
            // Disabled cards are dropped from the stored deck list before it is counted.
            currentDeck.RemoveAll((Card e) => { return !e.IsEnabled; });
        }

        PlayerInventoryData playerInventoryData = DataManager.Instance.PlayerInventoryData.Data;

        // The target size is the starter list's length, not DeckSize.
        int inventorySize = Mod.Instance.InitialCardInventory.Count;

        if (Mod.Instance.StoredDeck.Count < inventorySize)
        {
            // Example: a starter list of 8 with 5 cards left gives 3 slots. Each pass below stops
            // once this reaches 0.
            int addAmount = inventorySize - Mod.Instance.StoredDeck.Count;

            //doesn't account for certain cards absent, such as random delivery

            //first fill starter in order to help tutorial
            for (int i = 0; i < Mod.Instance.InitialCardInventory.Count; i++)
            {
                if (addAmount == 0)
                {
                    break;
                }
                // Starter IDs are added in list order without checking copies already in the deck;
                // unknown IDs and crafting upgrade cards are skipped.
                int id = Mod.Instance.InitialCardInventory[i];
                Card c = Mod.Instance.GetCardByID(id);
                if (c == null)
                {
                    continue;
                }
                if (c.IsCraftingUpgradeCard() == true)
                {
                    continue;
                }
                currentDeck.Add(Mod.Instance.GetCardByID(id));
                addAmount--;
            }
            
            // Adds at most one copy of each inventory card whose exact runtime type is CityUpgrade
            // or RoadUpgrade; subclasses fail the GetType comparison.
            for (int i = 0; i < playerInventoryData.cards.Length; i++)
            {
                if (addAmount == 0)
                {
                    break;
                }
                // int.Parse throws on a card ID that is not a whole number.
                int id = int.Parse(playerInventoryData.cards[i].card.id);
                Card c = Mod.Instance.GetCardByID(id);
                if (c == null)
                {
                    continue;
                }
                if(c.IsCraftingUpgradeCard() == true)
                {
                    continue;
                }
                if (c.GetType() != typeof(CityUpgrade) && c.GetType() != typeof(RoadUpgrade))
                {
                    continue;
                }
                int amountInDeck = GetAmountInDeck(id, currentDeck);
                if (amountInDeck < 1)
                {
                    currentDeck.Add(Mod.Instance.GetCardByID(id));
                    addAmount--;
                }
            }

            //shuffle all the cards for a random one
            List<int> allCards = new List<int>();
            // Shuffles a list of indices, so Production cards are tried in random order while the
            // inventory itself keeps its order.
            for (int i = 0; i < playerInventoryData.cards.Length; i++)
            {
                allCards.Add(i);
            }
            allCards.ShuffleList();
            for (int i = 0; i < allCards.Count; i++)
            {
                if (addAmount == 0)
                {
                    break;
                }
                int id = int.Parse(playerInventoryData.cards[allCards[i]].card.id);
                Card c = Mod.Instance.GetCardByID(id);
                if (c == null)
                {
                    continue;
                }
                if (c.GetType() != typeof(Production))
                {
                    continue;
                }
                if (c.IsCraftingUpgradeCard() == true)
                {
                    continue;
                }
                int amountInDeck = GetAmountInDeck(id, currentDeck);
                int amountInInventory = playerInventoryData.GetInventoryAmount(id);
                // Copies are capped at the owned amount from the inventory.
                if (amountInDeck < amountInInventory)
                {
                    currentDeck.Add(Mod.Instance.GetCardByID(id));
                    addAmount--;
                }
            }

            // The last pass takes any non-upgrade card, again only up to its owned amount.
            for (int i = 0; i < allCards.Count; i++)
            {
                if (addAmount == 0)
                {
                    break;
                }
                int id = int.Parse(playerInventoryData.cards[i].card.id);
                Card c = Mod.Instance.GetCardByID(id);
                if (c == null)
                {
                    continue;
                }
                if (c.IsCraftingUpgradeCard() == true)
                {
                    continue;
                }
                int amountInDeck = GetAmountInDeck(id, currentDeck);
                int amountInInventory = playerInventoryData.GetInventoryAmount(id);
                if (amountInDeck < amountInInventory)
                {
                    currentDeck.Add(Mod.Instance.GetCardByID(id));
                    addAmount--;
                }
            }

            // Only reached when the deck was short; at or above the target, nothing is saved.
            Deck storedDeck = new Deck(currentDeck);

            StorePlayerHand(storedDeck);
        }
    }

    /// <summary>
    /// Fixed 10-card cap used by AddToDeck and IsAutoFillNeeded.
    /// </summary>
    public int DeckSize
    {
        get
        {
            return 10;
        }
    }

    public void AddToDeck(Card c)
    {
        //fail-safe to not go over allowed amount in deck
        if (GetAmountInDeck(c.CardTypeID) >= DataManager.Instance.PlayerInventoryData.Data.GetInventoryAmount(c.CardTypeID))
        {
            // A refused card returns without storing anything.
            return;
        }
        //fail-safe to not let crafting upgrade cards end up in deck
        if (c.IsCraftingUpgradeCard() == true)
        {
            return;
        }
        List<Card> currentDeck = Mod.Instance.StoredDeck;
        // At the cap the card is not added, but the unchanged deck is still stored.
        if(currentDeck.Count < DeckSize)
        {
            currentDeck.Add(c);
        }

        //stored deck for later use
        Deck d = new Deck();
        List<int> cardTypeIDs = new List<int>();
        foreach (Card deckCard in currentDeck)
        {
            cardTypeIDs.Add(deckCard.CardTypeID);
        }
        d.deck = cardTypeIDs.ToArray();
        StorePlayerHand(d);
    }

    public void StorePlayerHand(Deck newDeck)
    {
        // The deck is sent remotely first, then saved on the device.
        GameSparksManager.Instance.StorePlayerDeck(newDeck);
        StorePlayerHandLocally(newDeck);
    }

    public void StorePlayerHandLocally(Deck newDeck)
    {
        string id = DataManager.Instance.GetGameSparksID();
        // The key joins "deck" with the GameSparks ID, so each account on a device keeps its own
        // saved deck.
        PlayerPrefs.SetString("deck" + id, JsonUtility.ToJson(newDeck));
    }

    public List<Card> LoadPlayerHandLocally()
    {
        List<Card> currentDeck = new List<Card>();
        string id = DataManager.Instance.GetGameSparksID();
        // A missing key yields an empty list.
        if (PlayerPrefs.HasKey("deck" + id))
        {
            string json = PlayerPrefs.GetString("deck" + id);
            Deck d = JsonUtility.FromJson<Deck>(json);
            if (d != null && d.deck != null)
            {
                for (int i = 0; i < d.deck.Length; i++)
                {
                    // IDs that GetCardByID does not resolve are dropped, so the result can be
                    // shorter than the saved array.
                    Card c = Mod.Instance.GetCardByID(d.deck[i]);
                    if (c != null)
                    {
                        currentDeck.Add(c);
                    }                    
                }
            }
        }
        return currentDeck;
    }

    public void OnInventoryFetched()
    {
        if (DataManager.Instance.PlayerInventoryData.Data == null)
        {
            return;
        }
        lastInventoryUpdate = DataManager.Instance.PlayerInventoryData.LastUpdate;
        // An empty inventory gets the starter set; otherwise the stored deck is auto-filled.
        if (DataManager.Instance.PlayerInventoryData.Data.cards.Length == 0)
        {
            Mod.Instance.SetupStartInventory();
        }
        else
        {
            DeckManager.Instance.AutoFillStoredDeck();
        }
    }

    public void OnInventoryFetched(PlayerInventoryData data)
    {
        // Reads DataManager's current timestamp and inventory and branches the same way as the
        // parameterless overload, without its null check on Data.
        lastInventoryUpdate = DataManager.Instance.PlayerInventoryData.LastUpdate;
        if (DataManager.Instance.PlayerInventoryData.Data.cards.Length == 0)
        {
            Mod.Instance.SetupStartInventory();
        }
        else
        {
            DeckManager.Instance.AutoFillStoredDeck();
        }
    }
}
