/*
 * Switches a renderer between copies of an ally and an enemy material. Once a second it compares
 * the local player's team with _team.
 */
using UnityEngine;
using System.Collections;
using TestPlugins.DesertWars.Protobuff;

namespace DesertWars
{
	public partial class SwitchMaterial : MonoBehaviour
	{
		[SerializeField] private Material _allyMaterial;
		[SerializeField] private Material _enemyMaterial;
		[SerializeField] private Renderer _renderer;
		[SerializeField] private Team _team;

		private IEnumerator Start()
		{
			_allyMaterial = Instantiate(_allyMaterial);
			_enemyMaterial = Instantiate(_enemyMaterial);

			// The first check waits one second.
			yield return new WaitForSeconds(1);

			while (true)
			{
				_renderer.material = PhotonNetwork.player.GetTeam() != _team ? _enemyMaterial : _allyMaterial;
				yield return new WaitForSeconds(1);
			}
		}
	}
}
