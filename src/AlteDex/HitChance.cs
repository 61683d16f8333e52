using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// A weapon model's chance to hit, by distance to the target.
    /// </summary>
    public class HitChance : MonoBehaviour
    {
        [SerializeField] private AnimationCurve _byDistance = new AnimationCurve(new Keyframe(0f, 1f));

        public float GetHitChance(float distance)
        {
            return _byDistance.Evaluate(distance);
        }
    }
}
