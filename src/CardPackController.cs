using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the cards of a pack by its rarity chances and credits them to the player.
/// </summary>
public class CardPackController : MonoBehaviour
{
	private static CardPackController instance;

	public static CardPackController Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	public List<Card> OpenVictoryPack(int packID)
	{
		throw new NotImplementedException("[menu] CardPackController.OpenVictoryPack");
	}

	public Dictionary<Card, int> CompressGifts(List<Card> cards)
	{
		throw new NotImplementedException("[menu] CardPackController.CompressGifts");
	}

	public int AwardAndOpenVictoryPack(out List<Card> cards)
	{
		throw new NotImplementedException("[menu] CardPackController.AwardAndOpenVictoryPack");
	}
}
