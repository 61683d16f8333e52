using UnityEngine;

public class Player : Photon.PunBehaviour
{
    void Start()
    {
        // Each client spawns its own networked car from the "Car" resource at the origin.
        PhotonNetwork.Instantiate("Car", Vector3.zero, Quaternion.identity, 0);
    }
}
