/*
 * Plain serializable records that the Mod configuration holds. They cover card categories, level
 * icons, rarity sprites, pack drop chances, match and upgrade rewards, upgrade costs and level-up
 * gifts. They carry no logic of their own.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Configuration records serialized in Mod.
/// </summary>
[System.Serializable]
public class CardCategory
{
	public int id;
	public string name;
}

[System.Serializable]
public class CardLevelIconEntry
{
	public int level;
	public Sprite icon;
}

[System.Serializable]
public class CardRarityEntry
{
	public Card.CardRarity rarity;
	public string name;
	public Sprite sprite;
	public Sprite upgradeSprite;
	public Sprite apSprite;
	public Sprite backImage;
	public Sprite upgradeBackImage;
}

[System.Serializable]
public class CardPack
{
	public int packID;
	public string packName;
	[Tooltip("chance in percent of each card rarity")]
	public List<CardPackRarityChance> cardContent;
	[Tooltip("chance in percent of each upgrade token rarity")]
	public List<CardPackRarityChance> tokenContent;
}

[System.Serializable]
public class CardPackRarityChance
{
	public Card.CardRarity rarity;
	/// <summary>
	/// Chance for one rarity, given as a double so fractional percentages fit.
	/// </summary>
	public double percentage;
}

[System.Serializable]
public class MatchRewards
{
	/// <summary>
	/// Each entry gives the rewards for one match result.
	/// </summary>
	public ELORating.MatchResult result;
	public int softCurrency;
	public int xp;
}

[System.Serializable]
public class UpgradeRewards
{
	public Card.CardRarity rarity;
	public List<UpgradeRewardsEntry> entries;
}

[System.Serializable]
public class UpgradeRewardsEntry
{
	/// <summary>
	/// XP granted when a card of the outer rarity reaches this level.
	/// </summary>
	public int level;
	public int xpAmount;
}

/// <summary>
/// Gold and upgrade tokens needed to reach a card level; a missing entry costs nothing.
/// </summary>
[System.Serializable]
public class UpgradeCostEntry
{
	public int Level;
	public int Currency;
	public int Tokens;
}

[System.Serializable]
public class LevelGift
{
	public int level;
	public List<int> cardIDs;
	public int softCurrency;
}
