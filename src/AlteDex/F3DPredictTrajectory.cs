using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// Use it to predict target position.
    /// </summary>
    public class F3DPredictTrajectory : MonoBehaviour
    {
        // Returns predicted target position
        public static Vector3 Predict(Vector3 sPos, Vector3 tPos, Vector3 tLastPos, float pSpeed)
        {
            // Calculate target velocity
            Vector3 tVel = (tPos - tLastPos) / Time.deltaTime;
            // Calculate time to hit
            float t = GetProjFlightTime(tPos - sPos, tVel, pSpeed);
            // If to hit is possible, get future point
            if (t > 0)
            {
                // Target velocity comes from one frame of displacement, so tLastPos must be the
                // previous frame's position.
                return (tPos + t * tVel);
            }
            // Reached when no positive hit time exists, including the -1 case.
            return tPos;
        }

        // The lower root of the quadratic equation is the time to hit target.
        // Used to solve for flight time if a projectile is traveling fast enough to impact a moving target.
        private static float GetProjFlightTime(Vector3 dist, Vector3 tVel, float pSpeed)
        {
            // These are the coefficients of |dist + tVel * t|^2 = (pSpeed * t)^2.
            float a = Vector3.Dot(tVel, tVel) - pSpeed * pSpeed;
            float b = 2.0f * Vector3.Dot(tVel, dist);
            float c = Vector3.Dot(dist, dist);

            float d = b * b - 4 * a * c;
            if (d > 0)
            {
                // This equals (-b - sqrt(d)) / (2a) but avoids dividing by a, which is zero when
                // both speeds match.
                return 2 * c / (Mathf.Sqrt(d) - b);
            }
            return -1;
        }
    }
}
