/*
 * Once the game mode has switched, shows or hides its own GameObject so it is active only in the
 * listed modes, then sets Initialized.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

partial class GameModeDependent : MonoBehaviour
{
	[SerializeField] private DesertWars.GameMode[] EnabledInGameModes;

	public bool Initialized { get; private set; }
	private IEnumerator Start()
	{
		while (!GameModePicker.IsGameModeSwitched)
		{
			yield return null;
		}

		var show = EnabledInGameModes.Contains(GameModePicker.GameMode);
		if (gameObject.activeSelf ^ show)
		{
			gameObject.SetActive(show);
		}
		Initialized = true;
	}
}
