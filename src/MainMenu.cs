using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Melmera.Tracking;

/// <summary>
/// The menu screen: takes the logged-in account, loads the player's data sets, then opens the menu
/// with its deck management panel. A new player is asked for a display name. A match is played in
/// an offline room whose properties name the match type and the map.
/// </summary>
public class MainMenu : MonoBehaviour
{
	public static MainMenu instance;

	public DeckManagementPanel deckManagementPanel;
	public GameObject menuPanel;
	public Text playerNameText;
	public CardPackChestOpenUI victoryChest;
	public GameObject displayNameDialog;
	public Text displayNameInput;
	public Text displayNameError;

	private int dataSetsLoading = 0;
	private bool started = false;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Back from a match the backend is ready already, so the menu opens at once.
	/// </summary>
	void Start()
	{
		started = true;
		if (GameSparksManager.Instance != null && GameSparksManager.Instance.authenticated)
		{
			OnMenuReady();
		}
	}

	/// <summary>
	/// The menu can open once its own scene objects have started.
	/// </summary>
	public bool IsMenuReady()
	{
		return started;
	}

	public void OnMenuReady()
	{
		LoadingScreen.Instance.HideLoadingScreen();
		menuPanel.SetActive(true);
		playerNameText.text = DataManager.Instance.GetPlayerName();
	}

	public void OnAccountDetailsReceived(string displayName, string userId, string country, bool newPlayer)
	{
		DataManager.Instance.SetGameSparksID(userId);
		DataManager.Instance.SetPlayerName(displayName);
		TrackingController.Location = country;
		displayNameDialog.SetActive(newPlayer);

		LoadPlayerData();
	}

	/// <summary>
	/// Requests every data set of the player; the backend is ready once all have answered.
	/// </summary>
	private void LoadPlayerData()
	{
		DataManager data = DataManager.Instance;
		dataSetsLoading = 8;
		data.PlayerInventoryData.RequestData(OnDataSetLoaded);
		data.PlayerProfileData.RequestData(OnDataSetLoaded);
		data.PlayerActivityData.RequestData(OnActivityDataLoaded, OnDataSetLoaded);
		data.ModData.RequestData(OnDataSetLoaded);
		data.LeaderBoardEntryData.RequestData(OnDataSetLoaded);
		data.TutorialStatusData.RequestData(OnDataSetLoaded);
		data.PlayerPrivateAccountData.RequestData(OnDataSetLoaded);
		data.PackOpeningData.RequestData(OnDataSetLoaded);
	}

	private void OnActivityDataLoaded(PlayerActivityData activity)
	{
		TrackingController.Instance.ProcessActivityData(activity);
	}

	private void OnDataSetLoaded(System.Type type, bool result, string errorMessage)
	{
		if (!result)
		{
			Debug.LogWarning("Loading " + type.Name + " failed: " + errorMessage);
			return;
		}
		dataSetsLoading--;
		if (dataSetsLoading == 0)
		{
			GameSparksManager.Instance.LoadPlayerScheduledEvents();
			GameSparksManager.Instance.OnGameSparksReady();
		}
	}

	/// <summary>
	/// Shows the chest of a victory pack, ready to be tapped through.
	/// </summary>
	public void OpenVictoryChest(int packID)
	{
		victoryChest.gameObject.SetActive(true);
		victoryChest.Init(Mod.Instance.GetCardPack(packID));
	}

	/// <summary>
	/// The play button's handler: an arena match on the button's map.
	/// </summary>
	public void OnPlayButtonClicked(int mapID)
	{
		EnterRoom(MatchTypeEnum.Arena, mapID);
	}

	/// <summary>
	/// Enters an offline room for the match type and map; the game scene loads once it is joined.
	/// </summary>
	public void EnterRoom(MatchTypeEnum matchType, int mapID)
	{
		SessionData.OnMatchSearchStarted();
		PhotonNetwork.offlineMode = true;
		RoomOptions options = new RoomOptions();
		options.CustomRoomProperties = new Hashtable();
		options.CustomRoomProperties["mapType"] = (int)matchType;
		options.CustomRoomProperties["mapID"] = mapID;
		PhotonNetwork.CreateRoom(null, options, null);
	}

	void OnJoinedRoom()
	{
		SessionData.OnWaitForOpponentStart();
		SessionData.OnSceneLoadStart();
		PhotonNetwork.LoadLevel("Game");
	}

	public void OnDisplayNameConfirmed()
	{
		GameSparksManager.Instance.ChangeDisplayName(displayNameInput.text, displayNameError);
	}

	public void HideDisplayNameDialog()
	{
		displayNameDialog.SetActive(false);
	}
}
