using System.Collections.Generic;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The device's local notifications. The device is not here: a notification is logged and kept, and shows nowhere.
    public class AndroidNotifications
    {
        internal readonly List<string> Sent = new List<string>();

        // delay: in milliseconds.
        public void SendNotification(int id, string title, string text, long delay)
        {
            var notification = id + " " + title + ": " + text + " in " + delay + " ms";
            Debug.Log("AndroidNotifications: " + notification);
            Sent.Add(notification);
        }
    }
}
