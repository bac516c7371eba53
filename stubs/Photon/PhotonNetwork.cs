// Stand-in for the Photon networking layer (PUN): offline. room is null until the host puts the
// player in a room with custom properties and a player count; LeaveRoom sends OnLeftRoom; LoadLevel
// loads the scene by name.
using UnityEngine;

public class Room
{
	public Hashtable CustomProperties = new Hashtable();
	public int PlayerCount = 1;
}

public class Hashtable : System.Collections.Generic.Dictionary<object, object> { }

public static class PhotonNetwork
{
	public static Room room;
	public static bool connected;
	public static bool automaticallySyncScene;

	public static bool connectedAndReady { get { return connected; } }
	public static bool inRoom { get { return room != null; } }

	/// <summary>What the host calls to put the player in an offline room.</summary>
	public static void JoinOfflineRoom(Room offlineRoom)
	{
		connected = true;
		room = offlineRoom;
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
