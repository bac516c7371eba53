using System.Collections.Generic;

/// <summary>
/// The backend's "get_player_inventory" answer: one cards element per owned copy, and the stored deck.
/// </summary>
[System.Serializable]
public class PlayerInventoryData
{
	public PlayerInventoryEntryData[] cards;
	public PlayerInventoryEntryData[] deck;

	public int GetInventoryAmount(int cardTypeID)
	{
		int amount = 0;
		foreach (PlayerInventoryEntryData entry in cards)
		{
			if (entry.CardTypeID == cardTypeID)
			{
				amount++;
			}
		}
		return amount;
	}

	/// <summary>
	/// Copies owned of every card the mod knows, 0 for the ones the player lacks.
	/// </summary>
	public Dictionary<int, int> GetInventoryCache()
	{
		Dictionary<int, int> cache = new Dictionary<int, int>();
		foreach (Card card in Mod.Instance.GetAllCards)
		{
			cache[card.CardTypeID] = 0;
		}
		foreach (PlayerInventoryEntryData entry in cards)
		{
			int id = entry.CardTypeID;
			cache[id] = cache.ContainsKey(id) ? cache[id] + 1 : 1;
		}
		return cache;
	}

	/// <summary>
	/// True when the player owns a card that the given upgrade token upgrades.
	/// </summary>
	public bool HasOriginalCardForUpgradeID(int upgradeCardID)
	{
		foreach (PlayerInventoryEntryData entry in cards)
		{
			Card card = Mod.Instance.GetCardByID(entry.CardTypeID);
			if (card != null && !card.IsCraftingUpgradeCard() && card.UpgradeCardID == upgradeCardID)
			{
				return true;
			}
		}
		return false;
	}
}

[System.Serializable]
public class PlayerInventoryEntryData
{
	public InventoryCardData card;

	public int CardTypeID { get { return int.Parse(card.id); } }
}

[System.Serializable]
public class InventoryCardData
{
	public string id;
}
