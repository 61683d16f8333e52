// The chest a ChestAnimator shows. The battle-chest rarities share their numbers with ChestDef.ChestRarity (2 to 5),
// so Roulette's (2 + type) % 4 indexes its four rarity names from 0.
public enum ChestType
{
    Ad = 0,
    Gift = 1,
    Common = 2,
    Rare = 3,
    Epic = 4,
    Legendary = 5,
    Champion = 6
}
