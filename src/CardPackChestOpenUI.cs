/*
 * Reveals the cards of an opened victory pack one tap at a time, or all at once, and lays the
 * revealed cards out in a container. Init draws the card list and the amount for each card,
 * OnTapped pops the last remaining card into the two display views and drives the animator, and
 * AddCurrentCardToContainer then copies that card into the container. Both reveal paths take cards
 * from the end of the gifts list, so Init must run before either.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardPackChestOpenUI : MonoBehaviour {

    /// <summary>
    /// Set in Start, so it refers to the last instance started and is null before that.
    /// </summary>
    public static CardPackChestOpenUI instance = null;

    private List<Card> gifts;
    /// <summary>
    /// Amounts are looked up by Card, so every card in gifts needs a key here or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<Card, int> giftAmounts;
    private CardPack pack;
    private Card currentCard;

    public GameObject cardContainer;
    public GameObject cardPrefab;
    public GameObject card;
    public GameObject cardEarned;
    public Text packName;
    public Text giftAmountText;
    public Image backImage;
    public Image backEffect;
    public Button collectButton;

    /// <summary>
    /// OnTapped ignores taps until this is true.
    /// </summary>
    public bool readyForTap = false;

    private void Start()
    {
        instance = this;
    }

    private void Update()
    {
    }

    public void Init(CardPack pack)
    {
        this.pack = pack;
        this.packName.text = pack.packName;
        this.gifts = CardPackController.Instance.OpenVictoryPack(pack.packID);
        this.giftAmounts = CardPackController.Instance.CompressGifts(gifts);
        this.giftAmountText.text = string.Empty + gifts.Count;
        this.collectButton.interactable = false;
        this.collectButton.gameObject.SetActive(false);
        Debug.Log("I make collect button false");
    }

    public void OnCollectAllClicked()
    {
        this.collectButton.interactable = false;
        this.collectButton.gameObject.SetActive(false);

        // Empties gifts from the end and gives each remaining card its own view with its looked-up
        // amount, so later taps find nothing left.
        while (gifts.Count > 0)
        {
            Card card = gifts[gifts.Count - 1];
            this.currentCard = card;
            gifts.RemoveAt(gifts.Count - 1);

            int giftAmount = giftAmounts[card];
            GameObject cardObject = GameObject.Instantiate(cardPrefab);
            cardObject.GetComponent<CardUIView>().SetCustomAmount(giftAmount);
            cardObject.GetComponent<CardUIView>().InitUI(card, true, false, false, CardUIView.AmountType.CUSTOM, CardUIView.ActionMode.NONE);
            cardObject.transform.SetParent(cardContainer.transform, false);
        }

        GetComponent<Animator>().SetTrigger("collectTrigger");

    }

    public void OnTapped()
    {
        if (readyForTap)
        {
            
            if (gifts.Count == 0)
            {
                return;
            }

            Card card = gifts[gifts.Count - 1];

            // The back sprites are chosen from the card's rarity and whether it is a crafting
            // upgrade card.
            backEffect.sprite = Mod.Instance.GetCardBackEffect(card.IsCraftingUpgradeCard());
            backImage.sprite = Mod.Instance.GetCardBackImage(card.Rarity, card.IsCraftingUpgradeCard());
            this.currentCard = card;
            gifts.RemoveAt(gifts.Count - 1);

            int giftAmount = giftAmounts[card];
            this.card.GetComponent<CardUIView>().SetCustomAmount(giftAmount);
            this.card.GetComponent<CardUIView>().InitUI(card, true, false, false, CardUIView.AmountType.CUSTOM, CardUIView.ActionMode.NONE);
            cardEarned.GetComponent<CardUIView>().SetCustomAmount(giftAmount);
            cardEarned.GetComponent<CardUIView>().InitUI(card, true, false, false, CardUIView.AmountType.CUSTOM, CardUIView.ActionMode.NONE);


            // Once the last card is shown, the animator gets the end flag along with the usual
            // click trigger.
            if (gifts.Count == 0)
            {
                GetComponent<Animator>().SetBool("end", true);
                collectButton.interactable = false;
            }

            GetComponent<Animator>().SetTrigger("click");
        }
    }

    public void AddCurrentCardToContainer()
    {
        GameObject cardObject = GameObject.Instantiate(cardPrefab);
        // The amount is read back from the tap view set in OnTapped, so this expects to run after
        // a tap. It clears currentCard and refreshes the remaining count.
        cardObject.GetComponent<CardUIView>().SetCustomAmount(card.GetComponent<CardUIView>().customAmount);
        cardObject.GetComponent<CardUIView>().InitUI(currentCard, true, false, false, CardUIView.AmountType.CUSTOM, CardUIView.ActionMode.NONE);
        cardObject.transform.SetParent(cardContainer.transform, false);
        this.currentCard = null;
        giftAmountText.text = string.Empty + gifts.Count;
    }



}
