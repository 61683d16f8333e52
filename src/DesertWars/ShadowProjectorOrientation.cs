/*
 * Every frame points this object straight down, its up axis turned toward the parent's forward.
 */
using UnityEngine;

namespace DesertWars
{
    public class ShadowProjectorOrientation : MonoBehaviour
    {
        void Update()
        {
            transform.rotation = Quaternion.LookRotation(Vector3.down, transform.parent.forward);
        }
    }
}
