using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of a card's damage stats: the icon of what is hit and the damage per second dealt to it.
/// </summary>
public class UnitStatEntry : MonoBehaviour
{
	public Image icon;
	public Text targetName;
	public Text value;
	public Sprite structureIcon;

	public void InitializeDamageStats(UnitClass target, float damage)
	{
		icon.sprite = target.StatIcon;
		targetName.text = target.Name;
		value.text = damage.ToString("0.00");
	}

	public void InitializeDamageStatsForStructure(float damage)
	{
		icon.sprite = structureIcon;
		targetName.text = "MIASTO";
		value.text = damage.ToString("0.00");
	}
}
