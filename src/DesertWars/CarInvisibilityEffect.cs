using UnityEngine;

namespace DesertWars
{
    // The see-through look an invisible car keeps for its own team (the enemies' view of it is hidden instead).
    public class CarInvisibilityEffect : MonoBehaviour
    {
        [SerializeField] private GameObject _effect;

        public void SetActive(bool isActive)
        {
            _effect.SetActive(isActive);
        }

        public void Disable()
        {
            SetActive(false);
        }
    }
}
