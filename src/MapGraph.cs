/*
 * Undirected graph of map nodes used for unit path finding. Nodes are appended with a NodeID equal
 * to their list index. Links live in a lower-triangular bit matrix where row k holds one bit for
 * each lower ID. Neighbour lists and found paths are cached. AStar searches breadth-first over
 * AStarPath objects; it can set aside paths that reach avoided node types and pick one of them as
 * a fallback.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class MapGraph
{

    /// <summary>
    /// A path stored as an ordered node list plus its first and current last node. endNode stays
    /// null while the path holds only its start.
    /// </summary>
    private class AStarPath
    {
        public List<Node> nodes;

        public Node startNode;
        public Node endNode;

        public AStarPath(Node startNode, Node endNode = null)
        {
            this.nodes = new List<Node>();

            nodes.Add(startNode);
            this.startNode = startNode;
            if (endNode != null && endNode.NodeID != startNode.NodeID)
            {
                nodes.Add(endNode);
                this.endNode = endNode;
            }
        }

        /// <summary>
        /// Copies the parent's list and appends endNode only if it is not already on the path,
        /// which Expand checks before calling.
        /// </summary>
        public AStarPath(AStarPath path, Node endNode = null)
        {
            this.nodes = new List<Node>(path.nodes);
            this.startNode = path.startNode;

            if (endNode != null && !this.nodes.Contains(endNode))
            {
                this.nodes.Add(endNode);
                this.endNode = endNode;
            }
        }

        /// <summary>
        /// Grows from the current last node and skips neighbours already on the path, so a path
        /// never revisits a node.
        /// </summary>
        public List<AStarPath> Expand(MapGraph graph)
        {
            List<AStarPath> expandedPaths = new List<AStarPath>();

            List<Node> neighbours;

            if (endNode == null)
            {
                neighbours = graph.GetNeighbours(startNode);
            }
            else
            {
                neighbours = graph.GetNeighbours(endNode);
            }

            foreach (Node n in neighbours)
            {
                if (!nodes.Contains(n))
                {
                    AStarPath expandedPath = new AStarPath(this, n);

                    expandedPaths.Add(expandedPath);
                }
            }

            return expandedPaths;
        }

        public List<Node> AsNodeList()
        {
            return new List<Node>(this.nodes);
        }

        /// <summary>
        /// The constructor only swaps start and end. The node list is then replaced by a reversed
        /// copy, so the result does not share its list with this path.
        /// </summary>
        public AStarPath ReversedCopy()
        {
            AStarPath copy = new AStarPath(endNode, startNode);
            copy.nodes = new List<Node>(nodes);
            copy.nodes.Reverse();

            return copy;
        }

        /// <summary>
        /// result compares node counts like CompareTo. The return value tells whether both paths
        /// share their start and end nodes.
        /// </summary>
        public bool ComparePaths(AStarPath other, out int result)
        {
            result = this.nodes.Count.CompareTo(other.nodes.Count);

            return (this.startNode.NodeID == other.startNode.NodeID && this.endNode.NodeID == other.endNode.NodeID);
        }

        /// <summary>
        /// Counts the distinct cities and connections touched. A node with a CityID counts as its
        /// city even if it also carries a ConnectionID, as the end nodes of roads do; otherwise its
        /// ConnectionID is counted. AStar passes 1 and 1, so a path may touch at most one city and
        /// one road.
        /// </summary>
        public bool IsValid(int connectionLimit, int cityLimit)
        {

            HashSet<int> distinctCities = new HashSet<int>();
            HashSet<int> distinctConnections = new HashSet<int>();

            foreach (Node n in nodes)
            {
                int cityID = n.CityID;
                int connectionID = n.ConnectionID;

                if (cityID >= 0)
                {
                    distinctCities.Add(cityID);
                }
                else if (connectionID >= 0)
                {
                    distinctConnections.Add(connectionID);
                }

                if (distinctCities.Count > cityLimit || distinctConnections.Count > connectionLimit)
                {
                    return false;
                }

            }
            return true;
        }
    }

    /// <summary>
    /// Indexed by NodeID.
    /// </summary>
    List<Node> nodes;
    /// <summary>
    /// Row k has length k, and bit j is set when nodes k and j are linked, so linking 3 and 7 sets
    /// adjacencyMatrix[7][3].
    /// </summary>
    List<System.Collections.BitArray> adjacencyMatrix;

    Dictionary<Node, List<Node>> neighbourhoodCache;
    /// <summary>
    /// Keyed by origin and target. Only AStar calls without avoided types fill it.
    /// </summary>
    Dictionary<Tuple<Node, Node>, AStarPath> pathingCache;

    public MapGraph()
    {
        nodes = new List<Node>();
        adjacencyMatrix = new List<System.Collections.BitArray>();

        neighbourhoodCache = new Dictionary<Node, List<Node>>();
        pathingCache = new Dictionary<Tuple<Node, Node>, AStarPath>();
    }

    public Node CreateCityNode(TrueSync.TSVector position, int cityID, Node.NodeType type)
    {
        // The ID is the current node count, which keeps NodeID equal to the list index that
        // GetNeighbours and GetNode rely on.
        Node newNode = new Node(NumberOfNodes, position, cityID, -1, type);

        nodes.Add(newNode);

        // The new row has one bit per earlier node, all unset.
        adjacencyMatrix.Add(new System.Collections.BitArray(newNode.NodeID));

        if (Mod.Instance.DrawIndicators)
        {
            UnityEngine.Object.Instantiate(Mod.Instance.dummySegmentIndicator, newNode.Position.ToVector(), UnityEngine.Quaternion.identity);
        }

        return newNode;
    }

    public Node CreateConnectionNode(TrueSync.TSVector position, int connectionID)
    {
        Node newNode = new Node(NumberOfNodes, position, -1, connectionID, Node.NodeType.CONNECTION);

        nodes.Add(newNode);

        adjacencyMatrix.Add(new System.Collections.BitArray(newNode.NodeID));

        if (Mod.Instance.DrawIndicators)
        {
            UnityEngine.Object.Instantiate(Mod.Instance.dummySegmentIndicator, newNode.Position.ToVector(), UnityEngine.Quaternion.identity);
        }

        return newNode;
    }

    /// <summary>
    /// Self-links are ignored. Any change rebuilds the neighbour cache; cached paths are kept here
    /// and dropped when a link is removed.
    /// </summary>
    public void CreateConnection(Node node, Node otherNode)
    {
        if (node.NodeID > otherNode.NodeID)
        {
            adjacencyMatrix[node.NodeID][otherNode.NodeID] = true;
        }
        else if (node.NodeID < otherNode.NodeID)
        {
            adjacencyMatrix[otherNode.NodeID][node.NodeID] = true;
        }

        neighbourhoodCache = new Dictionary<Node, List<Node>>();
    }

    public void RemoveConnection(Node node, Node otherNode)
    {
        if (node.NodeID > otherNode.NodeID)
        {
            adjacencyMatrix[node.NodeID][otherNode.NodeID] = false;
        }
        else if (node.NodeID < otherNode.NodeID)
        {
            adjacencyMatrix[otherNode.NodeID][node.NodeID] = false;
        }

        neighbourhoodCache = new Dictionary<Node, List<Node>>();
        // Cached paths may cross the removed link.
        pathingCache = new Dictionary<Tuple<Node, Node>, AStarPath>();
    }
    public bool HasConnection(Node node, Node otherNode)
    {
        if (node.NodeID > otherNode.NodeID)
        {
            return adjacencyMatrix[node.NodeID][otherNode.NodeID];
        }
        else if (node.NodeID < otherNode.NodeID)
        {
            return adjacencyMatrix[otherNode.NodeID][node.NodeID];
        }

        return false;
    }

    public int NumberOfNodes
    {
        get
        {
            return nodes.Count;
        }
    }

    /// <summary>
    /// Gathers lower-ID neighbours from the node's own row, then higher-ID ones from column NodeID
    /// of later rows, giving ascending ID order. The cached list itself is returned, so a caller
    /// that changes it changes the cache.
    /// </summary>
    public List<Node> GetNeighbours(Node node)
    {
        List<Node> neighbourList;
        if (neighbourhoodCache.TryGetValue(node, out neighbourList))
        {
            return neighbourList;
        }

        neighbourList = new List<Node>();

        System.Collections.BitArray bits = adjacencyMatrix[node.NodeID];

        for (int i = 0; i < bits.Count; i++)
        {
            if (bits[i])
            {
                neighbourList.Add(nodes[i]);
            }
        }

        for (int i = node.NodeID + 1; i < adjacencyMatrix.Count; i++)
        {
            if (adjacencyMatrix[i][node.NodeID])
            {
                neighbourList.Add(nodes[i]);
            }
        }
        neighbourhoodCache.Add(node, neighbourList);

        return neighbourList;
    }

    public List<Node> AStar(Node origin, Node target, List<Node.NodeType> avoidNodeTypes = null)
    {
        if (origin.NodeID == target.NodeID)
        {
            return new List<Node>() { origin };
        }
        // Paths that end on an avoided node type are collected here instead of being expanded.
        List<AStarPath> forbiddenPaths = new List<AStarPath>();

        if (avoidNodeTypes == null)
        {
            AStarPath cachedPath;
            Tuple<Node, Node> routingPair = new Tuple<Node, Node>(origin, target);
            if (pathingCache.TryGetValue(routingPair, out cachedPath))
            {
                return cachedPath.AsNodeList();
            }
        }

        HashSet<Node> visitedNodes = new HashSet<Node>();

        Queue<AStarPath> que = new Queue<AStarPath>();
        que.Enqueue(new AStarPath(origin));

        while (que.Count > 0)
        {
            // FIFO order makes this a breadth-first search, so the first path that reaches the
            // target has the fewest nodes.
            AStarPath path = que.Dequeue();

            if (path.endNode != null && path.endNode.NodeID == target.NodeID)
            {
                if (avoidNodeTypes == null)
                {
                    Tuple<Node, Node> routingPair = new Tuple<Node, Node>(origin, target);
                    // Both directions are cached at once, the reverse entry being a reversed copy.
                    pathingCache.Add(routingPair, path);

                    routingPair = new Tuple<Node, Node>(target, origin);
                    pathingCache.Add(routingPair, path.ReversedCopy());
                }
                return path.AsNodeList();
            }

            // A node is marked visited when its path is dequeued, not when it is queued, so
            // several queued paths may still end on the same node.
            if (path.endNode == null)
            {
                visitedNodes.Add(path.startNode);
            }
            else
            {
                visitedNodes.Add(path.endNode);
            }

            List<AStarPath> expandedPaths = path.Expand(this);
            if (avoidNodeTypes != null)
            {
                for (int i = 0; i < expandedPaths.Count;)
                {
                    AStarPath expandedPath = expandedPaths[i];

                    // Drops extensions that touch more than one city or more than one road.
                    if (!expandedPath.IsValid(1, 1))
                    {
                        expandedPaths.RemoveAt(i);
                    }
                    else
                    {
                        if (avoidNodeTypes.Contains(expandedPath.endNode.Type))
                        {
                            expandedPaths.RemoveAt(i);
                            forbiddenPaths.Add(expandedPath);
                        }else
                        {
                            i++;
                        }
                    }

                }

            }
            //clean up expanded paths by removing ones leading to visited nodes
            expandedPaths.RemoveAll(
                e =>
                {
                    return visitedNodes.Contains(e.endNode);
                }
            );

            expandedPaths.ForEach(
                e =>
                {
                    que.Enqueue(e);
                }
            );
        }

        //Path forbidden to specified node type.
        //Select the option with the shortest remaining path to the target.
        int bestCount = Int32.MaxValue;
        // When no clean route exists, the fallback whose end is nearest the target wins, and one
        // that is a single step away is taken at once. The returned path stops at that fallback
        // node. With no fallback that reaches the target the result is empty.
        int bestIndex = -1;
        for (int i = 0; i < forbiddenPaths.Count; i++)
        {
            Node fEnd = forbiddenPaths[i].endNode;

            // Called without avoided types, so each result is cached for reuse. Counts include
            // both ends: fallbacks ending 3 and 5 nodes from the target pick the first, unless a
            // later one ends next to the target.
            List<Node> nodes = AStar(fEnd, target);
            if (nodes.Count == 2)
            {
                return forbiddenPaths[i].AsNodeList();
            }else if(nodes.Count > 0 && nodes.Count < bestCount)
            {
                bestCount = nodes.Count;
                bestIndex = i;
            }
        }

        if (bestIndex >= 0)
        {
            return forbiddenPaths[bestIndex].AsNodeList();
        }

        //Couldn't find path.
        return new List<Node>();

    }

    /// <summary>
    /// Valid for 0 to NumberOfNodes-1, since IDs equal list indices.
    /// </summary>
    public Node GetNode(int nodeID)
    {
        return nodes[nodeID];
    }

    
}
