/*
 * Carries an attack card's inspector-set kind, radius and damage as deterministic FP values;
 * applying it to a city hands the card to that city and returns the city's result.
 */
using UnityEngine;
using TrueSync;

/// <summary>
/// An attack card played on an enemy city; City.ApplySpecialAttack carries it out.
/// </summary>
[System.Serializable]
public class SpecialAttack : Card {

    public enum SpecialAttackTypes {
        CANCEL_PRODUCTION,
        NUKE,
        BIO_BOMB,
        MISSILE
    }

    [SerializeField] private SpecialAttackTypes attackType;
    [SerializeField] private FP radius;
    [SerializeField] private FP damage;

    public SpecialAttackTypes AttackType { get { return attackType; } }
    public FP Radius { get { return radius; } }
    public FP Damage { get { return damage; } }

    /// <summary>
    /// Crafting upgrade cards share category 0; otherwise attacks use 3, beside 2 for roads and 4
    /// for commands.
    /// </summary>
    public override int GetCategoryID() {
        return IsCraftingUpgradeCard() ? 0 : 3;
    }

    public override bool ApplyToCity(City city) {
        return city.ApplySpecialAttack(this);
    }

    public override bool IsApplicableToEnemyCity() {
        return true;
    }
}
