/*
 * Smooths the movement of a remote physics body. The owner sends its position, velocity, rotation,
 * angular velocity, a NetworkTimer timestamp and a steer angle. Each receiver keeps the last 20
 * snapshots, newest first. On a view it does not own, FixedUpdate renders the body 0.22 s behind
 * network time. It interpolates between the two snapshots around that moment, or extrapolates from
 * the newest one for up to 0.5 s when no newer snapshot exists. In both cases it eases the
 * transform and the rigidbody toward the target instead of snapping. Timing depends on the
 * NetworkTimer found in Awake on the object tagged PhotonScripts.
 */
using UnityEngine;

public partial class NetworkRigidbody : Photon.MonoBehaviour
{
    // A received snapshot of the remote body.
    private struct State
    {
        /// <summary>
        /// The sender's NetworkTimer time. An unused slot keeps 0, which FixedUpdate reads as
        /// "nothing received yet".
        /// </summary>
        public double timestamp;
        public Vector3 pos;
        public Vector3 velocity;
        public Quaternion rot;
        public Vector3 angularVelocity;
        public float steerAngle;
    }

    private NetworkTimer _networkTime;
    /// <summary>
    /// The render delay in seconds behind network time, so that two snapshots usually surround the
    /// rendered moment.
    /// </summary>
    private double m_InterpolationBackTime;
    private float m_ExtrapolationLimit;
    /// <summary>
    /// The fraction of the remaining gap to the target that is closed each FixedUpdate.
    /// </summary>
    private float interpolationConstant;
    private State[] m_BufferedState;
    /// <summary>
    /// The number of filled buffer slots, capped at the buffer length, which limits the
    /// interpolation search.
    /// </summary>
    private int m_TimestampCount;

    private PhotonView _photonView => photonView;
    private Rigidbody rigidbody => GetComponent<Rigidbody>();

    private void Awake()
    {
        var networkScripts = GameObject.FindGameObjectWithTag("PhotonScripts");
        if (networkScripts != null)
            _networkTime = networkScripts.GetComponent<NetworkTimer>();
    }

    public NetworkRigidbody()
    {
        m_InterpolationBackTime = 0.22;
        m_ExtrapolationLimit = 0.5f;
        interpolationConstant = 0.1f;
        m_BufferedState = new State[20];
    }

    private double NetworkTime => _networkTime.time;
    /// <summary>
    /// A constant 0, so both the steer angle that is sent and the one that is stored are 0.
    /// </summary>
    private float CarSteeringAngle => 0;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            var pos = transform.position;
            var rot = transform.rotation;
            var velocity = rigidbody.velocity;
            var angularVelocity = rigidbody.angularVelocity;
            var myTimeStamp = NetworkTime;
            stream.SendNext(pos);
            stream.SendNext(velocity);
            stream.SendNext(rot);
            stream.SendNext(angularVelocity);
            // The receive branch reads the values back in this exact order, so the two lists must
            // change together.
            stream.SendNext(myTimeStamp);
            stream.SendNext(CarSteeringAngle);
        }
        else
        {
            Vector3 receivedPosition = (Vector3)stream.ReceiveNext();
            Vector3 receivedVelocity = (Vector3)stream.ReceiveNext();
            Quaternion receivedRotation = (Quaternion)stream.ReceiveNext();
            Vector3 receivedAngularVelocity = (Vector3)stream.ReceiveNext();
            var timestamp = (double)stream.ReceiveNext();
            // The steer angle is read to keep the stream in order, but the snapshot stores
            // CarSteeringAngle.
            var steerAngle = (float)stream.ReceiveNext();

            // Shifts every snapshot one slot older, dropping the one in the last slot, so slot 0
            // can take the new snapshot.
            for (int i = m_BufferedState.Length - 1; i >= 1; i--)
            {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }

            var state = new State
            {
                timestamp = timestamp,
                pos = receivedPosition,
                velocity = receivedVelocity,
                rot = receivedRotation,
                angularVelocity = receivedAngularVelocity,
                steerAngle = CarSteeringAngle
            };

            m_BufferedState[0] = state;

            m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);

            // Checks that timestamps decrease from newest to oldest, and only logs when they do
            // not.
            for (var i = 0; i < m_TimestampCount - 1; i++)
            {
                if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
                    Debug.Log("State inconsistent");
            }
        }
    }

    private void FixedUpdate()
    {
        if (_photonView.isMine)
            return;
        if (m_BufferedState[0].timestamp == 0)
            return;

        var interpolationTime = NetworkTime - m_InterpolationBackTime;

        // The newest snapshot is later than the render time, so the search looks for an older
        // snapshot to interpolate from.
        if (m_BufferedState[0].timestamp > interpolationTime)
        {
            for (var i = 1; i < m_TimestampCount; i++)
            {
                // Walks from newer to older and takes the first snapshot at or before the render
                // time, or the oldest one as a fallback. Lerp clamps the amount, so the fallback
                // holds at that oldest snapshot. With a single snapshot the loop never runs and
                // nothing moves this step.
                if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount - 1)
                {
                    var rhs = m_BufferedState[i - 1];
                    var state = m_BufferedState[i];
                    var length = rhs.timestamp - state.timestamp;
                    var amount = 0f;
                    // Near-equal timestamps would divide by almost zero, so the amount stays 0,
                    // which selects the older snapshot. Example: timestamps 10.0 and 10.1 with a
                    // render time of 10.05 give an amount of 0.5.
                    if (length > 0.0001)
                        amount = (float)((interpolationTime - state.timestamp) / length);

                    var targetPosition = Vector3.Lerp(state.pos, rhs.pos, amount);
                    transform.position = Vector3.Lerp(transform.position, targetPosition, interpolationConstant);
                    var targetRotation = Quaternion.Slerp(state.rot, rhs.rot, amount);
                    // Rotation closes 85% of its gap each step, far faster than the 10% used for
                    // position and velocities.
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, .85f);
                    var targetVelocity = Vector3.Lerp(state.velocity, rhs.velocity, amount);
                    rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, targetVelocity, interpolationConstant);
                    var targetAngularVelocity = Vector3.Lerp(state.angularVelocity, rhs.angularVelocity, amount);
                    rigidbody.angularVelocity = Vector3.Lerp(rigidbody.angularVelocity, targetAngularVelocity, interpolationConstant);
                    return;
                }
            }
        }
        else
        {
            // Extrapolation time is clamped to m_ExtrapolationLimit, so a car whose packets stop
            // does not drift on without bound.
            var extrapolationLength = Mathf.Min((float)(NetworkTime - m_BufferedState[0].timestamp), m_ExtrapolationLimit);

            // Linear prediction: a velocity of (10,0,0) at 0.2 s past the newest snapshot puts the
            // target 2 m ahead, and the 0.5 s clamp limits it to 5 m.
            var targetPosition = m_BufferedState[0].pos + m_BufferedState[0].velocity * extrapolationLength;

            var angularSpeed = m_BufferedState[0].angularVelocity.magnitude;
            // A zero angular velocity divides by zero and gives a NaN axis, which AngleAxis turns into no rotation.
            var axis = m_BufferedState[0].angularVelocity / angularSpeed;
            // Radians per second times seconds gives radians, which are converted to the degrees
            // that AngleAxis expects.
            var angleInDegrees = angularSpeed * extrapolationLength * Mathf.Rad2Deg;

            var targetRotation = m_BufferedState[0].rot * Quaternion.AngleAxis(angleInDegrees, axis);

            transform.position = Vector3.Lerp(transform.position, targetPosition, interpolationConstant);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, interpolationConstant);

            rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, m_BufferedState[0].velocity, interpolationConstant);
            rigidbody.angularVelocity = Vector3.Lerp(rigidbody.angularVelocity, m_BufferedState[0].angularVelocity, interpolationConstant);
        }
    }
}
