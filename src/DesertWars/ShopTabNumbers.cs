namespace DesertWars
{
    // The premium shop's tabs, numbered in their order on the screen: daily deals, chests, soft money, crystals, premium.
    public enum ShopTabNumbers
    {
        Tokens,
        Lootboxes,
        Soft,
        Hard,
        Premium
    }
}
