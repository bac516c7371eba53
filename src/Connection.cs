/*
 * Models one road between two cities, known by the location IDs cityA and cityB, split into
 * Segment objects that hold units on the road. InitConnection asks each city for its outer node
 * closest to the other city, lays segments evenly from cityA's end to cityB's end, and adds
 * intermediate nodes to the map graph. Segment 0 borders cityA and the last segment borders cityB,
 * and GetUnitStack, NearestSegment, GetDirection and the two last-active indices all rely on that
 * orientation. Activate and Deactivate keep one open flag per travel direction and update which
 * units carry this connection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TrueSync;

[System.Serializable]
public class Connection
{
    /// <summary>
    /// Set by GameMap.InitializeConnectionCache. InitConnection copies it onto both end nodes and
    /// onto every node it creates.
    /// </summary>
    private int connectionID;
    
    [SerializeField]
    private Segment[] segments;

    /// <summary>
    /// Ordered from cityA's side. It stays empty when the road is shorter than twice the node
    /// spacing.
    /// </summary>
    private List<Node> connectionNodes;
    
    [SerializeField]
    private int cityA;
    
    [SerializeField]
    private int cityB;

    /// <summary>
    /// Both indices stay within 0..segments.Length-1. The A index starts at 0 and moves toward
    /// cityB, and the B index starts at the last segment and moves toward cityA.
    /// </summary>
    private int lastActiveSegmentA;
    private int lastActiveSegmentB;
    
    /// <summary>
    /// One flag per travel direction, read by IsActive, IsActiveForPlayer and GetTargetCityAt.
    /// </summary>
    private bool cityAtoBActive;
    private bool cityBtoAActive;

    private FP connectionLength;
    private Node startPoint;
    private Node endPoint;

    private TSVector directionVector;    

    private FP elapsedTime = 0;

    public FP ElapsedTime
    {
        get
        {
            return elapsedTime;
        }
        set
        {
            elapsedTime = value;
        }
    }

    public Segment GetSegment(int id)
    {
        if(id < 0 || id >= segments.Length)
        {
            return null;
        }

        return segments[id];
    }

    /// <summary>
    /// Indices past either end stand for the cities. With 5 segments, -1 gives cityA's stack, 0..4
    /// give the segments and 5 gives cityB's stack.
    /// </summary>
    public UnitStack GetUnitStack(int segmentID)
    {
        if(segmentID < 0)
        {
            return GetCityA().Stack;
        }else if(segmentID >= segments.Length)
        {
            return GetCityB().Stack;
        }

        return segments[segmentID];
    }
    
    public bool IsConnectedTo(int locationID)
    {
        return cityA == locationID || cityB == locationID;
    }

    /// <summary>
    /// Returns null when origin is neither end, where the int overload returns -1 instead.
    /// </summary>
    public City GetOtherCity(City origin)
    {
        int originID = origin.LocationID;
        if(originID == CityA)
        {
            return GetCityB();
        } else if (originID == CityB)
        {
            return GetCityA();
        }

        return null;
    }

    public int GetOtherCity(int originID)
    {
        if(originID == CityA)
        {
            return CityB;
        } else if(originID == CityB)
        {
            return CityA;
        }

        return -1;
    }

    public int CityA
    {
        get
        {
            return cityA;
        }
        set
        {
            cityA = value;
        }
    }

    public int CityB
    {
        get
        {
            return cityB;
        }
        set
        {
            cityB = value;
        }
    }

    public Segment[] Segments
    {
        get
        {
            return segments;
        }
        set
        {
            segments = value;
        }
    }

    public int LastActiveSegmentA
    {
        get
        {
            return lastActiveSegmentA;
        }
        set
        {
            lastActiveSegmentA = value;
        }
    }

    public int LastActiveSegmentB
    {
        get
        {
            return lastActiveSegmentB;
        }
        set
        {
            lastActiveSegmentB = value;
        }
    }

    public int ConnectionID
    {
        get
        {
            return connectionID;
        }

        set
        {
            connectionID = value;
        }
    }

    public bool IsInitialized()
    {
        return segments != null && segments.Length > 0;
    }

    public void InitConnection()
    {
        // GetCityByID runs GameMap.InitializeCities first, which numbers the map's connections, so
        // connectionID is already assigned when it is copied onto the end nodes below.
        GameMap map = GameStateManager.instance.gameState.GetMap();
        this.startPoint = map.GetCityByID(cityA).GetClosestOuterSegmentToCity(map.GetCityByID(cityB));
        this.endPoint = map.GetCityByID(cityB).GetClosestOuterSegmentToCity(map.GetCityByID(cityA));

        startPoint.ConnectionID = connectionID;
        endPoint.ConnectionID = connectionID;

        this.directionVector = (endPoint.Position - startPoint.Position).normalized;

        Debug.Log ("Length of the connection between " + GetCityA ().name + " and " + GetCityB ().name + " is: " + Vector3.Distance (startPoint.Position.ToVector(), endPoint.Position.ToVector()));
        this.connectionLength = TSVector.Distance(startPoint.Position, endPoint.Position);
        FP segmentLength = 0.02;

        if(Mod.Instance != null && Mod.Instance.SegmentLength > 0)
        {
            segmentLength = Mod.Instance.SegmentLength;
        }        

        // Rounding up keeps every segment at most segmentLength long, and the length is then
        // spread evenly. A length of 0.05 with 0.02 gives 3 segments of about 0.0167, centred at
        // 0.0083, 0.025 and 0.0417 from the start node.
        int segmentCount = (int) System.Math.Ceiling( (double) (connectionLength / segmentLength));

        this.segments = new Segment[segmentCount];

        float actualSegmentLength = (connectionLength.AsFloat() / segmentCount);

        for(int i = 0; i < segments.Length; i++)
        {
            TSVector segmentCenter = startPoint.Position + directionVector * ((i + 0.5f) * actualSegmentLength);

            segments[i] = new Segment(this, i, segmentCenter.ToVector());
        }

        this.lastActiveSegmentA = 0;
        this.lastActiveSegmentB = segmentCount - 1;

        this.connectionNodes = new List<Node>();

        // Nodes are spaced like the segments, with the same fallback when no mod length is set.
        FP nodeDistance = segmentLength;
        // Floor minus one leaves a gap to each end node. A length of 0.05 with spacing 0.02 gives
        // floor(2.5) - 1 = 1 node. Below twice the spacing the count is zero or negative and no
        // node is added.
        int nodeCount = ((int)System.Math.Floor((double)(connectionLength / nodeDistance))) - 1;

        // Half the leftover length centres the row: (0.05 - 2 × 0.02) / 2 = 0.005, so the single
        // node sits at 0.025, the midpoint.
        TSVector offset = (connectionLength - (nodeCount + 1) * nodeDistance) * directionVector / 2;

        for(int i = 0; i < nodeCount; i++)
        {
            TSVector nodePosition = offset + startPoint.Position + directionVector * (i + 1) * nodeDistance;
            // The nodes are only created here. GameMap.InitializeMapGraph links them into a chain
            // afterwards.
            Node newNode = GameStateManager.GetMap().MapGraph.CreateConnectionNode(nodePosition, connectionID);

            connectionNodes.Add(newNode);
        }
    }

    /// <summary>
    /// Always returns true. Each call adds MaxStackSize again, so repeated upgrades stack.
    /// </summary>
    public bool AddUpgrade(RoadUpgrade upgrade)
    {
        foreach(Segment s in segments)
        {
            s.MaxMoveStackSize += upgrade.MaxStackSize;
        }

        return true;
    }

    public int GetDirection(City targetCity)
    {
        return GetDirection(targetCity.LocationID);
    }

    public int GetDirection(int targetCityID)
    {
        if (targetCityID == cityA)
        {
            return -1;
        }else if(targetCityID == cityB)
        {
            return 1;
        }
        return 0;
    }

    public enum Direction
    {
        A = -1,
        B = 1
    }

    public static Connection CreateConnection(int cityA, int cityB)
    {
        return new Connection()
        {
            CityA = cityA,
            CityB = cityB
        };
    }

    /// <summary>
    /// source must be an end of this road owned by playerID, and target only appears in the log.
    /// The source city's units of that player gain this connection, and units on segments the
    /// player owns are sent to the stack of the far city.
    /// </summary>
    public bool Activate(int playerID, int source, int target)
    {
        City cityA = GetCityA();
        City cityB = GetCityB();

        if(cityA.OwnerID != playerID && cityB.OwnerID != playerID)
        {
            return false;
        }

        UnitStack dynamicTarget = null;

        if(source == CityA)
        {
            if(cityA.OwnerID != playerID)
            {
                return false;
            }
            cityAtoBActive = true;
            cityA.GetUnitsForPlayer(playerID).ForEach(
                (Unit u) =>
                {
                    u.AddActiveConnection(this);
                }
            );
            // Between two of the player's own cities only one direction stays open. With different
            // owners, both directions can be open at once.
            if(cityB.OwnerID == playerID)
            {
                CityBToAActive = false;
            }
            dynamicTarget = cityB.Stack;
        } else if(source == CityB){
            if(cityB.OwnerID != playerID)
            {
                return false;
            }
            cityBtoAActive = true;
            cityB.GetUnitsForPlayer(playerID).ForEach(
                (Unit u) =>
                {
                    u.AddActiveConnection(this);
                }
            );
            if (cityA.OwnerID == playerID)
            {
                CityAToBActive = false;
            }
            dynamicTarget = cityA.Stack;
        }else
        {
            return false;
        }

        foreach(Segment s in this.Segments)
        {
            if(s.HasUnits() && s.OwnerID == playerID)
            {
                foreach(Unit u in s.Units)
                {
                    u.AssignTarget(dynamicTarget);
                }
            }
        }

        Debug.Log("Connection established from " + source + " to " + target);

        return true;
    }

    /// <summary>
    /// Closes the direction leaving locationID, resets ElapsedTime and removes this connection from
    /// every unit on the map, whatever its owner. Returns false if that direction was not open.
    /// </summary>
    public bool Deactivate(int locationID)
    {
        if(cityA == locationID && cityAtoBActive)
        {
            cityAtoBActive = false;
            elapsedTime = 0;
            GameStateManager.GetMap().Units.ForEach(
                (Unit u) =>
                {
                    u.RemoveActiveConnection(this);
                }
            );
            return true;
        }else if(cityB == locationID && cityBtoAActive)
        {
            cityBtoAActive = false;
            elapsedTime = 0;
            GameStateManager.GetMap().Units.ForEach(
                (Unit u) =>
                {
                    u.RemoveActiveConnection(this);
                }
            );
            return true;
        }

        return false;
    }

    public bool CityAToBActive
    {
        get
        {
            return cityAtoBActive;
        }
        set
        {
            this.cityAtoBActive = value;
        }
    }

    public bool CityBToAActive
    {
        get
        {
            return cityBtoAActive;
        }

        set
        {
            this.cityBtoAActive = value;
        }
    }

    public bool IsActive(int originID)
    {
        if(cityA == originID)
        {
            return cityAtoBActive;
        }else if(cityB == originID)
        {
            return cityBtoAActive;
        }

        return false;
    }

    /// <summary>
    /// Only the owner of the source city matters, not the owner of the destination.
    /// </summary>
    public bool IsActiveForPlayer(int playerID)
    {
        if(cityAtoBActive && GetCityA().OwnerID == playerID)
        {
            return true;
        } else if(cityBtoAActive && GetCityB().OwnerID == playerID)
        {
            return true;
        }

        return false;
    }

    public Segment NearestSegment(int locationID)
    {
        if (locationID == cityA)
        {
            return segments[0];
        }else if(locationID == cityB)
        {
            return segments[segments.Length - 1];
        }

        return null;
    }

    public int LastSegmentID()
    {
        return segments.Length - 1;
    }

    /// <summary>
    /// Direction.B moves the A index one step toward cityB and Direction.A moves the B index one
    /// step toward cityA, each stopping at the array ends. RecedeLastActiveSegment steps them back.
    /// </summary>
    public void AdvanceLastActiveSegment(Direction dir)
    {
        switch(dir)
        {
            case Direction.B:
                if(lastActiveSegmentA < segments.Length - 1)
                {
                    lastActiveSegmentA++;
                }
                break;
            case Direction.A:
                if(lastActiveSegmentB > 0)
                {
                    lastActiveSegmentB--;
                }
                break;
        }
    }

    public void RecedeLastActiveSegment(Direction dir)
    {
        switch(dir)
        {
            case Direction.B:
                if(lastActiveSegmentA > 0)
                {
                    lastActiveSegmentA--;
                }
                break;
            case Direction.A:
                if(lastActiveSegmentB < segments.Length - 1)
                {
                    lastActiveSegmentB++;
                }
                break;
        }        
    }

    #region GetCachedValues

    /// <summary>
    /// Looked up through the map on every call, with GetCityByID running InitializeCities first.
    /// </summary>
    public City GetCityA()
    {
        GameMap map = GameStateManager.instance.gameState.GetMap();
        return map.GetCityByID(CityA);
    }

    public City GetCityB()
    {
        GameMap map = GameStateManager.instance.gameState.GetMap();
        return map.GetCityByID(CityB);
    }

    public FP Length
    {
        get
        {
            return connectionLength;
        }
    }

    public TSVector DirectionVector
    {
        get
        {
            return directionVector;
        }
    }

    public Node StartPoint
    {
        get
        {
            return startPoint;
        }
    }

    public Node EndPoint
    {
        get
        {
            return endPoint;
        }
    }

    /// <summary>
    /// Returns whichever end node is closer to the city's centre node, with ties going to EndPoint.
    /// Returns null if the city is not an end.
    /// </summary>
    public Node GetCityNode(City c)
    {
        if(cityB == c.LocationID || cityA == c.LocationID)
        {
            if(TSVector.Distance(c.CenterNode.Position, this.StartPoint.Position) < TSVector.Distance(c.CenterNode.Position, this.EndPoint.Position))
            {
                return StartPoint;
            }else
            {
                return EndPoint;
            }
        }

        return null;
    }
    #endregion GetCachedValues

    /// <summary>
    /// Builds a new list on every read, in segment order from cityA's side.
    /// </summary>
    public List<Unit> Units
    {
        get
        {
            List<Unit> units = new List<Unit>();
            foreach(Segment s in Segments)
            {
                units.AddRange(s.Units);
            }
            return units;
        }
    }

    public List<Node> ConnectionNodes
    {
        get
        {
            return connectionNodes;
        }
    }

    /// <summary>
    /// Checked in priority order: the destination of an open direction whose source the player
    /// owns, then the only end the player owns. When the player owns both ends or neither, it
    /// returns the city nearer to position by transform, with ties going to cityA.
    /// </summary>
    public City GetTargetCityAt(int playerID, TSVector position)
    {
        City cityA = this.GetCityA();
        City cityB = this.GetCityB();
        if (CityAToBActive && cityA.OwnerID == playerID)
        {
            return cityB;
        }
        else if (cityBtoAActive && cityB.OwnerID == playerID)
        {
            return cityA;
        }
        else if (cityA.OwnerID == playerID && cityB.OwnerID != playerID)
        {
            return cityA;
        }
        else if (cityA.OwnerID != playerID && cityB.OwnerID == playerID)
        {
            return cityB;
        }
        else
        {
            FP distanceCityA = TSVector.Distance(position, cityA.transform.position.ToTSVector());
            FP distanceCityB = TSVector.Distance(position, cityB.transform.position.ToTSVector());

            if (distanceCityA <= distanceCityB)
            {
                return cityA;
            }
            else
            {
                return cityB;
            }
        }
    }

}
