/*
 * Synchronizes a car's rigidbody over Photon. The owner sends position, rotation, velocities and a
 * one-shot teleport flag. A receiver turns off the vehicle controller and gravity while updates
 * arrive. It applies the received velocities directly and snaps to the pose on a teleport.
 * Otherwise it projects the received pose forward by the network lag and moves toward it in
 * FixedUpdate. When updates stop for two send intervals, control returns to the vehicle controller
 * and gravity. An error above 6 m is instead closed by the Spring coroutine.
 */
using System.Collections;
using DesertWars;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public partial class RigidbodyView : Photon.MonoBehaviour
{
    private Rigidbody _rigidbody;
    private CarScript _owner;
    /// <summary>
    /// Set by Teleport on the owner and sent once with the next write, then cleared.
    /// </summary>
    private bool teleport;
    /// <summary>
    /// Used only on a receiver: the next received update is applied as a snap, then the flag is
    /// cleared.
    /// </summary>
    private bool _forceTeleport;
    private bool springing;
    private Vector3 networkPosition;
    private Quaternion networkRotation;
    private float lastSync;
    private float lag;

    private void Awake()
    {
        UnityDI.ContainerHolder.Container.BuildUp(this);
        _rigidbody = GetComponent<Rigidbody>();
        _owner = GetComponent<CarScript>();
    }

    public void Teleport()
    {
        teleport = true;
    }

    public void ForceTeleport()
    {
        _forceTeleport = true;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(_rigidbody.position);
            stream.SendNext(_rigidbody.rotation);
            stream.SendNext(_rigidbody.velocity);
            stream.SendNext(_rigidbody.angularVelocity);
            stream.SendNext(teleport);
            teleport = false;
            // On the owner the vehicle controller and gravity are switched back on if they are
            // off.
            if (!_owner._vehicleController.enabled)
            {
                _owner._vehicleController.enabled = true;
                _rigidbody.useGravity = true;
            }
        }
        else
        {
            networkPosition = (Vector3)stream.ReceiveNext();
            networkRotation = (Quaternion)stream.ReceiveNext();
            _rigidbody.velocity = (Vector3)stream.ReceiveNext();
            _rigidbody.angularVelocity = (Vector3)stream.ReceiveNext();
            var isTeleported = (bool)stream.ReceiveNext();
            if (_owner._vehicleController.enabled)
            {
                _owner._vehicleController.enabled = false;
                _rigidbody.useGravity = false;
            }
            lastSync = Time.time;
            if (isTeleported || _forceTeleport)
            {
                _rigidbody.position = networkPosition;
                _rigidbody.rotation = networkRotation;
                _forceTeleport = false;
                return;
            }
            // The lag is the age of the update in seconds. Example: 20 m/s with a lag of 0.1 s
            // moves the target 2 m ahead.
            lag = Mathf.Abs((float)(PhotonNetwork.time - info.timestamp));
            var networkRelativeVelocity = _rigidbody.velocity * lag;

            // An error of more than 6 m starts a coroutine, unless one already runs, that drags the
            // car back with its hit box disabled.
            if (!springing && (_rigidbody.position - networkPosition).magnitude > 6f)
                StartCoroutine(Spring());

            // The 6 m check above uses the received position before this forward projection.
            networkPosition += networkRelativeVelocity;

            // A rotation error above 15 degrees snaps at once instead of being smoothed.
            if (Quaternion.Angle(_rigidbody.rotation, networkRotation) > 15)
                _rigidbody.rotation = networkRotation;
            // Angular velocity is in radians per second; the Euler angles take degrees.
            networkRotation.eulerAngles = networkRotation.eulerAngles + _rigidbody.angularVelocity * lag * Mathf.Rad2Deg;
        }
    }

    private IEnumerator Spring()
    {
        springing = true;
        _owner.damageable.hitBox.enabled = false;

        // Step speed equals the current speed, but at least the 1 m/s of the regular sync, so a car
        // standing still still closes the gap.
        while ((_rigidbody.position - networkPosition).magnitude > 0.5f)
        {
            _rigidbody.position = Vector3.MoveTowards(_rigidbody.position, networkPosition, Time.deltaTime * Mathf.Max(_rigidbody.velocity.magnitude, 1f));
            _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation, networkRotation, Time.deltaTime);
            yield return null;
        }
        // The collider is turned back on only once the car is within 0.5 m of the network
        // position.
        _owner.TurnOnColliderSafely();

        springing = false;
    }

    public void FixedUpdate()
    {
        if (!SceneManagerExtensions.IsInMainMenu && !photonView.isMine && !springing)
        {
            var syncTime = Time.time - lastSync;
            // Two send intervals; at a send rate of 10 per second an update older than 0.2 s hands
            // control back to local physics.
            var timeThreshold = (2f / PhotonNetwork.sendRateOnSerialize);
            if (lastSync != 0 && syncTime < timeThreshold)
            {
                // Moves at most fixedDeltaTime metres and ten times that in degrees per step, that
                // is 1 m/s and 10 degrees per second.
                _rigidbody.position = Vector3.MoveTowards(_rigidbody.position, networkPosition, Time.fixedDeltaTime);
                _rigidbody.rotation = Quaternion.RotateTowards(_rigidbody.rotation, networkRotation, Time.fixedDeltaTime * 10);
            }
            else
            {
                _owner._vehicleController.enabled = true;
                _rigidbody.useGravity = true;
            }
        }
    }
}
