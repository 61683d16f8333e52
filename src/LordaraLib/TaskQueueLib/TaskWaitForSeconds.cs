/*
 * Run fills the injected UpdateProvider through BuildUp, then starts a coroutine on it that calls
 * OnComplete after _seconds.
 */
using System.Collections;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;

namespace LordaraLib.TaskQueueLib
{
    // Completes after the given game time.
    public class TaskWaitForSeconds : Task
    {
        [Inject] private UpdateProvider _updateProvider;
        private readonly float _seconds;

        public TaskWaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }

        public override void Run()
        {
            ContainerHolder.Container.BuildUp(this);
            _updateProvider.StartCoroutine(Wait());
        }

        private IEnumerator Wait()
        {
            // WaitForSeconds counts scaled time: at timeScale 0.5 a wait of 2 seconds takes 4 real
            // ones, and at 0 it never ends.
            yield return new WaitForSeconds(_seconds);
            OnComplete(this);
        }
    }
}
