/*
 * Shows a force-field bubble in an ally or enemy material, depending on whether the local player's
 * team matches _team. It rechecks the team once a second, and each frame it fades the material
 * with the camera's distance.
 */
using UnityEngine;
using System.Collections;
using TestPlugins.DesertWars.Protobuff;

namespace DesertWars
{

	public partial class SwitchForceFieldMaterial : MonoBehaviour
	{
		[SerializeField] private Material _allyMaterial;
		[SerializeField] private Material _enemyMaterial;
		[SerializeField] private Renderer _renderer;
		[SerializeField] private ForceFieldMobile _forcefieldMobile;
		[SerializeField] private Team _team;
		[SerializeField] private float bubleRadius;

		private int opacity;
		private int multiplier;

		private IEnumerator Start()
		{
			opacity = Shader.PropertyToID("_Opacity");
			multiplier = Shader.PropertyToID("_VertexColorMultiplier");


			// Working copies, so that the per-frame opacity changes do not alter the shared
			// material assets.
			_allyMaterial = Instantiate(_allyMaterial);
			_enemyMaterial = Instantiate(_enemyMaterial);

			yield return new WaitForSeconds(1);

			while (true)
			{
				var material = PhotonNetwork.player.GetTeam() != _team ? _enemyMaterial : _allyMaterial;

				_renderer.material = material;
				_forcefieldMobile.mat = material;

				yield return new WaitForSeconds(1);
			}
		}

		void Update()
		{
			// Only the team copies are written, never the shared asset the renderer starts with.
			if (_renderer.isVisible && (_renderer.sharedMaterial == _allyMaterial || _renderer.sharedMaterial == _enemyMaterial))
			{
				var distance = (Camera.main.transform.position - transform.position).magnitude / bubleRadius;

				// Distance in bubble radii minus one, which Lerp clamps to 0–1: at 1.5 radii, t is
				// 0.5, giving an opacity of 0.2625 and a multiplier of 3.25.
				distance--;

				_renderer.sharedMaterial.SetFloat(opacity, Mathf.Lerp(0.125f, 0.4f, distance));
				_renderer.sharedMaterial.SetFloat(multiplier, Mathf.Lerp(4, 2.5f, distance));
			}
		}
	}
}
