namespace LordaraLib.UI
{
    // What Gui tells a screen that implements IScreen while it shows it.
    public enum ScreenEvent
    {
        Shown,
        ShowCompleted
    }
}
