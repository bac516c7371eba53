using UnityEngine;
using TrueSync;

[System.Serializable]
public class UnitType {

    /// <summary>
    /// UnitClass.typeID refers to this value through Mod.GetUnitType.
    /// </summary>
    [SerializeField] private int typeID;
    [SerializeField] private string name;
    [SerializeField] private FP size;

    /// <summary>
    /// Gets or sets the type identifier.
    /// </summary>
    /// <value>The type identifier.</value>
    public int TypeID
    {
        get {
            return typeID;
        }
        set {
            typeID = value;
        }
    }

    /// <summary>
    /// UnitClass.Size returns this, shared by every class of the type.
    /// </summary>
    public FP Size
    {
        get {
            return size;
        }
        set {
            size = value;
        }
    }
}
