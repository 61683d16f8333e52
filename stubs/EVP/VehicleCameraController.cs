// Stand-in for Edy's Vehicle Physics' VehicleCameraController: the camera follows its target from behind at the distance
// and height of the target's VehicleViewConfig, or looks at the target from where it stands.
using System;
using UnityEngine;

namespace EVP
{
    [Serializable]
    public class CameraSmoothFollow
    {
        public enum SecondaryTargetMode { SlowAndNarrow, FastAndWide }

        public Transform secondaryTarget;
        public SecondaryTargetMode secondaryTargetMode;
        public float returnDamping = 0.5f;
    }

    public class VehicleCameraController : MonoBehaviour
    {
        public enum Mode { SmoothFollow, MouseOrbit, LookAt }

        public Transform target;
        public Mode mode;
        public CameraSmoothFollow smoothFollow = new CameraSmoothFollow();

        public void ResetCamera()
        {
            if (target == null) return;
            var view = target.GetComponent<VehicleViewConfig>();
            transform.position = target.position - target.forward * view.viewDistance + Vector3.up * view.viewHeight;
            transform.LookAt(target);
        }

        private void LateUpdate()
        {
            if (target == null) return;
            if (mode != Mode.LookAt) ResetCamera();
            var lookAt = mode == Mode.SmoothFollow && smoothFollow.secondaryTarget != null ? smoothFollow.secondaryTarget : target;
            transform.LookAt(lookAt);
        }
    }
}
