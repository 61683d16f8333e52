namespace LordaraLib.SharedLogic.Modules
{
    // Soft money is earned in game (Ingame), premium money is bought (Real).
    public enum MoneyType
    {
        Soft,
        Premium
    }
}
