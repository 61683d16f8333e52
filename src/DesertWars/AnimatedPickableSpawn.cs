/*
 * Plays a spawn animation and holds the caller's spawn action until an animation event calls
 * OnAnimEventSpawn, so the object appears on that frame. OnDestroy drops any pending action.
 */
using System;
using UnityEngine;

namespace DesertWars
{
	public partial class AnimatedPickableSpawn : MonoBehaviour
	{
		[SerializeField] private Transform _slot;
		[SerializeField] private Animation _animation;
		Action _onReadyToSpawn;

		public Transform Slot
		{
			get { return _slot; }
		}

		[ContextMenu("Test anim")]
		void Test()
		{
			_animation.Stop();
			_animation.Rewind();
			_animation.Play();
		}

		public void OnAnimEventSpawn()
		{
			if (_onReadyToSpawn != null)
				_onReadyToSpawn();
		}


		public void SpawnObject( Action onReadyToSpawn )
		{
			_onReadyToSpawn = onReadyToSpawn;
			_animation.Play();
		}

		void OnDestroy()
		{
			_onReadyToSpawn = null;
		}
	}	
}
