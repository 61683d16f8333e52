using Pathfinding;
using Pathfinding.Util;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace DesertWars
{
    public partial class VehiclePath : MonoBehaviour
    {
        public Transform target;

        [SerializeField] private float repathRate = 0.5f;
        [SerializeField] private bool canSearch = true;
        [SerializeField] private bool canMove = true;

        private Seeker seeker;
        internal BotBrain _botBrain;
        private VehicleBotInput _vehicleBotInput;
        private bool startHasRun;
        private float lastRepath;
        private bool canSearchAgain = true;
        private Path path;
        private PathInterpolator interpolator = new PathInterpolator();
        private IMovementPlane movementPlane;
        private Vector3 targetPoint;

        // The car's target selector, which CarScript adds at run time.
        private TargetSelector TargetSelector => GetComponent<CarScript>().TargetSelector;

        /// <summary>
        /// Set false whenever a new path is accepted; nothing in this part sets it true.
        /// </summary>
        public bool TargetReached { get; protected set; }
        
        void Awake () {
            seeker = GetComponent<Seeker>();
            _botBrain = GetComponent<BotBrain>();
            _vehicleBotInput = GetComponent<VehicleBotInput>();
        }

        /// <summary>
        /// Start only marks that it has run before Init; OnEnable runs earlier on the first
        /// activation, so Init skips the repath loop there and Start launches it.
        /// </summary>
        protected virtual void Start () {
            startHasRun = true;
            Init();
        }

        /// <summary>
        /// Subscribing here pairs with the unsubscribe in OnDisable, so a re-enabled agent never
        /// holds a second handler.
        /// </summary>
        protected virtual void OnEnable () {
            seeker.pathCallback += OnPathComplete;
            Init();
        }

        /// <summary>
        /// Shared radius: below it a chased car is steered at directly, and it is the look-ahead
        /// distance along the path.
        /// </summary>
        float pickNextWaypointDist { get { return 30; } }

        void Init () {
            if (startHasRun) {
                // Negative infinity makes the first TrySearchPath pass the repathRate check at
                // once.
                lastRepath = float.NegativeInfinity;
                StartCoroutine(RepeatTrySearchPath());
            }
        }

        /// <summary>
        /// Cancels any pending request and releases the claimed path, so a late callback and pooled
        /// path data do not outlive the disabled agent; re-enabled, it searches again.
        /// </summary>
        public void OnDisable () {
            seeker.CancelCurrentPathRequest();
            canSearchAgain = true;

            if (path != null)
                path.Release(this);
            path = null;
            interpolator.SetPath(null);
            seeker.pathCallback -= OnPathComplete;
        }

        /// <summary>
        /// Waits exactly the time TrySearchPath returns, so at most one search starts per
        /// repathRate interval while a target exists.
        /// </summary>
        protected System.Collections.IEnumerator RepeatTrySearchPath () {
            while (true) {
                yield return new WaitForSeconds(TrySearchPath());
            }
        }

        /** Tries to search for a path.
	         * Will search for a new path if there was a sufficient time since the last repath and both
	         * #canSearchAgain and #canSearch are true and there is a target.
	         *
	         * \returns The time to wait until calling this function the next time. This is,
	         *  time to wait = max(0, repathRate - timeSinceLastRepath).
	         */
        public float TrySearchPath () {
            // canSearchAgain stays false from SearchPath until OnPathComplete, so only one request
            // is in flight at a time.
            if (Time.time - lastRepath >= repathRate && canSearchAgain && canSearch && target != null) {
                SearchPath();
                return repathRate;
            }

            // Example: repathRate 0.5, last repath 0.2 s ago gives a 0.3 s wait; a late call
            // clamps to 0.
            float v = repathRate - (Time.time - lastRepath);
            return v < 0 ? 0 : v;
        }

        /** Requests a path to the target.
	         */
        public virtual void SearchPath () {
            // Callers must check target first; TrySearchPath already does.
            if (target == null) throw new System.InvalidOperationException("Target is null");

            lastRepath = Time.time;

            //This is where we should search to
            Vector3 targetPosition = target.position;

            canSearchAgain = false;

            //We should search from the current position
            seeker.StartPath(GetFeetPosition(), targetPosition);
        }

        public virtual void OnTargetReached () {
            Debug.Log("On target reached!");
        }

        /** Called when a path has completed.
	         * Will read the path and set up the interpolator.
	         */
        public virtual void OnPathComplete (Path _p) {
            // The interpolator and movement plane need the single start and end of an ABPath.
            ABPath p = _p as ABPath;
            if (p == null) throw new System.Exception("This function only handles ABPaths, do not use special path types");

            // Cleared before the error check so a failed search does not block later repaths.
            canSearchAgain = true;

            //Claim the new path
            p.Claim(this);

            // Path couldn't be calculated of some reason.
            // More info in p.errorLog (debug string)
            if (p.error) {
                // The path was claimed just above, so it must be released even on error to keep
                // the pool balanced.
                p.Release(this);
                return;
            }

            //Release the previous path
            if (path != null)
                path.Release(this);

            //Replace the old path
            path = p;

            // A one-point path is doubled so the interpolator gets a segment of two points.
            if (path.vectorPath.Count == 1) {
                /* Duplicate first point */
                path.vectorPath.Add(path.vectorPath[0]);
            }

            interpolator.SetPath(path.vectorPath);

            // Graphs with their own transform give the plane used for 2D circle tests; others use
            // the identity.
            ITransformedGraph transformedGraph = AstarData.GetGraph(path.path[0]) as ITransformedGraph;
            movementPlane = transformedGraph != null ? transformedGraph.transform : GraphTransform.identityTransform;

            // Only reset to false here; this part never sets it true.
            TargetReached = false;

            // Simulate movement from the point where the path was requested
            // to where the AI is right now.
            // This reduces the time from when the path was requested to when the AI starts to move, which
            // is nice because poor latency never can make the AI seem less responsive.

            interpolator.MoveToLocallyClosestPoint((GetFeetPosition() + p.originalStartPoint) * 0.5f);
            // Moves first to the midpoint between request start and current position, then to the
            // current position, so the closest-point search steps forward locally instead of
            // jumping to a distant part of the path.
            interpolator.MoveToLocallyClosestPoint(GetFeetPosition());
        }

        public virtual Vector3 GetFeetPosition () {
            return transform.position;
        }

        void FixedUpdate () {
            if (!canMove) return;

            // Priority order: a car target within 30 units is aimed at directly, then a locked
            // selector target, then the path.
            if (_botBrain != null &&
                _botBrain.TargetCar != null &&
                _botBrain.CurrentTargetType == BotBrain.TargetType.Car) {
                var distance = Vector3.Distance(transform.position, _botBrain.TargetCar.transform.position);
                // Beyond this distance a car target is followed along the path instead.
                if (distance < pickNextWaypointDist) {
                    _vehicleBotInput.SetTargetPoint(_botBrain.TargetCar.transform.position, distance);
                    return;
                }
            }

            if (TargetSelector != null &&
                TargetSelector.TargetLocked &&
                TargetSelector.targetCar != null) {
                var point = TargetSelector.targetCar.transform.position;
                _vehicleBotInput.SetTargetPoint(point, Vector3.Distance(point, transform.position));
                return;
            }

            // False until a path has been set, so nothing is steered before the first
            // OnPathComplete.
            if (interpolator.valid) {
                Vector3 p = transform.position;

                // Update which point is closest to the agent
                // This is used to estimate how far the agent has moved since the last frame
                interpolator.MoveToLocallyClosestPoint(p, true, false);

                var comeAheadDist = pickNextWaypointDist;

                // Aims at where a 30-unit circle around the car crosses the path ahead, judged in
                // the movement plane.
                interpolator.MoveToCircleIntersection2D(p, comeAheadDist, movementPlane, _vehicleBotInput.transform.forward);

                targetPoint = interpolator.position;
                var plane = movementPlane.ToPlane(targetPoint - p);
                // Distance to the end: the planar gap to the look-ahead point plus the path length
                // left beyond it.
                var distance = plane.magnitude + interpolator.remainingDistance;
                _vehicleBotInput.SetTargetPoint(interpolator.position, distance);
            }
        }
    }
}
