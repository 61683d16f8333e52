namespace DesertWars
{
    // The garage's cars, read by BodyChanger before the garage screen comes (P15 moves them into SetupCarScreen.cs).
    public partial class SetupCarScreen
    {
        public static BodyChanger GarageCar, CurrentCar;
    }
}
