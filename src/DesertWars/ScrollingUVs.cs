namespace DesertWars
{
	using UnityEngine;


	public partial class ScrollingUVs : MonoBehaviour
	{
		private void LateUpdate()
		{
			// Offset keeps accumulating while the renderer is disabled, so scrolling stays in
			// time.
			this.uvOffset += this.uvAnimationRate * Time.deltaTime;

			if (this._renderer.enabled)
			{
				// Accessing materials creates per-renderer material instances.
				this._renderer.materials[this.materialIndex].SetTextureOffset(this.textureName, this.uvOffset);
			}
		}
	}
}
