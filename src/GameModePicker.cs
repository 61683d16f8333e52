/*
 * Keeps one scene object per game mode and activates only the one matching the static GameMode,
 * with the tutorial handled separately. Start activates the mode set at load. Update notices later
 * changes to GameMode, deactivates everything and activates the new match.
 */
using System.Linq;
using DesertWars;
using UnityEngine;

public partial class GameModePicker : MonoBehaviour
{
	public static GameModePicker instance;
	public static GameMode GameMode { get; set; }
	private static readonly GameMode[] _dumbModes;

	[SerializeField] private GameModeBase[] gameModes;
	// The tutorial's own object, which is no GameModeBase.
	[SerializeField] private MonoBehaviour tutorialGameMode;

	private GameMode currentGameMode;

	public static bool IsGameModeSwitched
	{
		get
		{
			// This reads as: a picker instance exists and its active mode equals GameMode, or
			// GameMode is one of the two modes from the static constructor. Those two modes count
			// as switched with no picker at all.
			return instance != null && instance.currentGameMode == GameMode || _dumbModes.Contains(GameMode);
		}
	}

	void Start()
	{
		currentGameMode = GameMode;
		if (GameMode == GameMode.TutorialMission)
		{
			tutorialGameMode.gameObject.SetActive(true);
		}
		else
		{
			var newGameMode = GameModeObject;
			if (newGameMode != null)
			{
				instance = this;
				newGameMode.gameObject.SetActive(true);
			}
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

	public static GameModeBase GameModeController
	{
		get
		{
			if (instance == null)
			{
				return null;
			}
			return instance.GameModeObject;
		}
	}

	public GameModeBase GameModeObject
	{
		get
		{
			for (int i = 0; i < gameModes.Length; i++)
			{
				// The first entry whose Mode matches wins, and if none matches an error is logged
				// and null is returned.
				if (gameModes[i].Mode == GameMode)
				{
					return gameModes[i];
				}
			}
			Debug.LogError("Missing " + GameMode + " object in scene");
			return null;
		}
	}

	void Update()
	{
		if (currentGameMode != GameMode)
		{
			foreach (var gameModeBase in gameModes)
			{
				gameModeBase.gameObject.SetActive(false);
			}

			tutorialGameMode.gameObject.SetActive(false);

			currentGameMode = GameMode;
			instance = this;

			if (GameMode == GameMode.TutorialMission)
			{
				tutorialGameMode.gameObject.SetActive(true);
			}
			else
			{
				var newGameMode = GameModeObject;
				if (newGameMode != null)
				{
					newGameMode.gameObject.SetActive(true);
					Debug.LogError("GameMode set to " + newGameMode.Mode);
				}
			}
		}
	}

	static GameModePicker()
	{
		// TeamDeathmatch stays the mode until something assigns another.
		GameMode = GameMode.TeamDeathmatch;
		_dumbModes = new[] { GameMode.TutorialMission, GameMode.DebugScene };
	}
}
