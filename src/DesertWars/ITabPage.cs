namespace DesertWars
{
    // The page a TabElement shows and hides.
    public interface ITabPage
    {
        void SetActive(bool active);
        void StopAnimations();
    }
}
