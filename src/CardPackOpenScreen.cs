/*
 * Rolls six cards for a card pack on the client, asks the game backend to consume the pack, and on
 * success credits the cards and plays a reveal that shows one distinct card at a time. Open calls
 * DrawGifts, which picks cards by rarity through DrawRandomCardToGift and CalculateChance, then
 * sends the request. The success callback adds the cards to the inventory and starts
 * SetupCardPack. Taps read in Update start two folding animations, tapping the revealed card calls
 * PrepareNextGiftView until every entry is shown, and the animator's final flash state then hides
 * the screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melmera.Utils;


public class CardPackOpenScreen : MonoBehaviour
{
    public Text cardPackName;
    public RectTransform cardsContainer;
    public GameObject backCard;
    public GameObject cardPrefab;
    public Text giftCount;

    public GameObject cardEarned;

    private Animator animationObject;
    /// <summary>
    /// Maps card type ID to the number of copies drawn; it is null before any draw and after a
    /// failed request.
    /// </summary>
    private Dictionary<int, int> gifts;
    public bool waitingForTap = false;
    public int _packID = 0;
    private bool isGift = false;
    private bool packRemoved = false;
    /// <summary>
    /// True while a backend request is outstanding; Open ignores calls until a callback clears it.
    /// </summary>
    private bool waitingForAnswer = false;
    public int currentGiftIndex = 0;
    private CardFoldingAnimation backFolder;
    private CardFoldingAnimation frontFolder;
    private bool finalSignaled = false;
    private bool canStartFolding = true;



    private void Awake()
    {
        animationObject = GetComponent<Animator>();
    }

    void Start()
    {
    }

    public void Open(int packID, bool isGift = false)
    {
        if (waitingForAnswer)
        {
            return;
        }

        this.isGift = isGift;
        this.packRemoved = false;
        // The cards are rolled locally before the request; the callbacks then credit them or drop
        // them.
        if (DrawGifts(packID, isGift))
        {
            waitingForAnswer = true;
            if (this.isGift)
            {
                GameSparksManager.Instance.OpenGiftCard(_packID, OnSuccessfulCardPackOpen, OnFailedCardPackOpen);
                packRemoved = true;
            }
            else
            {
                GameSparksManager.Instance.RemoveCardPack(_packID, OnSuccessfulCardPackOpen, OnFailedCardPackOpen);
                packRemoved = true;
            }
        }
    }

    public void OnSuccessfulCardPackOpen(int packID)
    {
        // Credits the rolled cards only after the backend confirms that the pack was removed or
        // the gift was opened.
        foreach (KeyValuePair<int, int> kvp in gifts)
        {
            GameSparksManager.Instance.AddCardToInventory(kvp.Key, kvp.Value);
        }
        SetupCardPack(packID);
        waitingForAnswer = false;
    }

    public void OnFailedCardPackOpen(int packID)
    {
        waitingForAnswer = false;
        gifts = null;
        packRemoved = false;
    }

    public int DrawRandomCardToGift(Card.CardRarity rarity, bool isGift)
    {
        // Collects candidates of the requested rarity. Crafting upgrade cards qualify only when
        // their original card exists, is a Production card, and is owned by the player.
        List<Card> cards = Mod.Instance.GetAllCardsFiltered(true, true, true, true, true, true);
        List<int> consideredRange = new List<int>();

        foreach (Card c in cards)
        {
            if (c.Rarity != rarity)
            {
                continue;
            }

            if (c.IsCraftingUpgradeCard())
            {
                if (c.GetOriginal() == null)
                {
                    continue;
                }

                if (c.GetOriginal().GetType() != typeof(Production))
                {
                    continue;
                }
            }

            if (c.IsCraftingUpgradeCard() && !DataManager.Instance.PlayerInventoryData.Data.HasOriginalCardForUpgradeID(c.CardTypeID))
            {
                continue;
            }

            consideredRange.Add(c.CardTypeID);
        }

        //Berechnung
        List<int> chanceRange = new List<int>();
        // Builds a weighted pool in which each candidate ID appears as many times as
        // CalculateChance returns, so a uniform pick favors higher weights. With weights 3 and 1,
        // the first card wins three times in four.
        for (int i = 0; i < consideredRange.Count; i++)
        {

            int chanceFactor = CalculateChance(consideredRange[i], consideredRange, isGift);
            while (chanceFactor > 0)
            {
                chanceFactor--;
                chanceRange.Add(consideredRange[i]);
            }
        }


        // When every weight is zero, the pick falls back to a uniform choice among the candidates.
        // At least one candidate must pass the filters, or indexing the empty list throws.
        if (chanceRange.Count == 0)
        {
            return consideredRange[Random.Range(0, consideredRange.Count)];
        }

        return chanceRange[Random.Range(0, chanceRange.Count)];

    }

    public int CalculateChance(int cardID, List<int> range, bool isGift)
    {
        Dictionary<int, int> cardInventory = DataManager.Instance.PlayerInventoryData.Data.GetInventoryCache();
        int amountCards = DataManager.Instance.PlayerInventoryData.Data.cards.Length;
        Card card = Mod.Instance.GetCardByID(cardID);
        int sumFactor = 0;
        for (int i = 0; i < range.Count; i++)
        {
            Card currentCard = Mod.Instance.GetCardByID(range[i]);
            sumFactor += currentCard.GiftChanceFactor;
        }

        // The expected number of copies is the card's share of all candidates' chance factors
        // times the inventory's cards length, and the player's owned amount is subtracted. For
        // example, a factor of 2 out of a total of 10 with 20 inventory entries gives 4: owning 1
        // yields a weight of 3, and owning 5 yields 0.
        float percentage = (float)card.GiftChanceFactor / sumFactor * amountCards;
        float inventoryAmount = cardInventory[cardID];
        // During a gift opening, the first unowned candidate weighed uses up the session bonus,
        // and that card then dominates the pool for this slot.
        if (isGift && inventoryAmount == 0 && DataManager.Instance.giveSessionBonus)
        {

            DataManager.Instance.giveSessionBonus = false;
            percentage *= 10000;
        }

        return Mathf.Max(Mathf.CeilToInt(percentage - inventoryAmount), 0);

    }

    public bool DrawGifts(int packID, bool isGift)
    {
        _packID = packID;
        CardPack pack = Mod.Instance.GetCardPack(packID);
        if (pack == null)
        {
            return false;
        }

        cardPackName.text = pack.packName;

        // The rarity mix is fixed at three common, two rare and one legendary for every pack; the
        // pack is looked up only for its name and to check that it exists.
        int gift1 = DrawRandomCardToGift(Card.CardRarity.COMMON, isGift);
        int gift2 = DrawRandomCardToGift(Card.CardRarity.COMMON, isGift);
        int gift3 = DrawRandomCardToGift(Card.CardRarity.COMMON, isGift);
        int gift4 = DrawRandomCardToGift(Card.CardRarity.RARE, isGift);
        int gift5 = DrawRandomCardToGift(Card.CardRarity.RARE, isGift);
        int gift6 = DrawRandomCardToGift(Card.CardRarity.LEGENDARY, isGift);

        gifts = new Dictionary<int, int>();
        // Duplicate draws merge into counts, so drawing the same common twice leaves five entries,
        // one of them with a value of 2.
        foreach (int gift in new int[] { gift1, gift2, gift3, gift4, gift5, gift6 })
        {
            if (gifts.ContainsKey(gift))
            {
                gifts[gift]++;
                continue;
            }
            gifts.Add(gift, 1);
        }
        return true;
    }

    public void SetupCardPack(int packID)
    {
        backFolder = new CardFoldingAnimation();
        frontFolder = new CardFoldingAnimation();
        animationObject = GetComponent<Animator>();
        if (PrepareNextGiftView())
        {
            waitingForTap = true;
            gameObject.SetActive(true);
            // Only the animator bool that matches packID is set; an ID outside 1 to 4 leaves all
            // four false.
            for (int i = 1; i <= 4; i++)
            {
                if (packID == i)
                {
                    animationObject.SetBool("pack" + i, true);
                    continue;
                }
                animationObject.SetBool("pack" + i, false);
            }
            animationObject.SetBool("finish", false);
        }
        else
        {
            return;
        }
    }

    public bool PrepareNextGiftView()
    {
        if (gifts == null)
        {
            return false;
        }

        if (currentGiftIndex >= gifts.Count)
        {
            return false;
        }

        // Walks the dictionary to the entry at currentGiftIndex, replaces the shown card with it
        // and advances the index.
        int index = 0;
        foreach (KeyValuePair<int, int> kvp in gifts)
        {
            if (currentGiftIndex == index)
            {
                Utils.DestroyAllChildren(cardsContainer.gameObject);
                GameObject cardObject = GameObject.Instantiate(cardPrefab);

                CardUIView view = cardObject.GetComponent<CardUIView>();
                view.InitUI(Mod.Instance.GetCardByID(kvp.Key), true, true, false, CardUIView.AmountType.CUSTOM, CardUIView.ActionMode.NONE);
                view.SetCustomAmount(kvp.Value);
                view.onCardTapped = OnFrontCardClick;
                cardObject.transform.SetParent(cardsContainer, false);

                cardsContainer.localScale = new Vector3(0, cardsContainer.localScale.y, cardsContainer.localScale.z);
                currentGiftIndex++;
                cardsContainer.gameObject.SetActive(true);
                break;

            }
            index++;
        }
        return true;
    }

    public void OnBackCardClick()
    {

        // The guard keeps a second tap from restarting both folds; OnFrontCardClick re-arms it.
        if (canStartFolding)
        {
            backFolder.Setup(0.3f, 0.4f, backCard, false, 0f);
            frontFolder.Setup(0.7f, 0.4f, cardsContainer.gameObject, true, 1.45f);
            canStartFolding = false;
        }
    }

    public void OnFrontCardClick()
    {
        canStartFolding = true;
        // Acts only after the front fold has finished and while no back-card tap is awaited, and
        // restores both scales before showing the next card.
        if (frontFolder.isFinished && waitingForTap == false)
        {
            waitingForTap = true;
            animationObject.SetTrigger("cardOn");

            backCard.transform.localScale = backFolder.originalScale;
            cardsContainer.localScale = frontFolder.originalScale;


            // When no entries are left, the index resets, and the animator's finish flag and click
            // trigger end the sequence.
            if (!PrepareNextGiftView())
            {
                waitingForTap = false;
                currentGiftIndex = 0;
                animationObject.SetBool("finish", true);
                animationObject.SetTrigger("click");
            }
        }
    }

    void Update()
    {
        if (backFolder != null)
        {
            if (!backFolder.isFinished)
            {
                backFolder.Update(Time.deltaTime);
            }
        }



        if (frontFolder != null)
        {
            if (!frontFolder.isFinished)
            {
                frontFolder.Update(Time.deltaTime);
            }
        }

        if (gifts != null)
        {
            // Shows the current card plus those still to come: with five entries and the second
            // one showing, 1 + 5 - 2 gives 4.
            giftCount.text = string.Empty + (1 + gifts.Count - currentGiftIndex);
        }
        

        // The screen closes on the frame the animator leaves the FLASH Final state, which is
        // detected by remembering that the state was entered.
        if (animationObject.GetCurrentAnimatorStateInfo(0).IsName("FLASH Final"))
        {
            finalSignaled = true;
        }

        if (finalSignaled)
        {
            if (!animationObject.GetCurrentAnimatorStateInfo(0).IsName("FLASH Final"))
            {
                finalSignaled = false;
                cardEarned.SetActive(false);
                this.gameObject.SetActive(false);
            }
        }

        if (waitingForTap)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Without gifts, a tap just closes the screen. Otherwise it triggers the animator
                // and starts the folds, then stops listening until the front card is tapped.
                if (gifts == null)
                {
                    this.gameObject.SetActive(false);

                }
                else
                {
                    animationObject.SetTrigger("click");
                    OnBackCardClick();
                    waitingForTap = false;
                }
            }
        }
    }
}
