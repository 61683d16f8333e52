/*
 * A queue task: it fills its injected Gui when run, closes the screen of type T, then reports
 * completion at once.
 */
using LordaraLib.TaskQueueLib;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class TaskCloseScreen<T> : Task where T : MonoBehaviour
    {
        [Inject] private LordaraLib.UI.Gui _gui;

        public override void Run()
        {
            ContainerHolder.Container.BuildUp(this);
            _gui.Close<T>();
            OnComplete(this);
        }
    }
}
