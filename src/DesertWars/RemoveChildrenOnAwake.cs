/*
 * Destroys every child of this object in Awake, working from the last index down to the first.
 */
using UnityEngine;

namespace DesertWars
{
    public class RemoveChildrenOnAwake : MonoBehaviour
    {
        private void Awake()
        {
            for (var i = transform.childCount - 1; i >= 0; --i)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }
    }
}
