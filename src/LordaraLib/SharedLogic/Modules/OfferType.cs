/*
 * Kinds of offer, from personal and seasonal ones to car, weapon and banner offers.
 */
namespace LordaraLib.SharedLogic.Modules
{
    public enum OfferType
    {
        Personal,
        Weekly,
        Christmas,
        Elite,
        Car,
        CarWeapon,
        CarUpgrade,
        GarageBanner,
        WeaponsRestricted
    }
}
