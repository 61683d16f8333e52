/*
 * The outcomes a promo code use can report.
 */
namespace S
{
    public enum PromoCodeResponseCode
    {
        PromocodeAccepted,
        PromocodeNotFound,
        PromocodeAlreadyActivated,
        PromocodeTypeLimitReached
    }
}
