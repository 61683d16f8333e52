/*
 * Draws a scrolling arc from this transform to dest every frame. The inner points are spaced
 * evenly along the straight path and lifted along transform.up by a half sine wave scaled by
 * curveHeight, while both ends stay pinned. curvePoints sets the vertex count in Start and must be
 * at least 2 to hold both ends.
 */
using UnityEngine;

namespace AlteDex
{
	[RequireComponent(typeof(LineRenderer))]
    public partial class F3DCurvedBeam : MonoBehaviour
    {
        public Transform dest;
        public int curvePoints;
        public float curveHeight;
        public float UVTime;
        public float beamScale;

        LineRenderer lineRenderer;
        float initialBeamOffset = 0;

        void Start()
        {
            lineRenderer = GetComponent<LineRenderer>();
            
            //Set a random offset to avoid emitter animations pattering
            initialBeamOffset = Random.Range(0.0f, 5.0f);
            lineRenderer.SetVertexCount(curvePoints);
        }

		// Update is called once per frame
		void Update()
        {
            //Update texture scroll
            lineRenderer.material.SetTextureOffset("_MainTex", new Vector2((Time.time * UVTime) + initialBeamOffset, 0));

            //Calculate final beam length
            float curLength = Vector3.Distance(transform.position, dest.position);

            lineRenderer.SetPosition(0, transform.position);

			// With curvePoints 5, arcConst is π/4, so point 2 gets sin(π/2) = 1 (the full
			// curveHeight) and points 1 and 3 get about 0.71 of it.
			float arcConst = (Mathf.PI) / (curvePoints - 1);
			for (int i = 1; i < curvePoints-1; i++)
			{
				float lengthCoeff = curLength / (curvePoints-1);
				Vector3 lerpVar = Vector3.Normalize(dest.position - transform.position) * lengthCoeff * i;
				float heightOffsetFactor = Mathf.Sin(arcConst * i);
				float heightOffset = heightOffsetFactor * curveHeight;
				Vector3 heightOffsetVec = transform.up * heightOffset;
				lerpVar += heightOffsetVec ;
				lineRenderer.SetPosition(i, transform.position + lerpVar);
			}


			lineRenderer.SetPosition(curvePoints - 1, dest.position);
            
            //Set correct Texture Scaling
            float realLength = curLength * (beamScale / 10.0f);
            // Tiling follows the current distance, scaled by beamScale per 10 units of length.
            lineRenderer.material.SetTextureScale("_MainTex", new Vector2(realLength, 1));
        }
    }
}
