using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TrueSync;

/// <summary>
/// A unit's logic state: position on the node graph, movement queue, node reservations, special
/// commands, attack timing and health.
/// </summary>
public class Unit {
		
	// The unique unit prefab to use for this unit.
	private UnitClass unitClass = null;
	
	// The unit's movement progress. Value between 0 and 1 for different stages of the
	// unit's walking circle movement.
	private FP movementProgress;
	
	// The unit's position. 
	private TSVector position;
	
	// The unit's unitview. 
	private UnitView unitView = null;
	
	/**
	 * The playerID of the unit's owner. A unit is owned by the player with the
	 * playerID. Unit's are initialized as Player.neutralPlayerID
	 */
	private int ownerID = Player.neutralPlayerID;
	
	/**
	 * A target stack of units the unit will try to get into movement range of.
	 */
	private UnitStack target = null;
	
	/**
	 * The stack the unit is in.
	 */
	private UnitStack stack = null;

	/* The unit's defense target. */
	private UnitStack defenseTarget = null;
	
	
	private Queue<Node> movementTargets = null;
	
	/* The unit's aggression target */
	private UnitStack attackTarget = null;

	/**
	 * The level of the given unit.
	 */
	private int level = 0;

	public int id = -1;

	private static int lastID = -1;

	/**
	 * Constructs a new unit.
	 */
	public Unit(UnitClass unitClass, int ownerID, TSVector position, int level)
	{
		this.unitClass = unitClass;
		this.position = position;
		this.ownerID = ownerID;
		this.level = level;
		this.attackTarget = null;
		this.specialCommands = new List<SpecialCommandEntry>();
		// IDs come from one static counter shared by all units, starting at 0 and rising by one
		// per unit.
		this.id = lastID = lastID + 1;

		// The view is created before movementTargets exists, so UnitView.Init must not touch the
		// movement queue.
		this.unitView = UnitView.CreateForUnit(this, this.ownerID);

		this.movementTargets = new Queue<Node>();

		ClearMovementTargets();

		// Starting the timer at one full interval lets the unit's first attack happen right away.
		this.attackTimer = this.AttackInterval;

		GameStateManager.GetMap().Units.Add(this);
	}

	/**
	 * Returns the movement targets.
	 */
	public Queue<Node> MovementTargets {
		get { return movementTargets; }
	}

	public bool HasReachedTarget() {
		if (movementTargets.Count == 0)
			return true;
		// Exact equality works because Move snaps the position onto the target once a step would
		// reach or pass it.
		return movementTargets.Peek().PositionForUnit(this).Equals(position);
	}

	public void ClearMovementTargets() {
		movementTargets.Clear();
	}

	public void IssueMovementCommand(Node target, bool clearMoveQueue = false) {
		if (clearMoveQueue)
			ClearMovementTargets();
		// A node already in the queue is skipped, so a path that visits the same node twice keeps
		// only its first visit.
		if (movementTargets.Contains(target))
			return;
		movementTargets.Enqueue(target);
	}

	public void RemoveInvalidCommands() {
		var validCommands = new List<SpecialCommandEntry>();
		foreach (var se in specialCommands) {
			if (se.command.IsValid(se.timeAdded))
				validCommands.Add(se);
		}

		// The renderer turns white only when the last valid command expires. It stays yellow while
		// any command is valid.
		if (specialCommands.Count > 0 && validCommands.Count == 0) {
			// we had a special command but it is not valid anymore.
			unitView.unitRenderer.color = Color.white;
		}
		if (validCommands.Count > 0) {
			unitView.unitRenderer.color = Color.yellow;
		}
		specialCommands = validCommands;
	}

	public void AddCommand(SpecialCommand command, int playerID) {
		// Commands from any player other than the owner are ignored.
		if (this.OwnerID != playerID)
			return; // someone changed the movement behavior of an enemy unit
		specialCommands.Add(new SpecialCommandEntry(command));
	}

	public FP GetSpeedEffectsFactor() {
		foreach (var se in specialCommands) {
			// Only the first valid command that speeds the unit up counts. Factors of 1 or less
			// are ignored.
			if (se.command.IsValid(se.timeAdded) && se.command.GetSpeedFactor() > 1) {
				return se.command.GetSpeedFactor();
			}
		}
		return 1;
	}

	public class SpecialCommandEntry {

		public SpecialCommand command; /* content to the command */
		public long timeAdded; /* synced game time in milliseconds when the command was added */

		public SpecialCommandEntry (SpecialCommand command) {
			this.command = command;
			// The time comes from the synchronised game clock, so every peer agrees on it.
			this.timeAdded = (long)(TrueSyncManager.Time * 1000);
		}
	}
	public List<SpecialCommandEntry> specialCommands; /* special character commands including the id of the command when it was added */

	/* This function should only be called when changing the nodes. */
	public void EnterNode(Node node) {
		if (this.walkingAt == node)
			return; // we already entered the node
		// The unit joins the new node's walkers before it leaves the old one. Entering any new
		// node also gives up the stationed spot.
		node.WalkingUnits.Add(this);

		if (walkingAt != null)
			walkingAt.WalkingUnits.Remove(this);
		
		walkingAt = node;

		if (stationedAt != null) {
			stationedAt.StationedUnit = null;
			stationedAt = null;
		}
	}

	public bool StationAtNode(Node node) {
		if (stationedAt == node)
			return true;
		// Returns false and changes nothing when another unit already holds the node.
		if (node.StationedUnit != null)
			return false;

		node.StationedUnit = this;
		if (stationedAt != null)
			stationedAt.StationedUnit = null;
		stationedAt = node;
		return true;
	}

	/// <summary>
	/// Sorts the candidates by distance from u's current node, closest first, and returns the first
	/// one that is free or already held by, or reserved for, this unit. Returns null when none
	/// qualifies. The sort costs O(n²) in the number of candidates.
	/// </summary>
	public Node FindNextAvailableClosestNode(List<Node> candidates, Unit u) {
		var sortedByDistance = new List<Node>();
		{
			var copyCandidates = new List<Node>();
			foreach (var x in candidates)
				copyCandidates.Add(x);
			while(copyCandidates.Count > 0) {
				var closestNode = u.GetClosestNode(copyCandidates);
				sortedByDistance.Add(closestNode);
				copyCandidates.Remove(closestNode);
			}
		}
		foreach (var n in sortedByDistance) {
			if (n.StationedUnit == this || n.StationedUnit == null)
				if (n.ReservedFor == this || n.ReservedFor == null)
					return n;
		}
		return null;
	}

	public Node GetClosestAttackNode(Node targetAt) {
		/* if we are in a city we need to find the correct node within the city to attack.
		 * if not we want to promote to move into the city if we are attacking a city.
		 */
		var c = targetAt.City;
		// If the target is not in a city, the city the unit itself stands in is used instead.
		if (c == null)
			c = walkingAt.City; // maybe we are in a city right now
		if (c != null) {
			// Against a foreign city the unit takes an outer-circle node; in its own city it takes
			// an inner-circle node.
			if (c.OwnerID != this.ownerID) {
				var n = FindNextAvailableClosestNode(c.OuterCircle, this.targetUnit);

				if (n == null) {
					Debug.Log("there is no free outer node.");
					return walkingAt; // should not be possible. Check Unit.AttackTarget before assigning it on logic !!
				}

				return n;
			} else { // we are defending
				// mark the node to be reserved if possible or choose the closest.
				var n = FindNextAvailableClosestNode(c.InnerCircle, this.targetUnit);

				if (n == null) {
					Debug.Log("there is no free inner node.");
					return walkingAt; // should not be possible. Check Unit.AttackTarget before assigning it on logic !!
				}

				return n;
			}
		} else {
			// This applies only when both units are on the same connection; otherwise the unit
			// stays on its current node.
			if (walkingAt.ConnectionID == targetAt.ConnectionID) { // we are in the same connection
				// CENTER node is never on a connection
				return GetClosestNode(targetAt.GetNeighbours(Node.NodeType.CONNECTION)); // get all connection neighbours and return the closest one
				// problem: the closest node is not really the correct one, since the unit may be already moving to a node
			} else {
				// for now assume that units will not attack while they are moving
				Debug.Log("we fight from 2 different connection.");
				return walkingAt;
			}
		}

	}

	public Node GetClosestNode(List<Node> nodes) {
		FP minDist = FP.MaxValue;
		Node newTarget = null;
		for (int i = 0; i < nodes.Count; i++) {
			// Distances are measured from the centre of the current node, not from the unit's
			// exact position. On a tie the earlier node wins, and an empty list returns null.
			FP dist = TSVector.Distance(walkingAt.Position, nodes[i].Position);
			if (dist < minDist) {
				minDist = dist;
				newTarget = nodes[i];
			}
		}
		return newTarget;
	}

	public void IssueMovementPath(List<Node> path) {
		ClearMovementTargets();
		Node lastNode = null;
		foreach (var node in path) {
			lastNode = node;
			IssueMovementCommand(node);
		}
		// Reserving the final node releases the previous reservation, so a unit holds at most one
		// reservation at a time.
		if (lastNode != null) { // reserve a node for the unit as movement goal
			if (reservedNode != null)
				reservedNode.ReservedFor = null;
			lastNode.ReservedFor = this;
			reservedNode = lastNode;
		}
	}

	/// <summary>
	/// Each link is cleared only if the node still points to this unit, so a spot taken over by
	/// another unit is left alone.
	/// </summary>
	public void RemoveUnitFromGraph() {
		if (reservedNode != null) {
			if (reservedNode.ReservedFor == this)
				reservedNode.ReservedFor = null;
			reservedNode = null;
		}

		if (stationedAt != null) {
			if (stationedAt.StationedUnit == this)
				stationedAt.StationedUnit = null;
			stationedAt = null;
		}

		if (walkingAt != null) {
			if (walkingAt.WalkingUnits.Contains(this))
				walkingAt.WalkingUnits.Remove(this);
			walkingAt = null;
		}
	}

	public Node reservedNode = null;
	public Node stationedAt = null;
	public Node walkingAt = null;

	private bool attackMoveInitiated = false;

	/// <summary>
	/// One logic tick. The attack timer builds up even when the unit is not on the graph or not
	/// moving.
	/// </summary>
	public void Move (FP deltaTime) {
		
		this.isMoving = false;

		// Slowly generate the unit's attack
		this.attackTimer += deltaTime;
		
		if(this.walkingAt == null)
			return;

		// This will handle the move-out completely when a enemy gets into range / we want to interrupt move
		if(this.targetUnit != null)
		{
			// Already destroyed?
			if (targetUnit.Alive == false) {
				// A dead target ends this tick without moving, and the next tick falls back to the
				// normal routing below.
				this.attackMoveInitiated = false;
				this.targetUnit = null;
				return;
			}


			// If we are currently moving to the node in front of a tower we are idle
			// prepare the next path we need
			if (attackMoveInitiated == false) {
				// The attack path is planned only once per target. It is planned again only after
				// the queue empties or the target changes.
				attackMoveInitiated = true;
				var targetNode = GetClosestAttackNode(targetUnit.walkingAt);
				List<Node> path;
				// Routes to outer or connection nodes leave out the centre and inner nodes.
				if (targetNode.Type == Node.NodeType.OUTER || targetNode.Type == Node.NodeType.CONNECTION) {
					// we want to avoid paths over inner or center nodes since we need to fight with full health
					var avoid = new List<Node.NodeType> ();
					avoid.Add (Node.NodeType.CENTER);
					avoid.Add (Node.NodeType.INNER);
					path = GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, targetNode, avoid);
				} else {
					path = GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, targetNode, null);
				}
				ClearMovementTargets();
				IssueMovementPath(path);
			}
			// Once the attack node is reached, the unit stays put and no routing by node type
			// runs.
			if (movementTargets.Count == 0) {
				attackMoveInitiated = false;
				return;
			}
		} else if (movementTargets.Count == 0) {
			attackMoveInitiated = false;
			// switch the unit by type.
			switch (walkingAt.Type) {
			case Node.NodeType.CENTER:
				if (walkingAt.City.OwnerID == this.ownerID) {
					var targetNode = walkingAt.City.GetNextActiveGate(this);
					if (targetNode != null) {
						IssueMovementPath (GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, targetNode, null));
					} else {
						var n = FindNextAvailableClosestNode (walkingAt.City.InnerCircle, this);
						if (n == null)
							n = walkingAt.City.GetNextEmptyInnerCircleNode (this);
						IssueMovementPath (GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, n, null));
					}
				} else { // search an outer node
					var n = FindNextAvailableClosestNode (walkingAt.City.OuterCircle, this);
					if (n == null)
						n = walkingAt.City.GetNextEmptyOuterCircleNode(this); // just get an node independet of distance
					IssueMovementPath (GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, n, null));
					// the unit should attack if there is an enemey inside range
				}
				break;
			case Node.NodeType.INNER:
				if (walkingAt.City.OwnerID == this.ownerID) {
					// search gate which this node is connected to
					var targetNode = walkingAt.City.GetNextActiveGate(this);
					if (targetNode != null) {
						IssueMovementPath(GameStateManager.GetMap().MapGraph.AStar(this.walkingAt,  targetNode, null));
					}
				} else { // search an outer node and hope that we hit an enemy
					var n = FindNextAvailableClosestNode(walkingAt.City.OuterCircle, this);
					if (n == null)
						n = walkingAt.City.GetNextEmptyOuterCircleNode (this); 
					IssueMovementPath(GameStateManager.GetMap().MapGraph.AStar(this.walkingAt,  n, null));
					// the unit should attack if there is an enemey inside range
				}
				break;
			case Node.NodeType.OUTER:
				if (walkingAt.City.OwnerID == this.ownerID) {
					if (walkingAt.IsActiveGate) {
						IssueMovementPath (GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, walkingAt.GetEndGate (), null));
					} else {
						var targetNode = walkingAt.City.GetNextActiveGate (this);
						if (targetNode != null) {
							IssueMovementPath (GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, targetNode, null));
						} else { 
							// search at the other nodes which need protection.
							if(!walkingAt.City.IsFull()) { // if the city is full there is no way to attack.
								var n = FindNextAvailableClosestNode(walkingAt.City.InnerCircle, this); 
								if (n == null)
									n = walkingAt.City.GetNextEmptyInnerCircleNode (this);
								IssueMovementPath (GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, n, null)); // we are already inside node
								// the unit should attack if there is an enemey inside range...
							}
						}
					}
				} else {
					// On a foreign outer node, the unit stays only if that node is reserved for
					// it; otherwise it looks for a free outer node.
					if (walkingAt.ReservedFor != this) {
						// try to find a node which is not reversed yet.
						var n = FindNextAvailableClosestNode (walkingAt.City.OuterCircle, this);
						if (n == null)
							n = walkingAt.City.GetNextEmptyOuterCircleNode (this); // just get an node independet of distance
						IssueMovementPath (GameStateManager.GetMap ().MapGraph.AStar (this.walkingAt, n, null)); // un reserve our current node
						// the unit should attack if there is an enemey inside range...
					}
				}
				break;
			case Node.NodeType.CONNECTION:
				// switch city
				var nextCity = walkingAt.Connection.GetTargetCityAt(this.ownerID, position);
				IssueMovementPath(GameStateManager.GetMap().MapGraph.AStar(this.walkingAt, walkingAt.Connection.GetCityNode(nextCity), null));
				break;
			}
		}

		// Attempt to get to the next target node
		while( HasReachedTarget() && movementTargets.Count > 0)
		{
			Node targetNode = movementTargets.Dequeue();
			if (movementTargets.Count == 0) { // we arrived at the target -> wait for commands
				StationAtNode(targetNode);
				this.ClearMovementTargets();
			}
		}

		if (movementTargets.Count == 0) {
			return;
		}

		// Move along to the next GameObject
		Node nextTargetNode = movementTargets.Peek();

		// A blocked next node discards the whole path. A new one is planned on a later tick once
		// the queue is empty.
		if (!nextTargetNode.CanEnter(this)) {
			this.ClearMovementTargets();
			return;
		}

		this.isMoving = true;
		this.EnterNode(nextTargetNode);

		// Look at the target node and move towards it. Look first then move! XD
		TSVector targetPosition = nextTargetNode.PositionForUnit(this);
		// The move direction is also stored for facing, before the step is taken.
		TSVector relative = (targetPosition - this.position).normalized;
		
		// Look infront of you
		this.moveDirection = relative.ToVector();
		
		// Move towards the direction infront of you
		if( (relative * deltaTime * Speed).magnitude >= TSVector.Distance(position, targetPosition)) {
			// Overshooting
			position = targetPosition;
		} else {
			position += (relative * deltaTime * Speed);
		}

	}


	public override string ToString()
	{
		return unitClass.Name + "Ply_" + ownerID;
	}
	
	private Vector3 moveDirection;

	private bool isMoving = false;
	
	private Vector3 shootDirection;

	public Vector3 GetFaceDirection ()
	{
		// Moving clears the cached city facing, so it is worked out again when the unit next
		// stands still.
		if (IsMoving) {
			this.cityDirection = nullDirection;
			return this.moveDirection;
		} else if (IsAttacking) {
			return this.shootDirection;
		} else {
			// At rest inside a city, the unit faces away from the city centre. That direction is
			// computed once and then cached.
			if (walkingAt.CityID >= 0) {
				if (cityDirection == nullDirection) {
					var city = GameStateManager.GetMap().GetCityByID(walkingAt.CityID);
					var center = city.CenterNode.Position;
					var relative = (position - center).normalized;
					this.cityDirection = relative.ToVector();
				}
				return this.cityDirection;
			} else {
				this.cityDirection = nullDirection;
				return this.moveDirection; //fallback if untouched
			}
		}
	}

	private static Vector3 nullDirection = new Vector3 ();
	private Vector3 cityDirection = nullDirection;



	
	/**
	 * Calculates the unit's movement between two given nodes during deltaTime.
	 */
	private FP CalculateMovement(FP deltaTime)
	{

		int direction = this.Stack.Connection.GetDirection(this.Target.City);
		
		return deltaTime * direction * Speed * 2f;
	}
	
	public void UpdateTargets()
	{
	}
	
	private FP attackTimer = 0.0f;
	
	/**
	 * Attacks the given target. Returns true if the attack was executed.
	 */
	public bool AttackUnit(Unit target)
	{
		// Attacks only when a full interval has built up; otherwise returns false.
		if(this.attackTimer < this.AttackInterval)
			return false;

		TSVector targetPosition = target.Position;
		TSVector relative = (targetPosition - position).normalized;
		this.shootDirection = relative.ToVector();
		// The modulo keeps the leftover time. For example, an interval of 0.5 and a timer of 0.7
		// leave 0.2.
		attackTimer %= AttackInterval;

		// Base damage is scaled by a factor that depends on the target's unit class.
		FP damageModifier = DamageModifier (target.UnitClass.ClassID);

		target.ApplyDamage (Damage, damageModifier);
		
		return true;
	}
	

	private Unit targetUnit = null;
	private City targetCity = null;

	/**
	 * Attacks the given city. Returns true if the attack was executed.
	 */
	public bool AttackCity(City target)
	{
		if(this.attackTimer < this.AttackInterval)
			return false;

		TSVector targetPosition = target.CenterNode.Position;
		TSVector relative = (targetPosition - position).normalized;
		this.shootDirection = relative.ToVector();
		attackTimer %= AttackInterval;

		// City damage uses the class's city factor instead of the per-class unit factors.
		FP damageModifier = this.UnitClass.CityDamageModifier;
		target.ApplyDamage(this.Damage, damageModifier);

		return true;
		
	}
	
	/**
	 * The unit stack the unit targets. This must be a different
	 * stack than this unit's stack.
	 */
	public UnitStack Target
	{
		get { return this.target; }
	}
	
	/**
	 * Assigns a new target to the unit.
	 */
	public void AssignTarget(UnitStack newTarget)
	{
		if(newTarget != null)
		{
			this.target = newTarget;
		}
	}

	/* Assigns a defense target to the unit which should be defended. */
	public void AssignDefenseTarget(UnitStack newTarget) {
		if(newTarget != null)
		{
			this.defenseTarget = newTarget;
		}
	}

	private FP health = 1f;

	private FP Health
	{
		get { return health; }
		set { health = value; }
	}
		
	/**
	 * Range of the unit in game units.
	 */
	public FP Range
	{
		get { return unitClass.Range; }
	}

	private List<int> activeConnections = new List<int>();

	public bool IsConnectionActiveForUnit(Connection connection) {
		if (activeConnections.Contains(connection.ConnectionID))
			return true;
		return false;
	}

	public void AddActiveConnection(Connection connection) {
		if (!activeConnections.Contains(connection.ConnectionID))
			activeConnections.Add(connection.ConnectionID);
	}

	public void RemoveActiveConnection(Connection connection) { 
		if (activeConnections.Contains(connection.ConnectionID))
			activeConnections.Remove(connection.ConnectionID);
	}
	
	/**
	 * The unique unit prefab to use for this unit. This defines the model as
	 * well as specific unit properties in the UnitClass for this unittype.
	 */
	public UnitClass UnitClass
	{
		get {return unitClass; }
	}
	
	public UnitType UnitType
	{
		get { return unitClass.UnitType; }
	}
	
	/**
	 * Base damage dealt by this unit per attack. This is modified by target modifiers
	 */
	public FP Damage
	{
		get { return unitClass.Damage * LevelModifier * Mod.Instance.DamageFactor; }
	}
	
	public FP DamageModifier(int targetUnitClassID)
	{
		return unitClass.GetDamageModifier(targetUnitClassID);
	}
	
	/**
	 * The unit's size in game units.
	 */
	public FP Size
	{
		get { return unitClass.Size; }
	}
	
	/**
	 * The unit's movement speed in game units.
	 */
	public FP Speed
	{
		get 
		{ 
			FP cmdFactor = GetSpeedEffectsFactor();
			return unitClass.Speed * cmdFactor * Mod.Instance.SpeedFactor;
		}
	}
	
	/**
	 * The unit's attack speed that is how often per second the unit is deals its attack damage to
	 * enemy units.
	 */
	public FP AttackSpeed
	{
		get { return unitClass.AttackSpeed; }
	}

	private FP AttackInterval
	{
		// Seconds between attacks. For example, an AttackSpeed of 2 gives 0.5; an AttackSpeed of
		// zero has no valid interval.
		get { return 1 / AttackSpeed; }
	}
	
	/**
	 * The unit's maximum hit points. The unit will be destroyed once the health is reduced
	 * to zero.
	 */
	public FP HitPoints
	{
		get { return unitClass.Hitpoints * LevelModifier; }
	}

	private FP LevelModifier
	{
		get {
			FP mod = 1.0f;
			// Gives 1.1 to the power of (level - 1), e.g. level 3 gives 1.21. Levels 0 and 1 both
			// give 1.
			for (int lvl = 1; lvl < level; lvl++) {
				mod *= (1.10f);
			}
			return mod;
		}
	}
	
	/**
	 * The unit's current hit points.
	 */
	public FP CurrentHitPoints
	{
		// Health is stored as a fraction from 0 to 1 of the maximum, so a level change rescales
		// current HP with it.
		get { return HitPoints * Health; }
	}
	
	/**
	 * Returns if the unit is still alive, that is if its health is above zero.
	 */
	public bool Alive
	{
		get
		{
			return this.Health > 0.0f;
		}
	}

	public Unit TargetUnit
	{
		get {
			return targetUnit;
		}
		set {
			this.targetUnit = value;
		}
	}

	public City TargetCity
	{
		get {
			return targetCity;
		}
		set {
			this.targetCity = value;
		}
	}

	/**
	 * Applies damage to the unit.
	 */
	public FP ApplyDamage(FP damage, FP modifier)
	{
		// Damage modifier of the damage
		FP finalDamage = modifier * damage;
		
		// Damage taken, so hit animation...
		if(finalDamage > 0 && this.UnitView != null)
		{
			this.UnitView.PlayHitAnimation();
		}
		
		// Damage equal to or above the current HP kills the unit.
		if(finalDamage >= CurrentHitPoints)
		{
			// There is overkill of this kind of damage. Calculate how much damage (in unit-usual-damage)
			// can be on top dealt onto the next unit.
			FP overkill = (finalDamage - this.CurrentHitPoints) / modifier;
			this.Health = 0.0f;
			
			// Return the overkill as the unit is now destroyed.
			return overkill;
		}
		else 
		{
			// Subtracts the damage as a share of the maximum, to match the stored fraction.
			this.Health -= (finalDamage / HitPoints);
			return 0.0f;
		}
	}
	
	/**
	 * Returns the attack target of this unit. Defined by the stack
	 * this unit has to attack.
	 */
	public UnitStack AttackTarget
	{
		get { return this.attackTarget; }
	}
	
	/**
	 * Returns the movement target of this unit. Always null.
	 */
	public UnitStack MovementTarget
	{
		get { return null; }
	}
	
	/**
	 * The unit's movement progress. Progress is between 0 and 1 for different stages
	 * of the unit's walking circle movement.
	 */
	public FP MovementProgress
	{
		get { return this.movementProgress; }
		set { this.movementProgress = value; }
	}
	
	/**
	 * Unit view showing the unit in the game world.
	 */
	public UnitView UnitView
	{
		get { return this.unitView; }
		set { this.unitView = value; }
	}
	
	/**
	 * The unit stack the unit currently marches in. Null if the unit is currently not walking
	 * any stack.
	 */
	public UnitStack Stack
	{
		get { return this.stack; }
		set { this.stack = value; }
	}

	public int OwnerID
	{
		get { return ownerID; }
	}

	public Boolean IsInCity
	{
		get { return walkingAt.City != null; }
	}

	public City CurrentCity
	{
		get { return walkingAt.City; }
	}

	public Boolean IsOnConnection
	{
		get { return walkingAt.Connection != null; }
	}

	public Boolean IsAttacking
	{
		// A city target counts only while it has HP left, and a unit target only while it is
		// alive.
		get { return (TargetCity != null && TargetCity.Hitpoints > 0) || (TargetUnit != null && TargetUnit.Alive); }
	}

	public Boolean IsMoving
	{
		get { return isMoving; }
	}

	public int Level
	{
		get { return level; }
	}

	public TSVector Position
	{
		get { return position; }
	}
}
