// The quest screen's pages, as its prefab holds them: the daily bonus's seven days and the combat missions' rows.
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

    static GameObject Page(TabElement tab) => tab.GetComponentInChildren<CanvasGroup>(true).gameObject;
}
