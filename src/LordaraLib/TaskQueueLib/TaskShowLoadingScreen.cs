using DesertWars;
using LordaraLib.UI;
using UnityDI;

namespace LordaraLib.TaskQueueLib
{
    // Shows the loading screen over the others, naming what loads, and completes at once.
    public class TaskShowLoadingScreen : Task
    {
        [Inject] private Gui _gui;
        private readonly string _levelName;

        public TaskShowLoadingScreen(string levelName)
        {
            _levelName = levelName;
        }

        public override void Run()
        {
            ContainerHolder.Container.BuildUp(this);
            _gui.Show<LoadingScreen>(GuiScreenType.Overlay).SetLevel(_levelName);
            OnComplete(this);
        }
    }
}
