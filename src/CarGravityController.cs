/*
 * Keeps the requested gravity flag apart from the rigidbody, so only the owning client actually
 * applies gravity and remote copies stay gravity-free, then re-applies the stored flag when the
 * master client changes.
 */
using Photon;
using UnityEngine;

public partial class CarGravityController : PunBehaviour
{
	[SerializeField] private Rigidbody _rigidbody;
	[SerializeField] private PhotonView _photonView;
	private bool _gravity;

	#region Awake & Start

	private void Awake()
	{
		_gravity = _rigidbody.useGravity;
	}

	#endregion
	
	public bool useGravity
	{
		get { return _gravity; }
		set
		{
			if (_photonView.isMine)
			{
				_rigidbody.useGravity = value;
			}
			else
			{
				_rigidbody.useGravity = false;
			}
			_gravity = value;
		}
	}
	
	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		base.OnMasterClientSwitched(newMasterClient);

		useGravity = _gravity;
	}
}
