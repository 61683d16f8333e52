/*
 * Pushes a rigidbody forward along its own axis while its speed is under maxVelocity. Impulse mode
 * adds one velocity change per key press, and Pulse mode adds acceleration every physics step
 * while the key is held.
 */
using UnityEngine;

public partial class VehicleNitro : MonoBehaviour
{
	public enum Mode { Impulse, Pulse }

	[SerializeField] private Mode mode;
	[SerializeField] private KeyCode key;
	[SerializeField] private float maxVelocity;
	[SerializeField] private float value;
	private Rigidbody m_rigidbody;

	private void OnEnable()
	{
		m_rigidbody = GetComponent<Rigidbody>();
	}

	private void Update ()
	{
		if(mode == Mode.Impulse && Input.GetKeyDown(key))
		{
			if(m_rigidbody.velocity.magnitude < maxVelocity)
			{
				m_rigidbody.AddRelativeForce(Vector3.forward * value, ForceMode.VelocityChange);
			}
		}
	}

	/// <summary>
	/// The continuous force goes in FixedUpdate so it applies once per physics step, while the
	/// one-shot press is read in Update, where key-down events are reported.
	/// </summary>
	private void FixedUpdate ()
	{
		if(mode == Mode.Pulse && Input.GetKey(key))
		{
			if(m_rigidbody.velocity.magnitude < maxVelocity)
			{
				m_rigidbody.AddRelativeForce(Vector3.forward * value, ForceMode.Acceleration);
			}
		}
	}
}
