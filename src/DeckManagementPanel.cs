using System;
using UnityEngine;

/// <summary>
/// The deck screen: the player's collection and deck; a card's button opens its details.
/// </summary>
public class DeckManagementPanel : MonoBehaviour
{
	public GameObject SelectedCard;

	public void OnCardButtonClicked(Card card)
	{
		throw new NotImplementedException("[menu] DeckManagementPanel.OnCardButtonClicked");
	}
}
