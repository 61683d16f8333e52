/*
 * Each On method passes a fixed event name and its arguments to Report. Report turns them into one
 * text line, adds the line to Events and writes it to the Unity log.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DesertWars
{
    // The game's analytics events. The analytics service is not here: each event is logged and kept in Events.
    public static class GameStatistics
    {
        /// <summary>
        /// Nothing here clears the list, so it keeps every event of the session. Being internal, it
        /// can be read from anywhere in this assembly.
        /// </summary>
        internal static readonly List<string> Events = new List<string>();

        public static void OnUnableToConnect(string reason) => Report("UnableToConnect", reason);
        public static void OnDisconnect(string reason) => Report("Disconnect", reason);
        public static void OnCareerQuestClaimed(string questId) => Report("CareerQuestClaimed", questId);
        public static void OnShopItemClick(string itemId, string cameFrom, int sessions) => Report("ShopItemClick", itemId, cameFrom, sessions);
        public static void OnDailyDealPurchased(string itemId, bool open, int sessions) => Report("DailyDealPurchased", itemId, open, sessions);
        public static void OnDailyDealsVisited(bool open, int sessions) => Report("DailyDealsVisited", open, sessions);
        public static void OnVideoWatched(string screen, string kind, string id) => Report("VideoWatched", screen, kind, id);
        public static void OnSpeedupUpgrade(string type, string upgradeId, int level, int price, int sessions) => Report("SpeedupUpgrade", type, upgradeId, level, price, sessions);
        /// <summary>
        /// The values are logged in parameter order, from carId to startedMatches.
        /// </summary>
        public static void OnKill(string carId, string weaponId, int carLevel, int weaponLevel, string gameMode, float distance, string victimCarId, int startedMatches) =>
            Report("Kill", carId, weaponId, carLevel, weaponLevel, gameMode, distance, victimCarId, startedMatches);
        public static void OnDeath(string carId, string weaponId, int secondsAlive, int score, int startedMatches) => Report("Death", carId, weaponId, secondsAlive, score, startedMatches);
        public static void OnDailyrewardClaimed(int daysFromFirstLogin, int day, string rewardId, int sessions) => Report("DailyrewardClaimed", daysFromFirstLogin, day, rewardId, sessions);
        public static void OnTutorialStatStep(string step) => Report("TutorialStatStep", step);

        private static void Report(string name, params object[] values)
        {
            // Joins the values with ", " using each one's ToString. For example, Report("Death",
            // "car1", "gun", 30, 120, 5) gives "Death: car1, gun, 30, 120, 5".
            var text = name + ": " + string.Join(", ", values);
            Events.Add(text);
            // The prefix tells these lines apart from other log output.
            Debug.Log("GameStatistics " + text);
        }
    }
}
