/*
 * Holds every definition list of the game and, once OnAfterDeserialize has run, id-keyed
 * dictionaries for fourteen of them. The lists are the serialized data. The dictionaries are
 * marked NonSerialized and stay null until OnAfterDeserialize builds them, so it must run after
 * loading and again after any list changes. CarsModule reads upgrades through CarUpgradeDefDict
 * and MoneyModule reads rewards through ChestsRewardDefDict, while shop items and chest drops are
 * scanned as lists. The class doesn't implement Unity's ISerializationCallbackReceiver, so nothing
 * in it runs OnAfterDeserialize by itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordaraLib.SharedLogic.Modules;

namespace LordaraLib.SharedLogic
{
    // The game's definitions, as the definitions asset holds them; OnAfterDeserialize builds the lookups by id.
    [Serializable]
    public class Definitions
    {
        /// <summary>
        /// Each list starts empty, so a Definitions built with new has no null lists.
        /// </summary>
        public List<CarDef> CarDefs = new List<CarDef>();
        public List<WeaponDef> WeaponDefs = new List<WeaponDef>();
        public List<CarUpgradeDef> CarUpgradeDefs = new List<CarUpgradeDef>();
        public List<WeaponUpgradeDef> WeaponUpgradeDefs = new List<WeaponUpgradeDef>();
        public List<SkillDef> SkillDefs = new List<SkillDef>();
        public List<ChestsRewardDef> ChestsRewardDefs = new List<ChestsRewardDef>();
        public List<ChestDef> ChestDefs = new List<ChestDef>();
        public List<ChestDropDef> ChestDropDefs = new List<ChestDropDef>();
        public List<BankCardsDef> BankCardsDefs = new List<BankCardsDef>();
        public List<SoftMoneyShopItemDef> SoftMoneyShopItemDefs = new List<SoftMoneyShopItemDef>();
        public List<ChipDef> ChipDefs = new List<ChipDef>();
        public List<QuestDef> QuestDefs = new List<QuestDef>();
        public List<CareerStepDef> CareerStepDefs = new List<CareerStepDef>();
        public List<AchievementDef> AchievementDefs = new List<AchievementDef>();
        public List<PremiumPackDef> PremiumPackDefs = new List<PremiumPackDef>();
        public List<FreeStuffDef> FreeStuffDefs = new List<FreeStuffDef>();
        public List<OfferDef> OfferDefs = new List<OfferDef>();
        public List<BattleChestDef> BattleChestDefs = new List<BattleChestDef>();
        public List<DailyRewardsDef> DailyRewardsDefs = new List<DailyRewardsDef>();
        public List<TokenShopItemDef> TokenShopItemDefs = new List<TokenShopItemDef>();
        public List<BattleRevenueDef> BattleRevenueDefs = new List<BattleRevenueDef>();
        public List<LeaderboardLeagueDef> LeaderboardLeagueDefs = new List<LeaderboardLeagueDef>();
        public List<ExperienceDef> ExperienceDefs = new List<ExperienceDef>();

        /// <summary>
        /// Lookups built by Id from the lists above. NonSerialized keeps them out of the saved
        /// data, so they are null after loading until OnAfterDeserialize runs. ChestDefs,
        /// ChestDropDefs and the other lists with no dictionary here have to be searched.
        /// </summary>
        [NonSerialized] public Dictionary<string, CarDef> CarDefDict;
        [NonSerialized] public Dictionary<string, WeaponDef> WeaponDefDict;
        [NonSerialized] public Dictionary<string, CarUpgradeDef> CarUpgradeDefDict;
        [NonSerialized] public Dictionary<string, WeaponUpgradeDef> WeaponUpgradeDefDict;
        [NonSerialized] public Dictionary<string, SkillDef> SkillDefDict;
        [NonSerialized] public Dictionary<string, ChestsRewardDef> ChestsRewardDefDict;
        [NonSerialized] public Dictionary<string, ChipDef> ChipDefDict;
        [NonSerialized] public Dictionary<string, QuestDef> QuestDefDict;
        [NonSerialized] public Dictionary<string, CareerStepDef> CareerStepDefDict;
        [NonSerialized] public Dictionary<string, OfferDef> OfferDefDict;
        [NonSerialized] public Dictionary<string, TokenShopItemDef> TokenShopItemDefDict;
        [NonSerialized] public Dictionary<string, BattleRevenueDef> BattleRevenueDefDict;
        [NonSerialized] public Dictionary<string, LeaderboardLeagueDef> LeaderboardLeagueDefDict;
        [NonSerialized] public Dictionary<string, ExperienceDef> ExperienceDefDict;

        /// <summary>
        /// Rebuilds every dictionary from scratch and replaces the old ones, so calling it twice is
        /// harmless. ToDictionary throws ArgumentException on two defs with the same Id and
        /// ArgumentNullException on a null Id. A throw leaves the dictionaries after it unbuilt,
        /// which means null on a first load.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // Example: CarDefs holding ids "a" and "b" yields CarDefDict["a"] and CarDefDict["b"];
            // a third def with Id "a" would throw here instead of overwriting.
            CarDefDict = CarDefs.ToDictionary(def => def.Id);
            WeaponDefDict = WeaponDefs.ToDictionary(def => def.Id);
            CarUpgradeDefDict = CarUpgradeDefs.ToDictionary(def => def.Id);
            WeaponUpgradeDefDict = WeaponUpgradeDefs.ToDictionary(def => def.Id);
            SkillDefDict = SkillDefs.ToDictionary(def => def.Id);
            ChestsRewardDefDict = ChestsRewardDefs.ToDictionary(def => def.Id);
            ChipDefDict = ChipDefs.ToDictionary(def => def.Id);
            QuestDefDict = QuestDefs.ToDictionary(def => def.Id);
            CareerStepDefDict = CareerStepDefs.ToDictionary(def => def.Id);
            OfferDefDict = OfferDefs.ToDictionary(def => def.Id);
            TokenShopItemDefDict = TokenShopItemDefs.ToDictionary(def => def.Id);
            BattleRevenueDefDict = BattleRevenueDefs.ToDictionary(def => def.Id);
            LeaderboardLeagueDefDict = LeaderboardLeagueDefs.ToDictionary(def => def.Id);
            ExperienceDefDict = ExperienceDefs.ToDictionary(def => def.Id);
        }
    }
}
