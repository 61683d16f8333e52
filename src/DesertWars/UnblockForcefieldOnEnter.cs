/*
 * When a car's non-trigger collider enters, clears the car's LeavedFromForceField flag and makes
 * all its colliders ignore the force field collider.
 */
using UnityEngine;

namespace DesertWars
{
	public partial class UnblockForcefieldOnEnter : MonoBehaviour 
	{		
		[SerializeField] private Collider forceFieldCollider;

		public void OnTriggerEnter(Collider collider)
		{
			if (collider.isTrigger)
			{
				return;
			}

			// Uses the root, so a hit on any child collider still finds the car's CarScript.
			var root = collider.transform.root;
			var car = root.GetComponent<CarScript>();

			if (car != null)
			{
				car.LeavedFromForceField = false;
				var colliders = car.GetComponentsInChildren<Collider>();

				foreach (var c in colliders)
				{
					Physics.IgnoreCollision(c, forceFieldCollider, true);
				}
			}
		}
	}
}
