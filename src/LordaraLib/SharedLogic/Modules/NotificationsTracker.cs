using System.Collections.Generic;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The push reminders scheduled on the device, by notification def id. The device's notification service is not
    // here: the reminders are kept and logged, and none is shown.
    public class NotificationsTracker
    {
        internal readonly List<KeyValuePair<string, long>> Scheduled = new List<KeyValuePair<string, long>>();

        public void Init()
        {
            Debug.Log("NotificationsTracker: the device's notification service is not here, reminders are only kept");
        }

        public void ScheduleNotification(string defId, long seconds)
        {
            Debug.Log("NotificationsTracker: " + defId + " in " + seconds + " s");
            Scheduled.Add(new KeyValuePair<string, long>(defId, seconds));
        }

        public void RemoveAllWithDefId(string defId)
        {
            Scheduled.RemoveAll(notification => notification.Key == defId);
        }
    }
}
