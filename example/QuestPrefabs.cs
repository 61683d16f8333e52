// The quest screen's pages, as its prefab holds them: the daily bonus's seven days, the combat missions' rows, the career's step and the
// achievements' row.
using System.Linq;
using DesertWars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

public static class QuestPrefabs
{
    // The daily bonus page, on its tab's canvas group: the days' layout, the week change's animator and a card for each day.
    public static void DailyRewardsPage(QuestScreen screen, TabElement tab)
    {
        var page = Parts(Page(tab).AddComponent<DailyRewardsPage>(), "_layout", typeof(HorizontalLayoutGroup), "_animator", typeof(Animator));
        Set(page, "_questScreen", screen);
        Set(page, "_days", Enumerable.Range(1, 7).Select(day => Day(page.transform.Find("layout"))).ToArray());
    }

    // A day's card: its claim button, day and status, the reward's name, amount and picture in its rarity's frame, the special reward's
    // banner, the claimed mark and the particles of a reward ready to claim.
    static DailyRewardsItem Day(Transform layout)
    {
        var day = Parts(Child("Day", layout).AddComponent<DailyRewardsItem>(), "_claimButton", typeof(Button), "_dayName", typeof(TextMeshProUGUI),
            "_dayStatus", typeof(TextMeshProUGUI), "_rewardName", typeof(TextMeshProUGUI), "_rewardAmount", typeof(TextMeshProUGUI), "_specialRewardName", typeof(TextMeshProUGUI),
            "_specialRewardContainer", typeof(CanvasGroup), "_claimed", typeof(GameObject), "_rewardsContainer", typeof(GameObject), "_cardRarity", typeof(Image),
            "_cardFrameRarity", typeof(Image), "_tokenImage", typeof(Image));
        Set(day, "_transparent", Color.clear);
        Set(day, "_particles", new[] { Child("Sparks", day.transform).AddComponent<ParticleSystem>() });
        return day;
    }

    // The combat missions page, on its tab's canvas group: the reroll counters, the no-quests sign and three quest rows.
    public static void QuestPage(TabElement tab)
    {
        var page = Parts(Page(tab).AddComponent<QuestPage>(), "_counters", typeof(TextMeshProUGUI), "_noQuestsAvailable", typeof(GameObject));
        Set(page, "_questItems", Enumerable.Range(1, 3).Select(row => Row(page.transform)).ToArray());
    }

    // A quest's row: its cooldown lock and timer, name and progress bar, the reward's title, icon and amount, the claim, doubled claim
    // and play buttons, and the reward mark.
    static QuestPageItem Row(Transform page)
    {
        var row = Parts(Child("Quest", page).AddComponent<QuestPageItem>(), "_cooldownLocker", typeof(GameObject), "_cooldownText", typeof(TextMeshProUGUI),
            "_name", typeof(TextMeshProUGUI), "_progress", typeof(TextMeshProUGUI), "_rewardTitle", typeof(TextMeshProUGUI), "_rewardAmount", typeof(TextMeshProUGUI),
            "_getRevenueButton", typeof(Button), "_getRevenueX2Button", typeof(Button), "_playButton", typeof(Button), "_hasRevenueMark", typeof(GameObject),
            "_rewardIcon", typeof(Image), "_slider", typeof(Image));
        Set(row, "_inProgress", Color.yellow);
        Set(row, "_completed", Color.green);
        return row;
    }

    // The career goals page, on its tab's canvas group: the no-steps sign and the current step.
    public static void CareerPage(TabElement tab)
    {
        var page = Parts(Page(tab).AddComponent<CareerPage>(), "_noSteps", typeof(GameObject));
        Set(page, "_stepPrefab", Step(page.transform));
    }

    // The step: its name, the money reward's title, amount and icon, the card reward's block, picture in its rarity's frame, amount
    // and title, the quests' progress bar and status, the claim button, the claimed and new-step marks, the reward mark, three quest
    // rows and the particles of a reward ready to claim.
    static CareerStepItem Step(Transform page)
    {
        var text = typeof(TextMeshProUGUI);
        var step = Parts(Child("Step", page).AddComponent<CareerStepItem>(), "_claimButton", typeof(Button), "_stepName", text, "_moneyTitle", text, "_moneyAmount", text,
            "_cardAmount", text, "_cardTitle", text, "_questProgress", text, "_questRewardTitle", text, "_questStatus", text, "_questName", text, "_moneyIcon", typeof(Image),
            "_cardIcon", typeof(Image), "_cardRarity", typeof(Image), "_cardFrameRarity", typeof(Image), "_slider", typeof(Image), "_cardReward", typeof(GameObject),
            "_onNewStep", typeof(GameObject), "_claimed", typeof(CanvasGroup), "_hasRevenueMark", typeof(Image));
        Set(step, "_questItems", Enumerable.Range(1, 3).Select(row => StepQuest(step.transform)).ToList());
        Set(step, "_particles", new[] { Child("Sparks", step.transform).AddComponent<ParticleSystem>(), Child("Glow", step.transform).AddComponent<ParticleSystem>() });
        Set(step, "emissionsRates", new[] { 10, 20 });
        Set(step, "_currentColor", Color.yellow);
        Set(step, "_defaultColor", Color.white);
        Set(step, "_claimedColor", Color.gray);
        Set(step, "_noColor", Color.red);
        return step;
    }

    // A step's quest row: its name, progress bar and status, the reward's title, name, amount and picture in its rarity's frame, the
    // claim button, the claimed mark and the reward mark.
    static CareerStepQuestItem StepQuest(Transform step)
    {
        var text = typeof(TextMeshProUGUI);
        var row = Parts(Child("Quest", step).AddComponent<CareerStepQuestItem>(), "_claimButton", typeof(Button), "_questName", text, "_questProgress", text,
            "_questRewardTitle", text, "_questStatus", text, "_questReward", text, "_cardAmount", text, "_cardReward", typeof(GameObject), "_moneyReward", typeof(GameObject),
            "_claimed", typeof(CanvasGroup), "_slider", typeof(Image), "_cardIcon", typeof(Image), "_cardRarity", typeof(Image), "_cardFrameRarity", typeof(Image),
            "_hasRevenueMark", typeof(Image));
        Set(row, "_completed", Color.green);
        Set(row, "_defaultColor", Color.white);
        Set(row, "_claimedColor", Color.gray);
        Set(row, "_inProgress", Color.yellow);
        Set(row, "_transparent", Color.clear);
        return row;
    }

    // The achievements page, on its tab's canvas group: the rows' parent, the title and the scrollbar, and the row copied for each achievement.
    public static void AchievementsPage(TabElement tab)
    {
        var page = Parts(Page(tab).AddComponent<AchievementsPage>(), "groupParent", typeof(RectTransform), "_title", typeof(TextMeshProUGUI), "_scrollbar", typeof(Scrollbar));
        Set(page, "achievementPrefab", Achievement());
    }

    // An achievement's row: the completed and in-progress blocks, the claim button, the points, level, description and progress with its
    // bar, the icon on its back in the grade's colours, the reward's title, amount and picture in its rarity's frame.
    static AchievementPageItem Achievement()
    {
        var text = typeof(TextMeshProUGUI);
        var row = Parts(Engine.CreatePrefab("Achievement").AddComponent<AchievementPageItem>(), "_completedContainer", typeof(GameObject), "_inProgressContainer", typeof(GameObject),
            "_getRevenueButton", typeof(Button), "_completedLabel", text, "_overallPointsValue", text, "_levelText", text, "_revenueButtonText", text, "_description", text,
            "_progress", text, "_slider", typeof(Image), "_mainIcon", typeof(Image), "_mainIconBackground", typeof(Image), "_rewardTitle", text, "_rewardAmount", text,
            "_rewardIcon", typeof(Image), "_rewardRarity", typeof(Image), "_rewardFrameRarity", typeof(Image));
        Set(row, "_bronze", new Color(0.8f, 0.5f, 0.2f));
        Set(row, "_bronzeBack", new Color(0.4f, 0.25f, 0.1f));
        Set(row, "_silver", new Color(0.75f, 0.75f, 0.75f));
        Set(row, "_silverBack", new Color(0.4f, 0.4f, 0.4f));
        Set(row, "_gold", new Color(1f, 0.84f, 0f));
        Set(row, "_goldBack", new Color(0.5f, 0.42f, 0f));
        Set(row, "_rewardTextColorRegular", Color.white);
        Set(row, "_rewardTextolorCompleted", Color.green);
        Set(row, "_transparent", Color.clear);
        return row;
    }

    static GameObject Page(TabElement tab) => tab.GetComponentInChildren<CanvasGroup>(true).gameObject;
}
