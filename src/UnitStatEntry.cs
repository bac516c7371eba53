using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of a card's damage stats: the icon of what is hit and the damage dealt to it.
/// </summary>
public class UnitStatEntry : MonoBehaviour
{
	public Image icon;
	public Text value;

	public void InitializeDamageStats(UnitClass target, float damage)
	{
		throw new NotImplementedException("[menu] UnitStatEntry.InitializeDamageStats");
	}

	public void InitializeDamageStatsForStructure(float damage)
	{
		throw new NotImplementedException("[menu] UnitStatEntry.InitializeDamageStatsForStructure");
	}
}
