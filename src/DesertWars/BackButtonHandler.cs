/*
 * Both paths resolve their services from the DI container at call time. In the dialog, the Yes
 * button runs ExitToMainMenuNow.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;

namespace DesertWars
{
    // Leaving a battle for the menu: at once, or after the player confirms it in a dialog.
    public static class BackButtonHandler
    {
        public static void ExitToMenuDialog()
        {
            var localization = ContainerHolder.Container.Resolve<LocalizationData>();
            GenericMessageBoxScreen.Show(new GenericMessageBoxDef
            {
                Icon = "message_box_assert",
                Caption = localization.Get("Exit"),
                Description = localization.Get("ExitToMenuConfirm"),
                ButtonALabel = localization.Get("Yes"),
                ButtonAAction = ExitToMainMenuNow,
                ButtonBLabel = localization.Get("common_no"),
                ButtonBAction = () => { }
            });
        }

        public static void ExitToMainMenuNow()
        {
            ContainerHolder.Container.Resolve<MenuInitializer>().GotoMainMenu();
        }
    }
}
