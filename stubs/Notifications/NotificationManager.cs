// Stand-in for the Android local-notification plugin (the device's notification service): it
// records what is shown and cancelled, and prints it.
using System.Collections.Generic;
using UnityEngine;

public class Notification
{
	public string title;

	public Notification(string icon, string title, string text)
	{
		this.title = title;
	}

	public void EnableSound(bool enabled) { }
	public void SetVibrate(long[] pattern) { }
	public void SetLights(Color32 color, int onMs, int offMs) { }
	public void SetSticky(bool isSticky) { }
}

public static class NotificationManager
{
	public static readonly Dictionary<int, Notification> Shown = new Dictionary<int, Notification>();

	public static void ShowNotification(int id, Notification notification, long delayMs, int repeat)
	{
		Shown[id] = notification;
		Debug.Log("[Notification] show " + id + " \"" + notification.title + "\" in " + delayMs + " ms");
	}

	public static void Cancel(int id)
	{
		Shown.Remove(id);
		Debug.Log("[Notification] cancel " + id);
	}
}
