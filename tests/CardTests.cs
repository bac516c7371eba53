/*
 * Each test starts a new match through TestScene, takes the map from GameStateManager, and checks
 * a card's effect: production cards run in a city and queue a second one, a city upgrade raises
 * hit points until a cap refuses it, and a special command changes the speed factor only of units
 * near a point.
 */
using System.Linq;
using TrueSync;
using UnityEngine;
using Xunit;

public class CardTests
{
	private static GameMap StartMap()
	{
		TestScene.StartMatch();
		return GameStateManager.GetMap();
	}

	[Fact]
	public void ProductionRunsInTheCityAndASecondOneIsQueued()
	{
		GameMap map = StartMap();
		City lowmarsh = map.GetCityByID(4);

		Assert.True(TestScene.Card(2).ApplyToCity(lowmarsh));
		Assert.True(TestScene.Card(1).ApplyToCity(lowmarsh));

		Assert.Equal("Tanks", lowmarsh.Production.Name);
		Assert.Equal(3, lowmarsh.RemainingProductions.AsInt());
		Assert.Equal("Riflemen", lowmarsh.productionQueue.Peek().Name);
	}

	[Fact]
	public void CityUpgradeRaisesHitPointsAndIsRefusedAtTheCap()
	{
		GameMap map = StartMap();
		City hilltop = map.GetCityByID(3);
		FP before = hilltop.MaxHitpoints;

		Assert.True(TestScene.Card(3).ApplyToCity(hilltop));
		Assert.Equal(before + 50, hilltop.MaxHitpoints);

		// Setting the private maxUpgrades to 1 makes the upgrade already applied reach the cap, so
		// the second upgrade card is refused.
		typeof(City).GetField("maxUpgrades", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(hilltop, 1);
		Assert.False(TestScene.Card(3).ApplyToCity(hilltop));
	}

	[Fact]
	public void SpecialCommandReachesOnlyThePlayersUnitsNearThePoint()
	{
		GameMap map = StartMap();
		UnitClass rifleman = Mod.Instance.GetUnitClass(1);
		Unit near = new Unit(rifleman, 1, new TSVector(1, 0, 1), 1);
		Unit far = new Unit(rifleman, 1, new TSVector(4, 0, 4), 1);
		Unit enemy = new Unit(rifleman, 2, new TSVector(1, 0, 1), 1);

		Assert.True(TestScene.Card(9).ShouldPlayOnMap());
		Assert.True(TestScene.Card(9).ApplyToMap(new TSVector(1200, 800, 0), 1));

		// The command doubles the near unit's speed factor, while the far unit and the one built
		// with 2 in place of 1 keep factor 1.
		Assert.Equal(2, near.GetSpeedEffectsFactor().AsInt());
		Assert.Equal(1, far.GetSpeedEffectsFactor().AsInt());
		Assert.Equal(1, enemy.GetSpeedEffectsFactor().AsInt());
	}
}
