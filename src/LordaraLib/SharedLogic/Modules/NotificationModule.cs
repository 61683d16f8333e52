/*
 * Queues notifications in the profile state. AddNotification appends, GetNotification peeks at the
 * oldest and RemoveNotification drops it, so a reader shows each one and then removes it.
 */
using System;
using System.Collections.Generic;
using S;

namespace LordaraLib.SharedLogic.Modules
{
    // The notifications waiting to be shown, first in first out.
    public class NotificationModule : SharedLogicModule<NotificationModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public List<NotificationContainer> Notifications = new List<NotificationContainer>();
        }

        public NotificationModule(Definitions defs, ModuleState state) : base(defs, state)
        {
        }

        public int GetNotificationCount()
        {
            return State.Notifications.Count;
        }

        // The first one waiting.
        public NotificationContainer GetNotification()
        {
            // Throws ArgumentOutOfRangeException on an empty queue, so check GetNotificationCount
            // first.
            return State.Notifications[0];
        }

        public void AddNotification(NotificationContainer notification)
        {
            State.Notifications.Add(notification);
        }

        // Removes the first one waiting.
        public void RemoveNotification()
        {
            // Also throws on an empty queue; removing index 0 shifts every other entry down.
            State.Notifications.RemoveAt(0);
        }
    }
}
