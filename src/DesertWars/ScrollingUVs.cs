/*
 * Scrolls one material's texture offset at a constant rate per second. The offset keeps growing
 * while the renderer is disabled, so it resumes at the advanced position.
 */
namespace DesertWars
{
	using UnityEngine;


	public partial class ScrollingUVs : MonoBehaviour
	{
		[SerializeField] private Renderer _renderer;
		[SerializeField] private int materialIndex;
		[SerializeField] private Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
		[SerializeField] private string textureName = "_MainTex";

		private Vector2 uvOffset = Vector2.zero;

		private void LateUpdate()
		{
			uvOffset += uvAnimationRate * Time.deltaTime;

			if (_renderer.enabled)
			{
				_renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
			}
		}
	}
}
