namespace LordaraLib.SharedLogic.Modules
{
    // The premium shop's purchases.
    public class PremiumShopModule
    {
        // A purchase in the premium shop went through.
        public ModuleEvent OnPurchase { get; } = new ModuleEvent();
    }
}
