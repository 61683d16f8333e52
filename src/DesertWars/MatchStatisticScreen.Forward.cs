namespace DesertWars
{
    // The screen the HUD shows, before its file comes (P14 replaces this with MatchStatisticScreen.cs).
    public partial class MatchStatisticScreen : Photon.PunBehaviour
    {
    }
}
