namespace LordaraLib.UI
{
    // A screen that wants to hear from Gui when it is shown.
    public interface IScreen
    {
        void OnScreenEvent(ScreenEvent evt);
    }
}
