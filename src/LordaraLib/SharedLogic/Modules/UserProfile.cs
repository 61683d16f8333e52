/*
 * Gathers the saved state of every module into one serializable object, one field per module. Each
 * field's type is that module's nested ModuleState, and a module such as CarsModule or MoneyModule
 * is built with its field to read and change.
 */
using System;
using LordaraLib.SharedLogicClient;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's profile, one state per module; a new player starts from Resources/UserProfile.
    [Serializable]
    public class UserProfile
    {
        /// <summary>
        /// Every section starts as a new empty state, so a UserProfile built with new has no null
        /// section. For cars this means no CarState entries and a null ActiveCarId until a car is
        /// unlocked and set.
        /// </summary>
        public CarsModule.ModuleState Cars = new CarsModule.ModuleState();
        public WeaponsModule.ModuleState Weapons = new WeaponsModule.ModuleState();
        /// <summary>
        /// Soft and premium money, chest coins and every item's tokens.
        /// </summary>
        public MoneyModule.ModuleState Money = new MoneyModule.ModuleState();
        public UpgradesModule.ModuleState Upgrades = new UpgradesModule.ModuleState();
        /// <summary>
        /// GameStatisticsModule adds a session to this state each time it is constructed, so the
        /// saved counts grow across launches.
        /// </summary>
        public GameStatisticsModule.ModuleState Statistics = new GameStatisticsModule.ModuleState();
        public ChipModule.ModuleState Chips = new ChipModule.ModuleState();
        public DesertWarsQuestsModule.ModuleState Quests = new DesertWarsQuestsModule.ModuleState();
        public TutorialModule.ModuleState Tutorial = new TutorialModule.ModuleState();
        public AchievementModule.ModuleState Achievements = new AchievementModule.ModuleState();
        public FreeStuffModule.ModuleState FreeStuff = new FreeStuffModule.ModuleState();
        public OffersModule.ModuleState Offers = new OffersModule.ModuleState();
        public PlayerIdentity.ModuleState Identity = new PlayerIdentity.ModuleState();
        public ChestSlotsModule.ModuleState ChestSlots = new ChestSlotsModule.ModuleState();
        public DesertWarsDailyRewardModule.ModuleState DailyRewards = new DesertWarsDailyRewardModule.ModuleState();
        public TokenShopModule.ModuleState TokenShop = new TokenShopModule.ModuleState();
        /// <summary>
        /// The notification queue is part of the profile, so notifications still waiting are kept
        /// with it.
        /// </summary>
        public NotificationModule.ModuleState Notifications = new NotificationModule.ModuleState();
        public DesertWarsLeaderboardModule.ModuleState Leaderboard = new DesertWarsLeaderboardModule.ModuleState();
        public KingChestModule.ModuleState KingChest = new KingChestModule.ModuleState();
        public BattleResultsModule.ModuleState BattleResults = new BattleResultsModule.ModuleState();
        public RateGameModule.ModuleState RateGame = new RateGameModule.ModuleState();
        public ExperienceModule.ModuleState Experience = new ExperienceModule.ModuleState();
    }
}
