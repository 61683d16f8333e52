/*
 * Checks what the quest screen's career page shows and does as quest and step state changes
 * through the shared-logic commands. Each test calls Boot, which loads the boot scene and takes
 * Gui and QuestScreen from the container, before touching any helper. State changes go through
 * Command calls, mostly via Finish, and the page is read back by finding named children of the
 * step row and its quest rows. Step and Rows are queried again on each access, so they always
 * reflect the page's current hierarchy.
 */
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The quest screen's career goals page: the current step and its quest rows, on the boot scene.
public class CareerTests : SceneTest
{
    /// <summary>
    /// Set only by Boot; every helper that reads the screen fails with a null reference if a test
    /// skips Boot.
    /// </summary>
    Gui _gui;
    QuestScreen _screen;

    /// <summary>
    /// Steps one frame after loading so the scene's objects start up before the container is asked
    /// for Gui.
    /// </summary>
    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = ContainerHolder.Container.Resolve<Gui>();
        _screen = _gui.Get<QuestScreen>();
    }

    CareerStepItem Step => _screen.GetComponentInChildren<CareerStepItem>();
    /// <summary>
    /// The true argument includes inactive rows, so unused row slots are returned too; Rows[2] in
    /// the quest-row test is such a slot, hidden and with no QuestDef.
    /// </summary>
    CareerStepQuestItem[] Rows => Step.GetComponentsInChildren<CareerStepQuestItem>(true);
    /// <summary>
    /// Finds a direct child by name, so a renamed or moved prefab part throws here rather than
    /// failing an assertion.
    /// </summary>
    static GameObject Part(Component root, string part) => root.transform.Find(part).gameObject;
    static string Text(Component root, string part) => Part(root, part).GetComponent<TMP_Text>().text;
    static bool Shown(Component root, string part) => Part(root, part).activeSelf;
    static void Click(Component root, string part) => Part(root, part).GetComponent<Button>().onClick.Invoke();
    static string Sprite(Component root, string part) => Part(root, part).GetComponent<Image>().sprite.name;
    (bool, float)[] Particles => Step.GetComponentsInChildren<ParticleSystem>().Select(ps => (ps.isPlaying, ps.emission.rateOverTime.constant)).ToArray();
    /// <summary>
    /// Sets Survival first so a true result proves that the click itself switched the mode to
    /// TeamDeathmatch and started loading; both must hold.
    /// </summary>
    bool Loading(Component root) { GameModePicker.GameMode = GameMode.Survival; Click(root, "claimButton"); return _gui.IsLoading && GameModePicker.GameMode == GameMode.TeamDeathmatch; }

    /// <summary>
    /// Each quest is raised by 20, more than the targets seen here (for example 0/1), and only then
    /// claimed, because the claim comes after completion.
    /// </summary>
    static void Finish(params string[] quests)
    {
        foreach (var id in quests)
        {
            Command.DesertWarsQuestsModule.DebugIncrementQuestById(id, 20);
            Command.DesertWarsQuestsModule.ClaimQuestReward(id);
        }
    }

    [Fact]
    public void PageShowsTheCurrentStepUntilTheLastIsClaimed()
    {
        Boot();
        var page = _screen.GetComponentInChildren<CareerPage>();
        Assert.Equal(("step_1", false), (Step.CareerStepDef.Id, Shown(page, "noSteps")));
        Finish("c_tutorial", "c_try_battle");
        // Claiming the first step's reward moves the page on to the step shown as Fighter.
        Command.DesertWarsQuestsModule.ClaimStepReward("step_1");
        Assert.Equal("Fighter", Text(Step, "stepName"));
        // Past the last step only the sign shows; the step keeps its last look.
        Finish("c_upgrade", "c_kills");
        Command.DesertWarsQuestsModule.ClaimStepReward("step_2");
        Assert.Equal((true, "Claim"), (Shown(page, "noSteps"), Text(Step, "questStatus")));
    }

    [Fact]
    public void TabRedrawsTheStepWhenShownAndStopsItsParticlesWhenHidden()
    {
        Boot();
        Finish("c_tutorial", "c_try_battle");
        // Hiding the career tab stops both particle systems and drops their emission to zero.
        _screen.ShowDailyRewards();
        Assert.Equal(new[] { (false, 0f), (false, 0f) }, Particles);
        _screen.ShowCareerGoals();
        // Showing the tab again redraws the step; with both quests finished, the systems play at
        // rates of 10 and 20.
        Assert.Equal(new[] { (true, 10f), (true, 20f) }, Particles);
    }

    [Fact]
    public void StepRowShowsItsRewardsAndSendsToBattleUntilItsQuestsAreDone()
    {
        Boot();
        var step = Step;
        // A fresh player sits on the Rookie step: 500 soft money, 5 Jeep cards, no quests done and
        // an empty status.
        Assert.Equal(("Rookie", "+500", "money_soft", "x5", "Jeep", "0/2", ""), (Text(step, "stepName"), Text(step, "moneyAmount"), Sprite(step, "moneyIcon"),
            Text(step, "cardAmount"), Text(step, "cardTitle"), Text(step, "questProgress"), Text(step, "questStatus")));
        Assert.Equal((true, false, false), (Shown(step, "cardReward"), Shown(step, "claimButton"), Shown(step, "hasRevenueMark")));
        Assert.True(Loading(step));
        // With this tutorial flag set, the same click opens the lobby instead of loading a battle.
        TutorialState().WentToBattleWithShotgun = true;
        Click(step, "claimButton");
        Assert.True(_gui.Get<LobbyScreen>().gameObject.activeSelf);
    }

    [Fact]
    public void StepRowClaimsItsRewardThenMarksTheNewStep()
    {
        Boot();
        Finish("c_tutorial", "c_try_battle");
        var step = Step;
        Assert.Equal(("2/2", "Claim", true, true, (true, 20f)), (Text(step, "questProgress"), Text(step, "questStatus"), Shown(step, "claimButton"), Shown(step, "hasRevenueMark"), Particles[1]));
        Click(step, "claimButton");
        // Ingame money goes from 1000 to 1600: 100 from the tutorial quest's reward plus the
        // step's 500. The second particle system stops once the step is claimed.
        Assert.Equal((1600, (false, 0f)), (ContainerHolder.Container.Resolve<MoneyModule>().Ingame, Particles[1]));
        Click(_gui.Get<QuestRewardPopupScreen>(), "closeButton");
        // The row moves on to the next step and marks it new only after the reward popup is
        // closed.
        Assert.Equal(("Fighter", true), (Text(step, "stepName"), Shown(step, "onNewStep")));
    }

    [Fact]
    public void QuestRowShowsItsProgressRewardAndClaimedMark()
    {
        Boot();
        var (tutorial, battle) = (Rows[0], Rows[1]);
        Assert.Equal(("Finish the tutorial", "0/1", "Go", true, Color.yellow, "+100", "money_soft"), (Text(tutorial, "questName"), Text(tutorial, "questProgress"),
            Text(tutorial, "questStatus"), Shown(tutorial, "claimButton"), Part(tutorial, "questProgress").GetComponent<TMP_Text>().color, Text(tutorial, "cardAmount"), Sprite(tutorial, "cardIcon")));
        // step_1 has two quests, so the third row slot stays hidden and unbound.
        Assert.Equal((false, null), (Rows[2].gameObject.activeSelf, Rows[2].QuestDef));
        Finish("c_tutorial");
        Assert.Equal(("Recieved", 1f, true, false), (Text(tutorial, "questStatus"), Part(tutorial, "claimed").GetComponent<CanvasGroup>().alpha, Shown(tutorial, "claimed"), Shown(tutorial, "cardReward")));

        // The next step's upgrade quest reads done or not; a second reward, the Jeep's cards, replaces the first.
        Finish("c_try_battle");
        // After this claim the same row components show step_2's quests, so tutorial now holds the
        // upgrade quest row.
        Command.DesertWarsQuestsModule.ClaimStepReward("step_1");
        tutorial.DebugIncrease();
        tutorial.DebugIncrease();
        // Two increases still read 1/1. The row now offers 10 Buggy cards, and that replaces the
        // soft money reward.
        Assert.Equal(("1/1", "Claim", true, "Buggy_name", "x10"), (Text(tutorial, "questProgress"), Text(tutorial, "questStatus"), Shown(tutorial, "hasRevenueMark"),
            Text(tutorial, "questReward"), Text(tutorial, "cardAmount")));
        // The battle row's reward is 5 Jeep cards, shown with a 100 by 100 card icon.
        Assert.Equal(("Jeep_name", "x5", new Vector2(100, 100)), (Text(battle, "questReward"), Text(battle, "cardAmount"), ((RectTransform)Part(battle, "cardIcon").transform).sizeDelta));
    }

    [Fact]
    public void QuestRowClaimsItsRewardOrGoesToWhereTheQuestIsDone()
    {
        Boot();
        var (tutorial, battle) = (Rows[0], Rows[1]);
        // One increase completes the tutorial quest (target 1), so the claim button claims it
        // instead of going to battle.
        tutorial.DebugIncrease();
        Click(tutorial, "claimButton");
        Click(_gui.Get<QuestRewardPopupScreen>(), "closeButton");
        // 1000 starting money plus the quest's 100 gives 1100, and the step's progress reads one
        // of its two quests.
        Assert.Equal((1100, "Recieved", "1/2"), (ContainerHolder.Container.Resolve<MoneyModule>().Ingame, Text(tutorial, "questStatus"), Text(Step, "questProgress")));
        Assert.Contains("CareerQuestClaimed: c_tutorial", GameStatistics.Events);
        Assert.True(Loading(battle));
        TutorialState().WentToBattleWithShotgun = true;
        Click(battle, "claimButton");
        Assert.True(_gui.Get<LobbyScreen>().gameObject.activeSelf);
    }
}
