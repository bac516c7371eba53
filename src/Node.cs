/*
 * Defines the movement graph's nodes and the Segment stack on connections. A Node stores its
 * position, its type and the IDs of its city and connection, where a negative ID means none. City,
 * Connection and neighbour lookups go through GameStateManager's map on every call, so they need
 * that map to be loaded. Occupancy is worked out from alive units in the walking list and is
 * combined in CanEnter. Segment decides whether its units attack or move by looking at the stacks
 * one index ahead and behind on its connection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TrueSync;

/// <summary>
/// Node represents a Node on a these layers
/// Layer 1: Center + Outer Ring on Path
/// Layer 2: Inner Ring on Path
/// Layer 3: Main Road to Outer + Central (Segment is in either Connection or Node, City is always in a node)
/// Layer 4: Main Road to Inner + Central (and other Connections)
/// </summary>
public class Node
{
    private TSVector position;
    private NodeType type;
    private Unit stationedUnit;
    private Unit reservedFor;
    /// <summary>
    /// Dead units may remain in this list; the occupancy properties count only alive ones.
    /// </summary>
    private List<Unit> walkingUnits;
    private int nodeID;
    /// <summary>
    /// A negative value means the node has no city, and City then returns null.
    /// </summary>
    private int cityID;
    private int connectionID;

    public Node(int nodeID, TSVector position, int cityID, int connectionID, NodeType type)
    {
        this.nodeID = nodeID;
        this.position = position;
        this.type = type;
        this.cityID = cityID;
        this.connectionID = connectionID;
        stationedUnit = null;
        reservedFor = null;
        walkingUnits = new List<Unit>();
    }

    public Unit StationedUnit
    {
        get
        {
            return stationedUnit;
        }
        set
        {
            stationedUnit = value;
        }
    }

    public Unit ReservedFor
    {
        get
        {
            return reservedFor;
        }
        set
        {
            reservedFor = value;
        }
    }

    /// <summary>
    /// True when any alive walking unit has a target unit.
    /// </summary>
    public bool NodeHasBattle
    {
        get
        {
            foreach (Unit u in walkingUnits)
            {
                if (u.Alive && u.TargetUnit != null)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Connection nodes hold one unit and every other type holds three, which matches
    /// AllowsMultipleUnits.
    /// </summary>
    public int NodeCap
    {
        get
        {
            if (Type == NodeType.CONNECTION) 
                return 1;
            return 3;
        }
    }

    public int NodePop
    {
        get
        {
            int i = 0;
            foreach (Unit u in walkingUnits)
            {
                if (u.Alive)
                    i++;
            }
            return i;
        }
    }

    /// <summary>
    /// Returns the owner of the first alive unit, or -1 when no alive unit is here.
    /// </summary>
    public int NodeOwnerID
    {
        get
        {
            foreach (Unit u in walkingUnits)
            {
                if (u.Alive)
                    return u.OwnerID;
            }
            return -1;
        }
    }

    public bool CanEnter(Unit unit)
    {
        // Centre and inner nodes of a full city admit only units whose current city is this city
        // and that are not standing on an outer node.
        if (Type == NodeType.CENTER || Type == NodeType.INNER)
        {
            if (this.City.IsFull())
            {
                if (unit.CurrentCity != City || unit.walkingAt.Type == NodeType.OUTER)
                {
                    return false;
                }
            }
        }
        // A node held by another owner refuses the unit, whatever the count.
        if (NodeOwnerID != -1 && NodeOwnerID != unit.OwnerID)
        {
            return false;
        }
        else if (NodePop >= NodeCap)
        {
            // At capacity, only a unit already walking on this node passes, since it is part of
            // the count. For example, on a connection node with one friendly unit, that unit may
            // stay but others may not.
            if (unit.walkingAt != this)
            {
                return false;
            }
        }
        return true;
    }

    public List<Unit> WalkingUnits
    {
        get
        {
            return walkingUnits;
        }
        set
        {
            walkingUnits = value;
        }
    }

    public TSVector Position
    {
        get
        {
            return position;
        }
    }

    /// <summary>
    /// Every unit gets the node's single position; the unit argument does not change the result.
    /// </summary>
    public TSVector PositionForUnit(Unit unit)
    {
        return Position;
    }

    public int NodeID
    {
        get
        {
            return nodeID;
        }
    }

    /// <summary>
    /// Gets the neighbours of that are of the given node type
    /// </summary>
    /// <param name="nType"></param>
    /// <returns></returns>
    public List<Node> GetNeighbours(NodeType nType)
    {
        MapGraph map = GameStateManager.GetMap().MapGraph;
        List<Node> allNeighbours = map.GetNeighbours(this);
        // Filters the full neighbour list from the map graph, so the result may be empty.
        return allNeighbours.FindAll((e) => e.Type == nType);
    }

    /// <summary>
    /// Gets all neighbouring nodes
    /// </summary>
    /// <returns></returns>
    public List<Node> GetNeighbours()
    {
        MapGraph map = GameStateManager.GetMap().MapGraph;
        return map.GetNeighbours(this);
    }

    

    public bool IsOnConnection(int connectionID = -1)
    {
        // With the default argument, this asks whether the node lies on any connection at all.
        if (connectionID < 0)
        {
            return this.connectionID >= 0;
        }
        return this.connectionID == connectionID;
    }

    public bool HasConnectionTo(Node otherNode)
    {
        return GameStateManager.GetMap().MapGraph.HasConnection(this, otherNode);
    }


    public bool AllowsMultipleUnits
    {
        get
        {
            return type != NodeType.CONNECTION;
        }
    }

    /// <summary>
    /// Returns the node on the other end of the connection. Or null, if this node isn't a gate
    /// </summary>
    /// <returns></returns>
    public Node GetEndGate()
    {
        // Compares node IDs with both ends of the connection and returns the opposite end.
        if (!IsGate) { return null; }
        Connection con = Connection;
        if (con.StartPoint.nodeID == nodeID)
        {
            return con.EndPoint;
        }
        if (con.EndPoint.nodeID == nodeID)
        {
            return con.StartPoint;
        }
        // Neither end matches this node, so the error is logged and null is returned.
        Debug.LogError("Something is wrong with connection " + connectionID + "'s end points!");
        return null;
    }

    public bool IsGate
    {
        get
        {
            // A gate is an outer node that also belongs to a connection.
            return connectionID >= 0 && type == NodeType.OUTER;
        }
    }

    public bool IsGateTo(int connectionID)
    {
        return this.connectionID == connectionID && type == NodeType.OUTER;
    }

    public bool IsActiveGate
    {
        get
        {
            if (!IsGate) { return false; }
            Connection con = Connection;
            // The connection is asked about activity from this gate's city side.
            return con.IsActive(cityID);
        }
    }

    public Connection Connection
    {
        get
        {
            if (connectionID < 0) { return null; }
            // The map is looked up on every access; nothing is cached here.
            return GameStateManager.GetMap().GetConnectionByID(connectionID);
        }
    }


    public int ConnectionID
    {
        get
        {
            return connectionID;
        }
        // Changing this also changes what Connection, IsGate, IsOnConnection and GetEndGate
        // return.
        set
        {
            connectionID = value;
        }
    }

    public City City
    {
        get
        {
            if (cityID < 0) { return null; }
            return GameStateManager.GetMap().GetCityByID(cityID);
        }
    }

    public int CityID
    {
        get
        {
            return cityID;
        }
    }

    public NodeType Type
    {
        get
        {
            return type;
        }
    }

    public override string ToString()
    {
        // Produces text such as "[Node-5 ( CityName con:2 )]", or "[Node-5 ( )]" with no city and
        // no connection.
        string res = "[Node-" + nodeID;
        res += " ( ";
        if (City != null) { res += City.CityName + " "; }
        if (Connection != null) { res += "con:" + Connection.ConnectionID + " "; }
        res += ")]";
        return res;
    }

    public enum NodeType
    {
        CENTER, INNER, OUTER, CONNECTION
    }
}

/// <summary>
/// Segment represents a single space on a connection
/// </summary>
[Serializable()]
public class Segment : UnitStack
{

    /// <summary>
    /// Index of this space along its connection; neighbouring spaces are at this index plus or
    /// minus one.
    /// </summary>
    private int segmentID;

    public Segment(Connection con, int segmentID, Vector3 position) : base(con, position)
    {
        this.segmentID = segmentID;
    }

    public override List<UnitStack> GetEnemyUnitsAround()
    {
        List<UnitStack> list = new List<UnitStack>();
        // The stacks at segmentID - 1 and segmentID + 1 are each added only if IsEnemiesWith
        // accepts them.
        UnitStack front = Connection.GetUnitStack(segmentID - 1);
        if (IsEnemiesWith(front))
            list.Add(front);
        UnitStack back = Connection.GetUnitStack(segmentID + 1);
        if (IsEnemiesWith(back))
            list.Add(back);
        return list;
    }

    public override void GetNextTargets(UnitStack target, out UnitStack movementTarget, out UnitStack attackTarget, UnitStack defenseTarget = null)
    {
        attackTarget = null;
        // Until a rule below decides otherwise, the stack stays where it is and attacks nothing,
        // which is also the result of each early return.
        movementTarget = this;
        if (!IsOnConnection)
        {
            Debug.LogWarning("Segment stack is not on a connection!");
            return;
        }
        if (target == null)
        {
            Debug.LogWarning("A unit has an invalid target (null)!");
            return;
        }
        if (!target.IsInCity)
        {
            Debug.LogWarning("A unit has an invalid target (not a city)!");
            return;
        }
        City targetCity = target.City;
        //Get the direction of the target city along the connection
        int targetDir = Connection.GetDirection(targetCity);
        if (targetDir == 0)
        {
            Debug.LogWarning("A unit has a target that cannot be reached from its current position!");
            return;
        }

        // For segment 4 with direction +1, the next segment is 5 and the last is 3.
        int nextSegment = segmentID + targetDir; //Segment Position ahead of the current position, in direction of target
        int lastSegment = segmentID - targetDir; //Segment Position before of the current position, not in direction of target
        UnitStack nextSeg = Connection.GetUnitStack(nextSegment);
        UnitStack lastSeg = Connection.GetUnitStack(lastSegment);
        if (IsEnemiesWith(nextSeg))
        {
            // An enemy ahead is attacked and blocks any movement this step.
            attackTarget = nextSeg;
            movementTarget = null;
        }
        else if (IsEnemiesWith(lastSeg) && nextSeg.IsFull())
        { //Enemies are behind
            // An enemy behind is attacked only when the space ahead is full; otherwise the stack
            // moves on.
            attackTarget = lastSeg;
            movementTarget = null;
        }
        else
        { //Move forward
            movementTarget = nextSeg;
            attackTarget = null;
        }
    }
}
