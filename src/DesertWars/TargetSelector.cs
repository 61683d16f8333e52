/*
 * Picks a target for one car and builds a lock on it. The main player's selector runs
 * UpdateTargets every frame from Update, while other cars register with the dispatcher in Start
 * and run when it calls them. Each run scans the enemies in CarScript.PlayersList and keeps those
 * that pass the ray test and the view test. It re-adds the current target, sorts with
 * TargetComparer, and then either grows the lock on the top car or switches to it with zero lock.
 * DistanceToCar and the in-frame cache keep each run's results for other readers.
 */
using System.Collections.Generic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class TargetSelector : MonoBehaviour
    {
        public CarScript targetCar;
        /// <summary>
        /// Lock progress is kept between 0 and 1. TargetLocked is true only at exactly 1, which
        /// Clamp01 reaches once growth passes it.
        /// </summary>
        public float lockValue;
        // The distance the last sight check measured to each car; -1 while it is hidden.
        public Dictionary<CarScript, float> DistanceToCar = new Dictionary<CarScript, float>();

        // Bots spare a new player's car below this health share.
        private float LowPlayerHealth = 0.2f;
        // Seconds a full lock takes to fade while the target is out of frame.
        private float lockLossTime = 1f;

        [Inject] private TargetSelectionDispatcher _dispatcher;
        [Inject] private ExperienceModule _expModule;
        [Inject] private CameraStack _cameraStack;
        [Inject] private Gui _gui;

        /// <summary>
        /// One buffer is shared by all selectors, so each raycast sees at most 10 hits.
        /// </summary>
        private static RaycastHit[] raycastHits;
        private CarScript _owner;
        private TargetComparer _comp;
        private Vector2 viewAngles;
        private readonly List<CarScript> targetableCars = new List<CarScript>();
        /// <summary>
        /// Holds each car's result from the last in-frame test; it is read through
        /// CachedIsCarInFrame.
        /// </summary>
        private readonly Dictionary<CarScript, bool> EnemiesInFramesCache = new Dictionary<CarScript, bool>();
        private float _lastUpdateTime;

        public CarScript Owner
        {
            get => _owner;
            set
            {
                // Rebuilding the comparer here keeps its owner in step with Owner. Owner must be
                // set before Start, which reads it.
                _comp = new TargetComparer(value);
                _owner = value;
            }
        }
        public bool TargetLocked => lockValue == 1;

        static TargetSelector()
        {
            raycastHits = new RaycastHit[10];
        }
        private void Awake()
        {
            // Fills the [Inject] fields from the shared container before Start uses the
            // dispatcher.
            ContainerHolder.Container.BuildUp(this);
        }

        private void Start()
        {
            // Only non-main-player cars are paced by the dispatcher; the main player's selector is
            // driven by Update instead.
            if (!Owner.IsMainPlayer)
            {
                _lastUpdateTime = Time.time;
                _dispatcher.AddTargetSelector(this);
            }
        }

        private void OnDestroy()
        {
            if (_dispatcher != null)
            {
                _dispatcher.RemoveTargetSelector(this);
            }
        }
        public bool CachedIsCarInFrame(CarScript car)
        {
            return car!= null && EnemiesInFramesCache.ContainsKey(car) && EnemiesInFramesCache[car];
        }

        private bool IsTargetTooFarToShoot(CarScript car)
        {
            // Uses squared distance from this object's transform. The 5 extra units are added to
            // the squared range, so with range 100 a car counts as too far beyond about 100.025.
            var distance = (car.transform.position - transform.position).sqrMagnitude;
            var maxDist = Owner.WeaponController.MaxDistanceToShoot * Owner.WeaponController.MaxDistanceToShoot;
            var extra = 5f;
            if (distance> maxDist + extra)
            {
                return true;
            }

            return false;
        }

        public bool IsVisible(CarScript car)
        {
            if (car.damageable.hitBox == null || car.IsInvisible || Owner == null)
            {
                return false;
            }

            if (IsTargetTooFarToShoot(car))
            {
                return false;
            }
            
            var position = Owner.WeaponController.CurrentSocket.position;
            
            // The aim point is the hitbox transform's position plus its center offset.
            var direction = car.damageable.hitBox.transform.position + car.damageable.hitBox.center - position;
            // The car is marked hidden before the cast, so a blocked car reads -1. The early
            // returns above keep the previous entry.
            DistanceToCar[car] = -1; 
            // Casts 150 units on all layers and ignores triggers. The hits come back unordered, so
            // the loop picks the nearest one that is not the owner's own hitbox.
            var raycastCount = Physics.RaycastNonAlloc(position, direction, raycastHits, 150, -1, QueryTriggerInteraction.Ignore);
            float distance = float.MaxValue;
            RaycastHit hit= default;
            bool isHit=false;
            for (int i = 0; i < raycastCount; i++)
            {
                if (raycastHits[i].collider == _owner.damageable.hitBox)
                {
                    continue;
                }

                if (raycastHits[i].distance<distance)
                {
                    distance = raycastHits[i].distance;
                    hit = raycastHits[i];
                    isHit = true;
                }
            }
            // The car is visible only when that nearest hit is its own hitbox; anything in between
            // hides it.
            if (isHit && hit.collider== car.damageable.hitBox)
            {
                DistanceToCar[car] = hit.distance; 
                return true;
            }
            return false;
        }
        
        private bool IsCarInFrame(CarScript car)
        {
            if (Owner.IsBot)
            {
                var toTarget = car.transform.position - Owner.transform.position;
                
                // Bots go easier on newer players' cars. Below 4 wins, a player with less than 0.2
                // health is never targeted. Below 6 wins, the player is targeted only when the bot
                // sits within 85 degrees of the player's facing.
                if (CarScript.Player==car)
                {
                    if (_expModule.MatchesWon < 4 && CarScript.Player.damageable.Health < LowPlayerHealth)
                    {
                        return false;
                    }
    
                    var angle = Vector3.Angle(car.transform.forward, -toTarget);
                    if (_expModule.MatchesWon < 6 && angle > 85)
                    {
                        return false;
                    }
                }
                
                viewAngles = Owner.WeaponController.GetWeaponAngles();

                // Cars behind the owner are never in frame.
                if (Vector3.Dot(toTarget, Owner.transform.forward) < 0)
                {
                    return false;
                }
                
                var distance = Vector3.Distance(car.transform.position, Owner.transform.position);

                // up to 3 times view increase for enemies that are too close
                var closeMultiplier = Mathf.InverseLerp(30, 5, distance);
                // A car 17.5 units away gives a closeMultiplier of 0.5 and a 2x wider view. At 30
                // units or more the view is 1x, and at 5 units or less it is 3x.
                var bonusMultiplier = 1 + closeMultiplier * 2;
                
                // The target direction is taken in the owner's local space and split into a
                // horizontal angle in the xz plane and a vertical angle in the yz plane. Each is
                // tested against the weapon's angles, so 20 by 10 degrees become 60 by 30 at close
                // range.
                var localTargetDirection = Owner.transform.InverseTransformDirection(toTarget);
                var angleHor = Vector3.Angle(Vector3.forward, new Vector3(localTargetDirection.x, 0, localTargetDirection.z));
                var angleVer = Vector3.Angle(Vector3.forward, new Vector3(0, localTargetDirection.y, localTargetDirection.z));
                return angleHor < viewAngles.x * bonusMultiplier && angleVer < viewAngles.y * bonusMultiplier;
            }
            else
            {
                var camera = _cameraStack.TopCamera;
                var rt = TargetArea.instance.transform as RectTransform;
                var pos = car.transform.position;
                var screenPos = camera.WorldToScreenPoint(pos);
       
                // The car's centre must project inside the TargetArea rectangle. The z > 0 check
                // rejects points behind the camera, which also map to screen coordinates.
                return RectTransformUtility.RectangleContainsScreenPoint(rt, screenPos, _gui.UiCamera) && screenPos.z > 0;
             }
       
        }
        
        private void Update()
        {
            // Only the main player's selector updates here; the others wait for the dispatcher.
            if (Owner == null || !Owner.damageable.isAlive || !Owner.IsMainPlayer)
            {
                return;
            }

            UpdateTargets();
        }

        public void UpdateTargets()
        {
            // The player's car updates every frame; the others take the time since their last
            // turn at the dispatcher.
            var deltaTime = Owner != null && Owner.IsMainPlayer ? Time.deltaTime : Time.time - _lastUpdateTime;
            // The time stamp advances even while the owner is dead, so the first live turn
            // afterwards does not count the dead time as lock progress.
            _lastUpdateTime = Time.time;
            if (Owner == null || !Owner.damageable.isAlive)
            {
                return;
            }

            targetableCars.Clear();

            for (int i = 0; i < CarScript.PlayersList.Count; i++)
            {
                var car = CarScript.PlayersList[i];

                if (car.Team == Owner.Team)
                {
                    continue;
                }

                if(!car.damageable.isAlive)
                {
                    // Dead enemies have their markers hidden and are never candidates.
                    if (TargetMarker.TargetMarkers.ContainsKey(car.ViewId))
                    {
                        TargetMarker.TargetMarkers[car.ViewId].SetVisible(false);                        
                    }
                    continue;
                }

                var isVisible = IsVisible(car);

                if (Owner == CarScript.Player && TargetMarker.TargetMarkers.ContainsKey(car.ViewId))
                {
                    TargetMarker.TargetMarkers[car.ViewId].SetVisible(isVisible);                        
                }
                
                // Reset before the sight test, so hidden cars read as out of frame.
                EnemiesInFramesCache[car] = false;
                
                if (!isVisible)
                {
                    continue;
                }

                var isInFrame = IsCarInFrame(car);
                
                EnemiesInFramesCache[car] = isInFrame;
 
                if (Owner == CarScript.Player && TargetMarker.TargetMarkers.ContainsKey(car.ViewId))
                {
                    TargetMarker.TargetMarkers[car.ViewId].SetLocked(isInFrame);                        
                }
                
                // The Contains check stops a car listed twice from being added twice.
                if (isInFrame && !targetableCars.Contains(car))
                {
                    targetableCars.Add(car);
                }
            }

            var targetInFrame = true;
            
            if (targetCar != null)
            {
                // A target that left the set, or died, is put back, so its lock fades gradually
                // instead of vanishing at once.
                if (!targetableCars.Contains(targetCar))
                {
                    targetableCars.Add(targetCar);
                    // The target is out of frame and had to be re-added.
                    targetInFrame = false;
                }

                if (Owner == CarScript.Player)
                {
                    TargetMarker.TargetMarkers[targetCar.ViewId].SetVisible(true);
                    if (Owner.WeaponController.WeaponDef.CrosshairType == CrosshairType.Point)
                    {
                        TargetMarker.TargetMarkers[targetCar.ViewId].SetLockAmount(lockValue);
                    }
                }
            }
            targetableCars.Sort(_comp);

            if (targetableCars.Count > 0)
            {
                // If the top car is the current target, its lock grows or fades. A different top
                // car replaces the target with lock 0 at once. An empty set changes nothing.
                if (targetCar == targetableCars[0])
                {
                    if (targetInFrame)
                    {
                        // Bots lock twice as fast. With a LockTime of 2 s, a bot reaches full lock
                        // after 1 s of in-frame time and a player after 2 s.
                        if (Owner.IsBot)
                            lockValue = Mathf.Clamp01(lockValue + 2f * deltaTime / Owner.WeaponController.WeaponDef.LockTime);
                        else
                            lockValue = Mathf.Clamp01(lockValue + deltaTime / Owner.WeaponController.WeaponDef.LockTime);
                    }
                    else
                    {
                        // Out of frame, the lock fades at a rate of 1 per lockLossTime. At 0 the
                        // target is dropped, and the next run chooses from scratch.
                        lockValue = Mathf.Clamp01(lockValue - deltaTime / lockLossTime);
                        if (targetCar != null && lockValue == 0)
                        {
                            targetCar = null;
                        }
                    }
                }
                else
                {
                    targetCar = targetableCars[0];
                    lockValue = 0;
                }
            }
        }
    }
}
