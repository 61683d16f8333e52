using UnityEngine;

namespace DesertWars
{
    // A menu car's shadow: a projector casts what its camera last rendered of the car, redrawn when the car changes.
    public class ProjectorShadowController : MonoBehaviour
    {
        [SerializeField] private Camera _shadowCamera;

        public void UpdateShadow()
        {
            _shadowCamera.Render();
        }
    }
}
