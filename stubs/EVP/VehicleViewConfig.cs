// Stand-in for Edy's Vehicle Physics' VehicleViewConfig: where the camera views the car from.
using UnityEngine;

namespace EVP
{
    public class VehicleViewConfig : MonoBehaviour
    {
        public float viewDistance = 10f;
        public float viewHeight = 3.5f;
    }
}
