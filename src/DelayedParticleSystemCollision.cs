/*
 * Turns particle collision off whenever this object is enabled, turns it back on after the
 * serialized delay in seconds, and turns it off again on disable.
 */
using System.Collections;
using UnityEngine;

public partial class DelayedParticleSystemCollision : MonoBehaviour
{
	[SerializeField] private ParticleSystem _particleSystem;
	[SerializeField] private float _delay;

	private void OnEnable()
	{
		if(_particleSystem == null)
		{
			_particleSystem = GetComponent<ParticleSystem>();
		}
		// Module structs proxy the system, so setting enabled on this copy changes the particle
		// system itself.
		var coll = _particleSystem.collision;
		coll.enabled = false;
		StartCoroutine(EnableCollision());
	}

	private IEnumerator EnableCollision()
	{
		yield return new WaitForSeconds(_delay);
		var coll = _particleSystem.collision;
		coll.enabled = true;
	}

	private void OnDisable()
	{
		var coll = _particleSystem.collision;
		coll.enabled = false;
	}
}
