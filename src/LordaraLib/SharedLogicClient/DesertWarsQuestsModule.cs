/*
 * Keeps all quest progress in the serialized ModuleState and changes it only through the public
 * commands, each of which raises an event. Every check looks up the quest's QuestDef by id through
 * Def. Progress enters through IncrementQuestByType and Increment, and rewards leave through
 * MoneyModule. A claimed regular quest is swapped out by Replace, while a claimed career quest
 * only gets RevenueUsed set, which CanClaimStepReward then needs on every quest of the current
 * step. Readers get copies of QuestState, never the stored objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using S;

namespace LordaraLib.SharedLogicClient
{
    // The player's quests. A claimed regular quest makes way for another, open once its cooldown has passed; one
    // regular quest a day may be rerolled. The career is a row of steps: a step's reward is claimed once its quests'
    // rewards are, and the next step's quests are given. Game events count towards the open quests and the
    // achievements of their type.
    public class DesertWarsQuestsModule : SharedLogicModule<DesertWarsQuestsModule.ModuleState>
    {
        private const string Regular = "Regular";
        private const string Career = "Career";
        /// <summary>
        /// Measured from the moment of the last reroll, not by calendar day: a reroll at 10:00
        /// allows the next one at 10:00 the following day.
        /// </summary>
        private static readonly TimeSpan RerollPeriod = TimeSpan.FromDays(1);

        [Serializable]
        public class ModuleState
        {
            public List<QuestState> Quests = new List<QuestState>();
            public List<string> ClaimedSteps = new List<string>();
            /// <summary>
            /// Starts at DateTime's default, the minimum value, so a new player's first reroll is
            /// allowed.
            /// </summary>
            public DateTime LastReroll;
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;
        private readonly AchievementModule _achievements;

        public DesertWarsQuestsModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money, AchievementModule achievements) : base(defs, state)
        {
            _time = time;
            _money = money;
            _achievements = achievements;
            // Adds the quests of the current career step, so a fresh state starts with the first
            // step's quests; quests already held are not added twice.
            GiveStepQuests();
        }

        public ModuleEvent OnListChanged { get; } = new ModuleEvent();
        public ModuleEvent<string> OnQuestError { get; } = new ModuleEvent<string>();
        // The time until a reroll is allowed.
        public ModuleEvent<TimeSpan> OnRerollFailed { get; } = new ModuleEvent<TimeSpan>();
        public ModuleEvent<QuestDef> OnQuestCompleted { get; } = new ModuleEvent<QuestDef>();
        // The seconds until the quest given is open.
        public ModuleEvent<int> QuestCooldownStarted { get; } = new ModuleEvent<int>();
        public ModuleEvent OnTimeUpdated { get; } = new ModuleEvent();
        // A quest's id and its count of events.
        public ModuleEvent<string, float> OnQuestCompletedIncrement { get; } = new ModuleEvent<string, float>();

        public bool AnyCompletedQuests => State.Quests.Any(quest => Def(quest).QuestClass == Regular && CanClaim(quest));

        public bool AnyCompletedCareerQuests => State.Quests.Any(quest => Def(quest).QuestClass == Career && CanClaim(quest));

        public bool AnyCompleteSteps => CanClaimStepReward(GetCurrentCareerStepId());

        public QuestState GetQuestStateCopy(string id)
        {
            var quest = Find(id);
            return quest == null ? null : Copy(quest);
        }

        public List<QuestState> GetRegularQuests()
        {
            return State.Quests.Where(quest => Def(quest).QuestClass == Regular).Select(Copy).ToList();
        }

        public bool IsQuestInCooldown(DateTime now, string id)
        {
            var quest = Find(id);
            return quest != null && InCooldown(quest, now);
        }

        public bool HasQuestsToReroll(DateTime now, string questClass)
        {
            // True only when a day has passed since the last reroll and the class has at least one
            // quest out of cooldown.
            return now - State.LastReroll >= RerollPeriod && State.Quests.Any(quest => Def(quest).QuestClass == questClass && !InCooldown(quest, now));
        }

        public bool CanClaimQuestReward(string id)
        {
            var quest = Find(id);
            return quest != null && CanClaim(quest);
        }

        // The first step not claimed, or the last step when all are.
        public string GetCurrentCareerStepId()
        {
            // Needs at least one step def, since Last throws on an empty list. Steps go in list
            // order, so only the earliest unclaimed step can be current.
            var step = Defs.CareerStepDefs.FirstOrDefault(def => !IsCareerStepClaimed(def.Id)) ?? Defs.CareerStepDefs.Last();
            return step.Id;
        }

        public bool IsCareerStepClaimed(string id)
        {
            return State.ClaimedSteps.Contains(id);
        }

        // Reached: the current step or one before it.
        public bool IsCareerStepUnlocked(string id)
        {
            var index = Defs.CareerStepDefs.FindIndex(def => def.Id == id);
            // With steps A, B and C and only A claimed, the current step is B, so A and B are
            // unlocked and C is not. An unknown id gives -1 and false.
            return index >= 0 && index <= Defs.CareerStepDefs.FindIndex(def => def.Id == GetCurrentCareerStepId());
        }

        public bool CanClaimStepReward(string id)
        {
            // All on an empty sequence is true, so a step with no quest ids is claimable at once.
            // A step quest not held in State counts as unclaimed.
            return !IsCareerStepClaimed(id) && id == GetCurrentCareerStepId()
                && StepQuests(Defs.CareerStepDefDict[id]).All(questId => Find(questId)?.RevenueUsed == true);
        }

        public void Update()
        {
            OnTimeUpdated.Invoke();
        }

        // Counts game events towards the open, unfinished quests of their type and the achievement of that type.
        public void IncrementQuestByType(string questType, int amount)
        {
            var now = _time.Now;
            // Quests in cooldown or already at their Amount are skipped, but one increment can
            // overshoot: Completed 8 of 10 plus 5 gives 13.
            foreach (var quest in State.Quests.Where(quest => Def(quest).QuestType == questType && !InCooldown(quest, now) && quest.Completed < Def(quest).Amount).ToList())
            {
                Increment(quest, amount);
            }
            // Achievement progress is added even when no quest matched the type.
            _achievements.AddProgress(questType, amount);
        }

        public void DebugIncrementQuestById(string id, int amount)
        {
            var quest = Find(id);
            if (quest == null)
            {
                OnQuestError.Invoke("No quest " + id);
                return;
            }
            Increment(quest, amount);
        }

        // Gives the quest's rewards, doubled after an ad.
        public List<ChestsRewardDef> ClaimQuestReward(string id, bool doubled = false)
        {
            if (!CanClaimQuestReward(id))
            {
                OnQuestError.Invoke("The reward of the quest " + id + " can't be claimed");
                return new List<ChestsRewardDef>();
            }
            var quest = Find(id);
            var def = Def(quest);
            var rewards = Rewards(def.RevenueId, def.RevenueId2);
            // The factor, 2 or 1, goes to every reward of the quest, both RevenueId and RevenueId2
            // when set.
            rewards.ForEach(reward => _money.GiveReward(reward, doubled ? 2 : 1));
            if (def.QuestClass == Regular)
            {
                // The regular quest leaves the list and its slot gets a fresh quest in cooldown,
                // so a second claim finds the new, unfinished one.
                Replace(quest, true);
            }
            else
            {
                // The career quest stays held with RevenueUsed set, which blocks a second claim
                // and counts towards its step's reward.
                quest.RevenueUsed = true;
            }
            OnListChanged.Invoke();
            return rewards;
        }

        public void RerollQuest(string id)
        {
            var quest = Find(id);
            if (quest == null)
            {
                OnQuestError.Invoke("No quest " + id);
                return;
            }
            var now = _time.Now;
            if (now - State.LastReroll < RerollPeriod)
            {
                // Reports the time left: a reroll at 10:00 and a try at 04:00 the next day gives
                // six hours.
                OnRerollFailed.Invoke(State.LastReroll + RerollPeriod - now);
                return;
            }
            State.LastReroll = now;
            Replace(quest, false);
            OnListChanged.Invoke();
        }

        // Gives the step's rewards and the next step's quests.
        public List<ChestsRewardDef> ClaimStepReward(string id)
        {
            if (!CanClaimStepReward(id))
            {
                OnQuestError.Invoke("The reward of the career step " + id + " can't be claimed");
                return new List<ChestsRewardDef>();
            }
            var step = Defs.CareerStepDefDict[id];
            var rewards = Rewards(step.RewardId, step.RewardId2);
            rewards.ForEach(reward => _money.GiveReward(reward));
            // Marking the step claimed before GiveStepQuests moves the current step on, so the
            // next step's quests are given. After the last step the current id stays on it and
            // nothing is added.
            State.ClaimedSteps.Add(id);
            GiveStepQuests();
            OnListChanged.Invoke();
            return rewards;
        }

        private void Increment(QuestState quest, int amount)
        {
            var def = Def(quest);
            var wasCompleted = quest.Completed >= def.Amount;
            quest.Completed += amount;
            OnQuestCompletedIncrement.Invoke(quest.Id, quest.Completed);
            // OnQuestCompleted fires only when Amount is crossed: with Amount 10, going from 8 to
            // 11 fires it, and a later 11 to 12 does not.
            if (!wasCompleted && quest.Completed >= def.Amount)
            {
                OnQuestCompleted.Invoke(def);
            }
        }

        // Puts another quest of the class, one the player does not hold (or the same when there is none), in the
        // quest's place; with cooldown, it opens after its CooldownTime.
        private void Replace(QuestState quest, bool cooldown)
        {
            var questClass = Def(quest).QuestClass;
            var spare = Defs.QuestDefs.Where(def => def.QuestClass == questClass && Find(def.Id) == null).ToList();
            // Random.Range with ints excludes the upper bound, so any index from 0 to Count - 1
            // may come out. The replaced quest is still held, so it is never its own spare.
            var next = spare.Count > 0 ? spare[UnityEngine.Random.Range(0, spare.Count)] : Def(quest);
            // The new state takes the old one's list position. With cooldown, Timestamp is now in
            // ticks, so a CooldownTime of 3600 keeps the quest closed for an hour; a Timestamp of
            // 0 makes it open at once.
            State.Quests[State.Quests.IndexOf(quest)] = new QuestState { Id = next.Id, Timestamp = cooldown ? _time.Now.Ticks : 0 };
            if (cooldown)
            {
                QuestCooldownStarted.Invoke(next.CooldownTime);
            }
        }

        private void GiveStepQuests()
        {
            foreach (var id in StepQuests(Defs.CareerStepDefDict[GetCurrentCareerStepId()]).Where(id => Find(id) == null))
            {
                State.Quests.Add(new QuestState { Id = id });
            }
        }

        private static IEnumerable<string> StepQuests(CareerStepDef step)
        {
            // Empty or null slots are dropped, so a step may have one to three quests.
            return new[] { step.Quest1, step.Quest2, step.Quest3 }.Where(id => !string.IsNullOrEmpty(id));
        }

        private List<ChestsRewardDef> Rewards(params string[] ids)
        {
            return ids.Where(id => !string.IsNullOrEmpty(id)).Select(id => Defs.ChestsRewardDefDict[id]).ToList();
        }

        private bool InCooldown(QuestState quest, DateTime now)
        {
            // Compares the ticks elapsed since Timestamp with CooldownTime, which is in seconds. A
            // quest never put in cooldown has Timestamp 0 and so is open.
            return now.Ticks - quest.Timestamp < TimeSpan.FromSeconds(Def(quest).CooldownTime).Ticks;
        }

        private bool CanClaim(QuestState quest)
        {
            return !quest.RevenueUsed && quest.Completed >= Def(quest).Amount;
        }

        private QuestState Find(string id)
        {
            return State.Quests.FirstOrDefault(quest => quest.Id == id);
        }

        private QuestDef Def(QuestState quest)
        {
            return Defs.QuestDefDict[quest.Id];
        }

        private static QuestState Copy(QuestState quest)
        {
            return new QuestState
            {
                Id = quest.Id, Completed = quest.Completed, Timestamp = quest.Timestamp, RevenueUsed = quest.RevenueUsed,
                AdditionalQuestParameter = quest.AdditionalQuestParameter
            };
        }
    }
}
