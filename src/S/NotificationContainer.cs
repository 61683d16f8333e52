using System;
using LordaraLib.SharedLogic.Modules;

namespace S
{
    // A notification waiting to be shown: its type, the def or item it is about and an amount; whether it may show
    // during the tutorial and whether it skips the check of the screen on top.
    [Serializable]
    public class NotificationContainer
    {
        public NotificationType Type;
        public string ContentId;
        public int ContentAmount;
        public bool ShowInTutorial;
        public bool SkipScreenValidation;
    }
}
