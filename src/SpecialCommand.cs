using System;
using UnityEngine;
using TrueSync;

/// <summary>
/// A command card dropped on the map: the dropping player's units within radius of the point move
/// at speedFactor for duration seconds.
/// </summary>
[System.Serializable]
public class SpecialCommand : Card {

    [SerializeField] private FP radius;
    [Tooltip("seconds the command lasts on a unit")]
    [SerializeField] private FP duration;
    [SerializeField] private FP speedFactor = 1;

    public override int GetCategoryID() {
        return IsCraftingUpgradeCard() ? 0 : 4;
    }

    public override bool ShouldPlayOnMap() {
        return true;
    }

    /// <summary>
    /// position holds thousandths of the world x and z of the drop point.
    /// </summary>
    public override bool ApplyToMap(TSVector position, int playerID) {
        TSVector center = new TSVector(position.x / 1000, 0, position.y / 1000);
        foreach (Unit unit in GameStateManager.GetMap().Units) {
            TSVector unitPosition = new TSVector(unit.Position.x, 0, unit.Position.z);
            if (unit.OwnerID == playerID && TSVector.Distance(unitPosition, center) <= radius) {
                unit.AddCommand(this, playerID);
            }
        }
        return true;
    }

    /// <summary>
    /// timeAdded is a millisecond time of the synchronised game clock.
    /// </summary>
    public bool IsValid(long timeAdded) {
        long now = (long)(TrueSyncManager.Time * 1000);
        return now - timeAdded < (long)(duration * 1000);
    }

    public FP GetSpeedFactor() {
        return speedFactor;
    }
}
