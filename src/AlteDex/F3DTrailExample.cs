/*
 * Moves the object along a circle around its starting position every frame.
 */
using UnityEngine;

namespace AlteDex
{
    public partial class F3DTrailExample : MonoBehaviour
    {
        public float TimeMult;
        public float Mult;
        private Vector3 defaultPos;

        void Start()
        {
            defaultPos = transform.position;
        }
        
        void Update()
        {
            // Radius is Mult in the XZ plane, and one lap takes 2π/TimeMult seconds; for example,
            // TimeMult 1 gives about 6.28 s.
            transform.position = defaultPos + new Vector3(Mathf.Sin(Time.time * TimeMult) * Mult, 0, Mathf.Cos(Time.time * TimeMult) * Mult);
        }
    }
}
