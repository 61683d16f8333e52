using UnityEngine;

namespace DesertWars
{
    // On a car's model: far from the main camera its skinned mesh is posed with one bone per vertex, near with four.
    public class CarLodScript : MonoBehaviour
    {
        private const float FarDistance = 40f;

        private SkinnedMeshRenderer _renderer;

        private void Awake()
        {
            _renderer = GetComponent<SkinnedMeshRenderer>();
        }

        // In the garage the menu's main camera is off: the pose is kept until it is back.
        private void Update()
        {
            if (Camera.main == null) return;
            var distance = Vector3.Distance(Camera.main.transform.position, transform.position);
            _renderer.quality = distance > FarDistance ? SkinQuality.Bone1 : SkinQuality.Bone4;
        }
    }
}
