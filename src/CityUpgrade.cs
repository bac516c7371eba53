/*
 * A building card whose serialized settings are exposed read-only. Its category is 0 for a
 * crafting upgrade card and 2 otherwise. Applying it to a city hands the card to city.AddUpgrade
 * and returns that call's result.
 */
using UnityEngine;
using TrueSync;

/// <summary>
/// A building card: passive bonuses in the city for Duration seconds.
/// </summary>
[System.Serializable]
public class CityUpgrade : Card {

    [SerializeField] private FP duration;
    [SerializeField] private FP maxHitPoints;
    [SerializeField] private FP productionRate;
    [SerializeField] private FP regenerationRate;
    [Tooltip("unit type whose production rate is raised")]
    [SerializeField] private int unitTypeID;
    [SerializeField] private int maxCityStackSize;
    [SerializeField] private Sprite timerSprite;

    public FP Duration { get { return duration; } }
    public FP MaxHitPoints { get { return maxHitPoints; } }
    public FP ProductionRate { get { return productionRate; } }
    public FP RegenerationRate { get { return regenerationRate; } }
    public int UnitTypeID { get { return unitTypeID; } }
    public int MaxCityStackSize { get { return maxCityStackSize; } }
    public Sprite TimerSprite { get { return timerSprite; } }

    public override int GetCategoryID() {
        // Crafting upgrade cards share category 0 with other card kinds, as in Production.
        return IsCraftingUpgradeCard() ? 0 : 2;
    }

    public override bool ApplyToCity(City city) {
        return city.AddUpgrade(this);
    }
}
