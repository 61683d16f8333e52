using UnityEngine;

namespace DesertWars
{
    // SKELETON (P17 PSO lane fills it)
    public class HonorPointsCalculator
    {
        public string GetLocalizedLeagueName() => throw new System.NotImplementedException();
        public Sprite GetLeagueIcon() => throw new System.NotImplementedException();
    }
}
