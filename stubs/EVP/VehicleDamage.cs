// Stand-in for Edy's Vehicle Physics' VehicleDamage: the car's meshes are not deformed here (no collisions are detected),
// so a repair has nothing to restore.
using UnityEngine;

namespace EVP
{
    public class VehicleDamage : MonoBehaviour
    {
        public void Repair()
        {
        }
    }
}
