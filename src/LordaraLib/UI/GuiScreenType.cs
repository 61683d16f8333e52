namespace LordaraLib.UI
{
    // How a screen is shown: dialogs open on the popup canvas above the screens; the rest are screens on the main canvas.
    public enum GuiScreenType
    {
        Default,
        Independent,
        Main,
        Child,
        Background,
        Blocking,
        Hud,
        GameStats,
        SetupCarScreen,
        UpgradeScreen,
        Overlay,
        Dialog,
        DialogCenter,
        Popup,
        Modal,
        Quest,
        QuestRewardPopupScreen,
        Upgrade,
        ChangeName,
        DeleteDataConfirmation,
        TokenPacksScreen,
        TooltipPopup
    }
}
