/*
 * Reports whether any non-trigger collider, and in particular another car's collider, overlaps
 * this trigger, and how long the overlap has lasted.
 */
using UnityEngine;


namespace DesertWars
{
    public partial class TriggerChecker : MonoBehaviour
    {
        public Collider parent;
        public bool IsTriggered, IsOtherCar;
        public float TrigerrTime;
        private int carLayer;

        private void Awake()
        {   
            carLayer = LayerMask.NameToLayer("Car");
        }

        private void OnTriggerStay(Collider other)
        {
            if (other.isTrigger)
                return;
            IsTriggered = true;

            if (other.gameObject.layer == carLayer && other != parent)
            {
                IsOtherCar = true;
            }
        }

        /// <summary>
        /// The flags are cleared each physics step and set again by OnTriggerStay for colliders
        /// that still overlap, so they reflect only the latest step.
        /// </summary>
        private void FixedUpdate()
        {
            IsTriggered = false;
            IsOtherCar = false;
        }

        private void Update()
        {
            if (IsTriggered)
            {
                TrigerrTime += Time.deltaTime;
            }
            else
            {
                TrigerrTime = 0;
            }
        }

    }
}
