/*
 * A queue task: it fills its injected Gui when run, hides the screen of type T, then reports
 * completion immediately.
 */
using LordaraLib.TaskQueueLib;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class TaskHideScreen<T> : Task where T : MonoBehaviour
    {
        [Inject] private LordaraLib.UI.Gui _gui;

        public override void Run()
        {
            ContainerHolder.Container.BuildUp(this);

            _gui.Hide<T>();

            OnComplete(this);
        }
    }
}
