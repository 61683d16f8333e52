using System.Collections;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;

namespace LordaraLib.TaskQueueLib
{
    // Leaves the game server and completes once the client is no longer connected.
    public class TaskDisconnectPhoton : Task
    {
        [Inject] private UpdateProvider _updateProvider;

        public override void Run()
        {
            ContainerHolder.Container.BuildUp(this);
            PhotonNetwork.Disconnect();
            _updateProvider.StartCoroutine(Wait());
        }

        private IEnumerator Wait()
        {
            yield return new WaitWhile(() => PhotonNetwork.connected);
            OnComplete(this);
        }
    }
}
