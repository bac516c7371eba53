/*
 * Keeps one long-lived instance that holds a cached server data set for each player area, the
 * player's scheduled and finalized event lists, and the name and ID saved in PlayerPrefs. Awake
 * builds the caches only in the first instance, so any later copy is destroyed and callers reach
 * the data through Instance. Each frame the instance compares the inventory cache's load time with
 * the last one it saw. When the load time is newer, it saves the player's deck locally for local
 * multiplayer. The caches load on demand through their own RequestData calls, and ResetData marks
 * most of them stale and replaces both event lists.
 */
using System.Collections.Generic;
using UnityEngine;

//Master Singleton holding all data in one place
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Each cache is tied to the server event key it is loaded with; the keys are set in Awake.
    /// </summary>
    GameData<PlayerInventoryData> playerInventoryData;
    GameData<PlayerProfileData> playerProfileData;
    GameData<PlayerActivityData> playerActivityData;
    GameData<ModData> modData;
    GameData<LeaderboardData> leaderBoardEntryData;
    GameData<TutorialStatusData> tutorialStatusData;
    GameData<PrivateAccountData> playerPrivateAccountData;
    GameData<PackOpeningData> packOpeningData;
    

    //List of scheduled events that belong to the player as a result of matches
    List<ScheduledEvent> scheduledEvents = new List<ScheduledEvent>();

    //List of events that have been finalized and are processing guaranteed currency
    List<ScheduledEvent> finalizedEvents = new List<ScheduledEvent>();

    //Last time we have updated our inventory
    private long lastInventoryUpdate = 0;

    //Determines is the player is newlu rewarded for joinning a match
    public bool giveSessionBonus = true;

    /// <summary>
    /// Set by the first Awake; until then Instance returns null.
    /// </summary>
    private static DataManager _instance = null;

    #region Public Properties
    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;

            // Each cache starts dirty, so its first RequestData sends its event key to the server.
            leaderBoardEntryData = new GameData<LeaderboardData>("get_player_leaderboard_entry");
            modData = new GameData<ModData>("get_mod");
            playerProfileData = new GameData<PlayerProfileData>("get_player_profile");
            playerActivityData = new GameData<PlayerActivityData>("get_activity_data");
            playerInventoryData = new GameData<PlayerInventoryData>("get_player_inventory");
            tutorialStatusData = new GameData<TutorialStatusData>("get_tutorial_status");
            playerPrivateAccountData = new GameData<PrivateAccountData>("get_player_account");
            packOpeningData = new GameData<PackOpeningData>("get_pack_openings");

            // Keeps the caches alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Any later copy removes itself so only one set of caches exists.
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // LastUpdate stays 0 until the first successful load, so nothing runs before then. A load
        // stamped 1000 makes 1000 > 0 true once, and later frames see equal values and skip until
        // a newer load.
        if(Instance.PlayerInventoryData.LastUpdate > lastInventoryUpdate)
        {
            lastInventoryUpdate = Instance.PlayerInventoryData.LastUpdate;
            OnPlayerInventoryUpdated();
        }
    }

    public GameData<PlayerInventoryData> PlayerInventoryData {
        get { return playerInventoryData; }
        set { playerInventoryData = value; }
    }

    public GameData<PlayerProfileData> PlayerProfileData
    {
        get { return playerProfileData; }
        set { playerProfileData = value; }
    }

    public GameData<PlayerActivityData> PlayerActivityData
    {
        get { return playerActivityData; }
        set { playerActivityData = value; }
    }

    public GameData<ModData> ModData
    {
        get { return modData; }
        set { modData = value; }
    }

    public GameData<LeaderboardData> LeaderBoardEntryData
    {
        get { return leaderBoardEntryData; }
        set { leaderBoardEntryData = value; }
    }

    public GameData<TutorialStatusData> TutorialStatusData
    {
        get { return tutorialStatusData; }
        set { tutorialStatusData = value; }
    }


    public GameData<PrivateAccountData> PlayerPrivateAccountData
    {
        get { return playerPrivateAccountData; }
        set { playerPrivateAccountData = value; }
    }

    public GameData<PackOpeningData> PackOpeningData
    {
        get { return packOpeningData; }
        set { packOpeningData = value; }
    }

    public static DataManager Instance
    {
        get { return _instance; }
    }
    #endregion

    //Resets all cached data
    public void ResetData()
    {
        // Caches keep their old Data; they are only marked dirty so the next request reloads them.
        playerInventoryData.ResetData();
        modData.ResetData();
        playerProfileData.ResetData();
        playerPrivateAccountData.ResetData();
        leaderBoardEntryData.ResetData();
        tutorialStatusData.ResetData();
        packOpeningData.ResetData();

        // These are new lists rather than cleared ones, so a list obtained earlier through
        // ScheduledEvents or FinalizedEvents keeps its old entries.
        scheduledEvents = new List<ScheduledEvent>();
        finalizedEvents = new List<ScheduledEvent>();
    }

    public string GetPlayerName()
    {
        // During the tutorial the name is fixed, whatever has been saved.
        if (TutorialController.Instance != null && TutorialController.Instance.TutorialEnabled)
        {
            return "Player";
        }

        // Falls back when no name has been saved through SetPlayerName.
        return PlayerPrefs.HasKey("username") ? PlayerPrefs.GetString("username") : "debug_user";
    }

    public void SetPlayerName(string username)
    {
        PlayerPrefs.SetString("username", username);
    }

    public string GetGameSparksID()
    {
        if (!PlayerPrefs.HasKey("userID"))
        {
            // Without a saved ID, the game-scene debug flag yields a fixed ID and otherwise an
            // empty string. This needs DebugController.Instance to exist.
            return DebugController.Instance.IsSinglePlayerDebugMode() ? "debug_user" : string.Empty;
        }
        return PlayerPrefs.GetString("userID");
    }

    public void SetGameSparksID(string userId)
    {
        PlayerPrefs.SetString("userID", userId);
    }

    public ScheduledEvent GetEventByID(string id)
    {
        // A linear search that returns the first event with a matching id, or null, so duplicate
        // ids hide later entries.
        foreach (ScheduledEvent ev in scheduledEvents)
        {
            if (ev.id == id)
            {
                return ev;
            }
        }
        return null;
    }

    public List<ScheduledEvent> ScheduledEvents
    {
        get { return scheduledEvents; }
        set { scheduledEvents = value; }
    }

    public List<ScheduledEvent> FinalizedEvents
    {
        get { return finalizedEvents; }
        set { finalizedEvents = value; }
    }

    public void CancelScheduledEventLocally(string id)
    {
        // Unknown ids do nothing, and the event is not removed from the list here.
        ScheduledEvent ev = GetEventByID(id);
        if (ev != null)
            ev.OnEventCancelled();
    }

    /// <summary>
    /// Runs from Update whenever a newer inventory load is seen, and can also be called directly.
    /// </summary>
    public void OnPlayerInventoryUpdated()
    {
        //Save the player hand to be used in a local multiplayer match
        if (this.PlayerInventoryData.Data != null &&
            this.PlayerInventoryData.Data.deck != null &&
            this.PlayerInventoryData.Data.deck.Length > 0)
        {
            // A missing or empty deck skips this, leaving any previously stored hand in place.
            PlayerInventoryEntryData[] hand = this.PlayerInventoryData.Data.deck;
            Deck playerDeck = new Deck(hand);
            DeckManager.Instance.StorePlayerHandLocally(playerDeck);
        }
    }
}
