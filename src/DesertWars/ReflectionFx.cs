using UnityEngine;
using UnityEngine.Rendering;

namespace DesertWars
{
    // The menu car's reflection: a command buffer on this camera draws the equipped car's body with the reflection material.
    public class ReflectionFx : MonoBehaviour
    {
        [SerializeField] private Material _reflectionMaterial;

        private readonly CommandBuffer _commandBuffer = new CommandBuffer();

        private void Awake()
        {
            GetComponent<Camera>().AddCommandBuffer(CameraEvent.BeforeForwardOpaque, _commandBuffer);
        }

        public void UpdateCmdBuffer()
        {
            _commandBuffer.Clear();
            _commandBuffer.DrawRenderer(SetupCarScreen.CurrentCar.GetCarBodyRenderer(), _reflectionMaterial);
        }
    }
}
