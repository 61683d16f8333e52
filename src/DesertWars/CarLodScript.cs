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

        private void Update()
        {
            var distance = Vector3.Distance(Camera.main.transform.position, transform.position);
            _renderer.quality = distance > FarDistance ? SkinQuality.Bone1 : SkinQuality.Bone4;
        }
    }
}
