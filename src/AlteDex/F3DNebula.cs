/*
 * Scrolls a nebula object toward −z at 4000 units per second and wraps it to the far end with a
 * fresh look.
 */
using UnityEngine;

namespace AlteDex
{
    public class F3DNebula : MonoBehaviour
    {
        void Update()
        {
            transform.position = transform.position - Vector3.forward * Time.deltaTime * 4000.0f;

            // Past −9150 it jumps to +9150 and gets a random rotation and an integer uniform scale
            // from 200 to 799.
            if (transform.position.z < -9150)
            {
                Vector3 pos = transform.position;
                pos.z = 9150;
                transform.position = pos;

                transform.rotation = Random.rotation;
                transform.localScale = new Vector3(1, 1, 1) * Random.Range(200, 800);
            }
        }
    }
}
