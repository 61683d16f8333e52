using System;
using System.Collections.Generic;

namespace LordaraLib.SharedLogic.Modules
{
    // An offer of the rewards RewardIds, sold in the store as BankId (or free), about the item ItemId; it lasts
    // DurationHours from when it is given, or has no end when 0 and shows a timer to the end of the day.
    [Serializable]
    public class OfferDef
    {
        public string Id;
        public string Name;
        public string ItemId;
        public OfferType OfferType;
        public string Icon;
        public string ButtonIcon;
        public string BannerName;
        public string BankId;
        public int Discount;
        public bool IsFree;
        public int DurationHours;
        public List<string> RewardIds = new List<string>();
    }
}
