/*
 * Each LateUpdate copies this object's world position and rotation onto every listed target and
 * drops targets that are destroyed or inactive; the three properties expose this object's pose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DesertWars
{
    public partial class ObjectAligner : MonoBehaviour
    {
        public List<Transform> Targets = new List<Transform>();

        public Vector3 position
        {
            get { return transform.position; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
        }

        public Vector3 forward
        {
            get { return transform.forward; }
        }

        private void LateUpdate()
        {
            // Walking backward keeps RemoveAt from shifting entries not yet visited, so none is
            // skipped.
            for (var i = Targets.Count - 1; i >= 0; i--)
            {
                var target = Targets[i];
                if (target != null && target.gameObject.activeSelf)
                {
                    target.position = transform.position;
                    target.rotation = transform.rotation;
                }
                else
                {
                    Targets.RemoveAt(i);
                }
            }
        }
    }
}
