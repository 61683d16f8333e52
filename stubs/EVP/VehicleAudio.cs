// Stand-in for Edy's Vehicle Physics' VehicleAudio with the studio's DoAudio switch; it keeps the values set on it and
// plays nothing.
using UnityEngine;

namespace EVP
{
    public class VehicleAudio : MonoBehaviour
    {
        public bool DoAudio = true;
    }
}
