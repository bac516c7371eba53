/*
 * Builds notifications with fixed sound, vibration, red light and non-sticky settings and passes
 * them to NotificationManager under a caller-chosen id, which ClearNotification later uses to
 * cancel them; one lazily created instance serves all callers.
 */
using UnityEngine;

public class NotificationController
{

    private static NotificationController instance = null;

    private NotificationController() { }

    public static NotificationController Instance
    {
        get
        {
            // Created on first access; later calls reuse it.
            if (instance == null)
            {
                instance = new NotificationController();
            }
            return instance;
        }
    }




    public void SendNotification(int id, string icon, string title, string text, long sendAfterXms)
    {
        Notification notification = new Notification(icon, title, text);
        notification.EnableSound(true);
        notification.SetVibrate(new long[] { 200, 100, 100, 200, 200, 100 });
        notification.SetLights(new Color32(255, 0, 0, 255), 500, 500);
        notification.SetSticky(false);
        NotificationManager.ShowNotification(id, notification, sendAfterXms,-1);    // Send the notification after *sendAfterXms* milliseconds after publishing
    }

    public void ClearNotification(int id)
    {
        // Cancels by the same id that was given to SendNotification.
        NotificationManager.Cancel(id);
    }



}
