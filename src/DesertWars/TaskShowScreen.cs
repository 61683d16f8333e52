/*
 * A queue task that shows the screen of type T with the screen type fixed at construction.
 * Injection happens inside Run, and completion is reported right after the show call.
 */
using LordaraLib.TaskQueueLib;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class TaskShowScreen<T> : Task where T : MonoBehaviour
    {
        [Inject] private Gui _gui;
        private readonly GuiScreenType _guiScreenType;

        public TaskShowScreen(GuiScreenType guiScreenType)
        {
            _guiScreenType = guiScreenType;
        }

        public override void Run()
        {
            ContainerHolder.Container.BuildUp(this);
            _gui.Show<T>(_guiScreenType);
            OnComplete(this);
        }
    }
}
