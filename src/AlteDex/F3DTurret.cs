using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// The weapon's turret: turns the weapon model's yaw part about its up axis and its pitch part up and down toward
    /// a world point, at a limited speed or at once.
    /// </summary>
    public class F3DTurret : MonoBehaviour
    {
        public F3DTurretPreset _TurretPreset;

        [SerializeField] private F3DWeaponView _view;
        [SerializeField] private float _turnSpeed = 180f;

        public void SetNewTarget(Vector3 target)
        {
            Turn(target, _turnSpeed * Time.deltaTime);
        }

        public void SetNewTargetInstant(Vector3 target)
        {
            Turn(target, 180f);
        }

        private void Turn(Vector3 target, float maxDegrees)
        {
            var yaw = _view.Yaw;
            var toTarget = yaw.parent.InverseTransformPoint(target) - yaw.localPosition;
            toTarget.y = 0f;
            yaw.localRotation = Quaternion.RotateTowards(yaw.localRotation, Quaternion.LookRotation(toTarget), maxDegrees);

            var pitch = _view.Pitch;
            toTarget = pitch.parent.InverseTransformPoint(target) - pitch.localPosition;
            var elevation = Mathf.Atan2(toTarget.y, new Vector2(toTarget.x, toTarget.z).magnitude) * Mathf.Rad2Deg;
            pitch.localRotation = Quaternion.RotateTowards(pitch.localRotation, Quaternion.Euler(-elevation, 0f, 0f), maxDegrees);
        }
    }
}
