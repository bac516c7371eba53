// Stand-in for the TrueSync lockstep engine's behaviours, input and manager: offline, one local
// player; the manager runs one synced tick per frame with a fixed DeltaTime.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TrueSync
{
	public class TSPlayerInfo
	{
		public byte id;
		public string name;

		public TSPlayerInfo(byte id, string name) { this.id = id; this.name = name; }
	}

	public abstract class TrueSyncBehaviour : MonoBehaviour
	{
		public TSPlayerInfo owner;

		public TSTransform tsTransform { get { return GetComponent<TSTransform>(); } }

		public virtual void OnSyncedStart() { }
		public virtual void OnSyncedStartLocalPlayer() { }
		public virtual void OnSyncedInput() { }
		public virtual void OnPreSyncedUpdate() { }
		public virtual void OnSyncedUpdate() { }
	}

	/// <summary>The synced position; it is the Transform's position.</summary>
	public class TSTransform : MonoBehaviour
	{
		public TSVector position
		{
			get { return transform.position.ToTSVector(); }
			set { transform.position = value.ToVector(); }
		}
	}

	public class InputData
	{
		public byte ownerID;
		public readonly Dictionary<byte, int> ints = new Dictionary<byte, int>();
		public readonly Dictionary<byte, string> strings = new Dictionary<byte, string>();
	}

	/// <summary>One input buffer per owner per tick: written in OnSyncedInput, read in the synced updates.</summary>
	public static class TrueSyncInput
	{
		internal static InputData writing;
		internal static readonly Dictionary<byte, InputData> tick = new Dictionary<byte, InputData>();
		internal static InputData reading;

		public static void SetInt(byte key, int value) { if (writing != null) writing.ints[key] = value; }
		public static void SetString(byte key, string value) { if (writing != null) writing.strings[key] = value; }

		public static int GetInt(byte key)
		{
			return reading != null && reading.ints.TryGetValue(key, out int v) ? v : 0;
		}

		public static string GetString(byte key)
		{
			return reading != null && reading.strings.TryGetValue(key, out string v) ? v : null;
		}

		public static List<InputData> GetAllInputs() { return tick.Values.Where(d => d.ints.Count > 0 || d.strings.Count > 0).ToList(); }
	}

	public class TrueSyncManager : MonoBehaviour
	{
		/// <summary>The fixed synced step; one synced tick runs in each fixed update.</summary>
		public static FP DeltaTime = FP.One / 10;
		/// <summary>The synced time: DeltaTime for each tick run so far.</summary>
		public static FP Time { get; private set; }
		public static TSPlayerInfo localPlayer = new TSPlayerInfo(1, "local");

		private readonly List<TrueSyncBehaviour> joined = new List<TrueSyncBehaviour>();

		public static GameObject SyncedInstantiate(GameObject prefab)
		{
			return Instantiate(prefab);
		}

		private void FixedUpdate()
		{
			// Behaviours join at the start of a tick: OnSyncedStart on all, then the local player's start.
			List<TrueSyncBehaviour> fresh = FindObjectsOfType<TrueSyncBehaviour>().Where(b => b.started && !joined.Contains(b)).ToList();
			foreach (TrueSyncBehaviour b in fresh)
			{
				if (b.owner == null) b.owner = localPlayer;
				Run(b.OnSyncedStart);
			}
			foreach (TrueSyncBehaviour b in fresh)
			{
				if (b.owner.id == localPlayer.id) Run(b.OnSyncedStartLocalPlayer);
			}
			joined.RemoveAll(b => !b);
			joined.AddRange(fresh);

			TrueSyncInput.tick.Clear();
			var input = new InputData { ownerID = localPlayer.id };
			TrueSyncInput.tick[localPlayer.id] = input;
			TrueSyncInput.writing = input;
			foreach (TrueSyncBehaviour b in Active())
			{
				if (b.owner.id == localPlayer.id) Run(b.OnSyncedInput);
			}
			TrueSyncInput.writing = null;

			foreach (TrueSyncBehaviour b in Active())
			{
				TrueSyncInput.reading = InputOf(b);
				Run(b.OnPreSyncedUpdate);
			}
			foreach (TrueSyncBehaviour b in Active())
			{
				TrueSyncInput.reading = InputOf(b);
				Run(b.OnSyncedUpdate);
			}
			TrueSyncInput.reading = null;
			Time += DeltaTime;
		}

		/// <summary>A behaviour's exception is logged and the tick goes on with the next one.</summary>
		private static void Run(System.Action callback)
		{
			try
			{
				callback();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static InputData InputOf(TrueSyncBehaviour b)
		{
			return TrueSyncInput.tick.TryGetValue(b.owner.id, out InputData d) ? d : null;
		}

		private List<TrueSyncBehaviour> Active()
		{
			return joined.Where(b => b && b.enabled && b.gameObject.activeInHierarchy).ToList();
		}
	}
}
