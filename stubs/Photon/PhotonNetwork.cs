// Stand-in for the Photon networking layer (PUN): offline mode only. CreateRoom makes the room with
// the custom properties the game gives and sends OnJoinedRoom to the scene's scripts; LeaveRoom sends
// OnLeftRoom; LoadLevel loads the scene by name.
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	public class Hashtable : System.Collections.Generic.Dictionary<object, object> { }
}

public class Room
{
	public Hashtable CustomProperties = new Hashtable();
	public int PlayerCount = 1;
}

public class RoomOptions
{
	public Hashtable CustomRoomProperties;
}

public class TypedLobby { }

public static class PhotonNetwork
{
	public static Room room;
	public static bool offlineMode;
	public static bool automaticallySyncScene;

	/// <summary>Offline mode is the only connection the stand-in has.</summary>
	public static bool connected { get { return offlineMode; } }
	public static bool connectedAndReady { get { return connected; } }
	public static bool inRoom { get { return room != null; } }

	/// <summary>The room is joined at once, and the scene's scripts hear of it on the next frame.</summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!offlineMode || room != null) return false;
		room = new Room { CustomProperties = roomOptions.CustomRoomProperties ?? new Hashtable() };
		Debug.Log("[Photon] created a room: " + string.Join(", ", room.CustomProperties.Select(p => p.Key + " " + p.Value)));
		Engine.NextFrame(() => Engine.Broadcast("OnJoinedRoom"));
		return true;
	}

	public static bool LeaveRoom()
	{
		if (room == null) return false;
		room = null;
		Debug.Log("[Photon] left the room");
		Engine.NextFrame(() => Engine.Broadcast("OnLeftRoom"));
		return true;
	}

	public static void LoadLevel(string levelName)
	{
		Debug.Log("[Photon] load level " + levelName);
		Engine.LoadScene(levelName);
	}
}
