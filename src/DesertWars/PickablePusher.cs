/*
 * Pushes rigidbodies on the chosen layers horizontally away from this object's position for as
 * long as they stay inside its trigger.
 */
using UnityEngine;
using LordaraLib.Utils;

namespace DesertWars
{
	public partial class PickablePusher : MonoBehaviour
	{
		[SerializeField] private LayerMask _affectLayers;
		[SerializeField] private int _force;

		void OnTriggerStay(Collider other)
		{
			if( LayerUtils.IsIntersect(_affectLayers, other.gameObject.layer ) )
			{
				var otherRigidbody = other.GetComponentInParent<Rigidbody>();
				if(otherRigidbody != null)
				{
					Vector3 dir = (otherRigidbody.position - this.transform.position).normalized;
					// The direction is normalized before y is dropped, so a vertical offset
					// weakens the push: (0.6, 0.8, 0) becomes (0.6, 0, 0).
					dir = new Vector3(dir.x,0,dir.z);

					otherRigidbody.AddForce(this._force * dir * Time.deltaTime, ForceMode.Force );
				}
			}
		}

	}
}
