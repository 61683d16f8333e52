/*
 * Animates one rain volume under a RainManager parent. It takes a premade mesh from the manager,
 * spins around the vertical axis and falls, and jumps back up once it drops below the manager's
 * floor, so the fall loops. Except for rotation speed, the manager's settings are copied once at
 * start.
 */
using System.Collections;
using UnityEngine;


namespace OBDEZA
{
    partial class RainBox : MonoBehaviour
    {
        private RainManager manager;
        private MeshFilter mf;
        private Transform cachedTransform;
        private float cachedMinY;
        private float cachedAreaHeight;
        private float cachedFallingSpeed;

        // Use this for initialization
        IEnumerator Start()
        {
            // Waits until the end of the first frame before reading from the parent RainManager.
            // Until mf is set below, it is null and Update does nothing.
            yield return new WaitForEndOfFrame();
            manager = transform.parent.GetComponent<RainManager>();
            mf = GetComponent<MeshFilter>();
            mf.sharedMesh = manager.GetPreGennedMesh();
            cachedTransform = transform;   
            cachedMinY = manager.minYPosition;
            cachedAreaHeight = manager.areaHeight;
            cachedFallingSpeed = manager.fallingSpeed;
        }
        void OnBecameVisible()
        {
        }

        void OnBecameInvisible()
        {
        }

        void Update()
        {
            if (mf == null) return;
            // A cleared mesh is replaced from the manager's rotation, and movement waits a frame.
            if (mf.sharedMesh == null)
            {
                mf.sharedMesh = manager.GetPreGennedMesh();
                return;
            }
            // Rotation speed is read from the manager every frame, so changes to it take effect
            // live, unlike the cached values.
            cachedTransform.Rotate(0.0f, Time.deltaTime * manager.rotationSpeed, 0.0f);
            cachedTransform.position -= Vector3.up * Time.deltaTime * cachedFallingSpeed;
            // Wraps once the box's top (y + areaHeight) is below minY: with areaHeight 10 and minY
            // 0, a box at y -10.01 moves up 20 to 9.99.
            if ((cachedTransform.position.y + cachedAreaHeight) < cachedMinY)
            {
                cachedTransform.position += Vector3.up * cachedAreaHeight * 2;
            }
        }

        /// <summary>
        /// Draws the rain volume in the editor only when the parent has a RainManager: areaSize
        /// wide and deep, areaHeight tall, rising from this box's position along its up axis.
        /// </summary>
        void OnDrawGizmos()
        {
            if (transform.parent)
            {
                Gizmos.color = new Color(0.2f, 0.3f, 3, 0.35f);
                RainManager r = transform.parent.GetComponent<RainManager>();
                if (r)
                {
                    Gizmos.DrawWireCube(transform.position + transform.up * r.areaHeight * .5f, new Vector3(r.areaSize, r.areaHeight, r.areaSize));
                }
            }
        }
    }

}
