using UnityEngine;

namespace DesertWars
{
    // SKELETON
    public class TutorialMissionHud : MonoBehaviour
    {
        public void ShowStep(int step, Transform target = null, bool flag = false) => throw new System.NotImplementedException("SKELETON");
        public void HideAll() => throw new System.NotImplementedException("SKELETON");
    }
}
