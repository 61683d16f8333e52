/*
 * Plays a looping pulse in which the object grows from zero toward ScaleSize, or shrinks from
 * ScaleSize toward zero when Reverse is set, while its _TintColor alpha follows alphaCurve. Update
 * advances a normalized timer and calls Reset once it reaches 1, which restarts the cycle.
 */
using UnityEngine;

namespace AlteDex
{
    // This script animates the pulse wave
    public partial class F3DPulsewave : MonoBehaviour
    {
        public bool Reverse;
        public Vector3 ScaleSize;
        public Color defaultColor;
        public AnimationCurve alphaCurve;
        public float duration;
        public float maxAlpha;

        private new Transform transform;
        private MeshRenderer meshRenderer;
        private int tintColorRef;
        private float timer;
        private Color color;

        //Caches component
        void Awake()
        {
            transform = GetComponent<Transform>();
            meshRenderer = GetComponent<MeshRenderer>();
            tintColorRef = Shader.PropertyToID("_TintColor");
        }

        // Initialize 
        void Start()
        {            
            Reset();
        }

        // Reset effect
        void Reset()
        {
            // Reset timer
            timer = 0.0f;

            if (Reverse)
            {
                // Reset object size
                transform.localScale = ScaleSize;
            }
            else
            {
                // Reset object size
                transform.localScale = Vector3.zero;
            }

            // Reset object color
            color = defaultColor;
            // Reset object alpha
            color.a = alphaCurve.Evaluate(0.0f);
            // Assign
            meshRenderer.material.SetColor(tintColorRef, color);            
        }

        // Main loop
        void Update()
        {            
            // Update timer
            float t = Time.deltaTime / duration;
            // The timer runs from 0 to 1 over about duration seconds, so alphaCurve is sampled on
            // a 0–1 range.
            timer += t;

            // Lerping by the per-frame fraction eases toward the target instead of moving
            // linearly, so the size may not reach it before Reset. With duration 2 at 60 fps, t is
            // about 0.0083, and each frame closes under 1% of the remaining gap.
            if (Reverse)
            {
                // Update object size
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, t);
            }
            else
            {
                // Update object size
                transform.localScale = Vector3.Lerp(transform.localScale, ScaleSize, t);
            }
          
            // Update object alpha
            color.a = alphaCurve.Evaluate(timer) * maxAlpha;
            meshRenderer.material.SetColor(tintColorRef, color); 
            if (timer >= 1.0f)
            {
                // Reset effect
                Reset();            
            }
        }
    }
}
