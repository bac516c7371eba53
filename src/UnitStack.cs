/*
 * Groups units at one location: a connection (connection ID set, city -1, capacity 1) or a city
 * (city ID set, connection -1). Capacity comes from the city, or on a connection from the stored
 * size, raised to the front-line size while attacking. The owner is the first unit's owner, else
 * the city's owner, else neutral. AddUnit and RemoveUnit keep the list and each unit's Stack
 * back-reference in step. GetNextTargets picks a movement or attack target along the connection
 * toward a target city.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TrueSync;

public class UnitStack {

    private List<Unit> units;
    private int connection;
    private int city;
    private int maxStackSize;
    private Vector3 position;

    /// <summary>
    /// The city constructor leaves maxStackSize at 0; that value goes unused because
    /// GetMaxStackSize takes the city branch.
    /// </summary>
    public UnitStack (Connection con, Vector3 position) : this(position) {
        this.connection = con.ConnectionID;
        this.city = -1;
        this.maxStackSize = 1;
    }

    public UnitStack (City city, Vector3 position) : this(position) {
        this.city = city.LocationID;
        this.connection = -1;
    }

    private UnitStack (Vector3 position)
    {
        units = new List<Unit>();
        this.position = position;
    }

    public bool IsFull ()
    {
        // Compares the unit count, while CanAddUnit compares summed Size. Example: max 3 and two
        // units of size 2 is not full by count, yet CanAddUnit rejects any unit that would push
        // the summed size past 3.
        return GetMaxStackSize() <= Units.Count;
    }

    public int GetMaxStackSize ()
    {
        if (city >= 0) {
            return City.MaxStackSize;
        } else {
            // Example with FrontLineStackMaxSize 5: a stored size of 1 gives 1, or 5 while
            // attacking; a stored size of 8 always gives 8.
            if (maxStackSize >= Mod.Instance.FrontLineStackMaxSize) {
                return maxStackSize;
            }

            return (FrontLine ? Mod.Instance.FrontLineStackMaxSize : maxStackSize);
        }
    }

    public bool FrontLine
    {
        get {
            // True when the first unit is attacking.
            return Attacking;
        }
    }

    public int GetOwner ()
    {
        return this.OwnerID;
    }

    public List<Unit> GetUnitsInRange(int index, int count)
    {
        if (units != null) {
            // A bad index or a count of 0 or less gives an empty list; an overlong count is
            // clipped. Example: 5 units, index 3, count 4 returns units 3 and 4.
            if (index < 0 || index >= this.Units.Count || count <= 0) {
                return new List<Unit>();
            } else if (index + count > units.Count) {
                count = units.Count - index;

            }
        
            return units.GetRange(index, count);
        } else {
            return null;
        }
    }

    public virtual List<UnitStack> GetEnemyUnitsAround ()
    {
        // Only city stacks are checked; any other stack gets null, not an empty list. For each
        // connection it takes the segment nearest this city and keeps it if a non-neutral other
        // player owns it.
        if (this.IsInCity) {
            List<UnitStack> stacks = new List<UnitStack>();

            // Check for enemy units around city
            foreach (Connection con in this.City.Connections) {
                Segment segment = con.NearestSegment(this.City.LocationID);
                
                if (segment.OwnerID != Player.neutralPlayerID && segment.OwnerID != this.OwnerID) {
                    stacks.Add(segment);
                }
            }

            return stacks;
        }

        return null;
    }

    public FP GetStackSize()
    {
        // Capacity is measured in summed unit Size, not unit count.
        FP size = 0;

        foreach (Unit u in units) {
            size += u.Size;
        }

        return size;
    }
    
    public bool CanAddUnit(Unit unit)
    {
        if (units.Contains(unit)) {
            return false;
        }

        // A neutral stack accepts any owner, an owned one only the same owner. An empty city stack
        // takes its city's owner, so it rejects units of other players.
        if (this.OwnerID != Player.neutralPlayerID && unit.OwnerID != this.OwnerID) {
            return false;
        }

        FP size = this.GetStackSize() + unit.Size;

        // Example: city limit 10, current size 8, new unit size 3 gives 11, which is rejected.
        if (this.IsInCity) {
            // check if there's room in the city
            if (this.City.MaxStackSize < size) {
                return false;
            }
        } else { // assuming a unit has only one location

            if (this.GetMaxStackSize() < size) {
                return false;
            }
        }

        return true;
    }

    public bool IsInCity
    {
        get {
            return city >= 0 && connection < 0;
        }
    }

    public bool IsOnConnection
    {
        get {
            return connection >= 0 && city < 0;
        }
    }

    public City City
    {
        get {
            // Looked up by ID on each access.
            return GameStateManager.GetMap().GetCityByID(city);
        }
    }

    public Connection Connection
    {
        get {
            return GameStateManager.GetMap().GetConnectionByID(connection);
        }
    }

    public bool AddUnit(Unit unit)
    {
        if (CanAddUnit(unit)) {
            // Moving a unit removes it from its old stack first, and if that removal fails it
            // isn't added here. A unit already in this stack was rejected by CanAddUnit.
            if (unit.Stack != this) {
                // remove from the old location
                bool removed = unit.Stack == null || unit.Stack.RemoveUnit(unit);
                if (!removed) {
                    return false;
                }
            }

            units.Add(unit);
            unit.Stack = this;

            return true;
        } else {
            return false;
        }
    }

    public int MaxMoveStackSize
    {
        get {
            return this.maxStackSize;
        }
        set {
            this.maxStackSize = value;
        }
    }

    public bool RemoveUnit(Unit unit)
    {
        bool removed = units.Remove(unit);

        if (!removed) {
            return false;
        }

        // The back-reference is cleared only if it points to this stack.
        if (unit.Stack == this) {
            unit.Stack = null;
        }

        return true;
    }

    public bool HasUnits()
    {
        return units.Count > 0;
    }

    public int NumUnits()
    {
        return units.Count;
    }

    public virtual void GetNextTargets(UnitStack target, out UnitStack movementTarget,
		out UnitStack attackTarget, UnitStack defenseTarget = null)
    {
        attackTarget = null;
        // The defaults mean staying put with no attack; each early return below keeps them.
        movementTarget = this;

        if (this == target && defenseTarget == null) {
            return;
        }

        // A defense target comes first. If it is in a city, the attack goes to the segment nearest
        // this stack's city on the connection to it; otherwise it goes to the defense stack
        // itself. The movement target stays this stack.
        if (defenseTarget != null) {
            if (defenseTarget.IsInCity) {
                Connection conn = City.GetConnectionToCity(defenseTarget.city);
                UnitStack nearest = conn.NearestSegment(this.city);
                
                attackTarget = nearest;
            } else {
                attackTarget = defenseTarget;
            }
            
            defenseTarget = null;
            return;
        }

        if (!this.IsInCity) {
            UnityEngine.Debug.LogWarning("Unit stack is not in a city!");
            return;
        }

        if (!target.IsInCity) {
            UnityEngine.Debug.LogWarning("A unit has an invalid target (not a city)!");
            return;
        }

        City targetCity = target.City;

        if (targetCity == null) {
            UnityEngine.Debug.LogWarning("A unit has a null target!");
            return;
        }
        
        // Set attack target to the first enemy stack on the route to the target city
        Connection connection = City.GetConnectionToCity(targetCity.LocationID);
        if (connection == null) {
            UnityEngine.Debug.LogWarning("A unit has a target that cannot be reached from its current city!");
            return;
        }
        // The first step toward the target city is the segment next to the current city. If it is
        // hostile, the stack attacks it and has no movement target; otherwise it moves onto it.
        UnitStack orgAttackTarget = connection.NearestSegment(City.LocationID);
        
        if (this.IsEnemiesWith(orgAttackTarget)) {
            attackTarget = orgAttackTarget;
            movementTarget = null;   
        } else {
            attackTarget = null;
            movementTarget = orgAttackTarget;

            if (defenseTarget != null) {
                if (defenseTarget.IsInCity) {
                    Connection conn = City.GetConnectionToCity(defenseTarget.city);
                    UnitStack nearest = conn.NearestSegment(this.city);
                    
                    attackTarget = nearest;
                } else {
                    attackTarget = defenseTarget;
                }

                defenseTarget = null;
            }
        }
    }

    public List<Unit> Units
    {
        get {
            // Returns a new copy on each access, so changes to the result don't affect the stack;
            // OwnerID builds two copies per call.
            return new List<Unit>(this.units);
        }
    }

    public int OwnerID
    {
        get {
            // Ownership comes first from the units, then the city, then neutral.
            if (Units.Count > 0) {
                return Units[0].OwnerID;
            } 

            if (this.IsInCity) {
                return this.City.OwnerID;
            }

            return Player.neutralPlayerID;
        }
    }

    public Vector3 Position
    {
        get {
            return position;
        }
    }

    public bool Attacking
    {
        get {
            if (units.Count > 0) {
                return units[0].IsAttacking;
            } else {
                return false;
            }
        }
    }

    /// <summary>
    /// Against a city stack any difference counts, neutral included. On a connection neither side
    /// may be neutral. Example: owner 1 against a neutral city is hostile, but not against a
    /// neutral connection segment.
    /// </summary>
    public bool IsEnemiesWith (UnitStack otherStack) {
        // opponents in a city?
        if (otherStack.IsInCity) {
            return this.OwnerID != otherStack.OwnerID;
        } else {
            // province is captured?
            return this.OwnerID != Player.neutralPlayerID &&
                    otherStack.OwnerID != Player.neutralPlayerID &&
                    otherStack.OwnerID != this.OwnerID;
        }
    }

    public Vector3 TargetPosition
    { 
        get {
            // Uses the first unit's attack target, else its movement target, else the stack's own
            // position when empty.
            if (this.units.Count > 0) {
                if (this.units[0].AttackTarget != null) {
                    return units[0].AttackTarget.Position;
                } else {
                    return units[0].MovementTarget.Position;
                }
            }
            
            return this.position;
        }
    }
}
