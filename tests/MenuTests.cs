/*
 * Drives the menu scene against the backend replies seeded through GameSparksBackend.Seed. It
 * covers login and account loading, data sets with shared requests and cache, starter inventory
 * and deck building, and card upgrade and salvage. It also covers pack and chest opening, name
 * changes, scheduled events, notifications, debug hotkeys and cache clearing. ModRulesTests checks
 * the mod's levels, rewards, costs and star steps. TestScene.Sent matches a sent line by its bare
 * event key or the key followed by a space, so a key given with its JSON arguments must match the
 * whole line.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	private static DataManager Data { get { return DataManager.Instance; } }

	[Fact]
	public void ANewDeviceLogsInLoadsItsDataAndOpensTheMenu()
	{
		TestScene.LoadMenu();
		// The reply for get_mod is seeded with versionID 0 before the first frame; login must then
		// submit a new mod version once.
		GameSparksBackend.Seed.scriptData["get_mod"] = JObject.Parse("{\"mod\":{\"versionID\":0}}");

		Engine.Frames(10);

		Assert.Equal(1, TestScene.Sent("DeviceAuthenticationRequest"));
		Assert.Equal("user-42", Data.GetGameSparksID());
		Assert.Equal("Commander", Data.GetPlayerName());
		Assert.Equal("PL", Melmera.Tracking.TrackingController.Location);
		Assert.Equal(350, Data.PlayerPrivateAccountData.Data.details.privateData.softCurrency);
		Assert.Equal(1, TestScene.Sent("submit_new_mod_version"));
		Assert.True(MainMenu.instance.menuPanel.activeSelf);
		Assert.False(Host.Scene["LoadingScreen.doors"].activeSelf);
		// The seeded account comes with exactly one scheduled event.
		Assert.Single(Data.ScheduledEvents);
	}

	[Fact]
	public void AReturningPlayerGoesStraightToTheAccountDetails()
	{
		TestScene.LoadMenu();
		// The default seed file is read, marked authenticated and loaded again. Login then skips
		// device authentication and asks for account details only.
		JObject seed = JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Host.DataDir, "seed.json")));
		seed["authenticated"] = true;
		GameSparksBackend.Load(seed.ToString());

		Engine.Frames(10);

		Assert.Equal(0, TestScene.Sent("DeviceAuthenticationRequest"));
		Assert.Equal(1, TestScene.Sent("AccountDetailsRequest"));
		Assert.Equal(0, TestScene.Sent("submit_new_mod_version"));
		Assert.True(MainMenu.instance.menuPanel.activeSelf);
	}

	[Fact]
	public void AFailedAuthenticationGoesNoFurther()
	{
		TestScene.LoadMenu();
		// A failing device authentication stops the chain: no account details are asked for and
		// the menu panel stays hidden.
		GameSparksBackend.Seed.failing.Add("DeviceAuthenticationRequest");

		Engine.Frames(10);

		Assert.Equal(0, TestScene.Sent("AccountDetailsRequest"));
		Assert.False(MainMenu.instance.menuPanel.activeSelf);
	}

	[Fact]
	public void DataSetsShareAFlightAnswerFromCacheAndReportErrors()
	{
		TestScene.StartMenu();
		var results = new List<bool>();
		GameData<ModData> mod = Data.ModData;

		// The mod data is already loaded, so this callback runs at once from cache with true.
		mod.RequestData((t, ok, error) => results.Add(ok));
		Assert.Single(results);
		// Marking the data dirty forces a fetch. With get_mod failing, the two requests made
		// before any frame share one flight, so only one more get_mod is sent and both callbacks
		// get false.
		mod.Dirty = true;
		GameSparksBackend.Seed.failing.Add("get_mod");
		mod.RequestData((t, ok, error) => results.Add(ok));
		mod.RequestData((t, ok, error) => results.Add(ok));
		Engine.Frames(2);

		Assert.Equal(1 + 1, TestScene.Sent("get_mod"));
		Assert.Equal(new[] { true, false, false }, results);

		GameData<PlayerProfileData> profile = Data.PlayerProfileData;
		int calls = 0;
		// A request made inside a callback gets its own callback too, so calls reaches two before
		// the assert.
		profile.RequestData(data => { if (calls++ == 0) profile.RequestData(again => calls++); });
		Assert.Equal(2, calls);
	}

	[Fact]
	public void AnEmptyInventoryGetsTheStarterCardsAndAFullOneFillsTheDeck()
	{
		TestScene.LoadMenu();
		// Empty cards and deck make login grant the starter cards, among them two of card 1, and
		// store an empty deck.
		GameSparksBackend.Seed.scriptData["get_player_inventory"] = JObject.Parse("{\"cards\":[],\"deck\":[]}");
		Engine.Frames(10);

		Assert.True(TestScene.Sent("add_card {\"shortCode\":\"1\",\"amount\":2}") >= 1);
		Assert.Contains("add_deck {\"deck\":\"{\\\"deck\\\":[]}\"}", GameSparksBackend.Sent);

		TestScene.StartMenu();
		// A later full start fills the stored deck with every starter card.
		Assert.Equal(Mod.Instance.InitialCardInventory.Count, Mod.Instance.StoredDeck.Count);
	}

	[Fact]
	public void DeckBuildingKeepsToTheOwnedCopiesAndStoresTheDeck()
	{
		TestScene.StartMenu();
		DeckManager decks = DeckManager.Instance;
		Card nuke = TestScene.Card(6), token = TestScene.Card(201);
		// Card 4 is removed first, and the deck size after it is the base that the adds below are
		// measured against.
		decks.RemoveFromDeck(TestScene.Card(4));
		int size = Mod.Instance.StoredDeck.Count;

		// Only the first Nuke gets in and token 201 never does, so the deck grows by one.
		decks.AddToDeck(nuke);
		decks.AddToDeck(nuke);
		decks.AddToDeck(token);

		Assert.Equal(1, decks.GetAmountInDeck(6));
		Assert.Equal(0, decks.GetAmountInDeck(201));
		Assert.Equal(size + 1, Mod.Instance.StoredDeck.Count);
		// The deck is sent with 6 as its last entry and stored in PlayerPrefs under "deck" plus
		// the user ID.
		Assert.Contains(GameSparksBackend.Sent, l => l.StartsWith("add_deck") && l.Contains("6]"));
		Assert.Equal(new Deck(Mod.Instance.StoredDeck).deck, JsonUtility.FromJson<Deck>(PlayerPrefs.GetString("deckuser-42")).deck);

		decks.RemoveFromDeck(nuke);
		Assert.Equal(0, decks.GetAmountInDeck(6));
	}

	[Fact]
	public void CardDetailsUpgradeAndSalvage()
	{
		TestScene.StartMenu();
		CardInfoPopup popup = Host.Get<CardInfoPopup>("CardInfoPopup");

		TestScene.Play(1, "click-card-button Collection Nuke detailsButton");
		Assert.True(popup.gameObject.activeSelf);
		Assert.True(popup.abilityInfoSection.activeSelf);
		Assert.Equal("TYP: Special attack", popup.typeText.text);

		// Salvage sends the removal of one Nuke and an add of card 206.
		TestScene.Play(1, "click SalvageButton");
		Assert.Equal(1, TestScene.Sent("remove_card {\"shortCode\":\"6\",\"amount\":1}"));
		Assert.Contains(GameSparksBackend.Sent, l => l.StartsWith("add_card {\"shortCode\":\"206\""));

		TestScene.Play(1, "click-card-button Collection Riflemen upgradeButton");
		Assert.True(popup.unitInfoSection.activeSelf);
		Assert.Equal(3, popup.statsEntryContainer.childCount);
		TestScene.Play(0, "click UpgradeButton");
		// Soft currency drops from 350 to 150, the 200 cost, before the next frame. The token,
		// level, currency and XP requests are sent one frame later.
		Assert.Equal(150, Data.PlayerPrivateAccountData.Data.details.privateData.softCurrency);
		Engine.Frames(1);
		Assert.Equal(1, TestScene.Sent("remove_card {\"shortCode\":\"201\",\"amount\":20}"));
		Assert.Equal(1, TestScene.Sent("upgrade_card_level {\"cardID\":1}"));
		Assert.Equal(1, TestScene.Sent("debit_currency {\"currencyShortCode\":\"soft_currency\",\"amount\":200}"));
		Assert.Equal(1, TestScene.Sent("award_xp {\"amount\":10}"));
	}

	[Fact]
	public void AnUpgradeWithoutGoldShowsATip()
	{
		TestScene.LoadMenu();
		// Only 10 soft currency, which is not enough for the upgrade, so the click shows a tip and
		// sends no upgrade request.
		GameSparksBackend.Seed.scriptData["get_player_account"] = JObject.Parse("{\"details\":{\"privateData\":{\"softCurrency\":10,\"cardLevels\":[]}}}");
		Engine.Frames(10);
		TestScene.Play(1, "click-card-button Collection Riflemen upgradeButton");

		Host.Get<CardInfoPopup>("CardInfoPopup").OnUpgradeButtonClicked();
		Engine.Frames(1);

		Assert.Equal(0, TestScene.Sent("upgrade_card_level"));
		Assert.Contains(Object.FindObjectsOfType<FloatingTip>(), tip => tip.messageText.text == "ZBYT MAŁO ZŁOTA");
	}

	[Fact]
	public void ACardPackDrawsSixGiftsRemovesThePackAndShowsEachInTurn()
	{
		TestScene.StartMenu();
		CardPackOpenScreen screen = Host.Get<CardPackOpenScreen>("CardPackOpenScreen");

		TestScene.Play(2, "click OpenPackButton");

		Assert.Equal(1, TestScene.Sent("remove_card_pack {\"packID\":1}"));
		// Sums the amount field of each add_card request by parsing the JSON from its first brace;
		// six cards in all.
		int added = GameSparksBackend.Sent.Where(l => l.StartsWith("add_card")).Sum(l => (int)JObject.Parse(l.Substring(l.IndexOf('{')))["amount"]);
		Assert.Equal(6, added);
		Assert.True(screen.gameObject.activeSelf);
		Assert.Equal(1, screen.currentGiftIndex);

		// After a tap and thirteen frames the reveal has finished, and clicking the first card
		// moves on to gift 2.
		TestScene.Play(13, "tap");
		TestScene.Play(1, "click-card-button CardPackOpenScreen.cardsContainer 0");
		Assert.Equal(2, screen.currentGiftIndex);
	}

	[Fact]
	public void AFailedPackOpeningLeavesThePackAndDrawsNothing()
	{
		TestScene.StartMenu();
		GameSparksBackend.Seed.failing.Add("open_gift_card");

		// A failing open_gift_card keeps the pack screen closed and adds nothing; once the failure
		// is cleared, the same click goes through.
		TestScene.Play(2, "click OpenGiftButton");

		Assert.Equal(0, TestScene.Sent("add_card"));
		Assert.False(Host.Scene["CardPackOpenScreen"].activeSelf);

		GameSparksBackend.Seed.failing.Clear();
		TestScene.Play(2, "click OpenGiftButton");
		Assert.True(TestScene.Sent("add_card") > 0);
	}

	[Fact]
	public void AVictoryChestIsTappedThroughAndCollected()
	{
		TestScene.StartMenu();
		CardPackChestOpenUI chest = Host.Get<CardPackChestOpenUI>("ChestUI");

		// readyForTap is set and the container event raised directly, so one card reaches the
		// container while six are added on the backend.
		TestScene.Play(1, "click ChestButton", "set ChestUI CardPackChestOpenUI readyForTap true", "click ChestTapArea", "event ChestUI AddCurrentCardToContainer");
		Assert.Equal(6, GameSparksBackend.Sent.Where(l => l.StartsWith("add_card")).Sum(l => (int)JObject.Parse(l.Substring(l.IndexOf('{')))["amount"]));
		Assert.Single(chest.cardContainer.GetComponentsInChildren<CardUIView>());

		// The collect button is activated and made interactable before the click; the container
		// then shows all six through the custom amounts.
		TestScene.Play(1, "activate CollectButton", "set CollectButton Button interactable true", "click CollectButton");
		int shown = chest.cardContainer.GetComponentsInChildren<CardUIView>().Sum(v => v.customAmount);
		Assert.Equal(6, shown);
	}

	[Fact]
	public void ChangingTheDisplayNameHidesTheDialogOrShowsTheError()
	{
		TestScene.LoadMenu();
		GameSparksBackend.Seed.account.newPlayer = true;
		Engine.Frames(10);
		Assert.True(MainMenu.instance.displayNameDialog.activeSelf);

		// A failing name change shows the error and keeps the dialog; the retry without the
		// failure hides it and stores the name.
		GameSparksBackend.Seed.failing.Add("ChangeUserDetailsRequest");
		TestScene.Play(2, "type NameInput Rookie", "click NameOkButton");
		Assert.True(Host.Scene["NameError"].activeSelf);
		Assert.True(MainMenu.instance.displayNameDialog.activeSelf);

		GameSparksBackend.Seed.failing.Clear();
		TestScene.Play(2, "click NameOkButton");
		Assert.False(MainMenu.instance.displayNameDialog.activeSelf);
		Assert.Equal("Rookie", Data.GetPlayerName());
	}

	[Fact]
	public void ScheduledEventsAndNotifications()
	{
		TestScene.StartMenu();
		GameSparksBackend.Seed.scriptData["add_scheduled_event"] = JObject.Parse("{\"creationTime\":5,\"id\":\"ev-2\"}");
		GameSparksBackend.Seed.scriptData["process_scheduled_event"] = JObject.Parse("{\"processTime\":7,\"isCompleted\":true}");
		GameSparksBackend.Seed.scriptData["cancel_scheduled_event"] = JObject.Parse("{\"event-cancelled\":\"ev-1\"}");
		string created = null;
		bool completed = false;

		GameSparksManager.Instance.AddScheduledEvent(2, "{}", 60, (time, id) => created = id);
		GameSparksManager.Instance.ProcessScheduledEvent("ev-1", (done, time) => completed = done);
		GameSparksManager.Instance.CancelScheduledEvent("ev-1");
		// A pending cancel marks the event as waiting for the server until the answer arrives.
		Assert.True(Data.GetEventByID("ev-1").waitingForServer);
		Engine.Frames(2);

		Assert.Equal("ev-2", created);
		Assert.True(completed);
		Assert.Empty(Data.ScheduledEvents);

		// Reloading brings ev-1 back from the seed; a failing cancel must clear its waiting flag
		// again.
		GameSparksManager.Instance.LoadPlayerScheduledEvents();
		Engine.Frames(2);
		Assert.Equal("ev-1", Data.ScheduledEvents.Single().id);
		GameSparksBackend.Seed.failing.Add("cancel_scheduled_event");
		GameSparksManager.Instance.CancelScheduledEvent("ev-1");
		Engine.Frames(2);
		Assert.False(Data.GetEventByID("ev-1").waitingForServer);

		NotificationController.Instance.SendNotification(3, "icon", "Done", "Your reward is ready", 1000);
		Assert.Equal("Done", NotificationManager.Shown[3].title);
		NotificationController.Instance.ClearNotification(3);
		Assert.False(NotificationManager.Shown.ContainsKey(3));
	}

	[Fact]
	public void DebugHotkeysGrantCardsOpenAPackAndMoveGold()
	{
		TestScene.StartMenu();

		// Each key step runs in its own frame, with Space held while N, P, T and R are pressed.
		TestScene.Play(1, "key Space N", "key P", "key T", "key R", "release-keys Space");

		Assert.Equal(1, TestScene.Sent("add_card {\"shortCode\":\"1\",\"amount\":100}"));
		Assert.Equal(1, TestScene.Sent("debit_currency"));
		Assert.Equal(1, TestScene.Sent("credit_currency"));
		// The pack opened by the hotkeys adds six cards; the 100-card grant is left out by its
		// amount.
		Assert.Equal(6, GameSparksBackend.Sent.Where(l => l.StartsWith("add_card") && !l.Contains("100")).Sum(l => (int)JObject.Parse(l.Substring(l.IndexOf('{')))["amount"]));

		TestScene.Play(1, "click-card-button Collection Riflemen upgradeButton");
		// With isDebugBuild off the hotkeys must do nothing; finally restores it for the tests
		// that follow.
		Debug.isDebugBuild = false;
		try
		{
			TestScene.Play(1, "key P V", "release-keys P V", "key Space O", "release-keys Space O");
		}
		finally
		{
			Debug.isDebugBuild = true;
		}
		Assert.Equal(1, TestScene.Sent("credit_currency"));
		Assert.DoesNotContain(GameSparksBackend.Sent, l => l.EndsWith("\"amount\":250}"));
	}

	[Theory]
	[InlineData("Mod", "clearCache")]
	[InlineData("DebugController", "cleanStart")]
	public void ClearingTheCacheRemovesTheStoredDeckOfTheAccount(string component, string flag)
	{
		// The flag is set on the named component before the menu loads; the stored deck of user-42
		// must be gone afterwards.
		Host.Setup(false);
		PlayerPrefs.SetString("userID", "user-42");
		PlayerPrefs.SetString("deckuser-42", "{\"deck\":[1]}");
		Host.Overrides.Add((component, component, flag, true));
		Engine.LoadScene(Host.MenuScene);
		Host.Overrides.Clear();

		Assert.False(PlayerPrefs.HasKey("deckuser-42"));
	}
}

public class ModRulesTests
{
	[Fact]
	public void LevelsRewardsCostsAndStarSteps()
	{
		TestScene.StartMenu();
		Mod mod = Mod.Instance;

		// Level 2 at 25 XP and level 1 at 10; at 25 XP the progress is 15 of 20 toward the next
		// level.
		Assert.Equal(2, mod.GetCurrentLevel(25));
		Assert.Equal(1, mod.GetCurrentLevel(10));
		Assert.Equal(new[] { 15f, 20f }, mod.GetLevelProgress(25));
		Assert.Equal(20, mod.GetNextLevelRequirement(25));
		Assert.Equal(5, mod.GetMatchRewards(ELORating.MatchResult.LOST).xp);
		// A match result outside the enum gives no XP, and level 9 common costs no tokens.
		Assert.Equal(0, mod.GetMatchRewards((ELORating.MatchResult)9).xp);
		Assert.Equal(200, mod.GetUpgradeCostsForCardLevel(3, Card.CardRarity.COMMON).Currency);
		Assert.Equal(0, mod.GetUpgradeCostsForCardLevel(9, Card.CardRarity.COMMON).Tokens);
		Assert.Equal(10, mod.GetUpgradeXPReward(3, Card.CardRarity.COMMON));
		Assert.Equal(0, mod.GetUpgradeXPReward(2, Card.CardRarity.LEGENDARY));
		Assert.Equal(new List<int>(), mod.GetForcedGifts());

		StarCollectionConfig stars = mod.StarCollectionConfiguration;
		Assert.Equal(3, stars.StepCount);
		// GetDispalyName is called as spelled: step 0 shows gold with its amount, and index 3 is
		// past the last of the three steps.
		Assert.Equal("Gold ( 50 )", stars.GetDispalyName(0));
		Assert.Null(stars.GetStep(3));
	}

	[Fact]
	public void TheStarterInventoryDropsUnknownCards()
	{
		Host.Setup(false);
		// Card 77 is not a known card, so it is dropped from the starter list.
		Host.Overrides.Add(("Mod", "Mod", "initialCardInventory", new[] { 1, 77, 2 }));
		Engine.LoadScene(Host.MenuScene);
		Host.Overrides.Clear();

		Assert.Equal(new List<int> { 1, 2 }, Mod.Instance.InitialCardInventory);
	}
}
