using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The match's players (0 is the neutral one) and its map, built from a map config.
/// </summary>
[System.Serializable]
public class GameState
{
	[SerializeField]
	private List<Player> players;

	[SerializeField]
	private GameMap map;

	private MapConfig mapConfig;

	public GameMap Map
	{
		get { return map; }
	}

	public GameMap GetMap()
	{
		return map;
	}

	public MapConfig MapConfig
	{
		get { return mapConfig; }
	}

	/// <summary>
	/// Returns null for an unknown ID.
	/// </summary>
	public Player GetPlayerByID(int playerID)
	{
		foreach (Player player in players)
		{
			if (player.PlayerID == playerID)
			{
				return player;
			}
		}
		return null;
	}

	/// <summary>
	/// Rebuilds the same GameMap from the config's MapView, in the order its steps need each other:
	/// cities, then connections, then the node graph, then the config's owners and cards.
	/// </summary>
	public void InitMap(MapConfig mapConfig)
	{
		this.mapConfig = mapConfig;

		map.DestroyMap();
		map.SetCities(mapConfig.mapObject.GetCities());
		map.InitializeCities();
		map.InitializeConnections();
		map.InitializeMapGraph();
		map.ApplyMapConfig(mapConfig);
	}
}
