using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens victory packs: each card of a pack is drawn by the pack's rarity chances and credited to
/// the player's inventory.
/// </summary>
public class CardPackController : MonoBehaviour
{
	private static CardPackController instance;

	[Tooltip("cards drawn from the card chances of a victory pack")]
	[SerializeField] private int cardsPerPack = 3;

	[Tooltip("upgrade tokens drawn from the token chances of a victory pack")]
	[SerializeField] private int tokensPerPack = 3;

	public static CardPackController Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Draws the pack's cards and tokens and adds them to the inventory; an unknown pack gives none.
	/// </summary>
	public List<Card> OpenVictoryPack(int packID)
	{
		List<Card> cards = new List<Card>();
		if (Mod.Instance.GetCardPack(packID) == null)
		{
			return cards;
		}
		for (int i = 0; i < cardsPerPack; i++)
		{
			AddDrawn(cards, Mod.Instance.GetAllCardsByRarity(DrawRarity(packID, false)));
		}
		for (int i = 0; i < tokensPerPack; i++)
		{
			AddDrawn(cards, Mod.Instance.GetAllTokensByRarity(DrawRarity(packID, true)));
		}
		foreach (KeyValuePair<Card, int> gift in CountGifts(cards))
		{
			GameSparksManager.Instance.AddCardToInventory(gift.Key.CardTypeID, gift.Value);
		}
		return cards;
	}

	private static void AddDrawn(List<Card> cards, List<Card> candidates)
	{
		if (candidates != null && candidates.Count > 0)
		{
			cards.Add(candidates[UnityEngine.Random.Range(0, candidates.Count)]);
		}
	}

	/// <summary>
	/// Rolls a rarity: each rarity takes its percentage of the range, in rarity order.
	/// </summary>
	private static Card.CardRarity DrawRarity(int packID, bool token)
	{
		double roll = UnityEngine.Random.Range(0, 10000) / 100d;
		double total = 0;
		foreach (Card.CardRarity rarity in Enum.GetValues(typeof(Card.CardRarity)))
		{
			Tuple<int, Card.CardRarity> key = new Tuple<int, Card.CardRarity>(packID, rarity);
			double chance = token ? Mod.Instance.GetTokenRarityInPack(key) : Mod.Instance.GetCardRarityInPack(key);
			total += Math.Max(chance, 0);
			if (roll < total)
			{
				return rarity;
			}
		}
		return Card.CardRarity.COMMON;
	}

	private static Dictionary<Card, int> CountGifts(List<Card> cards)
	{
		Dictionary<Card, int> amounts = new Dictionary<Card, int>();
		foreach (Card card in cards)
		{
			amounts[card] = amounts.ContainsKey(card) ? amounts[card] + 1 : 1;
		}
		return amounts;
	}

	/// <summary>
	/// The copies of each card; the list keeps one entry per card, so each is shown once.
	/// </summary>
	public Dictionary<Card, int> CompressGifts(List<Card> cards)
	{
		Dictionary<Card, int> amounts = CountGifts(cards);
		cards.Clear();
		cards.AddRange(amounts.Keys);
		return amounts;
	}

	/// <summary>
	/// Opens a victory pack of a random kind; returns its pack ID and the cards in it.
	/// </summary>
	public int AwardAndOpenVictoryPack(out List<Card> cards)
	{
		List<CardPack> packs = Mod.Instance.CardPacks;
		int packID = packs[UnityEngine.Random.Range(0, packs.Count)].packID;
		cards = OpenVictoryPack(packID);
		return packID;
	}
}
