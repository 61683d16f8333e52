/*
 * Trigger volume that, when a car owned by this client enters it while the local player is alive,
 * resets that car through its CarRestoreScript.
 */
using DesertWars;
using UnityEngine;

public class FalloffScript : MonoBehaviour {
	private void OnTriggerEnter (Collider other) {
		CarScript carScript = other.GetComponentInParent<CarScript>();

        if (carScript == null || !carScript.PhotonView.isMine) {
            return;
        }
        if (!CarScript.Player.damageable.isAlive) {
			return;
		}
		CarRestoreScript restorer = other.GetComponentInParent<CarRestoreScript>();

		if (restorer != null) {
			restorer.ResetCar();
		}

    }
}
