/*
 * Wraps the GameSparks backend for the game: it connects and signs the player in, then sends named
 * LogEventRequest events for scores, tutorial progress, currency, cards, packs, decks and
 * scheduled events. A single kept instance drives the startup chain: Start, then
 * OnGameSparksConnect, then device or session authentication, then RetrieveAccountDetails, and an
 * external call to OnGameSparksReady runs the queued gamesparksReadyActions. Most event methods
 * mark a DataManager cache Dirty before sending and call RequestData once the server succeeds.
 * Facebook init runs in parallel and can queue marketing data until login.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Facebook.Unity;
using Melmera.Tracking;

public class GameSparksManager : MonoBehaviour
{   
	/// <summary>
	/// Holds the first instance created. Awake destroys any later copy, so Instance always returns
	/// this object.
	/// </summary>
	private static GameSparksManager instance = null;
    /// <summary>
    /// Set true only by OnGameSparksReady and false by Logout. It is tracked apart from
    /// GS.Authenticated, which IsLoggedIn reads.
    /// </summary>
    public bool authenticated;


	// Re-do after login
	private System.Action gamesparksReadyActions;
	/// <summary>
	/// Filled field by field from the Facebook deferred deep link before being sent to the tracker.
	/// </summary>
	private MarketingStats marketingStats;

	// Score Listener
	private GSEnumerable<LeaderboardDataResponse._LeaderboardData> scores;

	// card upload listener counter
	public int pendingAddCardActionsCount = 0;
	/// <summary>
	/// Counts remove_card requests still waiting for a reply. Unlike the add counter, it does not
	/// gate the inventory refresh.
	/// </summary>
	public int pendingRemoveCardActionsCount = 0;


	private void Awake () {
		// The first copy stays alive across scene loads. A copy created by a later scene load
		// destroys itself.
		if (instance == null) {
			instance = this;

			// Manually turn OFF device standby (the device falling asleep when no user input)
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			DontDestroyOnLoad (this.gameObject);

		} else {
			GameObject.Destroy (this.gameObject);
		}
			
	}


	// Use this for initialization
	void Start () 
    {
		marketingStats = new MarketingStats ();

		// Plain assignment replaces anything queued before, so it must run before FB.Init below.
		// The deep-link callback that can add SendMarketingDataToTracker arrives only after this.
		gamesparksReadyActions = Mod.Instance.CheckModVersion;

		// If GameSparks is already available, handle the connection at once; otherwise wait for
		// the GameSparksAvailable event.
		if(IsConnected())
		{
			OnGameSparksConnect (true);
		}
		else {
			GS.GameSparksAvailable += OnGameSparksConnect;
		}


		if (!FB.IsInitialized) {
			// Initialize the Facebook SDK
			FB.Init(OnFBInitialized, null, null);
		}
    }

	void Update ()
	{
	}
		
	public static GameSparksManager Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Called from outside once player data is fetched. It runs every queued ready action, then
	/// tells the menu if it is already built.
	/// </summary>
	public void OnGameSparksReady()
	{
        LoginTracker.Instance.CompleteStep(LoginTracker.LoginStepType.GAME_SPARKS_DATA_FETCHING);

        authenticated = true;

		gamesparksReadyActions ();

		if (MainMenu.instance.IsMenuReady ()) {
			MainMenu.instance.OnMenuReady ();
		}

	}

	void OnGameSparksConnect(bool available)
	{
		// An unavailable service closes the loading screen doors right away and does not retry
		// from here.
		if (!available) 
		{
			LoadingScreen.Instance.ImmediatelyCloseDoors ();
		}
		else
        {
            LoginTracker.Instance.CompleteStep(LoginTracker.LoginStepType.GAME_SPARKS_AVAILABLE);

            // Making sure the player still exists on the server (in case user data was deleted)
            if (IsLoggedIn())
            {
                // A cached session is checked against the server with RetrieveAccountDetails;
                // without one, the player is authenticated by device.
                RetrieveAccountDetails();
            }
            else
            {
                DeviceAuthenticatePlayer();
            }
        }
	}

	void OnFBInitialized()
	{
        // The init callback can arrive without success, so all Facebook calls stay behind this
        // check.
        if (FB.IsInitialized) {
			// Signal an app activation App Event
			FB.ActivateApp();

			FB.Mobile.FetchDeferredAppLinkData(OnFBDeepLinkFetched);

			LoginTracker.Instance.CompleteStep(LoginTracker.LoginStepType.FB_INITIALIZED);
		}

	}

    void OnFBDeepLinkFetched(IAppLinkResult result)
	{
		
		if (result == null || result.TargetUrl == null) {
			return;
		}

		string pattern = @"ww2blitz://playnow\?r=(\d+)&placement=(\w+)&c=(\d+)";
		Regex regex = new Regex (pattern);

		Match match = regex.Match (result.TargetUrl);

		if (!match.Success) {
			return;
		}

		if (!int.TryParse(match.Groups [1].Value, out marketingStats.r)) {
			return;
		}

		if (string.IsNullOrEmpty (match.Groups [2].Value)) {
			return;
		}
		marketingStats.placement = match.Groups [2].Value;

		if (!int.TryParse (match.Groups [3].Value, out marketingStats.c)) {
			return;
		}


		SendMarketingDataToTracker ();

	}

	/// <summary>
	/// If the player is not logged in yet, this method queues itself in gamesparksReadyActions.
	/// When OnGameSparksReady later calls it while logged in, it unhooks itself first and then
	/// sends, so the statistics go out once.
	/// </summary>
	void SendMarketingDataToTracker()
	{
		if (Instance.IsLoggedIn ()) {
			gamesparksReadyActions -= SendMarketingDataToTracker;
			string gsId = DataManager.Instance.GetGameSparksID ();
			TrackingController.Instance.SendMarketingStatistics (gsId, marketingStats);

		} else {
			gamesparksReadyActions += SendMarketingDataToTracker;
		}
	}

	public void DeviceAuthenticatePlayer()
	{


		// On success, account details are fetched, and the server's new-player flag is forwarded
		// to MainMenu.OnAccountDetailsReceived.
		new DeviceAuthenticationRequest().Send((response) =>
			{
				if (response.HasErrors)
				{
					Debug.LogWarning("Device authenticatification failed: " + response.Errors.JSON);
                }
				else
				{
					Debug.Log("Device authenticatification successful.");
					RetrieveAccountDetails(response.NewPlayer == true);
				}
			});
	}

	/// <summary>
	/// The errorMessage Text is shown with the raw error JSON on failure and hidden on success.
	/// </summary>
	public void ChangeDisplayName(string displayName, Text errorMessage)
	{
		new GameSparks.Api.Requests.ChangeUserDetailsRequest().SetDisplayName(displayName)
			.Send((response) => {
				if (response.HasErrors)
				{
					errorMessage.gameObject.SetActive(true);
					errorMessage.text = response.Errors.JSON;
					Debug.Log("Cannot update display name.");
				}
				else
				{
					errorMessage.gameObject.SetActive(false);
					Debug.Log("Display name updated.");
					// The local profile cache is updated at once and marked Dirty, then
					// re-requested from the server.
					DataManager.Instance.PlayerProfileData.Data.details.displayName = displayName;
					DataManager.Instance.PlayerProfileData.Dirty = true;
					DataManager.Instance.PlayerProfileData.RequestData();
					DataManager.Instance.SetPlayerName(displayName);
					MainMenu.instance.HideDisplayNameDialog();
				}
			});
	
	}

	public bool IsLoggedIn()
	{
		return GS.Authenticated;
	}

	public bool IsConnected()
	{		
		return GS.Available;
	}

	/// <summary>
	/// newPlayer defaults to false, so a check of an existing session reports an existing player.
	/// </summary>
	public void RetrieveAccountDetails(bool newPlayer = false)
	{
		new AccountDetailsRequest().Send((response) =>
			{
				if (!response.HasErrors)
				{
					Debug.Log("Authenticatification successful, fetched player details.");
					MainMenu.instance.OnAccountDetailsReceived(response.DisplayName, response.UserId, response.Location.Country, newPlayer);
				}
				else
				{
					Debug.LogWarning("Authenticatification failed: " + response.Errors.JSON);
				}

			});
	}

    public void Logout()
    {
        authenticated = false;
        // GS.Reset ends the GameSparks session. IsLoggedIn then depends on GS.Authenticated after
        // the reset.
        GS.Reset();
    }

	/// <summary>
	/// Writes the status to three places: the DataManager cache, the server (only when logged in),
	/// and PlayerPrefs (always). A logged-out player's progress is therefore still kept locally.
	/// </summary>
	public void UpdateTutorialStatus(bool hasFinished, int nextStep)
	{
		DataManager.Instance.TutorialStatusData.Data.tutorialStatus.hasFinished = hasFinished ? 1:0;
		DataManager.Instance.TutorialStatusData.Data.tutorialStatus.nextStep = nextStep;
		DataManager.Instance.TutorialStatusData.Dirty = true;

		if (IsLoggedIn ()) {
			new LogEventRequest ().
			SetEventKey ("update_tutorial_status").
			SetEventAttribute ("nextStep", nextStep).
			SetEventAttribute ("hasFinished", hasFinished ? 1 : 0)
				.Send ((response) => {
					if (!response.HasErrors) {
						Debug.Log ("Tutorial status updated successfully...");
					} else {
						Debug.Log ("Error updating tutorial status...");
					}
				});
		}

		PlayerPrefs.SetInt ("tutorialNextStep", nextStep);
		PlayerPrefs.SetInt ("tutorialFinished", hasFinished? 1:0);
	}

	public void UpdateLastLogin(long lastLogin)
	{

		new LogEventRequest ().
		SetEventKey ("update_last_login").
			SetEventAttribute ("date", lastLogin) .Send ((response) => {
				if (!response.HasErrors) {
					Debug.Log ("Last login time updated successfully...");
				} else {
					Debug.Log ("Error updating last login time...");
				}
			});
	}


	public void SubmitScore(int xp, int score, int win, int draw, int lost, bool vsAI)
	{
		// The opponent's rating is chosen in order: the human opponent's leaderboard ELO, then the
		// AI prefab's ELO, then the player's own ELO as a fallback.
		int playerELO = InputController.instance.localPlayerController.player.LeaderboardEntry.elo;


		int opponentELO;
		if (InputController.instance.opponentPlayerController == null || 
			InputController.instance.opponentPlayerController.player == null || 
			InputController.instance.opponentPlayerController.player.LeaderboardEntry == null) {
			if (InputController.instance.aiActionsControllerPrefab == null) {
				Debug.LogWarning ("AIActionsController is null!");
				opponentELO = playerELO;
			} else {
				opponentELO = InputController.instance.aiActionsControllerPrefab.ELO;
			}


		} else {
			opponentELO = InputController.instance.opponentPlayerController.player.LeaderboardEntry.elo;
		}

		// Win takes priority over draw. For example, win=1 and draw=1 gives WIN; only win=0 and
		// draw=0 gives LOST.
		ELORating.MatchResult result = win == 1 ? ELORating.MatchResult.WIN : (draw == 1 ? ELORating.MatchResult.DRAW : ELORating.MatchResult.LOST);
		MatchStatistics statistics = GameStateManager.instance.stats;

		statistics.result = result;
		statistics.playerID = DataManager.Instance.GetGameSparksID ();

		int newELO = ELORating.GetPlayersNewScore (playerELO, opponentELO, result);

		// Submit statistics
		GameSparksManager.instance.SubmitMatchStats(statistics, xp, score, newELO);

		// Detailed match statistics go to the tracker only for matches against humans. Match
		// activity below is sent in both cases.
		if (vsAI == false) {
			TrackingController.Instance.SubmitMatchStatistics (DataManager.Instance.GetGameSparksID (), "match_statistics", statistics);
		}

		TrackingController.Instance.SendMatchActivity (DataManager.Instance.GetGameSparksID (), vsAI, win == 1, GameStateManager.instance.stats.cityCaptures);

		// The local leaderboard counters grow by the passed values before the server confirms the
		// register_score event.
		DataManager.Instance.LeaderBoardEntryData.Data.leaderboardEntry.win += win;
		DataManager.Instance.LeaderBoardEntryData.Data.leaderboardEntry.draw += draw;
		DataManager.Instance.LeaderBoardEntryData.Data.leaderboardEntry.lost += lost;
		DataManager.Instance.LeaderBoardEntryData.Dirty = true;

		new LogEventRequest()
			.SetEventKey ("register_score")
			.SetEventAttribute ("score", score)
			.SetEventAttribute ("win", win)
			.SetEventAttribute ("lost", lost)
			.SetEventAttribute ("draw", draw)
			.SetEventAttribute ("elo", newELO)

			.Send ((response) => {
				if (!response.HasErrors) {
					// A successful post triggers a reload of the top-50 leaderboard.
					ReloadScores();
					Debug.Log ("Score Posted Successfully...");
				} 
				else {
					Debug.Log ("Error Posting Score...");
				}
			});
	}

	/// <summary>
	/// victoryPoint is added to the cached profile before the request is sent. The profile is
	/// marked Dirty again once the server accepts it.
	/// </summary>
	public void SubmitMatchStats(MatchStatistics statistics, int xp, int victoryPoint, int elo)
	{
		DataManager.Instance.LeaderBoardEntryData.Dirty = true;
		DataManager.Instance.PlayerProfileData.Data.details.accountData.victoryPoints += victoryPoint;

		new LogEventRequest()
			.SetEventKey ("submit_match_stat")
			.SetEventAttribute ("xp", xp)
			.SetEventAttribute ("victoryPoints", victoryPoint)
			.SetEventAttribute ("elo", elo)
			.SetEventAttribute ("citiesCaptured", statistics.cityCaptures)
			.SetEventAttribute ("citiesLost", statistics.cityLosts)

			.SetEventAttribute ("cardUsages", statistics.UsedCardJSON)
			.SetEventAttribute ("killCounts", statistics.UnitKillsJSON)
			.SetEventAttribute ("deathCounts", statistics.UnitDeathJSON)


			.Send ((response) => {
				if (!response.HasErrors) {
					DataManager.Instance.PlayerProfileData.Dirty = true;
					Debug.Log ("Score Posted Successfully...");
				} 
				else {
					Debug.Log ("Error Posting Score...");
				}
			});


	}
		

	public void ReloadScores()
	{
		// scores is cleared first, so GetScores returns null until the new data arrives.
		SetScores (null);

		new LeaderboardDataRequest()
			.SetLeaderboardShortCode("scores")
			.SetEntryCount(50)
			.Send((response) => {
				if (!response.HasErrors)
				{
					Debug.Log("Found Leaderboard Data...");
					SetScores(response.Data);

					// Each entry's JSONData must hold score, win, draw, lost and elo. total is
					// their game count; for example, win 3, draw 1 and lost 2 give 6.
					foreach (var data in scores)
					{
						int rank = (int)data.Rank;
						string userName = data.UserName;
						string score = data.JSONData["score"].ToString();
						string win = data.JSONData["win"].ToString();
						string draw = data.JSONData["draw"].ToString();
						string lost = data.JSONData["lost"].ToString();
						string elo = data.JSONData["elo"].ToString();


						int total = int.Parse(win) + int.Parse(draw) + int.Parse(lost);

						Debug.Log("Rank:"+rank+" Name:"+userName+ " \n Total Played:" + total + " \n Win:" + win + " \n Draw:" + draw + " \n Lost:" + lost + " \n Score:"+score + " \n ELO:" +elo);
					}
				}
				else {
					Debug.Log("Error Retrieving Leaderboard Data...");
				}
			});
	}

	public GSEnumerable<LeaderboardDataResponse._LeaderboardData> GetScores()
	{
		return scores;
	}
		
	public void SetScores(GSEnumerable<LeaderboardDataResponse._LeaderboardData> data)
	{
		scores = data;
	}

	/// <summary>
	/// Builds a weighted pool where each card appears GiftChanceFactor times. For example, A with
	/// factor 3 and B with factor 1 give [A,A,A,B], so each draw picks A with a 3/4 chance. Draws
	/// put the card back, so duplicates can occur. The draw count comes from Random.Range with
	/// ints, which includes min and excludes max: (2,5) gives 2 to 4 cards.
	/// </summary>
	public List<int> DrawRandomCardsToGift(int minAmount, int maxAmount)
	{
		List<int> randomCardsToGift = new List<int> ();
		List<Card> allCards = Mod.Instance.GetAllCards;


		List<int> cardTypeIdWithChances = new List<int> ();

		foreach (Card card in allCards) {
			int giftFactor = card.GiftChanceFactor;
			// A factor of zero or less adds nothing, so that card can never be gifted.
			while (giftFactor > 0) {
				giftFactor--;
				cardTypeIdWithChances.Add (card.CardTypeID);
			}
			
		}
		int randAmountToGift = UnityEngine.Random.Range (minAmount, maxAmount);
		while (randAmountToGift > 0) {
			randAmountToGift--;


			int randIndex = UnityEngine.Random.Range (0, cardTypeIdWithChances.Count);
			randomCardsToGift.Add (cardTypeIdWithChances [randIndex]);

		}



		return randomCardsToGift;
	}

	/// <summary>
	/// Resets the stored deck, then sends one add_card per distinct ID. For example, [5,5,7]
	/// becomes {5:2, 7:1}, which is two requests, not three.
	/// </summary>
	public void AddStartInventory()
	{


		DataManager.Instance.PlayerInventoryData.Dirty = true;
		Mod.Instance.ResetStoredDeck ();

		List<int> cardIds = Mod.Instance.InitialCardInventory;
		Dictionary<int, int> cardCount = new Dictionary<int, int> ();

		foreach (int cardId in cardIds) {
			if (cardCount.ContainsKey (cardId)) {
				cardCount [cardId]++;
			} else {
				cardCount [cardId] = 1;
			}
		}

		foreach (KeyValuePair<int, int> kvp in cardCount) {
			AddCardToInventory (kvp.Key, kvp.Value);
		}
	}

    public delegate void OnProcessCompleted(bool isCompleted, long processTime);

	public void ProcessScheduledEvent (string id, OnProcessCompleted func)
	{
		// If the event is known locally and a cancel is in flight, processing is skipped. This
		// method does not set waitingForServer itself.
		ScheduledEvent ev = DataManager.Instance.GetEventByID (id);
		if (ev != null && ev.waitingForServer) {
			return;
		} 

		new LogEventRequest ()
			.SetEventKey ("process_scheduled_event")
			.SetEventAttribute ("id", id)

			.Send ((response) => {
				if (!response.HasErrors) {
					// Missing keys fall back to processTime 0 and isCompleted false. func runs
					// only when the request succeeds.
					long processTime = response.ScriptData.GetNumber ("processTime") ?? 0;
					bool isCompleted = response.ScriptData.GetBoolean ("isCompleted") ?? false;

					func (isCompleted, processTime);
				} 
				else {
					Debug.Log ("ERROR !!");
				}
			});
	}

	public delegate void OnEventCreated(long creationTime, string id);

	/// <summary>
	/// eventDataJson is sent as given. func receives the server's creation time and event id, and
	/// is never called on error.
	/// </summary>
	public void AddScheduledEvent(int eventTypeID, string eventDataJson, int duration, OnEventCreated func) 
	{
		new LogEventRequest ()
		.SetEventKey ("add_scheduled_event")
			.SetEventAttribute ("eventType", eventTypeID)
			.SetEventAttribute ("eventData", eventDataJson)
			.SetEventAttribute ("duration", duration)

			.Send ((response) => {
			if (!response.HasErrors) {
					long creationTime = response.ScriptData.GetNumber ("creationTime") ?? 0;
					string id = response.ScriptData.GetString ("id");

				func (creationTime, id);

			} 
			else {
				Debug.Log ("ERROR !!");
			}
		});
	}

	public void CancelScheduledEvent(string eventUID)
	{

		ScheduledEvent ev = DataManager.Instance.GetEventByID (eventUID);
		// waitingForServer guards against a second cancel while one is pending. It is cleared on
		// error so the cancel can be tried again.
		if (ev != null && ev.waitingForServer) {
			return;
		}

		if (ev != null) {
			ev.waitingForServer = true;
		}


		new LogEventRequest ()
			.SetEventKey ("cancel_scheduled_event")
			.SetEventAttribute ("eventUID", eventUID)

			.Send ((response) => {
				if (!response.HasErrors) {
					long creationTime = response.ScriptData.GetNumber ("creationTime") ?? 0;
					string id = response.ScriptData.GetString ("event-cancelled");

					// The local removal uses the id the server returns under "event-cancelled",
					// not the eventUID that was passed in.
					DataManager.Instance.CancelScheduledEventLocally (id);
				} 
				else if (ev != null) {
					ev.waitingForServer = false;
				}
			});
		
	}
		
	public void AddCardToInventory(int cardID, int amount)
	{
		DataManager.Instance.PlayerInventoryData.Dirty = true;

		// The counter goes up before sending and down in both reply branches. The inventory is
		// refetched only when it reaches zero. For example, three quick adds take it to 3, then 2,
		// 1, 0, which gives one RequestData after the last reply.
		pendingAddCardActionsCount++;
		new LogEventRequest().SetEventKey("add_card").
		SetEventAttribute("shortCode", cardID+"").
			SetEventAttribute("amount", amount).Send((response) => {
				if (!response.HasErrors) {
                    pendingAddCardActionsCount--;
				} 
				else {
					pendingAddCardActionsCount--;
					Debug.Log ("There are errors ");
				}
				if (pendingAddCardActionsCount == 0) {
					DataManager.Instance.PlayerInventoryData.RequestData ();
				}
			});
	}

	public void RemoveCardFromInventory(int cardID, int amount)
	{

		DataManager.Instance.PlayerInventoryData.Dirty = true;

		pendingRemoveCardActionsCount++;
		new LogEventRequest().SetEventKey("remove_card").
			SetEventAttribute("shortCode", cardID+"").
			SetEventAttribute("amount", amount).Send((response) => {
			if (!response.HasErrors) {
				pendingRemoveCardActionsCount--;
				// The inventory is refetched after every successful removal, whatever the pending
				// counter holds.
				DataManager.Instance.PlayerInventoryData.RequestData ();
			} 
			else {
				pendingRemoveCardActionsCount--;

                Debug.Log ("There are errors ");
			}
		});
	}



	public void UpgradePlayerLevel(int level)
	{
		DataManager.Instance.PlayerPrivateAccountData.Dirty = true;

		new LogEventRequest ().
		SetEventKey ("upgrade_player_level").
			SetEventAttribute ("level", level)
			.Send ((response) => {
				if (!response.HasErrors) {
					DataManager.Instance.PlayerPrivateAccountData.RequestData ();
				} 
				else {
					Debug.Log ("upgrade player level failed ");
				}
			});
	}

	public void DebitCurrency(string currencyShortCode, int debitAmount)
	{
		DataManager.Instance.PlayerPrivateAccountData.Dirty = true;

		// Only "soft_currency" is deducted from the local cache right away. Other currency codes
		// change locally only through the refetch after success.
		if (currencyShortCode.Equals ("soft_currency")) {
			DataManager.Instance.PlayerPrivateAccountData.Data.details.privateData.softCurrency -= debitAmount;
		}

		new LogEventRequest ().
		SetEventKey ("debit_currency").
			SetEventAttribute ("currencyShortCode", currencyShortCode).
			SetEventAttribute ("amount", debitAmount)
			.Send ((response) => {
				if (!response.HasErrors) {
					DataManager.Instance.PlayerPrivateAccountData.RequestData ();
				} 
				else {
					Debug.Log ("Debit Currency Failed.. ");
				}
			});
	}

	public void CreditCurrency(string currencyShortCode, int creditAmount, string reason)
	{
		DataManager.Instance.PlayerPrivateAccountData.Dirty = true;
		new LogEventRequest ().
		SetEventKey ("credit_currency").
		SetEventAttribute ("currencyShortCode", currencyShortCode).
			SetEventAttribute ("amount", creditAmount).
			SetEventAttribute("reason", reason)
			.Send ((response) => {
				if (!response.HasErrors) {
					DataManager.Instance.PlayerPrivateAccountData.RequestData ();
				} 
				else {
					Debug.Log ("Credit Currency Failed.. ");
				}
			});
	}

	public void AwardXP(int amount)
	{
		DataManager.Instance.PlayerProfileData.Dirty = true;

		new LogEventRequest().SetEventKey("award_xp").
		SetEventAttribute("amount", amount).Send((response) => {
				if (!response.HasErrors) {
					DataManager.Instance.PlayerProfileData.RequestData ();
				} 
				else {
					Debug.Log ("Award XP Failed.. ");
				}
			});
	}

	public delegate void PackCallback (int packID);

	/// <summary>
	/// packID is not sent with the request; it is only handed back to whichever callback runs.
	/// </summary>
	public void OpenGiftCard(int packID, PackCallback successCallback, PackCallback failCallback)
	{
		new LogEventRequest ()
		.SetEventKey ("open_gift_card").Send ((response) => {

			DataManager.Instance.PlayerPrivateAccountData.Dirty = true;

			if (!response.HasErrors) {
				long serverTime = response.ScriptData.GetNumber("serverTime") ?? 0;
				// Records the server clock minus the local UTC stamp. For example, if the server
				// reports 500 more than the local stamp, the offset is 500.
				Utils.ServerTimeDiffInMilliseconds = serverTime - Utils.GetUnixTimeStampFromDate(DateTime.UtcNow);
			}

			// The private account data is refetched whether the request succeeded or failed,
			// before either callback runs.
			DataManager.Instance.PlayerPrivateAccountData.RequestData ();

			if (!response.HasErrors) {
				successCallback.Invoke(packID);
			} 
			else {
				failCallback.Invoke(packID);
			}
		});
	}

	public void RemoveCardPack(int packID, PackCallback successCallback, PackCallback failCallback)
	{
		DataManager.Instance.PlayerPrivateAccountData.Dirty = true;

		new LogEventRequest ().
			SetEventKey ("remove_card_pack")
			.SetEventAttribute("packID", packID)
			.Send ((response) => {
				if (!response.HasErrors) {
					// The refetch is requested before successCallback, and neither step runs on
					// failure.
					DataManager.Instance.PlayerPrivateAccountData.RequestData ();
					successCallback (packID);
				} 
				else {
					failCallback (packID);
				}
			});
	}

	public void AddCardPack(int packID)
	{
		DataManager.Instance.PlayerPrivateAccountData.Dirty = true;

		new LogEventRequest()
			.SetEventKey ("add_card_pack")
			.SetEventAttribute ("packID", packID)
			.Send ((response) => {
				if (!response.HasErrors) {
					DataManager.Instance.PlayerPrivateAccountData.RequestData ();
				} 
				else {
					Debug.Log ("Credit Currency Failed.. ");
				}
			});
	}
		

	public void UpgradeCardLevel(int cardID)
	{
		DataManager.Instance.PlayerPrivateAccountData.Dirty = true;

		new LogEventRequest().SetEventKey("upgrade_card_level").
		SetEventAttribute("cardID", cardID)
			.Send ((response) => {
				if (!response.HasErrors) {
					DataManager.Instance.PlayerPrivateAccountData.RequestData ();
				} 
				else {
					Debug.Log ("upgrade card level failed ");
				}
			});
	}

	/// <summary>
	/// The whole deck is serialized with JsonUtility. No cache is marked Dirty or refetched
	/// afterwards.
	/// </summary>
	public void StorePlayerDeck(Deck deck)
	{
		string deckJSON = JsonUtility.ToJson (deck);

		new LogEventRequest ()
		.SetEventKey ("add_deck")
			.SetEventAttribute ("deck", deckJSON)
			.Send ((response) => {
			if (!response.HasErrors) {
				Debug.Log ("deck stored successfully");
			} 
			else {
				Debug.Log ("deck store failed ");
			}
		});
	}

	public void UpdatePackOpenings(PackOpeningData data)
	{
		DataManager.Instance.PackOpeningData.Dirty = true;

		// Only the packOpenings member is serialized and sent, not the whole PackOpeningData.
		string packOpenings = JsonUtility.ToJson (data.packOpenings);
		new LogEventRequest ()
			.SetEventKey ("update_pack_openings")
			.SetEventAttribute ("packOpenings", packOpenings)
			.Send ((response) => {
			if (!response.HasErrors) {
				DataManager.Instance.PackOpeningData.RequestData();
			} 
			else {
				Debug.Log ("pack opening data store failed ");
			}
		});

	}

	public void LoadPlayerScheduledEvents()
	{
		new LogEventRequest ()
		.SetEventKey ("get_scheduled_events")
		.Send ((response) => {

				if (!response.HasErrors) {
					// The full ScriptData JSON is parsed as ScheduledEventSetData and handed to
					// ScheduledEvent.ResolveFromData.
					string json = response.ScriptData.JSON;
					ScheduledEventSetData scheduledEventSetData = JsonUtility.FromJson<ScheduledEventSetData> (json);
					ScheduledEvent.ResolveFromData (scheduledEventSetData);
				}
				else {
				Debug.Log ("There are errors ");
				}
		});


	}

	/// <summary>
	/// Sends the current Mod.Instance.VersionID, and only logs the result.
	/// </summary>
	public void SumbitNewModVersion()
	{
		new LogEventRequest()
			.SetEventKey ("submit_new_mod_version")
			.SetEventAttribute ("versionID", Mod.Instance.VersionID)
			.Send ((response) => {
				if (!response.HasErrors) {
					Debug.Log ("Mod Version Updated");
				}
				else {
					Debug.Log ("There are errors ");
				}
			});
	}


}
