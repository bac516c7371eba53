using UnityEngine;
using System.Collections.Generic;
using TrueSync;

/// <summary>
/// Per-class data edited in the inspector; FP fields keep combat values deterministic.
/// </summary>
[System.Serializable]
public class UnitClass {

    [SerializeField] private string name;
    [SerializeField] private int typeID;
    [SerializeField] private int classID;
    [SerializeField] private FP hitpoints;
    [SerializeField] private FP speed;
    [SerializeField] private FP attackSpeed;
    [SerializeField] private FP range;

    /// <summary>
    /// Create from Asset > Create > UnitFeatures > ...
    /// </summary>
    [Tooltip("Create from Asset > Create > UnitFeatures > ...")]
    [SerializeField]
    private List<UnitFeature> features;

    [SerializeField] private FP damage;
    [SerializeField] private List<DamageModifier> damageModifiers;

    [System.Serializable]
    private class DamageModifier {
        public int classID;
        public FP modifier;
    }

    /// <summary>
    /// Built on the first lookup and not serialized. Later changes to damageModifiers are not
    /// picked up, and a duplicate classID makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<int, FP> damageModsDict = null;

    [SerializeField] private UnitView unitPrefab;
    [SerializeField] private UnitView unitPrefabBlue;
    [SerializeField] private UnitView unitPrefabRed;
    [SerializeField] private AudioClip productionSound;
    [SerializeField] private string goodAgainst;
    [SerializeField] private FP cityDamageModifier;
    [SerializeField] private Sprite statIcon;

    /// <summary>
    /// Returns the unit class stat icon sprite.
    /// </summary>
    public Sprite StatIcon
    {
        get {
            return statIcon;
        }
    }

    /// <summary>
    /// Gets or sets the production sound.
    /// </summary>
    /// <value>The production sound.</value>
    public AudioClip ProductionSound
    {
        get {
            return productionSound;
        }
        set {
            productionSound = value;
        }
    }

    /// <summary>
    /// Gets or sets the class identifier.
    /// </summary>
    /// <value>The class identifier.</value>
    public int ClassID
    {
        get {
            return classID;
        }
        set {
            classID = value;
        }
    }

    /// <summary>
    /// Gets the attack speed.
    /// </summary>
    /// <value>The attack speed.</value>
    public FP AttackSpeed
    {
        get {
            return attackSpeed;
        }
    }

    /// <summary>
    /// Gets a unit feature of type T.
    /// </summary>
    /// <returns>The feature.</returns>
    /// <typeparam name="T">The type of the feature.</typeparam>
    public T GetFeature<T> () where T : UnitFeature
    {
        // Matches the exact type only, so subclasses of T are not found. The first match wins, and
        // null is returned when none matches.
        foreach (UnitFeature feature in features) {
            if (feature.GetType() == typeof(T)) {
                return (T)feature;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the damage.
    /// </summary>
    /// <value>The damage.</value>
    public FP Damage
    {
        get {
            // Scaled on every read. A damage of 10 with a global modifier of 1.5 gives 15.
            return damage * Mod.Instance.GlobalDamageModifier;
        }
    }

    /// <summary>
    /// Gets the damage modifier for a target class.
    /// </summary>
    /// <returns>The damage modifier.</returns>
    /// <param name="targetClass">Target class.</param>
    public FP GetDamageModifier (int targetClass)
    {
        if (damageModsDict == null) {
            damageModsDict = new Dictionary<int, FP>(damageModifiers.Count);
            foreach (DamageModifier mod in damageModifiers) {
                damageModsDict.Add(mod.classID, mod.modifier);
            }
        }

        FP value;
        if (damageModsDict.TryGetValue(targetClass, out value)) {
            return value;
        } else {
            // A missing entry gives the neutral multiplier of 1.
            return 1f;
        }
    }

    /// <summary>
    /// Gets the city damage multiplier.
    /// </summary>
    /// <value>The city damage modifier.</value>
    public FP CityDamageModifier
    {
        get {
            // A value of zero or below counts as 1, so an unset field leaves city damage
            // unchanged.
            if (cityDamageModifier > 0f) {
                return cityDamageModifier;
            } else {
                return 1f;
            }
        }
    }

    /// <summary>
    /// Gets the unit class name.
    /// </summary>
    /// <value>The unit class name.</value>
    public string Name
    {
        get {
            return name;
        }
    }

    /// <summary>
    /// Gets or sets the speed.
    /// </summary>
    /// <value>The speed.</value>
    public FP Speed
    {
        get {
            return speed;
        }
        set {
            speed = value;
        }
    }

    /// <summary>
    /// Gets or sets the hitpoints.
    /// </summary>
    /// <value>The hitpoints.</value>
    public FP Hitpoints
    {
        get {
            return hitpoints;
        }
        set {
            hitpoints = value;
        }
    }

    /// <summary>
    /// Gets the ranged attack range.
    /// </summary>
    /// <value>The range.</value>
    public FP Range
    {
        get {
            // The same for every class, taken from the city radii. For example, an outer radius of
            // 2 and a radius of 1 give 3.
            return Mod.Instance.CityOuterRadius + Mod.Instance.CityRadius;
        }
    }

    public string GoodAgainst
    {
        get {
            return goodAgainst;
        }
    }

    public FP Size
    {
        get {
            // Resolved through Mod on every call, via UnitType.
            return UnitType.Size;
        }
    }

    public UnitType UnitType
    {
        get {
            return Mod.Instance.GetUnitType(typeID);
        }
    }

    public int UnitTypeID
    {
        get {
            return typeID;
        }
    }

    public UnitView UnitPrefab
    {
        get {
            return unitPrefab;
        }
    }

    public UnitView UnitPrefabBlue
    {
        get {
            return unitPrefabBlue;
        }
    }

    public UnitView UnitPrefabRed
    {
        get {
            return unitPrefabRed;
        }
    }
}
