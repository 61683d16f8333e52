using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// Adjust all particle system parameters by scale factor
    /// </summary>
    [ExecuteInEditMode]
    public partial class F3DParticleScale : MonoBehaviour
    {
        public float ParticleScale = 1.0f;
        private float prevScale;

        void Start()
        {
            // Save the original scale
            prevScale = ParticleScale;
        }

        // Scales the attached particle systems
        void ScaleShurikenSystems(float scaleFactor)
        {
        }

        // Scales the attached trail renderers
        void ScaleTrailRenderers(float scaleFactor)
        {
            // Only active trails on this object and its children are included.
            TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();
            foreach (TrailRenderer currentTrail in trails)
            {
                // The current widths are multiplied, so repeated calls compound. Two calls with
                // factor 2 give four times the starting width.
                currentTrail.startWidth *= scaleFactor;
                currentTrail.endWidth *= scaleFactor;
            }
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
