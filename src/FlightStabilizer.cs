/*
 * While the car is alive, airborne and not touching another car, pushes its pitch and roll back
 * toward level with a damped spring torque, and adds an upward acceleration that scales gravity
 * down.
 */
using UnityEngine;

public partial class FlightStabilizer : MonoBehaviour
{
    [SerializeField] private DesertWars.Damageable _damageable;
    [SerializeField] private float _springConstant;
    [SerializeField] private float _dampingCoeff;
    [SerializeField] private float _gravityMultiplier;
    [SerializeField] private bool _overrideGravityFromDef;

    private Rigidbody _rigidbody;
    private CarScript _owner;
    private DesertWars.CollisionChecker _collisionChecker;

    private void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _owner = GetComponent<CarScript>();
        _collisionChecker = _owner.CollisionChecker;
    }

    private void FixedUpdate()
    {
        if (!_damageable.isAlive)
            return;
        if (!_owner.IsCarFlying)
            return;
        if (_collisionChecker.CollidingWithCar())
            return;
        var localAngularVelocity = transform.InverseTransformDirection(_rigidbody.angularVelocity);

        // DeltaAngle maps Euler angles into -180..180, so a pitch of 350 degrees is read as -10
        // and the torque pushes the right way.
        var xAngleError = Mathf.DeltaAngle(0, _rigidbody.transform.localEulerAngles.x);
        var zAngleError = Mathf.DeltaAngle(0, _rigidbody.transform.localEulerAngles.z);

        var xSpringTorque = -_springConstant * xAngleError - _dampingCoeff * localAngularVelocity.x;
        var zSpringTorque = -_springConstant * zAngleError - _dampingCoeff * localAngularVelocity.z;

        _rigidbody.AddRelativeTorque(xSpringTorque, 0, zSpringTorque);

        // Adding -(1 - m) * gravity.y upward leaves m times gravity. With gravity.y at -9.81 and m
        // at 0.4, the extra lift is 5.886 and the net pull is 3.924.
        if (_overrideGravityFromDef)
            _rigidbody.AddForce(0, -(1- _gravityMultiplier) * Physics.gravity.y, 0, ForceMode.Acceleration);
        else
            _rigidbody.AddForce(0, -(1 - _owner._upgradeDef.Gravity) * Physics.gravity.y, 0, ForceMode.Acceleration);

    }
}
