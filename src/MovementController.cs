/*
 * Runs the per-tick simulation of units and cities on the current map, and does nothing while the
 * game is paused or over. The map is fetched lazily and cached; a map-destroyed listener clears
 * the cache so a new map is picked up on the next tick. Each tick runs in a fixed order: prune
 * invalid unit commands, move units, pick targets and attack, remove dead units, then update city
 * production, health, upgrades and idle connections. The map's Units list is the state shared by
 * all these steps.
 */
using TrueSync;
using UnityEngine;

public class MovementController : TrueSyncBehaviour {

    private GameMap map;

	public override void OnSyncedUpdate() {

        if (GameStateManager.instance.IsPaused)
            return;

        if (GameStateManager.instance.gameOver) {
            return;
        }

        // The cache is null on the first tick and after OnMapDestroyed, so a new map gets fetched
        // and the listener registered again. Connections without Segments are initialized here,
        // before any unit logic walks them.
        if (map == null) {

            map = GameStateManager.instance.gameState.GetMap();
            map.RegisterMapDestroyedListener(OnMapDestroyed);

            foreach (Connection c in map.GetConnections()) {
                if (c.Segments == null) {
                    c.InitConnection();
                }
            }
        }

        // Dead units are removed only after every attack has resolved, so no unit is removed from
        // map.Units while a foreach is walking it, which would throw.
        UpdateUnitCommands();

		UpdateUnits();

		RemoveDeadUnits();

        UpdateCities();
	}

    /// <summary>
    /// Called when the map is destroyed.
    /// </summary>
    private void OnMapDestroyed () {
        // The next OnSyncedUpdate sees null and fetches the map again.
        map = null;
    }

    /// <summary>
    /// Applies the special attacks.
    /// </summary>
    private void ApplySpecialAttacks ()
    {

    }

    private void UpdateUnitCommands () {
        foreach (Unit unit in map.Units) {
            unit.RemoveInvalidCommands();
        }
    }

    private void SetUnitTargets (City city) {
    }
    
    /// <summary>
    /// Selects attack targets and attacks them once they were selected.
    /// Furthermore moving units are in this method.
    /// </summary>
    private void UpdateUnits () {

        // first: move all units
        foreach (Unit unit in map.Units) {
            // Every unit moves before any targeting, so each distance check in the second pass
            // uses positions from the same tick.
            unit.Move(TrueSyncManager.DeltaTime);
        }
        
        // second: check atack targets
        foreach (Unit unit in map.Units) {

            // Cleared every tick and set again only below, when the unit is attacking a city, so a
            // unit that stops sieging loses its city target.
            unit.TargetCity = null;

            // Check if target unit is still attackable
            if (unit.TargetUnit != null && unit.TargetUnit.Alive
                && TSVector.Distance(unit.Position, unit.TargetUnit.Position) <= unit.Range) {

                unit.AttackUnit(unit.TargetUnit);

            } else {

                // Seek for units in range
				FP closestDistance = FP.MaxValue;
                Unit closestUnit = null;

                foreach (Unit target in map.Units) {

                    // Found friend or corpse -> skip
                    if (target.OwnerID == unit.OwnerID || target.Alive == false) {
                        continue;
                    }

                    // If both units are on a connection check if they are on different connections -> skip
                    if (target.walkingAt.Type == Node.NodeType.CONNECTION && unit.walkingAt.Type == Node.NodeType.CONNECTION &&
                             target.walkingAt.ConnectionID != unit.walkingAt.ConnectionID) {
                        continue;
                    }

					FP distance = TSVector.Distance (target.Position, unit.Position);

                    if (distance <= unit.Range && distance < closestDistance) {
                        closestDistance = distance;
                        closestUnit = target;
                    }
                }

                // Target found?
                unit.TargetUnit = closestUnit;

                if (unit.TargetUnit != null) {
                    unit.AttackUnit(unit.TargetUnit);
                }
                else {
                    // Only a unit with no enemy unit in range and stationed at a city (CityID >=
                    // 0) attacks that city, and only if another player owns it.
                    if (unit.stationedAt != null && unit.stationedAt.CityID >= 0) {
                        City city = City.Get(unit.stationedAt.CityID);

                        if (city.OwnerID != unit.OwnerID) {
                            unit.TargetCity = city;
                            unit.AttackCity(city);

                            if (city.CanBeConquered()) {
                                // After the change of owner, later units in the same tick see
                                // their own city and stop attacking it.
                                city.ChangeOwner(unit.OwnerID);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the dead units.
    /// </summary>
    private void RemoveDeadUnits ()
    {
        // The index only advances when the unit stays, because RemoveAt shifts later items down.
        // Example: with [A dead, B alive], i=0 removes A and B is then checked at index 0.
        int i = 0;
        while (i < map.Units.Count) {

            Unit unit = map.Units[i];

            // Remove the unit if dead
            if (!unit.Alive) {

                // create death effect
                string effectName = "ps_dead_effect_" + unit.UnitClass.ClassID;
                // Tries a pooled particle system first. On false it instantiates the view's
                // deadEffect, counts it in initNewObject and tags it with the same pool key.
                if (!GameStateManager.instance.CreatePooledParticleSystem(effectName, unit.UnitView.transform.position, Quaternion.identity)) {

                    GameObject deadEffect = GameObject.Instantiate(unit.UnitView.deadEffect, unit.UnitView.transform.position, Quaternion.identity);

                    GameStateManager.instance.initNewObject++;

                    deadEffect.GetComponent<ParticleSystemAutoDestroy>().poolKey = effectName;
                }

                // Track unit statistics
                if (InputController.instance.localPlayerController.PlayerID == unit.OwnerID) {
                    GameStateManager.instance.stats.InsertUnitDeath(unit.UnitClass.ClassID);
                } else {
                    GameStateManager.instance.stats.InsertUnitKill(unit.UnitClass.ClassID);
                }

                // Return the unit view to the pool
                GameStateManager.instance.PushToUnitPool (unit.UnitView.gameObject);

                // Runs after the view is returned to the pool and before the unit leaves the list.
                unit.RemoveUnitFromGraph();

                // Remove the unit
                map.Units.RemoveAt(i);
            } else {

                // Check next unit
                i++;
            } 
        }
    }

    /// <summary>
    /// Updates cities, such as healthpoints and productions.
    /// </summary>
    private void UpdateCities ()
    {
        foreach (City city in map.GetCities()) {
            UpdateCityProduction(city);

            RegenerateCityHealth(city);

            // Update city upgrades
            city.UpdateUpgrades(TrueSyncManager.DeltaTime);

            // Update idle cooldown
			city.UpdateIdleConnections(TrueSyncManager.DeltaTime);
        }
    }

    /// <summary>
    /// Progress grows by DeltaTime × production rate × SpawnRate, and at 1 or more one unit spawns
    /// if the city isn't full. %= keeps the fraction: 0.9 + 0.3 = 1.2 spawns a unit and leaves 0.2.
    /// While the city is full, progress keeps growing, and at most one unit spawns per tick; 2.5
    /// spawns one and leaves 0.5.
    /// </summary>
    private void UpdateCityProduction (City city) {
        // current production
        if (city.Production != null) {

            city.ProductionProgress += TrueSyncManager.DeltaTime *
                  city.GetProductionRate(city.Production.UnitClass.UnitTypeID) * city.Production.SpawnRate;

            if (city.ProductionProgress >= 1f && !city.IsFull()) {

                // produce new unit
                city.ProduceUnit();
                
                city.ProductionProgress %= 1f;

                city.RemainingProductions -= 1;
            }

            // Checked every tick, not only after a spawn, so a production that starts with 0 or
            // fewer remaining is cleared at once.
            if (city.RemainingProductions <= 0) {
                city.ApplyProduction(null);
            }


        } else if (city.productionQueue.Count > 0) {
            // The dequeued production only starts making progress on the next tick.
            city.ApplyProduction(city.productionQueue.Dequeue());
        }

    }

    private void RegenerateCityHealth (City city) {
        // Clamped to the maximum. Example: max 100, hitpoints 99.5, gain 2 gives 101.5, which is
        // set to 100.
        if (city.Hitpoints < city.MaxHitpoints) {
            city.Hitpoints += TrueSyncManager.DeltaTime * city.RegenerationRate;

            if (city.Hitpoints > city.MaxHitpoints) {
                city.Hitpoints = city.MaxHitpoints;
            }
        }
    }
}
