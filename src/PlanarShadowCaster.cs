/*
 * Registers this object's renderer with the active PlanarShadowRenderer while enabled, in edit
 * mode too. Reset fills the renderer from the same object.
 */
using UnityEngine;

[ExecuteInEditMode]
public partial class PlanarShadowCaster : MonoBehaviour
{
	public Renderer _renderer;

	void OnEnable()
	{
		if(_renderer == null)
			this.Reset();

		if(PlanarShadowRenderer.Instance != null)
			PlanarShadowRenderer.Instance.AddRenderer(_renderer);
	}

	void OnDisable()
	{		
		if(PlanarShadowRenderer.Instance != null)
			PlanarShadowRenderer.Instance.RemoveRenderer(_renderer);
	}
	
	void Reset()
	{
		_renderer = this.GetComponent<Renderer>();
	}
}
