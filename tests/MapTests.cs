/*
 * Builds the map from the first debug map config and checks its cities, roads, path graph and
 * owners. It also checks that A* routes keep to live links once one is removed, and how many nodes
 * a road gets when segmentLength is 0. Each test starts its own scene through TestScene.
 */
using System.Linq;
using TrueSync;
using UnityEngine;
using Xunit;

public class MapTests
{
	[Fact]
	public void InitMapBuildsTheMapViewsCitiesRoadsGraphAndConfig()
	{
		TestScene.StartGame();
		GameState state = Host.Get<GameStateManager>("GameStateManager").gameState;
		MapConfig config = Host.Get<CampaignModel>("DebugMaps").Maps[0];

		state.InitMap(config);

		GameMap map = state.GetMap();
		Assert.Same(map, state.Map);
		Assert.Same(config, state.MapConfig);
		Assert.Equal(new[] { "Northport", "Riverside", "Hilltop", "Lowmarsh", "Southwick" }, map.GetCities().Select(c => c.name));
		Assert.Equal(6, map.GetConnections().Count);
		// Road IDs run one per road from 100, so these six are 100 to 105.
		Assert.Equal(Enumerable.Range(100, 6), map.GetConnections().Select(c => c.ConnectionID));
		Assert.True(map.Initialized);

		City north = map.GetCityByID(1), south = map.GetCityByID(5);
		Assert.NotEmpty(map.MapGraph.AStar(north.CenterNode, south.CenterNode));

		Assert.Equal(1, north.OwnerID);
		Assert.Equal(2, south.OwnerID);
		Assert.Equal("Riflemen", north.Production.Name);
		// IsActive takes a city ID: the road between Southwick (5) and Lowmarsh (4) is open only
		// from the Southwick side.
		Assert.True(south.GetConnectionToCity(4).IsActive(5));
		Assert.False(south.GetConnectionToCity(4).IsActive(4));
	}

	[Fact]
	public void RoutesKeepToLiveLinksAndAnUnreachableTargetHasNone()
	{
		TestScene.StartMatch();
		GameMap map = GameStateManager.GetMap();
		MapGraph graph = map.MapGraph;
		Node north = map.GetCityByID(1).CenterNode, south = map.GetCityByID(5).CenterNode;

		System.Collections.Generic.List<Node> route = graph.AStar(north, south);
		// Removing the first hop of the shortest route makes A* find another path.
		graph.RemoveConnection(route[0], route[1]);
		System.Collections.Generic.List<Node> detour = graph.AStar(north, south);
		// Zip pairs each node with the one before it, so every consecutive pair of the detour must
		// still be linked.
		Assert.All(detour.Skip(1).Zip(detour, (next, previous) => graph.HasConnection(previous, next)), Assert.True);

		Node island = graph.CreateCityNode(new TSVector(9, 0, 9), 99, Node.NodeType.CENTER);
		// The new center node at (9,0,9) has no links, so A* returns an empty list rather than a
		// partial route.
		Assert.Empty(graph.AStar(north, island, new System.Collections.Generic.List<Node.NodeType> { Node.NodeType.INNER }));
	}

	[Fact]
	public void WithNoSegmentLengthSetRoadsAreCutInTheDefaultLength()
	{
		Host.Overrides.Add(("Mod", "Mod", "segmentLength", 0));
		TestScene.StartMatch();

		Connection road = GameStateManager.GetMap().GetConnectionByID(100);
		// The expected count is the road length divided by 0.02, rounded down, less one: a length
		// of 0.5 gives 25 and so 24 nodes.
		Assert.Equal((int)System.Math.Floor(road.Length.AsFloat() / 0.02f) - 1, road.ConnectionNodes.Count);
	}
}
