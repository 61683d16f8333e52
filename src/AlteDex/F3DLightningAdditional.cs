/*
 * Draws a lightning beam as a jagged LineRenderer along local Z and can also scroll the beam's
 * texture. OscillateThis schedules OnOscillate through the F3DTime timer and keeps the returned
 * ID, so further calls are ignored while that ID is held. OnDisable cancels the timer and clears
 * the ID. Each OnOscillate rebuilds the vertex list, and FixedUpdate shifts the material's UV
 * offset on its own.
 */
using UnityEngine;

namespace AlteDex
{
    // Additional helper component for the lightning beam
    partial class F3DLightningAdditional: MonoBehaviour 
    {
        public LineRenderer LineRendererMain;
        public bool Oscillate;
        public float OscillateTime;
        public int Points;
        public float BeamLength;
        public float Amplitude;
        public bool AnimateUV;
        public float UVTime;

        private float initialBeamOffset;
        /// <summary>
        /// -1 means no timer is scheduled; any other value is an ID returned by
        /// F3DTime.time.AddTimer.
        /// </summary>
        private int OscillateTimerID = -1;

        private void Awake()
        {
            // Random offset for beams UV
            initialBeamOffset = Random.Range(0, 5.0f);
        }

        public void OscillateThis()
        {
            // Check if we need to oscillate
            if (Oscillate && Points > 0 && OscillateTimerID == -1)
            {
                // Apply the preview
                OscillateTimerID = F3DTime.time.AddTimer(OscillateTime, OnOscillate);                
            }
        }

        private void OnDisable()
        {
            if (OscillateTimerID != -1)
            {
                F3DTime.time.RemoveTimer(OscillateTimerID);
                OscillateTimerID = -1;
            }    
        }

        private void OnOscillate()
        {
            // Vertex count grows with beam length at Points per 10 units, truncated to an int, so
            // BeamLength 5 and Points 20 give 10 vertices.
            int displayPoints = (int)((BeamLength / 10.0f) * Points);
            
            if (displayPoints < 2)
            {
                LineRendererMain.SetVertexCount(2);
                LineRendererMain.SetPosition(0, Vector3.zero);
                LineRendererMain.SetPosition(1, new Vector3(0, 0, BeamLength));
                return;
            }

            // Update the spark    
            LineRendererMain.SetVertexCount(displayPoints);
            LineRendererMain.SetPosition(0, Vector3.zero);

            // Endpoints stay fixed at 0 and BeamLength. Only interior vertices get X/Y jitter of
            // up to ±Amplitude, with Z evenly spaced; for example, 10 vertices over length 5 step
            // by 5/9.
            for (int i = 1; i < displayPoints - 1; i++)
            {                
                LineRendererMain.SetPosition(i, new Vector3(GetRandomNoise(), GetRandomNoise(), (BeamLength / (displayPoints - 1)) * i));
            }

            LineRendererMain.SetPosition(displayPoints - 1, new Vector3(0, 0, BeamLength));
        }

        // Returns the random noise based on the noise amplitude
        private float GetRandomNoise()
        {
            return Random.Range(-Amplitude, Amplitude);
        }

        // Called every fixed framerate frame
        void FixedUpdate()
        {
            if (AnimateUV)
            {
                // Calculate the offset
                LineRendererMain.material.SetTextureOffset("_MainTex", new Vector2((Time.time * UVTime) + initialBeamOffset, 0));
            }
        }
    }
}
