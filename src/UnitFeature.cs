/*
 * Base asset type for unit features; it holds only an id and a name.
 */
using UnityEngine;

[System.Serializable]
public class UnitFeature : ScriptableObject {
    public int id;
    public string featureName;
}
