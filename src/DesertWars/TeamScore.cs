/*
 * SetPoints replaces the label's text with the number produced by StringCache.ToStringFast.
 */
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityEngine;

namespace DesertWars
{
    // One side's score on the HUD.
    public class TeamScore : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _points;

        public void SetPoints(int points)
        {
            _points.SetText(StringCache.ToStringFast(points));
        }
    }
}
