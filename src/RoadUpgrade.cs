using UnityEngine;

/// <summary>
/// A road card: more units fit on each segment of a road, or of every road of a city.
/// </summary>
[System.Serializable]
public class RoadUpgrade : Card {

    [SerializeField] private int maxStackSize;

    public int MaxStackSize { get { return maxStackSize; } }

    public override int GetCategoryID() {
        return IsCraftingUpgradeCard() ? 0 : 2;
    }

    public override bool ApplyToCity(City city) {
        return city.AddUpgrade(this);
    }

    public override bool ApplyToConnection(Connection connection) {
        return connection.AddUpgrade(this);
    }
}
