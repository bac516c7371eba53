using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The deck screen: the owned cards that can be added to the deck, and the deck's cards that can
/// be removed; a card's details or upgrade button opens the card info popup.
/// </summary>
public class DeckManagementPanel : MonoBehaviour
{
	public GameObject SelectedCard;
	public CardInfoPopup cardInfoPopup;
	public GameObject cardPrefab;
	public GameObject collectionContainer;
	public GameObject deckContainer;

	private long shownInventoryUpdate = -1;
	private string shownDeck;

	void Update()
	{
		GameData<PlayerInventoryData> inventory = DataManager.Instance.PlayerInventoryData;
		if (inventory.Data == null)
		{
			return;
		}
		string deck = JsonUtility.ToJson(new Deck(Mod.Instance.StoredDeck));
		if (inventory.LastUpdate != shownInventoryUpdate || deck != shownDeck)
		{
			shownInventoryUpdate = inventory.LastUpdate;
			shownDeck = deck;
			Refresh();
		}
	}

	/// <summary>
	/// Rebuilds both lists: one view per owned card kind, and one per card in the deck.
	/// </summary>
	public void Refresh()
	{
		Utils.DestroyAllChildren(collectionContainer);
		Utils.DestroyAllChildren(deckContainer);

		PlayerInventoryData inventory = DataManager.Instance.PlayerInventoryData.Data;
		foreach (Card card in Mod.Instance.GetAllCardsFiltered(true, true, true, true, true, false))
		{
			if (inventory.GetInventoryAmount(card.CardTypeID) > 0)
			{
				AddView(card, collectionContainer, CardUIView.ActionMode.ADD);
			}
		}
		foreach (Card card in Mod.Instance.StoredDeck)
		{
			AddView(card, deckContainer, CardUIView.ActionMode.REMOVE);
		}
	}

	private void AddView(Card card, GameObject container, CardUIView.ActionMode mode)
	{
		GameObject view = Instantiate(cardPrefab);
		view.transform.SetParent(container.transform, false);
		view.GetComponent<CardUIView>().InitUI(card, true, true, false, CardUIView.AmountType.OVERALL, mode);
	}

	public void OnCardButtonClicked(Card card)
	{
		cardInfoPopup.Init(card);
	}
}
