/*
 * Keeps a short history of safe poses for a car and moves the car back to the newest one on reset.
 * A coroutine samples every second and adds the distance moved to static totals. It stores the
 * current pose only when every wheel is grounded, the bottom checker is not triggered and the car
 * has moved far enough from the last stored pose, keeping at most five. After ResetCar, sampling
 * still runs but storing and distance counting pause for _dontStoreAfterResetDelay.
 */
using System.Collections;
using System.Collections.Generic;
using EVP;
using UnityEngine;
using Tuple = LordaraLib.Utils.Tuple<UnityEngine.Vector3, UnityEngine.Quaternion>;

namespace DesertWars
{
    public partial class CarRestoreScript : MonoBehaviour
    {
        // Distance driven, summed over the other cars and over the main player's car.
        public static float TotalDistance;
        public static float TotalDistancePlayer;

        [SerializeField] private Rigidbody _rigidbody;
        [SerializeField] private float _minDistanceToStorePosition;
        [SerializeField] private float _dontStoreAfterResetDelay;

        private VehicleController _vehicleController;
        private CollisionChecker _collisionChecker;
        private CarScript _owner;
        private bool _isOwnerPlayer;
        /// <summary>
        /// Item1 is the position and Item2 is the rotation; the newest pose is last.
        /// </summary>
        private readonly List<Tuple> _positionsHistory = new List<Tuple>();
        private float _resetTimestamp;
        private Vector3 _lastSamplePosition;

        private void Start()
        {
            _vehicleController = GetComponent<VehicleController>();
            _collisionChecker = GetComponentInChildren<CollisionChecker>();
            _lastSamplePosition = transform.position;
            StartCoroutine(StorePositionsRoutine());
            _owner = GetComponent<CarScript>();
            // Read once in Start; a later change of main player is not reflected.
            _isOwnerPlayer = _owner.IsMainPlayer;
        }
        
        /// <summary>
        /// Samples once a second; the distance since the last sample is added to the total, kept
        /// for players and for other cars separately, even when the sample is not stored.
        /// </summary>
        private IEnumerator StorePositionsRoutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(1);
                var travelled = Vector3.Distance(transform.position, _lastSamplePosition);
                // The sample position is refreshed even during the post-reset delay, so the jump
                // caused by a reset is never added to the totals.
                _lastSamplePosition = transform.position;
                if (StoreHistoryProhibited) continue;
                
                var shouldStorePosition = false;
                
                // Distance is added only after a pose has been stored, so movement before the
                // first stored pose is dropped.
                if (_positionsHistory.Count > 0)
                {
                    var distance = Vector3.Distance(transform.position,
                        _positionsHistory[_positionsHistory.Count - 1].Item1);
                    if (!_isOwnerPlayer)
                        TotalDistance += travelled;
                    else
                        TotalDistancePlayer += travelled;
                    
                    // Compared against the last stored pose, not the last sample, so slow driving
                    // still builds up to a new entry.
                    shouldStorePosition = distance > _minDistanceToStorePosition;
                }

                // The first pose is stored as soon as the car stands correctly, with no distance
                // requirement.
                if (shouldStorePosition || _positionsHistory.Count == 0)
                {
                    if (PositionCorrect())
                    {
                        StorePosition(transform.position, transform.rotation);
                    }
                }

            }
        }

        public void StorePosition(Vector3 position, Quaternion rotation)
        {
            _positionsHistory.Add(new Tuple(position, rotation));
            // Caps the history at five, dropping the oldest pose.
            if (_positionsHistory.Count > 5)
            {
                _positionsHistory.RemoveAt(0);
            }
        }

        private bool PositionCorrect()
        {
            bool correct = true;
            for (int i = 0; i < _vehicleController.wheelData.Length; i++)
            {
                var wheelData = _vehicleController.wheelData[i];
                // Every wheel must be grounded; an empty wheel array leaves this true.
                correct = correct && wheelData.grounded;
            }

            return correct && !_collisionChecker.Bottom.IsTriggered;
        }

        private void OnDrawGizmos()
        {
            foreach (var tuple in _positionsHistory)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(tuple.Item1, .5f);
            }
        }

        private Tuple PrevTransform
        {
            get
            {
                // With no stored pose, the car is nudged by a random unit offset and keeps only
                // its yaw, which rights a flipped car in place.
                if (_positionsHistory.Count == 0)
                {
                    var localEulerAngles = transform.localEulerAngles;
                    return new Tuple(_rigidbody.position + UnityEngine.Random.onUnitSphere,
                        Quaternion.Euler(0, localEulerAngles.y, 0));
                }
                
                return _positionsHistory[_positionsHistory.Count-1];
            }
        }

        private float TimeSinceReset => Time.time - _resetTimestamp;

        private bool StoreHistoryProhibited => TimeSinceReset < _dontStoreAfterResetDelay;
        
        public void ResetCar()
        {
            // Starts the window during which StoreHistoryProhibited blocks storing and distance
            // counting.
            _resetTimestamp = Time.time;
            var tuple = PrevTransform;
            // Lifted 1.6 units so the car drops onto the stored spot; velocities are zeroed so no
            // earlier motion carries over.
            _rigidbody.gameObject.transform.position = tuple.Item1 + Vector3.up * 1.6f;
            _rigidbody.gameObject.transform.rotation = Quaternion.Euler(tuple.Item2.eulerAngles);
            _rigidbody.velocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
        }
    }
}
