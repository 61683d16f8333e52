using UnityEngine;

namespace DesertWars
{
    // The tutorial's hints over the battle: one panel per step, shown one at a time, and a pointer at the control the step
    // teaches.
    public class TutorialMissionHud : MonoBehaviour
    {
        [SerializeField] private GameObject[] _steps;
        [SerializeField] private RectTransform _pointer;
        // How long a passing hint stays (seconds).
        [SerializeField] private float _passingHintTime = 3f;

        // A passing hint (passing true) hides itself after _passingHintTime, leaving the road clear.
        public void ShowStep(int step, Transform target = null, bool passing = false)
        {
            HideAll();
            _steps[step].SetActive(true);
            if (target != null)
            {
                _pointer.position = target.position;
                _pointer.gameObject.SetActive(true);
            }
            if (passing)
            {
                Invoke(nameof(HideAll), _passingHintTime);
            }
        }

        public void HideAll()
        {
            CancelInvoke();
            foreach (var step in _steps)
            {
                step.SetActive(false);
            }
            _pointer.gameObject.SetActive(false);
        }
    }
}
