/*
 * Runs the scripted tutorial as one long Start coroutine that waits on conditions frame by frame.
 * Once the join component reports started and dependencies are injected, it spawns the player and
 * a bot from the same "Car" prefab and wires up the waypoint and inclination triggers. It then
 * takes the player through throttle, steering, a bot pickup cutscene and a fight. The trigger
 * callbacks reach the coroutine only through the captured currentWaypointPassed flag and the
 * currentWaypointIndex field. When the bot dies, it records progress and hands off to
 * MatchEndSequence, which shows the victory screen and returns to the main menu.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using EVP;
using LordaraLib.SharedLogic.Modules;
using static LordaraLib.SharedLogicClient.SharedLogicCommand;
using LordaraLib.UI;
using LordaraLib.Utils;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace DesertWars
{
	public partial class TutorialGameMode : MonoBehaviour
	{
		/// <summary>
		/// Hidden for the whole tutorial and shown again only after the bot is killed.
		/// </summary>
		[SerializeField] private GameObject[] bubbles;
		[SerializeField] private Transform waypointsPath;
		[SerializeField] private Transform inclinationPath;
		[SerializeField] private Transform playerStawnPoint;
		[SerializeField] private Transform botStawnPoint;
		[SerializeField] private AnimationClip botCubePickup;
		[Inject] private SpawnPointsRegistry _spawnPoints;
		[Inject] private NamesHolderRegistry _namesHolderRegistry;
		[Inject] private LocalizationData _localizationData;
		[Inject] private Gui _gui;

		private GameObject carGo;
		private GameObject botGo;
		/// <summary>
		/// One entry per child of waypointsPath, in child order; ActivateWaypoint keeps exactly one
		/// active.
		/// </summary>
		private Trigger[] waypoints;
		/// <summary>
		/// Indexed by the waypoint counter as well, so inclinationPath needs at least as many
		/// children as waypointsPath.
		/// </summary>
		private Trigger[] inclinationTriggers;
		private int currentWaypointIndex;
		/// <summary>
		/// Post-incremented at each ShowStep call, so steps run in the order 0 (accelerator), 1
		/// (left), 2, 3, 4, 5, 6.
		/// </summary>
		private int missionStepIndex;

		IEnumerator Start()
		{
			ConnectAndJoinTutorial connectToTutorial = GetComponent<ConnectAndJoinTutorial>();

			GameStatistics.OnTutorialStatStep("Started");

			// The wait comes before BuildUp, so injected fields such as _spawnPoints and _gui stay
			// null until the join component has started.
			while (!connectToTutorial.started)
			{				
				yield return null;
			}

			ContainerHolder.Container.BuildUp(this);

			var gui = ContainerHolder.Container.Resolve<Gui>();
			var hud = gui.Show<HUD>(GuiScreenType.Hud);
			hud.ClearHud();

			while (!_spawnPoints.Initialized)
			{
				yield return null;
			}

			foreach (var b in bubbles)
			{
				b.SetActive(false);
			}

			var playerSettings = new CarState
			{
				CarId = "TutorialSedan",
				UpgradeId = "TutorialSedan_1",
				MainWeaponId = "Vulcan",
				MainWeaponUpgradeId = "Vulcan_1",				
			};

			hud.SetStatusText(string.Empty);
			hud.SetTime(0);

			// The car is created with plain Instantiate, so its PhotonView gets the local player
			// as owner and a newly allocated view ID set by hand.
			carGo = Instantiate(Resources.Load("Car")) as GameObject;
			var photonView = carGo.GetComponent<PhotonView>();
			photonView.ownerId = PhotonNetwork.player.ID;
			photonView.viewID = PhotonNetwork.AllocateViewID();
			var carScript = carGo.GetComponent<CarScript>();
			carScript.SpawnCar(playerSettings, Team.Alpha, 0, false);
			var carController = carGo.GetComponent<VehicleController>();
			var carRestore = carGo.GetComponent<CarRestoreScript>();
			carRestore.enabled = false;
			var currentWaypointPassed = false;
			waypoints = new Trigger[waypointsPath.childCount];

			for (var i = 0; i < waypoints.Length; i++)
			{
				waypoints[i] = waypointsPath.GetChild(i).GetComponent<Trigger>();
				waypoints[i].gameObject.SetActive(false);

				// Only the local player's hit box counts. currentWaypointIndex is read when the
				// event fires, so the stored rotation is that of the active waypoint, not
				// necessarily waypoint i.
				waypoints[i].OnEnter += c =>
				{
					if (CarScript.Player != null && c == CarScript.Player.damageable.hitBox)
					{
						currentWaypointPassed = true;
						carRestore.StorePosition(carGo.transform.position, waypoints[currentWaypointIndex].transform.rotation);
					}
				};
			}

			waypoints[0].gameObject.SetActive(true);

			inclinationTriggers = new Trigger[inclinationPath.childCount];

			for (var i = 0; i < inclinationTriggers.Length; i++)
			{
				inclinationTriggers[i] = inclinationPath.GetChild(i).GetComponent<Trigger>();
				inclinationTriggers[i].gameObject.SetActive(false);

				// Leaving the active inclination volume resets the car through CarRestoreScript.
				inclinationTriggers[i].OnExit += c =>
				{
					if (CarScript.Player != null && c == CarScript.Player.damageable.hitBox)
					{
						carRestore.ResetCar();
					}
				};
			}

			inclinationTriggers[0].gameObject.SetActive(true);

			carGo.transform.position = playerStawnPoint.position;
			carGo.transform.rotation = playerStawnPoint.rotation;
			// Kept inactive until the bot and HUD are set up; it is re-enabled before the first
			// prompt.
			carGo.SetActive(false);

			botGo = Instantiate(Resources.Load("Car")) as GameObject;
			// photonView now refers to the bot, so the later UnregisterUnit removes the bot's name
			// entry, not the player's.
			photonView = botGo.GetComponent<PhotonView>();
			photonView.ownerId = PhotonNetwork.player.ID;
			photonView.viewID = PhotonNetwork.AllocateViewID();
			_namesHolderRegistry.RegisterUnit(photonView.viewID, _localizationData.Get("Enemy"));
			var botSettings = new CarState
			{
				CarId = "Golf",
				UpgradeId = "TutorialGolf_1",
				MainWeaponId = "Vulcan",
				MainWeaponUpgradeId = "Vulcan_1",
			};

			var botCar = botGo.GetComponent<CarScript>();
			botCar.UnitId = photonView.viewID;
			botCar.SpawnCar(botSettings, Team.Beta, 0, true);
			botCar.transform.position = botStawnPoint.position;
			botCar.transform.rotation = botStawnPoint.rotation;
			// When the bot's damageable is destroyed, its whole GameObject is removed.
			botCar.damageable.OnDestroyObject += () =>
			{
				Destroy(botCar.gameObject);
			};

			var botBrain = botCar.GetComponent<BotBrain>();

			// Polls once per frame; if BotBrain never appears, the tutorial stalls here.
			while (botBrain == null)
			{
				botBrain = botCar.GetComponent<BotBrain>();
				yield return null;
			}

			botBrain.enabled = false;

			var targetSelector = botCar.GetComponentInChildren<TargetSelector>();
			targetSelector.enabled = false;

			var path = botCar.GetComponentInChildren<VehiclePath>();
			path.enabled = false;
			botGo.SetActive(false);

			var tutorialHud = _gui.Show<TutorialMissionHud>(GuiScreenType.Background);
			tutorialHud.gameObject.SetActive(false);
			hud.gameObject.SetActive(false);
			carGo.SetActive(true);

			TargetSelector carTarget = null;

			while (carTarget == null)
			{
				carTarget = carGo.GetComponentInChildren<TargetSelector>();
				yield return null;
			}

			carTarget.enabled = false;

			yield return new WaitForSeconds(1.0f);

			tutorialHud.gameObject.SetActive(true);
			hud.gameObject.SetActive(true);
			var skirmishPanel = hud.gameObject.FindInChildren("SkirmishPanel");
			skirmishPanel.SetActive(false);
			var hudLabels = TagRegistry.GetObjectByTag("HudLabels");
			hudLabels.SetActive(false);
			var eventsFeed = hud.gameObject.FindInChildren("EventsFeed");
			eventsFeed.SetActive(false);
			hud.statsButton.SetActive(false);
			hud.scoresGroup.SetActive(false);
			hud._barrelCounter.SetActive(false);
			hud._healthBarGroup.SetActive(false);
			hud.HideCarStatusProgress(false);
			var standardInput = carGo.GetComponent<VehicleStandardInput>();
			ActivateWaypoint(currentWaypointIndex);
			ActivateInclinationTrigger(currentWaypointIndex);
			var acceleratorButton = hud._movementButtons.transform.Find("Accelerator").Find("TouchArea");
			tutorialHud.ShowStep(missionStepIndex++, acceleratorButton);
			standardInput.enabled = false;

			// Standard input is off and throttle is forced to zero every frame until the on-screen
			// Accelerator is held.
			while (!AxisTouchButton.ButtonStates["Accelerator"])
			{
				carController.throttleInput = 0;
				yield return null;
			}

			standardInput.enabled = true;
			tutorialHud.HideAll();
			// The first restore point is where the player starts driving.
			carRestore.StorePosition(carGo.transform.position, carGo.transform.rotation);

			while (currentWaypointIndex < waypoints.Length)
			{
				ActivateWaypoint(currentWaypointIndex);
				ActivateInclinationTrigger(currentWaypointIndex);

				// At the second ring, time slows into slow motion until Left is pressed.
				if (currentWaypointIndex == 1)
				{
					var leftButton = hud._movementButtons.transform.Find("Left").Find("TouchArea");
					tutorialHud.ShowStep(missionStepIndex++, leftButton);

					while (!AxisTouchButton.ButtonStates["Left"])
					{
						// Lerp with unscaledDeltaTime keeps shrinking the scale even while game
						// time is slowed; at 60 fps one step takes 1.0 to about 0.983. The second
						// check keeps it from going below 0.1.
						if (Time.timeScale > 0.1f)
						{
							Time.timeScale = Mathf.Lerp(Time.timeScale, 0, Time.unscaledDeltaTime);
						}

						if (Time.timeScale < 0.1f)
						{
							Time.timeScale = 0.1f;
						}

						yield return null;
					}

					// Climbs by one per real second, clamped to 1, so going from 0.1 takes about
					// 0.9 s of real time.
					while (Time.timeScale < 1f)
					{
						Time.timeScale += Mathf.Clamp01(Time.unscaledDeltaTime);
						Time.timeScale = Mathf.Clamp01(Time.timeScale);
						yield return null;
					}

					tutorialHud.ShowStep(missionStepIndex++, null, true);
				}

				// Set by the waypoint OnEnter callback and cleared after each ring, so every ring
				// needs its own pass.
				while (!currentWaypointPassed)
				{
					yield return null;
				}

				carRestore.StorePosition(carGo.transform.position, waypoints[currentWaypointIndex].transform.rotation);
				
				currentWaypointIndex++;
				currentWaypointPassed = false;
			}

			// The loop leaves the last ring and its inclination trigger active, so they are
			// switched off here.
			waypoints[waypoints.Length-1].gameObject.SetActive(false);
			inclinationTriggers[waypoints.Length-1].gameObject.SetActive(false);

			GameStatistics.OnTutorialStatStep("Finished_Rings");

			tutorialHud.ShowStep(missionStepIndex++);
			botGo.SetActive(true);
			var camera = GameObject.FindGameObjectWithTag("CameraController");
			var vehicleCameraController = camera.GetComponent<VehicleCameraController>();
			vehicleCameraController.smoothFollow.secondaryTarget = botCar.damageable.hitBox.transform;
			vehicleCameraController.smoothFollow.secondaryTargetMode = CameraSmoothFollow.SecondaryTargetMode.FastAndWide;
			vehicleCameraController.smoothFollow.returnDamping = 8;
			var vehicleBotInput = botCar.GetComponentInChildren<VehicleBotInput>();
			var botController = botGo.GetComponent<VehicleController>();
			vehicleBotInput.enabled = false;
			// During the bot cutscene the player is braked, steering is zeroed and the controls
			// are hidden; the bot is held by its handbrake with its weapon off.
			standardInput.enabled = false;
			hud._movementButtons.gameObject.SetActive(false);
			carController.Brake = true;
			standardInput.enabled = false;
			carController.steerInput = 0f;
			var animation = botGo.AddComponent<Animation>();
			// The legacy Animation component can only play clips marked legacy.
			botCubePickup.legacy = true;
			animation.clip = botCubePickup;
			animation.AddClip(botCubePickup, "botCubePickup");
			animation.Play("botCubePickup");
			botController.throttleInput = 0;
			botController.handbrakeInput = 1;
			botCar.WeaponController.gameObject.SetActive(false);
			yield return new WaitForSeconds(1.0f);

			hudLabels.SetActive(true);
			var targetArea = hudLabels.GetComponentInChildren<TargetArea>(true);
			targetArea.gameObject.SetActive(false);
			var crosshair = hudLabels.GetComponentInChildren<Crosshair>(true);
			crosshair.gameObject.SetActive(false);
			var carOrientation = carController.gameObject.AddComponent<TutorialCarOrientation>();
			carOrientation.TargetAngle = 144f;
			// Kinematic, so physics does not move the bot while the pickup clip animates it;
			// physics is restored once the player has a target.
			botGo.GetComponent<Rigidbody>().isKinematic = true;

			// For half a second of scaled time, the bot's throttle is set back to zero every
			// frame.
			var pickupTimer = 0.5f;

			while (pickupTimer > 0)
			{
				botController.throttleInput = 0;
				pickupTimer -= Time.deltaTime;
				yield return null;
			}

			yield return new WaitForSeconds(0.7f);

			tutorialHud.ShowStep(missionStepIndex++);

			while (animation.IsPlaying("botCubePickup"))
			{
				yield return null;
			}

			targetArea.gameObject.SetActive(true);
			crosshair.gameObject.SetActive(true);
			hud._movementButtons.gameObject.SetActive(false);
			carController.Brake = false;
			vehicleCameraController.smoothFollow.secondaryTarget = null;
			vehicleCameraController.smoothFollow.secondaryTargetMode = CameraSmoothFollow.SecondaryTargetMode.SlowAndNarrow;
			botController.Brake = true;
			vehicleBotInput.enabled = false;
			yield return new WaitForSeconds(0.5f);

			vehicleCameraController.smoothFollow.returnDamping = 0.5f;
			tutorialHud.ShowStep(missionStepIndex++);
			carTarget.enabled = true;
			var playerTargetSelector = carGo.GetComponentInChildren<TargetSelector>();
			yield return new WaitForSeconds(1.0f);

			hud._healthBarGroup.SetActive(true);
			standardInput.enabled = true;
			hud._movementButtons.gameObject.SetActive(true);
			yield return new WaitForSeconds(1.0f);

			botCar.WeaponController.gameObject.SetActive(true);

			// Waits until the player's target selector has picked a car before the fight step is
			// shown.
			while (playerTargetSelector.targetCar == null)
			{
				yield return null;
			}

			botGo.GetComponent<Rigidbody>().isKinematic = false;

			tutorialHud.ShowStep(missionStepIndex++);

			// Ends when the bot's damageable reports it is no longer alive.
			while (botCar.damageable.isAlive)
			{
				yield return null;
			}

			tutorialHud.HideAll();
			GameStatistics.OnTutorialStatStep("Killed_Enemy");
			_namesHolderRegistry.UnregisterUnit(photonView.viewID);

			standardInput.enabled = false;

			var killsTimer = 1.5f;

			// For 1.5 s of scaled time, input stays off and the brake is applied again each frame.
			while (killsTimer > 0)
			{
				standardInput.enabled = false;
				carController.Brake = true;
				killsTimer -= Time.deltaTime;
				yield return null;
			}

			TutorialModule.SetTutorialMissionFinished();

			// Runs as a separate coroutine that Start does not wait for, so the quest increment
			// and the bubbles follow at once.
			StartCoroutine(MatchEndSequence(true));

			DesertWarsQuestsModule.IncrementQuestByType("FinishTutorialMission", 1);

			foreach (var b in bubbles)
			{
				b.SetActive(true);
			}
		}

		/// <summary>
		/// Only the waypoint at index stays active; index must be below the waypoint count.
		/// </summary>
		void ActivateWaypoint(int index)
		{
			for (var i = 0; i < waypoints.Length; i++)
			{
				waypoints[i].gameObject.SetActive(false);
			}

			waypoints[index].gameObject.SetActive(true);
		}

		/// <summary>
		/// Only the inclination trigger at index stays active.
		/// </summary>
		void ActivateInclinationTrigger(int index)
		{
			for (var i = 0; i < inclinationTriggers.Length; i++)
			{
				inclinationTriggers[i].gameObject.SetActive(false);
			}

			// index is the waypoint counter, so this array must be at least as long as waypoints.
			inclinationTriggers[index].gameObject.SetActive(true);
		}

		/// <summary>
		/// Relies on _gui being injected during Start; before BuildUp runs it is still null.
		/// </summary>
		void OnDestroy()
		{
			_gui.Close<TutorialMissionHud>();
			_gui.Close<HUD>();
		}

		protected IEnumerator MatchEndSequence(bool victory)
		{
			// Without a connection, nothing is shown and the scene is not left.
			if (!PhotonNetwork.connected)
			{
				yield break;
			}

			_gui.Get<HUD>().statsButton.SetActive(true);
			_gui.Hide<HUD>(false);
			_gui.Close<TutorialMissionHud>();
			// Lowers time scale by 1.5 per real second; from 1.0 it reaches 0.25 after 0.5 s of
			// real time and stays there during the victory screen.
			while(Time.timeScale > 0.25f)
			{
				float currentTimescale = Time.timeScale;
				currentTimescale -= Time.unscaledDeltaTime * 1.5f;
				Time.timeScale = Mathf.Clamp (currentTimescale, 0f, 1f);

				yield return null;
			}
			MasterAudio.PlaySound("Victory");
			var victoryScreen = _gui.Show<VictoryScreen>(GuiScreenType.Dialog);
			var animator = victoryScreen.GetComponent<Animator>();
			var state = animator.GetCurrentAnimatorStateInfo(0);

			// Waits until the current state of animator layer 0 has played 99% of its length.
			while(state.normalizedTime < 0.99)
			{
				state = animator.GetCurrentAnimatorStateInfo(0);				
				yield return null;
			}
			_gui.Hide<VictoryScreen>(false);

			// Time scale was lowered above, so it is reset before the cars are destroyed and the
			// game returns to the main menu.
			Time.timeScale = 1;

			Destroy(botGo);
			Destroy(carGo);

			PhotonNetwork.Disconnect();

			var menuInitializer = ContainerHolder.Container.Resolve<MenuInitializer>();
			menuInitializer.GotoMainMenu();
		}
	}
}
