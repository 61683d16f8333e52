/*
 * Turns the car's yaw toward TargetAngle with a damped spring torque, and removes this component
 * once the world yaw is within 30 degrees of the target.
 */
using UnityEngine;

public partial class TutorialCarOrientation : MonoBehaviour
{
    public float TargetAngle;
    [SerializeField] private float _springConstant = 1f;
    [SerializeField] private float _dampingCoeff = 1f;
    private Rigidbody _rigidbody;

    private void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        var localAngularVelocity = transform.InverseTransformDirection(_rigidbody.angularVelocity);

        // This is a signed error in -180..180: a TargetAngle of 90 and a yaw of 150 give 60, so
        // the negative torque turns the car back toward 90.
        var yAngleError = Mathf.DeltaAngle(TargetAngle, _rigidbody.transform.localEulerAngles.y);

        var ySpringTorque = -_springConstant * yAngleError - _dampingCoeff * localAngularVelocity.y;

        _rigidbody.AddRelativeTorque(0, ySpringTorque, 0);
        
        if (Mathf.Abs(Mathf.DeltaAngle(TargetAngle, this.transform.eulerAngles.y)) < 30f)
        {
            Destroy(this);   
        }
       
    }

}
