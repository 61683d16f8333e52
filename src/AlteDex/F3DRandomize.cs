using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// Helper component to randomize the object scale and rotation.
    /// </summary>
    public partial class F3DRandomize : MonoBehaviour
    {
        public bool RandomScale;
        public float MinScale;
        public float MaxScale;
        public bool RandomRotation;
        public float MinRotation;
        public float MaxRotaion;
        private new Transform transform;
        private Vector3 defaultScale;

        // Use this for initialization
        void Awake()
        {
            transform =  GetComponent<Transform>();
            // The scale is captured once, so each enable scales from the original instead of
            // compounding.
            defaultScale = transform.localScale;
        }
        void OnEnable()
        {
            if (RandomScale)
            {
                // Apply random scale
                transform.localScale = defaultScale * Random.Range(MinScale, MaxScale);
            }

            // The angle is multiplied onto the current rotation, so repeated enables accumulate
            // spin around local Z.
            if (RandomRotation)
            {
                // Rotate explosion randomly
                transform.rotation *= Quaternion.Euler(0, 0, Random.Range(MinRotation, MaxRotaion));
            }            
        }
    }
}
