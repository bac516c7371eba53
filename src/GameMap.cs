/*
 * Holds the serialized cities and connections of one map and builds the runtime lookup tables and
 * path graph from them. InitializeCities runs lazily from GetCityByID: it creates the MapGraph,
 * makes one shared Connection per linked city pair, fills the city cache and then numbers the
 * connections. InitializeConnections then gives each connection its end points and nodes.
 * InitializeMapGraph links the city rings and road chains in the graph. DestroyMap clears all of
 * this and notifies registered listeners.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameMap {
	[SerializeField]
	private List<City> cities;
	[SerializeField]
	private List<Connection> connections;

	private Dictionary<int, Connection> connectionCache;
	private Dictionary<int, City> cityCache;
	private MapGraph mapGraph;

	private bool initialized = false;
	private List<Unit> units = new List<Unit>();

	private List<OnMapDestroyed> mapDestroyedListeners;

	/// <summary>
	/// Runs only once. IDs start at 100 and follow list order, so connections added after the cache
	/// exists are neither numbered nor cached.
	/// </summary>
	public void InitializeConnectionCache()
	{
		if(connectionCache == null)
		{
			int connID = 100;
			connectionCache = new Dictionary<int, Connection>();
			foreach(Connection c in connections)
			{
				c.ConnectionID = connID;
				connectionCache.Add(connID, c);
				connID++;
			}
		}
		
	}

	public void InitializeCities()
	{
		if(mapGraph == null)
		{
			mapGraph = new MapGraph();
		}
		if(cityCache == null)
		{
			cityCache = new Dictionary<int, City>();
				
            foreach(City c in cities)
            {
                List<Connection> connectionsToCity = new List<Connection>();

                // CreateConnectionForCities returns the existing connection when the pair is
                // already linked. So when A lists B and B lists A, both share one Connection
                // object.
                foreach(City cityConnection in c.ConnectedCities)
                {
					if (cityConnection != null)
					{
						Connection connectionToCity = CreateConnectionForCities(c.LocationID, cityConnection.LocationID);
						connectionsToCity.Add(connectionToCity);
					}                    
                }
                c.SetupCity(connectionsToCity);

                // A duplicate LocationID makes Dictionary.Add throw.
                cityCache.Add(c.LocationID, c);
            }
		}
		this.initialized = true;
		
		InitializeConnectionCache();
	}

	public void InitializeConnections()
	{
		foreach(Connection c in connections)
		{
			c.InitConnection();
		}
	}

	public void InitializeMapGraph()
	{
		foreach(City c in cities)
		{
			for (int i = 0; i < c.OuterCircle.Count; i++)
            {
                Node node = c.OuterCircle[i];

                // Outer nodes form a ring where index 0's previous node is the last one. Each ring
                // edge is set from both of its nodes, which does no harm because a link is a
                // single bit.
                int previousIndex = i - 1 < 0 ? c.OuterCircle.Count - 1 : i - 1;
                int nextIndex = (i + 1) % c.OuterCircle.Count;
                mapGraph.CreateConnection(node, c.OuterCircle[previousIndex]);
                mapGraph.CreateConnection(node, c.OuterCircle[nextIndex]);
            }

            for (int i = 0; i < c.InnerCircle.Count; i++)
            {
                Node innerCircleNode = c.InnerCircle[i];

                mapGraph.CreateConnection(c.CenterNode, innerCircleNode);

                Node previousInnerCircleNode = i == 0 ? c.InnerCircle[c.InnerCircle.Count - 1] : c.InnerCircle[i - 1];
                mapGraph.CreateConnection(innerCircleNode, previousInnerCircleNode);

                Node nextInnerCircleNode = c.InnerCircle[(i + 1) % c.InnerCircle.Count];
                mapGraph.CreateConnection(innerCircleNode, nextInnerCircleNode);

                // Inner node i links to outer nodes i-1 (wrapping) and i, so the inner ring must
                // not have more nodes than the outer ring.
                Node previousOuterCircleNode = i == 0 ? c.OuterCircle[c.OuterCircle.Count -1] : c.OuterCircle[i - 1];
                mapGraph.CreateConnection(innerCircleNode, previousOuterCircleNode);

                Node nextOuterCircleNode = c.OuterCircle[i];
                mapGraph.CreateConnection(innerCircleNode, nextOuterCircleNode);
            }

		}

		foreach(Connection c in connections)
		{
			List<Node> connectionNodes = c.ConnectionNodes;
			// Roads too short for intermediate nodes link their two end nodes directly. Otherwise
			// the chain runs from start, through the nodes in order, to end. ConnectionNodes is
			// only set by InitConnection, so InitializeConnections must have run first.
			if(connectionNodes.Count == 0)
			{
				mapGraph.CreateConnection(c.StartPoint, c.EndPoint);
			}else
			{
				mapGraph.CreateConnection(c.StartPoint, connectionNodes[0]);

				for(int i = 0; i < connectionNodes.Count; i++)
				{
					Node target = i == connectionNodes.Count - 1 ? c.EndPoint : connectionNodes[i + 1];
					mapGraph.CreateConnection(connectionNodes[i], target);
				}
			}
		}
	}

	public void ApplyMapConfig(MapConfig mapConfig)
	{
		if(mapConfig.cityConfigs == null)
		{
			return;
		}

		foreach(CityConfig cityConfig in mapConfig.cityConfigs)
		{
			City city = GetCityByID(cityConfig.cityID);

			if(city == null)
			{
				continue;
			}
			foreach(int cardTypeID in cityConfig.autoAppliedCards)
			{
				Card card = Mod.Instance.GetCardByID(cardTypeID);
				
				if(card == null)
				{
					continue;
				}
				
				city.ApplyCard(card);				
			}

			// Activate sees the city's owner as it is before this config's ownerID is applied
			// below.
			foreach(int connectedCity in cityConfig.autoConnectedCities)
			{
				Connection connection = city.GetConnectionToCity(connectedCity);

				connection.Activate(city.OwnerID, city.LocationID, connectedCity);
			}

			if(cityConfig.ownerID >= 0)
			{
				city.OwnerID = cityConfig.ownerID;
			}
		}
	}

	public bool Initialized
	{
		get
		{
			return initialized;
		}
	}

	private Connection CreateConnectionForCities(int cityA, int cityB)
	{
		foreach(Connection connection in connections)
		{
			// Linear search on both city IDs, so the order of the pair does not matter.
			if(connection.IsConnectedTo(cityA) && connection.IsConnectedTo(cityB)) 
			{
				return connection;
			}
		}

		Connection newConnection = Connection.CreateConnection(cityA, cityB);
		connections.Add(newConnection);

		return newConnection;
	}

	/// <summary>
	/// Unlike GetCityByID, this and GetConnectionByID do not initialize first, and an unknown key
	/// throws from the dictionary.
	/// </summary>
	public List<Connection> GetConnectionsForCity(int locationID)
	{
		return cityCache[locationID].Connections;
	}

	public List<Connection> GetConnections()
	{
		return connections;
	}

	public Connection GetConnectionByID(int id)
	{
		return connectionCache[id];
	}

	public City GetCityByID(int id)
	{
		InitializeCities();
		return cityCache[id];
	}

	public List<City> GetCities()
	{
		return cities;
	}

	public void SetCities(List<City> cities)
	{
		this.cities = cities;
	}

	public List<Unit> Units
	{
		get
		{
			return units;
		}

		set
		{
			this.units = value;
		}
	}

	public MapGraph MapGraph
	{
		get
		{
			return mapGraph;
		}
	}

	public delegate void OnMapDestroyed();

	public void DestroyMap()
	{
		initialized = false;
		cities = null;
		units = new List<Unit>();
		connections = new List<Connection>();
		mapGraph = null;
		connectionCache = null;
		cityCache = null;

		// Listeners stay registered after a destroy and are called again on every later one.
		if (mapDestroyedListeners != null)
		{
			foreach (OnMapDestroyed omd in mapDestroyedListeners)
			{
				omd();
			}
		}
	}

	public void RegisterMapDestroyedListener(OnMapDestroyed onMapDestroyed)
	{
		if (mapDestroyedListeners == null)
		{
			mapDestroyedListeners = new List<OnMapDestroyed>();
		}

		// A delegate equal to one already registered is ignored.
		if (mapDestroyedListeners.Contains(onMapDestroyed))
		{
			return;
		}
		mapDestroyedListeners.Add(onMapDestroyed);
	}

}
