using System.Collections.Generic;

/// <summary>
/// A timed backend event of the player (for example a reward that completes after a delay).
/// </summary>
public class ScheduledEvent
{
	public string id;
	public long creationTime;
	public bool waitingForServer;

	public ScheduledEvent(ScheduledEventData data)
	{
		id = data.id;
		creationTime = data.creationTime;
	}

	public void OnEventCancelled()
	{
		waitingForServer = false;
		DataManager.Instance.ScheduledEvents.Remove(this);
	}

	/// <summary>
	/// Replaces the player's scheduled and finalized events with the backend's lists.
	/// </summary>
	public static void ResolveFromData(ScheduledEventSetData data)
	{
		List<ScheduledEvent> scheduled = new List<ScheduledEvent>();
		foreach (ScheduledEventData entry in data.scheduledEvents)
		{
			scheduled.Add(new ScheduledEvent(entry));
		}
		List<ScheduledEvent> finalized = new List<ScheduledEvent>();
		foreach (ScheduledEventData entry in data.finalizedEvents)
		{
			finalized.Add(new ScheduledEvent(entry));
		}
		DataManager.Instance.ScheduledEvents = scheduled;
		DataManager.Instance.FinalizedEvents = finalized;
	}
}

/// <summary>
/// The backend's "get_scheduled_events" answer.
/// </summary>
[System.Serializable]
public class ScheduledEventSetData
{
	public ScheduledEventData[] scheduledEvents;
	public ScheduledEventData[] finalizedEvents;
}

[System.Serializable]
public class ScheduledEventData
{
	public string id;
	public int eventType;
	public string eventData;
	public long creationTime;
	public int duration;
}
