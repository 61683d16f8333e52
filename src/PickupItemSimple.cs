/*
 * Implements a simpler pickup. A collider with a locally owned PhotonView calls Pickup, which
 * sends one RPC to all clients through the server. Each client then hides the item and reactivates
 * it SecondsBeforeRespawn after the server timestamp.
 */
using UnityEngine;

public partial class PickupItemSimple : Photon.MonoBehaviour
{
    public float SecondsBeforeRespawn;
    public bool PickupOnCollide;
    public bool SentPickup;

    public PickupItemSimple()
    {
        SecondsBeforeRespawn = 2f;
    }

    public void OnTriggerEnter(Collider other)
    {
        var pv = other.GetComponent<PhotonView>();
        if (PickupOnCollide && pv != null && pv.isMine) 
        {
            Pickup();
        }
    }

    
    public void Pickup()
    {
        if (SentPickup)
        {
            return;
        }

        SentPickup = true;
        this.photonView.RPC("PunPickupSimple", PhotonTargets.AllViaServer);
    }

    [PunRPC]
    public void PunPickupSimple(PhotonMessageInfo msgInfo)
    {
        // Cleared on every client that receives the RPC, not only the sender.
        SentPickup = false;

        if (!gameObject.GetActive())
        {
            Debug.Log("Ignored PU RPC, cause item is inactive. " + gameObject);
            return;
        }


        // the pickup gets disabled. after SecondsBeforeRespawn, it will be set active again
        double timeSinceDeactivated = PhotonNetwork.time - msgInfo.timestamp;
        // Worked example: with 2 s to respawn and an RPC that arrives 0.3 s after it was sent, the
        // item returns after 1.7 s. A delay of 2 s or more leaves it active.
        float timeUntilRespawn = SecondsBeforeRespawn - (float)timeSinceDeactivated;

        if (timeUntilRespawn > 0)
        {
            gameObject.SetActive(false);
            this.Invoke("RespawnAfter", timeUntilRespawn);
        }
    }

    public void RespawnAfter()
    {
        if (gameObject != null)
        {
            gameObject.SetActive(true);
        }
    }
}
