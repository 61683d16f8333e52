namespace S
{
    // Asks the server to activate a promo code.
    public class UsePromo
    {
        public string Promo;
    }
}
