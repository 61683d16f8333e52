using LordaraLib.SharedLogic.Modules;
using MessagePack;
using UnityDI;
using UnityEngine;

public class Player : Photon.PunBehaviour
{
    void Start()
    {
        // Each client spawns its own networked car from the "Car" resource, with what CarScript reads: the active car's state, the
        // player's team, spawn point 0, not a bot, and the nickname. The car goes to its team's spawn point.
        var carState = MessagePackSerializer.Serialize(ContainerHolder.Container.Resolve<CarsModule>().ActiveCarClone);
        PhotonNetwork.Instantiate("Car", Vector3.zero, Quaternion.identity, 0, new object[] { carState, PhotonNetwork.player.GetTeam(), 0, false, PhotonNetwork.player.NickName });
    }
}
