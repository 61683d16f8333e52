using System;
using LordaraLib.UI;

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
    }
}
