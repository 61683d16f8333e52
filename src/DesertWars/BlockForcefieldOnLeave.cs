/*
 * When a car's solid collider leaves this trigger, the car is flagged as having left the force
 * field, and every collider under it collides with the force field collider again.
 */
using UnityEngine;

namespace DesertWars
{
    public partial class BlockForcefieldOnLeave : MonoBehaviour
    {
        [SerializeField] private Collider forceFieldCollider;

        public void OnTriggerExit(Collider collider)
        {
            // Trigger colliders are skipped, so only a car's solid colliders count as leaving.
            if (collider.isTrigger)
            {
                return;
            }

            var root = collider.transform.root;
            var carScript = root.GetComponent<CarScript>();

            if (carScript != null)
            {
                carScript.LeavedFromForceField = true;

                Collider[] colliders = carScript.GetComponentsInChildren<Collider>();
                foreach (Collider coll in colliders)
                {
                    Physics.IgnoreCollision(coll, forceFieldCollider, false);
                }
            }
        }

    }

}
