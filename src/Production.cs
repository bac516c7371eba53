using UnityEngine;
using TrueSync;

/// <summary>
/// A production card: the city spawns SpawnAmount units of a unit class at its production rate.
/// </summary>
[System.Serializable]
public class Production : Card {

    [SerializeField] private int unitClassID;
    [SerializeField] private int spawnAmount;
    [SerializeField] private FP spawnRate = 1;
    [SerializeField] private Sprite mapSprite;

    public int UnitClassID { get { return unitClassID; } }
    public UnitClass UnitClass { get { return Mod.Instance.GetUnitClass(unitClassID); } }
    public int SpawnAmount { get { return spawnAmount; } }
    public FP SpawnRate { get { return spawnRate; } }
    public Sprite MapSprite { get { return mapSprite; } }

    /// <summary>
    /// Hit points of one unit at this card's level.
    /// </summary>
    public FP Hitpoints { get { return UnitClass.Hitpoints * Mod.Instance.GetLevelMultiplier(CardLevel); } }

    public override int GetCategoryID() {
        return IsCraftingUpgradeCard() ? 0 : 1;
    }

    public override bool ApplyToCity(City city) {
        return city.ApplyProduction(this);
    }
}
