/*
 * On each press of the key, changes the body's velocity by `velocity` units along the normalized
 * direction, ignoring mass; a zero direction adds nothing.
 */
using UnityEngine;

namespace EVP
{
	[RequireComponent(typeof(Rigidbody))]
	public partial class RigidbodyImpulse : MonoBehaviour
	{
		[SerializeField] private KeyCode key;
		[SerializeField] private Vector3 direction;
		[SerializeField] private float velocity;
		private Rigidbody m_rigidbody;

		private void OnEnable()
		{
			m_rigidbody = GetComponent<Rigidbody>();
		}

		private void Update()
		{
			if(Input.GetKeyDown(key))
			{
				m_rigidbody.AddForce(direction.normalized*velocity, ForceMode.VelocityChange);
			}
		}
	}
}
