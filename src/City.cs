using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using TrueSync;

[System.Serializable]
public class City : TrueSyncBehaviour {

	//used for editor
	[SerializeField]
	private string cityName;

	[SerializeField]
	private int locationID;

	[SerializeField]
	private int maxActiveConnections;

	private const int DEFAULT_INNER_CIRCLE_SEGMENT_COUNT = 10;

	private const int DEFAULT_OUTER_CIRCLE_SEGMENT_COUNT = 10;

	[SerializeField]
	private int maxUpgrades = int.MaxValue;

	[SerializeField]
	private FP maxHitpoints;

	[SerializeField]
	private FP baseProductionRate;

	[SerializeField]
	private FP regenerationRate;

	[SerializeField]
	private List<City> connectedCities;

	[SerializeField]
	private int ownerID = 0;

	[SerializeField]
	private int innerCircleSegmentCount = DEFAULT_INNER_CIRCLE_SEGMENT_COUNT; //only divisible by 2
	[SerializeField]
	private FP innerCircleOffsetDegree = 0f;

	[SerializeField]
	private int outerCircleSegmentCount = DEFAULT_OUTER_CIRCLE_SEGMENT_COUNT; //only divisible by 2
	[SerializeField]
	private FP outerCircleOffsetDegree = 0.314159;


	//cached variables
	private List<Connection> connections;
	private int lastConnection = 0;
	private UnitStack stack;
	private Production production;
	private List<CityUpgradeEntry> upgrades;

	private FP hitpoints;
	private FP productionProgress = 0;
	private FP remainingProductions = 0;

	public bool ownerDirty = true;
	public bool hitpointsDirty = true;

	public Queue<Production> productionQueue;

	[SerializeField]
	private List<Node> innerCircle;

	[SerializeField]
	private List<Node> outerCircle;

	[SerializeField]
	private Node centerNode;

	private Dictionary<int, Connection> connectionLookup;

	public float showFireworks;

	public Node CenterNode { get { return centerNode; } }

	public List<Node> OuterCircle { get { return outerCircle; } }

	public List<Node> InnerCircle { get { return innerCircle; } }

	/// <summary>
	/// Rebuilds the city's node graph and runtime state for a new level; hit points start at half
	/// of the configured city maximum. Must run before any other member touches upgrades, the
	/// circles or the connection lookup.
	/// </summary>
	public void SetupCity(List<Connection> connections) {
		lastConnection = 0;
		productionQueue = new Queue<Production>();
		upgrades = new List<CityUpgradeEntry>();
		maxHitpoints = Mod.Instance.CityHitPoints;
		hitpoints = maxHitpoints / 2;
		this.connections = connections;
		connectionLookup = new Dictionary<int, Connection>();

		// Zero or a negative value means no limit is configured, so every connection passed in may
		// be active.
		if (maxActiveConnections <= 0) {
			maxActiveConnections = connections.Count;
		}

		//create the node at the center of the city
		centerNode = GameStateManager.GetMap().MapGraph.CreateCityNode(tsTransform.position, locationID, Node.NodeType.CENTER);

		//create inner circle nodes
		innerCircle = new List<Node>();
		// Places innerCircleSegmentCount nodes evenly on a circle of CityRadius, starting at the
		// offset angle. With 10 segments the step is 2π/10, about 0.628 rad (36°).
		for (int i = 0; i < innerCircleSegmentCount; i++) {
			var x = (tsTransform.position.x + Mod.Instance.CityRadius * TSMath.Cos(innerCircleOffsetDegree + i * 2 * TSMath.Pi / innerCircleSegmentCount));
			var z = (tsTransform.position.z + Mod.Instance.CityRadius * TSMath.Sin(innerCircleOffsetDegree + i * 2 * TSMath.Pi / innerCircleSegmentCount));
			var newNode = GameStateManager.GetMap().MapGraph.CreateCityNode(new TSVector(x, 0, z), locationID, Node.NodeType.INNER);
			innerCircle.Add(newNode);
		}


		//create outer circle nodes
		outerCircle = new List<Node>();
		// The default outer offset of 0.314159 rad is half of the 36° step for 10 segments, so
		// outer nodes sit between the inner ones when both counts are 10.
		for (int i = 0; i < outerCircleSegmentCount; i++) {
			var x = (tsTransform.position.x + Mod.Instance.CityOuterRadius * TSMath.Cos(outerCircleOffsetDegree + i * 2 * TSMath.Pi / outerCircleSegmentCount));
			var z = (tsTransform.position.z + Mod.Instance.CityOuterRadius * TSMath.Sin(outerCircleOffsetDegree + i * 2 * TSMath.Pi / outerCircleSegmentCount));
			var newNode = GameStateManager.GetMap().MapGraph.CreateCityNode(new TSVector(x, 0, z), locationID, Node.NodeType.OUTER);
			outerCircle.Add(newNode);
		}

		// The stack is built last, after the center node exists.
		stack = new UnitStack(this, Location.ToVector());
	}

	/// <summary>
	/// Tries every pair of outer nodes from both cities and returns this city's node of the closest
	/// pair. Returns null when either outer circle is empty.
	/// </summary>
	public Node GetClosestOuterSegmentToCity(City other) {
		Node closestNode = null;
		FP minDist = FP.MaxValue;
		foreach (Node current in OuterCircle) {
			TSVector loc1 = current.Position;
			foreach (Node otherNode in other.OuterCircle) {
				TSVector loc2 = otherNode.Position;
				FP dist = TSVector.Distance(loc1, loc2);
				if (dist < minDist) {
					closestNode = current;
					minDist = dist;
				}
			}
		}
		return closestNode;
	}

	/// <summary>
	/// All the valid connections of the city
	/// </summary>
	public List<Connection> Connections { get { return connections; } }

	/// <summary>
	/// Gets a connection by connected location ID
	/// </summary>
	/// <param name="locationID"></param>
	/// <returns></returns>
	public Connection GetConnectionToCity(int locationID) {
		Connection connection = null;
		// The lookup is checked first; on a miss the list is scanned. The scan result is not
		// stored in the lookup. Returns null when the connections list has not been set.
		if (connections != null && !connectionLookup.TryGetValue(locationID, out connection)) {
			foreach (Connection c in connections) {
				if (c.IsConnectedTo(locationID)) {
					connection = c;
					break;
				}
			}
		}
		return connection;
	}

	/// <summary>
	/// Returns if the city has an active connection to the supplied locationID
	/// </summary>
	/// <param name="locationID"></param>
	/// <returns></returns>
	public bool HasActiveConnectionToCity(int locationID) {
		Connection connection = GetConnectionToCity(locationID);
		if (connection == null)
			return false;

		// When this location is CityA the B-to-A direction is read, otherwise the A-to-B
		// direction.
		if (connection.CityA == locationID)
			return connection.CityBToAActive;
		else
			return connection.CityAToBActive;
	}

	public bool cityGotHit = false;

	/// <summary>
	/// Applies damage to a city's hit points
	/// </summary>
	/// <param name="damage"></param>
	/// <returns>
	/// The remainder damage that the city couldn't take
	/// </returns>
	public FP ApplyDamage(FP damage) {
		// The hit flag is set even when the damage is zero.
		cityGotHit = true;
		// Damage equal to the current hit points takes the else branch and leaves exactly zero,
		// which still counts as conquerable.
		if (damage > hitpoints) {
			var overflow = damage - hitpoints;
			hitpoints = 0;
			return overflow;
		} else {
			hitpoints = hitpoints - damage;
			return 0;
		}
	}

	/// <summary>
	/// Applies damage to a city's hit points
	/// </summary>
	/// <param name="damage"></param>
	/// <returns>
	/// The remainder damage that the city couldn't take
	/// </returns>
	public FP ApplyDamage(FP damage, FP modifier) {
		cityGotHit = true;
		// Overflow is scaled back by the modifier. Example: damage 10, modifier 2 and 5 hp give 20
		// - 5 = 15, which returns 7.5. A modifier of zero would divide by zero once the scaled
		// damage exceeds the hit points.
		damage *= modifier;
		if (damage > hitpoints) {
			var overflow = damage - hitpoints;
			hitpoints = 0;
			return overflow / (modifier); //Else overkill is too strong on high damage cards
		} else {
			hitpoints = hitpoints - damage;
			return 0;
		}
	}

	/// <summary>
	/// Tell the city to use the supplied card for production or upgrades
	/// </summary>
	/// <param name="card">Card to apply</param>
	public void ApplyCard(Card card) {

		// These are independent checks, not else-if, so a card matching several types is applied
		// once for each type.
		if (card is CityUpgrade) {
			AddUpgrade((CityUpgrade)card);
		}

		if (card is RoadUpgrade) {
			AddUpgrade((RoadUpgrade)card);
		}

		if (card is Production) {
			ApplyProduction((Production)card);
		}

		if (card is SpecialAttack) {
			ApplySpecialAttack((SpecialAttack)card);
		}

	}

	public void ApplySpecialAttacks() {
	}


	/// <summary>
	/// Tell the city to use the supplied special attack
	/// </summary>
	/// <param name="specialAttack">SpecialAttack to Apply</param>
	public bool ApplySpecialAttack(SpecialAttack specialAttack) {
		FP radius = specialAttack.Radius;
		TSVector location = base.transform.position.ToTSVector();
		switch (specialAttack.AttackType) {
		case SpecialAttack.SpecialAttackTypes.CANCEL_PRODUCTION:
			//cancel production
			if (production != null) {
				// Clears the current production only; cards already queued in productionQueue
				// stay.
				ApplyProduction(null);
			}
			//cancel upgrades with nonzero production rate
			for (int i = 0; i < upgrades.Count; i++) {
				if (upgrades[i].upgrade.ProductionRate > 0) {
					upgrades.RemoveAt(i);
					i--;
				}
			}
			return true;
		case SpecialAttack.SpecialAttackTypes.NUKE:
			ApplyDamageToUnitsInRadius(specialAttack.Damage, Mod.Instance.GetLevelMultiplier(specialAttack.CardLevel), location, radius);
			// Passing the current hit points drains the city to zero, which makes it conquerable.
			ApplyDamage(this.Hitpoints);
			if (production != null) {
				ApplyProduction(null);
			}

			Camera.main.GetComponent<CameraShaker>().TriggerShake(10);

			return true;
		case SpecialAttack.SpecialAttackTypes.BIO_BOMB:
			ApplyDamageToUnitsInRadius(specialAttack.Damage, Mod.Instance.GetLevelMultiplier(specialAttack.CardLevel), location, radius);
			// Production is cancelled only for units whose type ID is 0.
			if (production != null && production.UnitClass.UnitType.TypeID == 0) {
				ApplyProduction(null);
			}

			Camera.main.GetComponent<CameraShaker>().TriggerShake(2);
			return true;
		case SpecialAttack.SpecialAttackTypes.MISSILE:
			ApplyDamageToUnitsInRadius(specialAttack.Damage, Mod.Instance.GetLevelMultiplier(specialAttack.CardLevel), location, radius);
			ApplyDamage(this.Hitpoints);

			Camera.main.GetComponent<CameraShaker>().TriggerShake(5);
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Applies damage to units in a specified radius from a central location
	/// </summary>
	/// <param name="damage"></param>
	/// <param name="modifier"></param>
	/// <param name="center"></param>
	/// <param name="radius"></param>
	private void ApplyDamageToUnitsInRadius(FP damage, FP modifier, TSVector center, FP radius) {
		// Checks every unit on the map, of any owner, including the city owner's own units.
		foreach (Unit unit in GameStateManager.GetMap().Units) {
			FP distance = TSVector.Distance(unit.Position, center);
			if (distance <= radius) {
				unit.ApplyDamage(damage, modifier);
				Debug.Log("dist: " + distance + " radius: " + radius);
			}
		}
	}

	/// <summary>
	/// Applies a new production card to this city
	/// </summary>
	/// <param name="production"></param>
	/// <returns></returns>
	public bool ApplyProduction(Production production) {

		// A new card arriving while one is running is queued. Passing null, or having no current
		// production, replaces the production and resets progress.
		if (Production != null && production != null) {
			this.productionQueue.Enqueue(production);
			return true;
		} else {
			this.Production = production;
			ProductionProgress = 0;
			if (production != null) {
				RemainingProductions = this.Production.SpawnAmount;
			}
			return true;
		}
	}

	public float CityRadius { get { return Mod.Instance.CityRadius.AsFloat(); } }


	/// <summary>
	/// Apply a city upgrade to this city
	/// </summary>
	/// <param name="upgrade"></param>
	/// <returns></returns>
	public bool AddUpgrade(CityUpgrade upgrade) {
		// When the cap is reached the card is refused even if it would only refresh an existing
		// entry.
		if (maxUpgrades <= upgrades.Count) {
			return false;
		}

		bool alreadyApplied = false;

		foreach (CityUpgradeEntry entry in upgrades) {
			// A repeat card adds one duration to the remaining time while count grows, so
			// GetUpgradeTimerProgress reports progress over all stacked durations.
			if (entry.upgrade.CardTypeID == upgrade.CardTypeID) {
				entry.durationLeft += upgrade.Duration;
				alreadyApplied = true;
				entry.count++;
				break;
			}
		}

		if (!alreadyApplied) {
			upgrades.Add(new CityUpgradeEntry(upgrade, upgrade.Duration));
		}

		if (upgrade.MaxHitPoints > 0) {
			// Adds the bonus to current hit points too; the Hitpoints getter clamps to
			// MaxHitpoints.
			hitpoints += upgrade.MaxHitPoints;
		}

		return true;
	}

	/// <summary>
	/// Gets all units belonging to the specified playerId
	/// </summary>
	/// <param name="playerID"></param>
	/// <returns></returns>
	public List<Unit> GetUnitsForPlayer(int playerID) {
		List<Unit> units = GetAllUnits();
		List<Unit> playerUnits = new List<Unit>();
		foreach (Unit unit in units) {
			if (unit.OwnerID == playerID) {
				playerUnits.Add(unit);
			}
		}

		return playerUnits;
	}

	private List<Unit> GetAllUnits() {
		List<Unit> allUnits = new List<Unit>();

		allUnits.AddRange(centerNode.WalkingUnits);

		OuterCircle.ForEach(n => {
			allUnits.AddRange(n.WalkingUnits);
		});
		InnerCircle.ForEach(n => {
			allUnits.AddRange(n.WalkingUnits);
		});

		return allUnits;
	}

	/// <summary>
	/// Applies a road upgrade to all the roads connected to the city
	/// </summary>
	/// <param name="upgrade"></param>
	/// <returns></returns>
	public bool AddUpgrade(RoadUpgrade upgrade) {
		foreach (Connection connection in connections) {
			connection.AddUpgrade(upgrade);
		}
		return true;
	}


	/// <summary>
	/// Counts only the owner's units, unlike NumOfUnits, which counts every unit on the center and
	/// inner nodes.
	/// </summary>
	public int NumOfUnitsInOuterCircle {
		get {
			int numOfFriendlyUnitsInOuterCircle = 0;

			foreach (Node n in OuterCircle) {
				foreach (Unit u in n.WalkingUnits) {
					if (u.OwnerID == ownerID) {
						numOfFriendlyUnitsInOuterCircle++;
					}
				}
			}

			return numOfFriendlyUnitsInOuterCircle;
		}
	}

	public void UpdateIdleConnections(FP deltaTime) {
		// Roads are only dropped when the city holds no units at all and no friendly unit stands
		// on the outer ring.
		if (this.NumOfUnits == 0 && NumOfUnitsInOuterCircle == 0) {
			//go through all connections
			foreach (Connection connection in connections) {
				//disable idle connections
				if (connection.IsActiveForPlayer(OwnerID)) {
					// The connection gets a 0.1 time-unit grace period before it is tested;
					// ElapsedTime is never reset here.
					if (connection.ElapsedTime < 0.1f) {
						connection.ElapsedTime += deltaTime;
					} else {
						List<Node> connectionNodes = connection.ConnectionNodes;
						//connection is active, but does not have a friendly unit routing across it
						bool metFriendlyUnit = false;
						foreach (Node n in connectionNodes) {
							foreach (Unit u in n.WalkingUnits) {
								if (u.OwnerID == OwnerID) {
									metFriendlyUnit = true;
									break;
								}
							}
							if (metFriendlyUnit) {
								break;
							}
						}
						if (!metFriendlyUnit) {
							//Deactivate connection
							if (connection.CityA == this.LocationID && connection.CityAToBActive) {
								connection.Deactivate(locationID);
							}
							if (connection.CityB == this.LocationID && connection.CityBToAActive) {
								connection.Deactivate(locationID);
							}
						}
					}
				}
			}
		}
	}

	public void UpdateUpgrades(FP deltaTime) {
		// Expired entries are collected first, because removing items while enumerating a List
		// throws.
		var upgradesToRemove = new List<CityUpgradeEntry>();
		foreach (CityUpgradeEntry entry in Upgrades) {
			entry.durationLeft -= deltaTime;
			if (entry.durationLeft <= 0) {
				upgradesToRemove.Add(entry);
			}
		}
		foreach (CityUpgradeEntry toRemove in upgradesToRemove) {
			Upgrades.Remove(toRemove);
		}
	}

	public FP GetUpgradeTimerProgress(CityUpgrade upgrade) {
		var entry = Upgrades.Find((CityUpgradeEntry e) => { return e.upgrade.CardTypeID == upgrade.CardTypeID; });
		if (entry == null)
			return 0f;
		else {
			// Example: count 2, duration 10 and 10 left gives 0.5. Division by zero is possible if
			// Duration is 0.
			return entry.durationLeft / (entry.count * entry.upgrade.Duration);
		}
	}

	public List<CityUpgradeEntry> Upgrades { get { return upgrades; } }

	/// <summary>
	/// Checks if the city's hitpoints are below zero (means the city can be conquered after losing connections)
	/// </summary>
	/// <returns></returns>
	public bool CanBeConquered() {
		// A city at exactly zero hit points can be conquered.
		return hitpoints <= 0;
	}

	/// <summary>
	/// Returns the city's transform position.
	/// </summary>
	public TSVector Location {
		get {
			return tsTransform.position;
		}
	}

	/// <summary>
	/// Gets/Sets the city's unique location ID
	/// </summary>
	public int LocationID {
		get {
			return locationID;
		}
		set {
			locationID = value;
		}
	}

	/// <summary>
	/// Get/Set the name of the city
	/// </summary>
	public string CityName {
		get {
			return cityName;
		}
		set {
			cityName = value;
		}
	}

	/// <summary>
	/// Get/Set the last dispatched connection when dispatching units
	/// </summary>
	public int LastConnection {
		get {
			return lastConnection;
		}
		set {
			lastConnection = value;
		}
	}

	/// <summary>
	/// Contains the queue of units waiting to be dispatched into the game board (not visible yet)
	/// </summary>
	public UnitStack Stack {
		get {
			return stack;
		}
		set {
			stack = value;
		}
	}

	/// <summary>
	/// Gets the cities connected by city A -> B connections.
	/// </summary>
	public List<City> ConnectedCities {
		get {
			return connectedCities;
		}
	}


	/// <summary>
	/// Gets/Sets the owner ID of the city.
	/// </summary>
	public int OwnerID {
		get {
			return ownerID;
		}
		set {
			ownerID = value;
		}
	}

	public Player Owner {
		get {
			if (GameStateManager.instance != null && GameStateManager.instance.gameState != null) {
				return GameStateManager.instance.gameState.GetPlayerByID(ownerID);
			} else {
				return null;
			}
		}
	}

	/// <summary>
	/// Gets/Sets the production progress (used for unit spawning)
	/// </summary>
	public FP ProductionProgress {
		get {
			return productionProgress;
		}
		set {
			productionProgress = value;
		}
	}

	/// <summary>
	/// Gets/Sets the locations left until city stops producing units
	/// </summary>
	public FP RemainingProductions {
		get {
			return remainingProductions;
		}
		set {
			remainingProductions = value;
		}
	}

	/// <summary>
	/// Gets the city's actual regeneration rate (accounting upgrades).
	/// </summary>
	public FP RegenerationRate {
		get {
			FP regenRate = Mod.Instance.BaseRegenerationRate;
			if (upgrades != null) {
				foreach (CityUpgradeEntry entry in upgrades) {
					regenRate += entry.upgrade.RegenerationRate;
				}
			}
			return regenRate;
		}
	}


	/// <summary>
	/// Changes the city's owner and resets the hit points.
	/// </summary>
	/// <param name="ownerID"></param>
	/// <returns>False if city already belonged to that player</returns>
	public bool ChangeOwner(int ownerID) {
		if (ownerID == this.ownerID) {
			return false;
		}

		// The UI and stats branch only reads the local player ID; ownerID 0 (this.ownerID > 0
		// false) is treated as a neutral capture without the opponent "Loose" trigger.
		if (InputController.instance.localPlayerController.PlayerID == this.ownerID) {
			GameStateManager.instance.stats.cityLosts++;
			IngameTopBarPanel.instance.playerStarAnimator.SetTrigger("Loose");
			IngameTopBarPanel.instance.opponentStarAnimator.SetTrigger("Conquer");
			CityFloatingStarView.instance.InitiateStarAnimation(Utils.WorldToCanvasPoint(transform.position), false);
		} else if (InputController.instance.localPlayerController.PlayerID == ownerID) {
			GameStateManager.instance.stats.cityCaptures++;
			if (this.ownerID > 0) {
				IngameTopBarPanel.instance.opponentStarAnimator.SetTrigger("Loose");
				IngameTopBarPanel.instance.playerStarAnimator.SetTrigger("Conquer");
				CityFloatingStarView.instance.InitiateStarAnimation(Utils.WorldToCanvasPoint(transform.position), true);
				showFireworks = 4f;
			} else {
				IngameTopBarPanel.instance.playerStarAnimator.SetTrigger("Conquer");
				CityFloatingStarView.instance.InitiateStarAnimation(Utils.WorldToCanvasPoint(transform.position), true);
				showFireworks = 4f;
			}
		} else {
			IngameTopBarPanel.instance.opponentStarAnimator.SetTrigger("Conquer");
			CityFloatingStarView.instance.InitiateStarAnimation(Utils.WorldToCanvasPoint(transform.position), false);
		}

		this.ownerID = ownerID;
		// Runs after the owner is set; MaxHitpoints depends on upgrades, which are not cleared on
		// conquest.
		this.Hitpoints = this.MaxHitpoints; //max hitpoints
		this.ownerDirty = true;
		return true;
	}

	/// <summary>
	/// Gets the city's current production card.
	/// </summary>
	public Production Production {
		get {
			return production;
		}
		set {
			production = value;
		}
	}

	/// <summary>
	/// Gets the city's hit points.   
	/// </summary>
	public FP Hitpoints {
		get {
			// The getter clamps and writes back, so reading can lower stored hit points after
			// upgrades expire.
			if (hitpoints > this.MaxHitpoints) {
				hitpoints = this.MaxHitpoints;
			}
			return hitpoints;
		}
		set {
			hitpointsDirty = true;
			hitpoints = value;
		}
	}

	/// <summary>
	/// Gets the city's actual maximum hitpoints (accounting upgrades)
	/// </summary>
	public FP MaxHitpoints {
		get {
			FP upgradeHitpointBonuses = 0;
			if (upgrades != null) {
				foreach (CityUpgradeEntry entry in upgrades) {
					if (entry.upgrade.MaxHitPoints > 0) {
						upgradeHitpointBonuses += entry.upgrade.MaxHitPoints;
					}
				}
			}
			// The tutorial halves the maximum, including upgrade bonuses.
			FP tutorialMultiplier = TutorialController.Instance.TutorialEnabled ? 0.5 : 1;
			return (maxHitpoints + upgradeHitpointBonuses) * tutorialMultiplier;
		}
	}

	/// <summary>
	/// Gets the division value of the city production tick (accounting upgrades).
	/// </summary>
	public FP GetProductionRate(int unitTypeID) {
		FP prodRate = baseProductionRate;
		if (upgrades != null) {
			foreach (CityUpgradeEntry entry in upgrades) {
				if (entry.upgrade.UnitTypeID == unitTypeID) {
					prodRate += entry.upgrade.ProductionRate;
				}
			}
		}
		return prodRate;
	}

	/// <summary>
	/// Gets the maximum amount of units a city can hold (excluding units waiting to be dispatched).
	/// </summary>
	public int MaxStackSize {
		get {
			int stackSize = Mod.Instance.CityStackMaxSize;
			if (upgrades != null) {
				foreach (CityUpgradeEntry entry in upgrades) {
					stackSize += entry.upgrade.MaxCityStackSize;
				}
			}
			return stackSize;
		}
	}

	/// <summary>
	/// Gets the amount of units that are already on the location
	/// </summary>
	public int NumOfUnits {
		get {
			int numOfUnits = CenterNode.WalkingUnits.Count;
			foreach (Node n in this.innerCircle) {
				numOfUnits += n.WalkingUnits.Count;
			}

			return numOfUnits;
		}
	}

	/// <summary>
	/// Checks if the city is full
	/// </summary>
	/// <returns></returns>
	public bool IsFull() {
		return this.NumOfUnits >= this.MaxStackSize;
	}

	/// <summary>
	/// Gets the next empty inner circle node where the unit can be stationed
	/// </summary>
	/// <returns></returns>
	public Node GetNextEmptyInnerCircleNode(Unit unit) {
		// Returns the first free inner node not reserved for another unit, or the center node when
		// none is free, so it never returns null.
		foreach (Node n in this.innerCircle) {

			if (n.StationedUnit == null) {
				if (n.ReservedFor == unit || n.ReservedFor == null) {

					return n;
				}
			}
		}
		return CenterNode;
	}

	/// <summary>
	/// Gets the next empty outer circle node where the unit can be stationed
	/// </summary>
	/// <returns></returns>
	public Node GetNextEmptyOuterCircleNode(Unit unit) {
		foreach (Node n in this.outerCircle) {

			if (n.StationedUnit == null) {
				if (n.ReservedFor == unit || n.ReservedFor == null) {
					return n;
				}
			}
		}
		return CenterNode;
	}

	public static City Get(int locationId) {
		return GameStateManager.GetMap().GetCityByID(locationId);
	}

	/// <summary>
	/// Spawns a new unit to the city
	/// </summary>
	/// <returns></returns>
	public Unit ProduceUnit() {

		//determine unit class
		int cardLevel;
		// Non-local owners use the opponent card level.
		if (InputController.instance.localPlayerController.PlayerID != OwnerID) {
			cardLevel = this.Production.OpponentCardLevel;
		} else {
			cardLevel = this.Production.CardLevel;
		}

		TSVector pos = this.gameObject.GetComponent<TSTransform>().position;
		Unit newUnit = new Unit(this.Production.UnitClass, this.OwnerID, pos, cardLevel);
		if (newUnit.OwnerID != InputController.instance.localPlayerController.PlayerID && InputController.instance.opponentPlayerController.GetType() == typeof(AiActionsController)) {
			var diff = (InputController.instance.opponentPlayerController as AiActionsController).Difficulty;
			//reduce hp of units enemy units from tutorials
			switch (diff) {
			case AiActionsController.AIDifficulty.TUTORIAL_EASY:
			case AiActionsController.AIDifficulty.TUTORIAL_NORMAL:
			case AiActionsController.AIDifficulty.TUTORIAL_HARD:
				// The enum value is used as a percentage. A value of 20 gives a modifier of -0.2,
				// so the unit's own hp times -0.2 is applied as damage, which raises hp by 20%.
				FP reduction = (-1) * (FP)(int)diff / 100;
				newUnit.ApplyDamage(newUnit.HitPoints, reduction);
				break;
			}
		}

		newUnit.EnterNode(this.CenterNode);

		return newUnit;
	}

	public Node GetNextActiveGate(Unit unit) {
		List<Node> activeGates = new List<Node>();

		for (int i = 0; i < this.OuterCircle.Count; i++) {
			if (OuterCircle[i].IsActiveGate && unit.IsConnectionActiveForUnit(OuterCircle[i].Connection)) {
				activeGates.Add(OuterCircle[i]);
			}
		}

		if (activeGates.Count > 0) {
			// The index is wrapped against the current gate count, which may change between calls,
			// so rotation order is not guaranteed stable.
			this.activeGateIndex = this.activeGateIndex % activeGates.Count;
			Node n = activeGates[activeGateIndex];
			this.activeGateIndex++;
			return n;
		}
		return null;
	}

	private int activeGateIndex = 0;

	public override void OnSyncedStart() {
	}

	public override void OnPreSyncedUpdate() {
	}

	public override void OnSyncedUpdate() {
	}

	public void OnDrawGizmos() {
		DrawGizmo(false);
	}

	public void OnDrawGizmosSelected() {
		DrawGizmo(true);
	}

	private void DrawGizmo(bool selected) {

		Color color = selected ? Color.blue : Color.white;

		Gizmos.color = color;
		Gizmos.DrawWireSphere(transform.position, 0.4f);
		Utils.DrawGizmoString(name, transform.position + Vector3.down * 0.4f, color);
		Gizmos.color = Color.white;

		foreach (City city in connectedCities) {
			Gizmos.DrawLine(transform.position, city.transform.position);
		}

	}
}
