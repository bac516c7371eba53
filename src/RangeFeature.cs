/*
 * Unit feature asset with a range value, creatable from Unity's asset menu.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "UnitFeatures/Range Feature")]
public class RangeFeature : UnitFeature {
    public float range;
}
