using DesertWars;
using LordaraLib.UI;

namespace LordaraLib.TaskQueueLib
{
    // The menu's step after a battle with results: the results screen opens as a dialog over the menu.
    public class TaskShowBattleResults : TaskShowScreen<ResultsScreen>
    {
        public TaskShowBattleResults() : base(GuiScreenType.Dialog)
        {
        }
    }
}
