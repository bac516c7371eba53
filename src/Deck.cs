using System.Collections.Generic;

/// <summary>
/// A deck as the card type IDs it holds; stored as JSON on the backend and in PlayerPrefs.
/// </summary>
[System.Serializable]
public class Deck
{
	public int[] deck;

	public Deck()
	{
		deck = new int[0];
	}

	public Deck(List<Card> cards)
	{
		deck = new int[cards.Count];
		for (int i = 0; i < cards.Count; i++)
		{
			deck[i] = cards[i].CardTypeID;
		}
	}

	public Deck(PlayerInventoryEntryData[] entries)
	{
		deck = new int[entries.Length];
		for (int i = 0; i < entries.Length; i++)
		{
			deck[i] = entries[i].CardTypeID;
		}
	}
}
