/*
 * Run fills the [Inject] field through BuildUp first, because the coroutine is started on that
 * UpdateProvider. The coroutine checks CarScript.Player every frame and calls OnComplete once it
 * is set.
 */
using System.Collections;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;

namespace LordaraLib.TaskQueueLib
{
    // Completes once the local player's car is in the level.
    public class TaskWaitForPlayerSpawn : Task
    {
        [Inject] private UpdateProvider _updateProvider;

        public override void Run()
        {
            ContainerHolder.Container.BuildUp(this);
            _updateProvider.StartCoroutine(Wait());
        }

        private IEnumerator Wait()
        {
            yield return new WaitUntil(() => CarScript.Player != null);
            OnComplete(this);
        }
    }
}
