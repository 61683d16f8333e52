using System;

namespace LordaraLib.SharedLogic.Modules
{
    // An offer the player holds, until EndTime.
    [Serializable]
    public class OfferState
    {
        public string OfferId;
        public DateTime EndTime;
    }
}
