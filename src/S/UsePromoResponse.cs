using MessagePack;

namespace S
{
    // The server's answer to a promo code: whether it is accepted and, if so, the reward function it runs with its
    // parameter.
    [MessagePackObject]
    public class UsePromoResponse
    {
        [Key(0)] public PromoCodeResponseCode PromoResponseCode;
        [Key(1)] public string PromoCode;
        [Key(2)] public string Function;
        [Key(3)] public string Parameter;
    }
}
