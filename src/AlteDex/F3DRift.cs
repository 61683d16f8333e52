using UnityEngine;

namespace AlteDex
{
    public partial class F3DRift : MonoBehaviour
    {
        public float RotationSpeed;
        public float MorphSpeed;
        public float MorphFactor;
        private Vector3 dScale;

        // Use this for initialization
        void Start()
        {
            // Z swings by up to MorphFactor around this captured scale, while X and Y stay fixed.
            dScale = transform.localScale;
        }

        // Update is called once per frame
        void Update()
        {
            // Rotate the object around its local Z axis at 'RotationSpeed' degrees per second
            transform.rotation = transform.rotation * Quaternion.Euler(0, 0, RotationSpeed * Time.deltaTime);

            // ... also apply a time-varying scale along its local Z axis:
            transform.localScale = new Vector3(dScale.x, dScale.y, dScale.z + Mathf.Sin(Time.time * MorphSpeed) * MorphFactor);
        }
    }
}
