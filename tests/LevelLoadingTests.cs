/*
 * Boots the scene and drives LevelInitializer, MenuInitializer and the main menu's PlayButton. The
 * tests check which battle scene is chosen, how the menu is hidden while a level loads over it,
 * and how a return to the menu tears the battle down. The loading screen's text names the scene or
 * garage being loaded, so tests read it to see what was requested. Scenes load over several
 * frames, so each check follows the Engine.Step calls that let the load advance.
 */
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The battle levels' and the menu's loading, and the main menu's play button, on the boot scene's services.
public class LevelLoadingTests : SceneTest
{
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static Gui Gui => Resolve<Gui>();
    static string Active => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Main stays loaded under the battle. The garage root is found by its tag, and its active flag
    /// shows whether the menu scenery is visible.
    /// </summary>
    static bool GarageShown => SceneManager.GetSceneByName("Main").GetRootGameObjects().First(root => root.CompareTag("Garage")).activeSelf;
    static string LoadingText => Gui.Get<LoadingScreen>().GetComponentInChildren<TMP_Text>().text;

    static void Boot()
    {
        BootScene.Load();
        // One zero-length step lets the loaded scene start before the test runs.
        Engine.Step(0f);
    }

    [Fact]
    public void LoadLevelChoosesTheSurvivalNoobOrRotatingScene()
    {
        Boot();
        GameModePicker.GameMode = GameMode.Survival;
        Resolve<LevelInitializer>().LoadLevel();
        Assert.Equal((BattleScene.Name, false), (LoadingText, FixUIDisappear.instance.enabled));
        // The rotating scene changes every three minutes. Nine minutes after midnight gives 9 / 3
        // = 3, taken modulo the scene count.
        Assert.Equal(SceneNames.Scenes[(int)(new System.DateTime(1985, 6, 25, 0, 9, 0) - new System.DateTime(1985, 6, 25)).TotalMinutes / 3 % SceneNames.Scenes.Length],
            LevelInitializer.GetCurrentSceneName(new System.DateTime(1985, 6, 25, 0, 9, 0)));
        Assert.True(Resolve<ExperienceModule>().IsNoob);
        // A fresh player is still a noob, so a team battle loads the first noob scene instead of
        // the rotation.
        GameModePicker.GameMode = GameMode.TeamDeathmatch;
        Resolve<LevelInitializer>().LoadLevel();
        Assert.Equal(SceneNames.NoobScenes[0], LoadingText);
    }

    [Fact]
    public void LoadLevelHidesTheMenuLoadsTheLevelOverItAndWaitsForThePlayerAndReloadLoadsItAgain()
    {
        Boot();
        Resolve<LevelInitializer>().LoadLevel(BattleScene.Name);
        // Right after the call, the menu screen is hidden and loading has begun while Main is
        // still active. The next step makes the battle scene active and hides the garage.
        Assert.Equal((false, true, "Main"), (Gui.Get<MainMenuScreen>().gameObject.activeSelf, Gui.IsLoading, Active));
        Engine.Step(0f);
        Assert.Equal((BattleScene.Name, false, true), (Active, GarageShown, Gui.IsLoading));
        Engine.Step(0f);
        // Loading lasts until a player car exists in the battle. Two steps after the spawn clear
        // it.
        SpawnCar("Buggy", Team.Alpha);
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        Assert.False(Gui.IsLoading);

        var picker = Object.FindObjectOfType<GameModePicker>();
        // ReloadLevel loads the scene afresh, so the old GameModePicker is gone and a new one
        // exists.
        Resolve<LevelInitializer>().ReloadLevel(BattleScene.Name);
        Engine.Step(0f);
        Assert.Equal((true, BattleScene.Name, true), (picker == null, Active, Object.FindObjectOfType<GameModePicker>() != null));
    }

    [Fact]
    public void GotoMainMenuLeavesTheBattleOnceForTheMenuAndTheQuestTabThatWaits()
    {
        EnterBattle();
        SpawnCar("Buggy", Team.Alpha);
        Engine.Step(0.1f);
        TutorialState().LookedAtCareerGoals = true;
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_kills", 10);
        Command.DesertWarsDailyRewardModule.ClaimRewards();
        var menu = Resolve<MenuInitializer>();
        menu.GotoMainMenu();
        // The second call half a second later starts no further return. The loading screen shows
        // Garage while the battle is still active.
        Engine.Step(0.5f);
        menu.GotoMainMenu();
        Assert.Equal(("Garage", BattleScene.Name), (LoadingText, Active));
        // Four 0.2-second steps finish the return: Photon is disconnected, Main is active with the
        // garage shown, and the tutorial stands at StartBattle.
        for (var i = 0; i < 4; i++) Engine.Step(0.2f);
        Assert.Equal(("Main", false, true, false), (Active, PhotonNetwork.connected, GarageShown, Gui.IsLoading));
        Assert.Equal((true, TutorialStep.StartBattle, true), (Gui.Get<MainMenuScreen>().gameObject.activeSelf, Tutorial.CurrentStep, FixUIDisappear.instance.enabled));
        // Quest progress made in battle leaves the second quest tab fully visible, and no
        // GameModePicker remains.
        Assert.Equal((null, 1f), (Object.FindObjectOfType<GameModePicker>(), Gui.Get<QuestScreen>().tabs[1].GetComponentInChildren<CanvasGroup>().alpha));
        // In the menu a return does nothing.
        menu.GotoMainMenu();
        Assert.False(Gui.IsLoading);
    }

    [Fact]
    public void PlayStartsATeamBattleUntilTheShotgunBattleThenOpensTheLobbyAndShowsThePressedLook()
    {
        Boot();
        var play = Gui.Get<MainMenuScreen>().GetComponentInChildren<PlayButton>();
        // Pointer down lowers the content by 5 units and swaps the normal look for the pressed
        // one. Pointer up puts them back and returns the state to Normal.
        play.OnPointerDown(new PointerEventData(EventSystem.current));
        Assert.Equal((new Vector3(0, -5, 0), false, true), (play.transform.Find("content").localPosition, play.transform.Find("normal").gameObject.activeSelf,
            play.transform.Find("pressed").gameObject.activeSelf));
        play.OnPointerUp(new PointerEventData(EventSystem.current));
        Assert.Equal((Vector3.zero, ButtonState.Normal), (play.transform.Find("pressed").localPosition, play.State));

        play.GetComponent<Button>().onClick.Invoke();
        Assert.Equal((GameMode.TeamDeathmatch, true), (GameModePicker.GameMode, Gui.IsLoading));
        // The battle starts with the ShotGun on the player's car; back in the menu, Play opens the lobby.
        Resolve<MoneyModule>().AddTokens("ShotGun", 10);
        Command.WeaponsModule.UnlockWeapon("ShotGun");
        Command.CarsModule.SetActiveWeapon("ShotGun");
        Engine.Step(0f);
        SpawnCar("Buggy", Team.Alpha, weaponId: "ShotGun");
        Engine.Step(0f);
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Resolve<MenuInitializer>().GotoMainMenu();
        // Five 0.2-second steps let the return to the menu finish before Play is clicked again.
        for (var i = 0; i < 5; i++) Engine.Step(0.2f);
        play.GetComponent<Button>().onClick.Invoke();
        Assert.IsType<LobbyScreen>(Gui.TopScreen);
    }

    [Fact]
    public void InstantOpenShowsTheSlotsChestOrOffersTheBankWhenCrystalsAreShort()
    {
        Boot();
        var play = Gui.Get<MainMenuScreen>().GetComponentInChildren<PlayButton>();
        var slots = Resolve<ChestSlotsModule>();
        // Slot 1 is given a golden chest by writing straight into the module's slot list.
        slots.GetChestSlotsInfo()[1] = new ChestSlotInfo { HasChest = true, ChestTag = "chest_golden" };
        // InstantOpenChest is private, so it is reached through reflection and called with the
        // slot index.
        var open = typeof(PlayButton).GetMethod("InstantOpenChest", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        open.Invoke(play, new object[] { 1 });
        var box = Assert.IsType<GenericMessageBoxScreen>(Gui.TopDialog);
        // With too few crystals, a message box offers the bank. Its B button opens the premium
        // shop, recording NotEnoughCrystals as where it came from.
        box.transform.Find("buttonB").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("NotEnoughCrystals", PremiumShopScreen.CameFrom);

        Resolve<MoneyModule>().AddReal(10);
        // With 10 real currency added, the same call opens the chest and spawns a Chest whose type
        // matches the golden chest's rarity.
        open.Invoke(play, new object[] { 1 });
        Assert.Equal((ChestType)Resolve<DesertWarsChestModule>().GetChestByTag("chest_golden").ChestRarity, Object.FindObjectsOfType<Chest>().Last().chestType);
    }
}
