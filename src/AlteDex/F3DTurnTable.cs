/*
 * Spins the object about its own Y axis by speed degrees per second.
 */
using UnityEngine;

namespace AlteDex
{
    public partial class F3DTurnTable : MonoBehaviour
    {
        [SerializeField] private float speed;

        void Update()
        {
            transform.rotation = transform.rotation * Quaternion.Euler(0, speed * Time.deltaTime, 0);
        }
    }
}
