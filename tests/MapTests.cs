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
		Assert.Equal(Enumerable.Range(100, 6), map.GetConnections().Select(c => c.ConnectionID));
		Assert.True(map.Initialized);

		City north = map.GetCityByID(1), south = map.GetCityByID(5);
		Assert.NotEmpty(map.MapGraph.AStar(north.CenterNode, south.CenterNode));

		Assert.Equal(1, north.OwnerID);
		Assert.Equal(2, south.OwnerID);
		Assert.Equal("Riflemen", north.Production.Name);
		Assert.True(south.GetConnectionToCity(4).IsActive(5));
		Assert.False(south.GetConnectionToCity(4).IsActive(4));
	}
}
