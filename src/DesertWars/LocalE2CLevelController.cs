namespace DesertWars
{
    // What loads the battle level from the menu's screens.
    public interface LocalE2CLevelController
    {
        void LoadLevel();
    }
}
