/*
 * Ranks candidate enemy cars for a target selector, so a list sorted with this comparer puts the
 * preferred target first. Cars are ordered first by the owner's weapon hit chance at their
 * distance, then by how much recent damage they dealt to the owner, and then by lower combined
 * hitpoints and barrier points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DesertWars
{
    public partial class TargetComparer:Comparer<CarScript>
    {
        private readonly CarScript _owner;

        public TargetComparer(CarScript owner)
        {
            _owner = owner;
        }
        public override int Compare(CarScript x, CarScript y)
        {
            var xDist = (x.transform.position - _owner.transform.position).magnitude;
            var yDist = (y.transform.position - _owner.transform.position).magnitude;
            
            float xRecentDamage = 0;
            float yRecentDamage = 0;
            
            var infos = _owner.damageable.damagerInfos;
            // A car with no entry counts as 0 recent damage. If several entries share its view id,
            // the last one wins.
            for (int i = 0; i < infos.Count; i++)
            {
                if (x.photonView.viewID == infos[i].damagerViewId)
                {
                    xRecentDamage = infos[i].recentDamage;
                }
                if (y.photonView.viewID == infos[i].damagerViewId)
                {
                    yRecentDamage = infos[i].recentDamage;
                }
            }

            var weapon = _owner.WeaponController;
            
            // Hit chance decides only when the two chances differ by more than 0.1. For example,
            // 0.8 against 0.75 falls through to the damage test.
            if (Mathf.Abs(weapon.GetHitChance(xDist) - weapon.GetHitChance(yDist))>0.1f)
            {
                return weapon.GetHitChance(xDist) > weapon.GetHitChance(yDist) ? -1 : 1;
            }
            
            if (xRecentDamage!= yRecentDamage)
            {
                return xRecentDamage > yRecentDamage ? -1 : 1;
            }  

            if (x.damageable.hitpoints + x.damageable.barierPoints != y.damageable.hitpoints + y.damageable.barierPoints)
            {
                // The weaker car sorts first.
                return x.damageable.hitpoints + x.damageable.barierPoints < y.damageable.hitpoints + y.damageable.barierPoints ? -1 : 1;
            }

            return 0;
        }
    }
}
