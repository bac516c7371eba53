using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BackendDataTests
{
	private const string Inventory = "{\"cards\":[{\"card\":{\"id\":\"1\"}},{\"card\":{\"id\":\"1\"}},{\"card\":{\"id\":\"201\"}}],\"deck\":[{\"card\":{\"id\":\"1\"}},{\"card\":{\"id\":\"2\"}}]}";

	[Fact]
	public void InventoryCountsCopiesAndKnowsTheOriginalOfAToken()
	{
		TestScene.StartGame();
		PlayerInventoryData inventory = JsonUtility.FromJson<PlayerInventoryData>(Inventory);

		Assert.Equal(2, inventory.GetInventoryAmount(1));
		Assert.Equal(0, inventory.GetInventoryAmount(2));
		Dictionary<int, int> cache = inventory.GetInventoryCache();
		Assert.Equal(2, cache[1]);
		Assert.Equal(0, cache[9]);
		Assert.True(inventory.HasOriginalCardForUpgradeID(201));
		Assert.False(inventory.HasOriginalCardForUpgradeID(202));
	}

	[Fact]
	public void DeckIsBuiltFromEntriesOrCardsAndRoundTripsAsJson()
	{
		TestScene.StartGame();
		PlayerInventoryData inventory = JsonUtility.FromJson<PlayerInventoryData>(Inventory);

		Deck fromEntries = new Deck(inventory.deck);
		Deck fromCards = new Deck(new List<Card> { TestScene.Card(1), TestScene.Card(2) });

		Assert.Equal(new[] { 1, 2 }, fromEntries.deck);
		Assert.Equal(new[] { 1, 2 }, fromCards.deck);
		Assert.Equal("{\"deck\":[1,2]}", JsonUtility.ToJson(fromCards));
		Assert.Equal(new[] { 1, 2 }, JsonUtility.FromJson<Deck>(JsonUtility.ToJson(fromCards)).deck);
	}

	[Fact]
	public void CardLevelComesFromTheAccountAndOpponentLevelFallsBackToIt()
	{
		TestScene.StartGame();
		DataManager.Instance.PlayerPrivateAccountData.Data = JsonUtility.FromJson<PrivateAccountData>(
			"{\"details\":{\"privateData\":{\"softCurrency\":5,\"cardLevels\":[{\"id\":1,\"level\":3}]}}}");
		Card riflemen = TestScene.Card(1);

		Assert.Equal(3, riflemen.CardLevel);
		Assert.Equal(1, TestScene.Card(2).CardLevel);
		riflemen.OpponentCardLevel = -1;
		Assert.Equal(3, riflemen.OpponentCardLevel);
		riflemen.OpponentCardLevel = 2;
		Assert.Equal(2, riflemen.OpponentCardLevel);
	}
}
