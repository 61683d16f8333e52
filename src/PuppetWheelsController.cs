/*
 * Moves each wheel's visual transform to its wheel collider's world pose every frame, but only
 * above the Low quality level. Awake injects dependencies and disables the component. Init then
 * turns the wheel colliders and this component on or off by quality, so Update runs only after
 * Init has enabled it.
 */
using EVP;
using UnityEngine;
using UnityDI;

public partial class PuppetWheelsController : MonoBehaviour
{
    [SerializeField] private VehicleController _vehicleController;
    [Inject] private QualitySettingsManager _qualitySettingsManager;

    private void Awake()
    {
        UnityDI.ContainerHolder.Container.BuildUp(this);
        enabled = false;
    }

    public void Init()
    {
        for (var i = 0; i < _vehicleController.wheels.Length; i++)
        {
            var wheel = _vehicleController.wheels[i];
            // At Low quality the wheel colliders are turned off, which matches Update staying
            // disabled, since it reads their poses.
            wheel.wheelCollider.enabled = _qualitySettingsManager.CurrentQuality > QualityLevel.Low;
        }
        enabled = _qualitySettingsManager.CurrentQuality > QualityLevel.Low;
    }

    private void Update()
    {
        for (var i = 0; i < _vehicleController.wheels.Length; i++)
        {
            var wheel = _vehicleController.wheels[i];
            wheel.wheelCollider.GetWorldPose(out Vector3 pos, out Quaternion quat);
            wheel.wheelTransform.position = pos;
            wheel.wheelTransform.rotation = quat;
        }
    }
}
