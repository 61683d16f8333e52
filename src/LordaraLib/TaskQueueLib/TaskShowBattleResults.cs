using DesertWars;
using LordaraLib.UI;
using UnityDI;

namespace LordaraLib.TaskQueueLib
{
    // The menu's step after a battle with results: the results screen opens as a dialog over the menu.
    public class TaskShowBattleResults : Task
    {
        [Inject] private Gui _gui;

        public override void Run()
        {
            // Injection happens at run time since the task is built with new.
            ContainerHolder.Container.BuildUp(this);
            _gui.Show<ResultsScreen>(GuiScreenType.Dialog);
            OnComplete(this);
        }
    }
}
