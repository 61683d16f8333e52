/*
 * Gives the client one static entry point per command. Each method resolves its module from the
 * global container at the time of the call and forwards its arguments unchanged, returning
 * whatever the module returns. No state is kept here, so the outcome, including any event the
 * module raises, belongs to the module resolved at that moment.
 */
using System.Collections.Generic;
using LordaraLib.SharedLogic.Modules;
using S;
using UnityDI;

namespace LordaraLib.SharedLogicClient
{
    // The commands the client sends to the shared logic, one nested class a module; each runs on the player's module.
    public static class SharedLogicCommand
    {
        private static T Module<T>()
        {
            // The container is asked on every call and nothing is cached here, so each command
            // reaches the instance registered at that moment.
            return ContainerHolder.Container.Resolve<T>();
        }

        /// <summary>
        /// Inside SharedLogicCommand the simple name CarsModule means this nested class, so the
        /// module type is written with its namespace. The same goes for every nested class that
        /// shares a module's name.
        /// </summary>
        public static class CarsModule
        {
            public static void SetActiveCar(string carId) => Module<SharedLogic.Modules.CarsModule>().SetActiveCar(carId);
            public static void UnlockCar(string carId) => Module<SharedLogic.Modules.CarsModule>().UnlockCar(carId);
            /// <summary>
            /// The active weapon is set through the cars module, not the weapons module.
            /// </summary>
            public static void SetActiveWeapon(string weaponId) => Module<SharedLogic.Modules.CarsModule>().SetActiveWeapon(weaponId);
        }

        public static class WeaponsModule
        {
            /// <summary>
            /// Whatever checks apply are left to ItemsModule's Unlock.
            /// </summary>
            public static void UnlockWeapon(string weaponId) => Module<SharedLogic.Modules.WeaponsModule>().UnlockWeapon(weaponId);
        }

        public static class UpgradesModule
        {
            /// <summary>
            /// Both upgrade commands reach the module as they are; this class adds no check of its
            /// own.
            /// </summary>
            public static void BuyUpgrade(string upgradeId) => Module<SharedLogic.Modules.UpgradesModule>().BuyUpgrade(upgradeId);
            public static void SpeedUpUpgrade() => Module<SharedLogic.Modules.UpgradesModule>().SpeedUpUpgrade();
        }

        public static class MoneyModule
        {
            /// <summary>
            /// The module's bool is returned unchanged, so the caller has to act on it.
            /// </summary>
            public static bool TryToSpend(int ingame, int real) => Module<SharedLogic.Modules.MoneyModule>().TryToSpend(ingame, real);
            public static void BuySoftPack(string id) => Module<SharedLogic.Modules.MoneyModule>().BuySoftPack(id);
        }

        public static class GameStatisticsModule
        {
            public static void AddStartedGames() => Module<SharedLogic.Modules.GameStatisticsModule>().AddStartedGames();
        }

        public static class DesertWarsQuestsModule
        {
            /// <summary>
            /// Gives an empty list, after raising OnQuestError, unless the id is the current
            /// unclaimed step and every quest of that step has had its reward claimed.
            /// </summary>
            public static List<ChestsRewardDef> ClaimStepReward(string stepId) => Module<SharedLogicClient.DesertWarsQuestsModule>().ClaimStepReward(stepId);
            /// <summary>
            /// With doubled set, every reward of the quest goes to MoneyModule.GiveReward with a
            /// factor of 2.
            /// </summary>
            public static List<ChestsRewardDef> ClaimQuestReward(string questId, bool doubled = false) => Module<SharedLogicClient.DesertWarsQuestsModule>().ClaimQuestReward(questId, doubled);
            /// <summary>
            /// Counts on the quest by id whatever its cooldown and whether or not it is finished.
            /// An unknown id raises OnQuestError.
            /// </summary>
            public static void DebugIncrementQuestById(string questId, int amount) => Module<SharedLogicClient.DesertWarsQuestsModule>().DebugIncrementQuestById(questId, amount);
            /// <summary>
            /// Works at most once in a rolling day across all quests. A try made too early raises
            /// OnRerollFailed with the time left and changes nothing.
            /// </summary>
            public static void RerollQuest(string questId) => Module<SharedLogicClient.DesertWarsQuestsModule>().RerollQuest(questId);
            /// <summary>
            /// Also adds the amount to the achievement of that type, even when no open quest
            /// matches.
            /// </summary>
            public static void IncrementQuestByType(string questType, int amount) => Module<SharedLogicClient.DesertWarsQuestsModule>().IncrementQuestByType(questType, amount);
        }

        public static class TutorialModule
        {
            public static void SetTutorialMissionFinished() => Module<SharedLogicClient.TutorialModule>().SetTutorialMissionFinished();
            /// <summary>
            /// Reads the active car's main weapon at call time, so it has to run once that weapon
            /// is the one taken into battle.
            /// </summary>
            public static void SetWentToBattle() => Module<SharedLogicClient.TutorialModule>().SetWentToBattle();
            public static void SetLookedAtCareerGoals() => Module<SharedLogicClient.TutorialModule>().SetLookedAtCareerGoals();
        }

        public static class AchievementModule
        {
            /// <summary>
            /// Returns the reward list the module gives for the achievement type.
            /// </summary>
            public static List<ChestsRewardDef> ClaimReward(string type) => Module<SharedLogic.Modules.AchievementModule>().ClaimReward(type);
        }

        public static class FreeStuffModule
        {
            public static List<ChestsRewardDef> GiveAdsChestToPlayer(string chestTag) => Module<SharedLogic.Modules.FreeStuffModule>().GiveAdsChestToPlayer(chestTag);
            public static List<ChestsRewardDef> GiveDailyChestToPlayer(string chestTag) => Module<SharedLogic.Modules.FreeStuffModule>().GiveDailyChestToPlayer(chestTag);
            public static void GiveDailyHardToPlayer(string bankId) => Module<SharedLogic.Modules.FreeStuffModule>().GiveDailyHardToPlayer(bankId);
            public static void GiveDailySoftToPlayer(string packId) => Module<SharedLogic.Modules.FreeStuffModule>().GiveDailySoftToPlayer(packId);
            public static void GiveAdsHardToPlayer(string bankId) => Module<SharedLogic.Modules.FreeStuffModule>().GiveAdsHardToPlayer(bankId);
            public static void GiveAdsSoftToPlayer(string packId) => Module<SharedLogic.Modules.FreeStuffModule>().GiveAdsSoftToPlayer(packId);
        }

        public static class DesertWarsOffersModule
        {
            /// <summary>
            /// The nested class is named DesertWarsOffersModule, but its commands go to
            /// OffersModule.
            /// </summary>
            public static void UpdateOffers() => Module<OffersModule>().UpdateOffers();
            public static void UpdateFakeTimers() => Module<OffersModule>().UpdateFakeTimers();
            public static void CloseExpiredOffer(string offerId) => Module<OffersModule>().CloseExpiredOffer(offerId);
            public static void AddOfferToShoppingCart(string offerId) => Module<OffersModule>().AddOfferToShoppingCart(offerId);
            public static void ClaimFreeOffer(string offerId) => Module<OffersModule>().ClaimFreeOffer(offerId);
        }

        public static class ChestSlotsModule
        {
            /// <summary>
            /// The slot index and premium flag go through as given, and the rewards list comes back
            /// from the module.
            /// </summary>
            public static List<ChestsRewardDef> TryOpenChest(int slot, bool isPremium) => Module<SharedLogic.Modules.ChestSlotsModule>().TryOpenChest(slot, isPremium);
            public static void StartOpeningChest(int slot) => Module<SharedLogic.Modules.ChestSlotsModule>().StartOpeningChest(slot);
            public static void ReduceTimeByAd(int slot) => Module<SharedLogic.Modules.ChestSlotsModule>().ReduceTimeByAd(slot);
            public static List<ChestsRewardDef> TryInstantOpenAndGiveRewardsFromChest(int slot, bool isPremium) => Module<SharedLogic.Modules.ChestSlotsModule>().TryInstantOpenAndGiveRewardsFromChest(slot, isPremium);
            public static void ResetPrice() => Module<SharedLogic.Modules.ChestSlotsModule>().ResetPrice();
            public static List<ChestsRewardDef> RollForChest() => Module<SharedLogic.Modules.ChestSlotsModule>().RollForChest();
        }

        public static class DesertWarsChestModule
        {
            public static List<ChestsRewardDef> BuyChestByTag(string tag) => Module<SharedLogic.Modules.DesertWarsChestModule>().BuyChestByTag(tag);
        }

        public static class DesertWarsDailyRewardModule
        {
            /// <summary>
            /// Unlike most reward commands here, this returns one ChestsRewardDef, not a list.
            /// </summary>
            public static ChestsRewardDef ClaimRewards() => Module<SharedLogic.Modules.DesertWarsDailyRewardModule>().ClaimRewards();
            public static void ShowDailyRewards() => Module<SharedLogic.Modules.DesertWarsDailyRewardModule>().ShowDailyRewards();
        }

        public static class TokenShopModule
        {
            public static void RefreshShop() => Module<SharedLogic.Modules.TokenShopModule>().RefreshShop();
            public static void SetSeen() => Module<SharedLogic.Modules.TokenShopModule>().SetSeen();
            public static void BuyCardInSlot(int slot) => Module<SharedLogic.Modules.TokenShopModule>().BuyCardInSlot(slot);
        }

        public static class KingChestModule
        {
            public static List<ChestsRewardDef> TryOpenChest() => Module<SharedLogic.Modules.KingChestModule>().TryOpenChest();
        }

        public static class BattleResultsModule
        {
            /// <summary>
            /// The result object is handed over as it is; nothing here copies or checks it.
            /// </summary>
            public static void RegisterResult(BattleResult result, bool isPremium) => Module<SharedLogic.Modules.BattleResultsModule>().RegisterResult(result, isPremium);
            public static void RegisterUnfinishedBattleResult(BattleResult result) => Module<SharedLogic.Modules.BattleResultsModule>().RegisterUnfinishedBattleResult(result);
            public static void CleanResult() => Module<SharedLogic.Modules.BattleResultsModule>().CleanResult();
            public static void GivePremiumAccountBonus(bool isPremium) => Module<SharedLogic.Modules.BattleResultsModule>().GivePremiumAccountBonus(isPremium);
        }

        public static class NotificationModule
        {
            public static void AddNotification(NotificationContainer notification) => Module<SharedLogic.Modules.NotificationModule>().AddNotification(notification);
            public static void RemoveNotification() => Module<SharedLogic.Modules.NotificationModule>().RemoveNotification();
        }

        public static class RateGameModule
        {
            public static void RateGameLater() => Module<SharedLogicClient.RateGameModule>().RateGameLater();
            public static void NeverRateGame() => Module<SharedLogicClient.RateGameModule>().NeverRateGame();
        }

        public static class PromoModule
        {
            /// <summary>
            /// All three strings reach the module unchanged.
            /// </summary>
            public static void UsePromo(string code, string function, string parameter) => Module<SharedLogic.Modules.PromoModule>().UsePromo(code, function, parameter);
        }
    }
}
