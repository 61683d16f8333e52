using System;
using DesertWars;
using LordaraLib.UI;
using UnityDI;

namespace LordaraLib.SharedLogic.Modules
{
    // The dialogs several screens open.
    public class DialogUtils
    {
        private readonly LocalizationData _localization;

        public DialogUtils(LocalizationData localization)
        {
            _localization = localization;
        }

        // Asks whether to buy the item for the price in game money; yes runs the purchase.
        public void ConfirmIngamePurchase(string itemName, string price, Action onConfirm)
        {
            GenericMessageBoxScreen.Show(new GenericMessageBoxDef
            {
                Caption = _localization.Get("confirm_purchase"),
                Description = _localization.Format("confirm_purchase_description", itemName, price),
                ButtonALabel = _localization.Get("common_yes"),
                ButtonAAction = onConfirm,
                ButtonBLabel = _localization.Get("common_no"),
                ButtonBAction = () => { }
            });
        }

        // Not enough credits: offers the shop's soft money tab.
        public void GoToSoftShop()
        {
            ShowNotEnoughMoney("bank_inapp_genetiv", () => ShowShop().ShowSoftScreen());
        }

        // Not enough crystals: offers the shop's crystals tab.
        public void GoToPremiumShop()
        {
            ShowNotEnoughMoney("bank_real_genetiv", () => ShowShop().ShowCrystalsScreen());
        }

        // Only one chest opens at a time.
        public void ShowChestConflict()
        {
            ShowInfo("attention", "chest_opening_conflict");
        }

        // Only one upgrade runs at a time.
        public void ShowUpgradeConflict()
        {
            ShowInfo("attention", "upgrade_conflict");
        }

        // Weapon tokens are not sold in packs: tells where they drop.
        public void WhereToGetWeaponTokensHint()
        {
            ShowInfo("NotEnoughCards", "weapon_tokens_hint");
        }

        private void ShowNotEnoughMoney(string moneyName, Action goToBank)
        {
            GenericMessageBoxScreen.Show(new GenericMessageBoxDef
            {
                Icon = "message_box_assert",
                Description = _localization.Format("NotEnoughMoney", _localization.Get(moneyName)),
                ButtonALabel = _localization.Get("common_cancel"),
                ButtonAAction = () => { },
                ButtonBLabel = _localization.Get("GoToBank"),
                ButtonBAction = goToBank,
                TapAnywhereAction = () => { }
            });
        }

        private void ShowInfo(string caption, string description)
        {
            GenericMessageBoxScreen.Show(new GenericMessageBoxDef
            {
                Icon = "message_box_info",
                Caption = _localization.Get(caption),
                Description = _localization.Get(description),
                ButtonALabel = _localization.Get("common_ok"),
                ButtonAAction = () => { }
            });
        }

        private static PremiumShopScreen ShowShop()
        {
            return ContainerHolder.Container.Resolve<Gui>().Show<PremiumShopScreen>(GuiScreenType.Dialog);
        }
    }
}
