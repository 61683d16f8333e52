using DesertWars;
using UnityEngine;

namespace AlteDex
{
    // A hit on something: a car takes the damage and a push along the shot; anything else takes nothing.
    public static class F3DProjectile
    {
        public static void TryToApplyDamage(int viewId, Transform source, GameObject target, float impulse, Vector3 point, float damage)
        {
            var damageable = target.GetComponentInParent<Damageable>();
            if (damageable == null)
                return;
            damageable.ApplyDamage(viewId, damage, false);
            damageable.AddForceAtPosition(source.forward * impulse, point);
        }
    }
}
