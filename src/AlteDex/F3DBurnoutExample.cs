/*
 * Drives a shader property named _BurnOut on every child MeshRenderer's material each frame, so
 * the turret parts fade in and out on a sine cycle.
 */
using UnityEngine;

namespace AlteDex
{
    public partial class F3DBurnoutExample : MonoBehaviour
    {
        private int BurnoutID;
        private MeshRenderer[] turretParts;

        void Start()
        {
            BurnoutID = Shader.PropertyToID("_BurnOut");
            turretParts = GetComponentsInChildren<MeshRenderer>();
        }
        
        void Update()
        {
            for (int i = 0; i < turretParts.Length; i++)
                turretParts[i].material.SetFloat(BurnoutID, Mathf.Lerp(0, 2, Mathf.Sin(Time.time) / 2.0f));
        }
    }
}
