/*
 * Unit feature asset with a healing rate, creatable from Unity's asset menu.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "UnitFeatures/Healing Feature")]
public class HealingFeature : UnitFeature {
    public float healingRate;
}
