/*
 * Runs a debug scene for testing the player's weapon against bots that stand still. It sets the
 * game mode, waits for the scene's connection component to report started, injects dependencies
 * and spawns the player's car at a fixed point. For each preset, a row of on-screen buttons
 * respawns the player and replaces every bot with a fresh set, placed either as authored or turned
 * a quarter turn. Update pins each bot in place and times from the player's first shot until no
 * bot is alive, and OnGUI shows that time. The buttons do nothing until Start has stored the
 * player car, which happens after injection.
 */
using AlteDex;
using EVP;
using System.Collections;
using LordaraLib.SharedLogic.Modules;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
	public partial class DebugGameMode : MonoBehaviour
	{
		// A row of bot spawns: its two buttons' names and where each bot stands, with its share of full health (0 keeps it full).
		[System.Serializable]
		public class BotSpawnPreset
		{
			public string verticalName;
			public string horizontalName;
			public System.Collections.Generic.List<BotSpawnPoint> spawnPoints;
		}

		[System.Serializable]
		public class BotSpawnPoint
		{
			public Transform point;
			public float health;
		}

		/// <summary>
		/// The text before the first underscore of an upgrade id is used as the car or weapon id,
		/// so "buggy_2" gives the car id "buggy".
		/// </summary>
		[SerializeField] private string PlayerCarUpgrade;
		[SerializeField] private string PlayerWeaponUpgrade;
		[SerializeField] private string BotCarUpgrade;
		[SerializeField] private string BotWeaponUpgrade;
		[SerializeField] private Transform playerStawnPoint;
		[SerializeField] private BotSpawnPreset[] botSpawnPresets;
		[Inject] private SpawnPointsRegistry _spawnPoints;
		[Inject] private NamesHolderRegistry _namesHolderRegistry;
		[Inject] private LocalizationData _localizationData;

		private GameObject carGo;
		private readonly System.Collections.Generic.List<GameObject> bots = new System.Collections.Generic.List<GameObject>();
		/// <summary>
		/// Set by the player's first shot after the latest bot spawn, and it gates the timer.
		/// </summary>
		private bool startedShooting;
		/// <summary>
		/// Counts seconds in Update while shooting has started and a bot is alive, and each
		/// SpawnBot call sets it back to zero.
		/// </summary>
		private float destructionTimer;
		private Texture2D timerBackground;

		private void Awake()
		{
			// DebugScene is one of the modes that GameModePicker counts as already switched, so
			// code that waits on the mode does not need a picker instance.
			GameModePicker.GameMode = GameMode.DebugScene;
		}

		private IEnumerator Start()
		{
			var connection = GetComponent<ConnectAndJoinDebugScene>();
			// Polls once per frame until the connection component sets started, and injection and
			// spawning happen only after that.
			while (!connection.started)
			{
				yield return null;
			}
			// This fills the [Inject] fields, which are null until this point.
			ContainerHolder.Container.BuildUp(this);
			var gui = ContainerHolder.Container.Resolve<LordaraLib.UI.Gui>();
			var hud = gui.Show<HUD>();
			hud.ClearHud(true);

			while (!_spawnPoints.Initialized) yield return null;

			var skirmishPanel = hud.gameObject.FindInChildren("SkirmishPanel");
			skirmishPanel.SetActive(false);

			var grabPointsPanel = hud.gameObject.FindInChildren("GrabPointsPanel");
			grabPointsPanel.SetActive(false);

			var statisticsButton = hud.gameObject.FindInChildren("StatisticButton");
			statisticsButton.SetActive(false);
			
			var playerCarState = new CarState
			{
				CarId = PlayerCarUpgrade.Split('_')[0],
				UpgradeId = PlayerCarUpgrade,
				MainWeaponId = PlayerWeaponUpgrade.Split('_')[0],
				MainWeaponUpgradeId = PlayerWeaponUpgrade
			};

			hud.SetStatusText(string.Empty);
			hud.SetTime(0);

			// The car is created locally with Instantiate, so its PhotonView's owner and view id
			// are filled in by hand from the local player.
			carGo = Instantiate(Resources.Load("Car")) as GameObject;

			var view = carGo.GetComponent<PhotonView>();
			view.ownerId = PhotonNetwork.player.ID;
			view.viewID = PhotonNetwork.AllocateViewID();
			var carScript = carGo.GetComponent<CarScript>();
			carScript.SpawnCar(playerCarState, Team.Alpha, isBot: false);

			var restoreCar = carGo.GetComponent<CarRestoreScript>();
			restoreCar.enabled = false;

			carGo.transform.position = playerStawnPoint.position;
			carGo.transform.rotation = playerStawnPoint.rotation;
		}

		private void Update()
		{
			if (bots.Count > 0)
			{
				var anyBotAlive = false;
				for (var i = 0; i < bots.Count; i++)
				{
					var bot = bots[i];
					// Both velocities are zeroed every frame, so bots stay where they were placed
					// even when they are hit.
					bot.GetComponent<Rigidbody>().velocity = Vector3.zero;
					bot.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
					// The OR across all bots is true if at least one bot still reports alive.
					anyBotAlive |= bot.GetComponent<Damageable>().isAlive;
				}

				if (!startedShooting)
				{
					// Only the first shot matters, and the flag then stays set until the next
					// SpawnBot clears it.
					if (carGo.GetComponentInChildren<F3DFXController>().IsShooting)
					{
						startedShooting = true;
					}
				}

				if (startedShooting)
				{
					if (anyBotAlive)
					{
						// The timer stops rising once every bot is dead, which leaves the kill
						// time on screen: a first shot at 10.0s game time and a last kill at 13.5s
						// show 3.50.
						destructionTimer += Time.deltaTime;
					}
				}
			}
		}

		private Texture2D MakeTex(int width, int height, Color col)
		{
			// There is one pixel of the same colour for each of the width*height entries, so 2x2
			// gives four, and Apply uploads them to the GPU.
			var pix = new Color[width * height];

			for (int i = 0; i < pix.Length; i++)
			{
				pix[i] = col;
			}

			var result = new Texture2D(width, height);
			result.SetPixels(pix);
			result.Apply();

			return result;
		}

		private void OnGUI()
		{
			for (var i = 0; i < botSpawnPresets.Length; i++)
			{
				GUILayout.BeginHorizontal();
				// Both buttons put the player back at its spawn point, destroy and forget every
				// current bot, and then start one SpawnBot per spawn point. They differ only in
				// how the bots are rotated.
				if (GUILayout.Button(botSpawnPresets[i].verticalName) && carGo != null)
				{
					var playerCarState = new CarState
					{
						CarId = PlayerCarUpgrade.Split('_')[0],
						UpgradeId = PlayerCarUpgrade,
						MainWeaponId = PlayerWeaponUpgrade.Split('_')[0],
						MainWeaponUpgradeId = PlayerWeaponUpgrade
					};

					var carScript = carGo.GetComponent<CarScript>();
					carScript.SpawnCar(playerCarState, Team.Alpha, isBot: false);
					carGo.transform.position = playerStawnPoint.position;
					carGo.transform.rotation = playerStawnPoint.rotation;
					// SpawnCar is called again on the existing car, and both velocities are zeroed
					// so the car does not keep moving after being moved back.
					carGo.GetComponent<Rigidbody>().velocity = Vector3.zero;
					carGo.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

					for (var j = 0; j < bots.Count; j++)
					{
						Destroy(bots[j]);
					}

					bots.Clear();

					for (var j = 0; j < botSpawnPresets[i].spawnPoints.Count; j++)
					{
						var spawnPoint = botSpawnPresets[i].spawnPoints[j];
						StartCoroutine(SpawnBot(
							position: spawnPoint.point.position,
							rotation: spawnPoint.point.rotation,
							health: spawnPoint.health));
					}
				}

				if (GUILayout.Button(botSpawnPresets[i].horizontalName) && carGo != null)
				{
					var playerCarState = new CarState
					{
						CarId = PlayerCarUpgrade.Split('_')[0],
						UpgradeId = PlayerCarUpgrade,
						MainWeaponId = PlayerWeaponUpgrade.Split('_')[0],
						MainWeaponUpgradeId = PlayerWeaponUpgrade
					};

					var carScript = carGo.GetComponent<CarScript>();
					carScript.SpawnCar(playerCarState, Team.Alpha, isBot: false);
					carGo.transform.position = playerStawnPoint.position;
					carGo.transform.rotation = playerStawnPoint.rotation;
					carGo.GetComponent<Rigidbody>().velocity = Vector3.zero;
					carGo.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

					for (var j = 0; j < bots.Count; j++)
					{
						Destroy(bots[j]);
					}

					bots.Clear();

					for (var j = 0; j < botSpawnPresets[i].spawnPoints.Count; j++)
					{
						var spawnPoint = botSpawnPresets[i].spawnPoints[j];
						// Multiplying on the right turns each bot 90 degrees about its spawn
						// point's own up axis.
						StartCoroutine(SpawnBot(position: spawnPoint.point.position, rotation: spawnPoint.point.rotation * Quaternion.AngleAxis(90, Vector3.up), health: spawnPoint.health));
					}
				}

				GUILayout.EndHorizontal();
			}

			if (carGo != null)
			{
				var weaponController = carGo.GetComponent<CarScript>().WeaponController;
				if (GUILayout.Button(!weaponController.enabled ? "Weapon: Off" : "Weapon: On"))
				{
					// IsShooting is cleared on every toggle, whether the weapon is switched on or
					// off.
					weaponController.enabled = !weaponController.enabled;
					weaponController.IsShooting = false;
				}
			}


			// OnGUI can run several times a frame, so the background texture is made once and kept.
			var style = new GUIStyle();
			if (timerBackground == null)
			{
				timerBackground = MakeTex(2, 2, Color.black);
			}
			style.normal.background = timerBackground;
			GUILayout.BeginHorizontal(style);
			// The green tint applies only to the timer label, and white is restored afterwards so
			// later GUI draws untinted.
			GUI.color = Color.green;

			var labelStyle = new GUIStyle("label");
			labelStyle.fontSize = 30;
			GUILayout.Space(10);
			// The time is shown with two decimals, so 3.14159 seconds shows as 3.14.
			GUILayout.Label(destructionTimer.ToString("0.00"), labelStyle);
			GUI.color = Color.white;

			GUILayout.EndHorizontal();
		}

		private IEnumerator SpawnBot(Vector3 position, Quaternion rotation, float health = 0)
		{
			// Each bot spawned resets the timer and the shot flag, so timing starts over for the
			// new set.
			destructionTimer = 0;
			startedShooting = false;
			var botGo = Instantiate(Resources.Load("Car")) as GameObject;
			// The bot is added before the first yield, so Update zeroes its velocity even while
			// this coroutine is still waiting.
			bots.Add(botGo);

			var view = botGo.GetComponent<PhotonView>();
			view.ownerId = PhotonNetwork.player.ID;
			view.viewID = PhotonNetwork.AllocateViewID();
			// The bot's display name is registered under its view id, with the text taken from
			// localization under the Enemy key.
			_namesHolderRegistry.RegisterUnit(view.viewID, _localizationData.Get("Enemy"));
			var botCarState = new CarState
			{
				CarId = BotCarUpgrade.Split('_')[0],
				UpgradeId = BotCarUpgrade,
				MainWeaponId = BotWeaponUpgrade.Split('_')[0],
				MainWeaponUpgradeId = BotWeaponUpgrade
			};
			var botCar = botGo.GetComponent<CarScript>();
			// UnitId takes the same view id and is set before SpawnCar runs.
			botCar.UnitId = view.viewID;
			botCar.SpawnCar(botCarState, Team.Beta, isBot: true);
			botCar.transform.position = position;
			botCar.transform.rotation = rotation;

			var botBrain = botCar.GetComponent<BotBrain>();
			// BotBrain may not exist yet, so the loop checks and waits one frame per try, and the
			// setup below runs only once it appears.
			while (botBrain == null)
			{
				botBrain = botCar.GetComponent<BotBrain>();
				yield return null;
			}

			var vehicleBotInput = botGo.GetComponent<VehicleBotInput>();
			// Driving input, target selection and path following are switched off and the
			// controller inputs zeroed, which leaves a still target.
			vehicleBotInput.enabled = false;

			var vehicleController = botGo.GetComponent<VehicleController>();
			vehicleController.throttleInput = 0f;
			vehicleController.brakeInput = 0;
			vehicleController.steerInput = 0;

			var targetSelector = botCar.GetComponentInChildren<TargetSelector>();
			targetSelector.enabled = false;

			var vehiclePath = botCar.GetComponentInChildren<VehiclePath>();
			vehiclePath.enabled = false;
			if (health != 0)
			{
				// Health scales max hitpoints, so 0.25 with a max of 400 gives 100 hitpoints, and
				// 0 skips this and keeps what SpawnCar set.
				botCar.damageable.hitpoints = botCar.damageable.maxHitpoints * health;
			}
		}
	}
}
