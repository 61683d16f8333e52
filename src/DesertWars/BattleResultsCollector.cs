/*
 * Collects one local player's battle statistics into a BattleResult. Gameplay code calls the On…
 * and Set… methods as events happen, and Update adds frame-rate and encounter timing on each frame
 * once the match has started. OnNewBattleStarted replaces the result and resets the per-battle
 * counters, so it has to run before a battle's events are recorded. At the end, OnBattleEnd and
 * CheckForMVP fill the summary fields and RegisterBattleResult passes the result on. When the
 * application pauses, the current result is serialized and stored as a string.
 */
using LordaraLib.SharedLogicClient;
using S;

namespace DesertWars
{
	using UnityDI;
	using UnityEngine;
	using protobuff = TestPlugins.DesertWars.Protobuff;

	public partial class BattleResultsCollector : MonoBehaviour
	{
		[Inject(isOptional: true)] public ScoreboardStateHolder _scoreboardStateHolder;
		[Inject] private LordaraLib.SharedLogic.Modules.CarsModule _carsModule;
		[Inject] private Storage _storage;
		[Inject] private LordaraLib.SharedLogic.Modules.Purchaser _purchaser;

		private const string BATTLE_RESULT_SAVE = "Battle_Result_Save";

		private BattleResult _result;
		/// <summary>
		/// Damage dealt by each teammate, keyed by view id; OnDamage fills it and CheckForMVP
		/// compares it with the player's own damage.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, int> _damageAccumulator = new System.Collections.Generic.Dictionary<int, int>();
		/// <summary>
		/// Set by the first damage dealt or received while the match runs; until then Update keeps
		/// adding to firstEncounterTime.
		/// </summary>
		private bool firstEncounter;
		private float timeSinceLastEncounter;
		private float firstEncounterTime;
		private int encounterCounter;
		private int frameCounter;
		private float frameTimeCounter;
		private int criticalFpsCount;
		private float highestFps;
		private float lowestFps;
		private float averageFps;
		private float _lastKillTimeStamp;
		private float _damageReceivedAccumulator;
		private int _damagePickedUpCount;
		private int ramDamage;
		private int weaponDamage;
		private HUD _hud;
		/// <summary>
		/// Resolved from the container on first use and cached for later calls.
		/// </summary>
		private HUD Hud
		{
			get
			{
				if (_hud == null)
					_hud = ContainerHolder.Container.Resolve<HUD>();

				return _hud;
			}
		}

		private void Start()
		{
			// Fills the [Inject] fields, and an empty result is created so that BattleResult is
			// not null before the first battle starts.
			ContainerHolder.Container.BuildUp(this);
			
			_result = new S.BattleResult();
		}

		void Update()
		{
			if (GameModePicker.GameModeController != null && GameModePicker.GameModeController.MatchStarted)
			{
				timeSinceLastEncounter += Time.deltaTime;
				if (!firstEncounter)
					firstEncounterTime += Time.deltaTime;

				frameCounter++;
				frameTimeCounter += Time.unscaledDeltaTime;

				// Uses unscaled delta time so that slow motion or a paused time scale does not
				// change the measured frame rate.
				float currentFps = 1f / Time.unscaledDeltaTime;
				if (currentFps < 10f)
					criticalFpsCount++; 

				if (currentFps > highestFps)
					highestFps = currentFps;

				// Zero means no frame recorded yet.
				if ((lowestFps == 0f || currentFps < lowestFps) && currentFps > 0)
					lowestFps = currentFps;

				// Running mean without storing frames: after two frames with a mean of 60, a third
				// frame at 30 fps gives (60*2+30)/3 = 50.
				averageFps = (averageFps * (frameCounter - 1) + currentFps) / (frameCounter);
			}
		}

		void OnApplicationPause(bool pause)
		{
			if (pause)
				SaveTempResults(BattleResult);
		}

		public BattleResult BattleResult { get { return _result; } }
		public void OnNewBattleStarted()
		{
			_result = new BattleResult { BattleStarted = true };
			_damageAccumulator.Clear();
			_damageReceivedAccumulator = 0;
			_damagePickedUpCount = 0;
			// The "G" format stores the enum member's name.
			_result.GameMode = GameModePicker.GameMode.ToString("G");
			timeSinceLastEncounter = 0f;
			firstEncounterTime = 0f;
			encounterCounter = 0;
			firstEncounter = false;
			averageFps = 0f;
			frameCounter = 0;

			SharedLogicCommand.GameStatisticsModule.AddStartedGames();
			SharedLogicCommand.TutorialModule.SetWentToBattle();
		}

		public void OnAssist()
		{
			Hud.EventsFeed.SetEvent(EventType.ASSIST);
		}

		public void OnRam()
		{
			Hud.EventsFeed.SetEvent(EventType.RAM);
			_result.RamStrikes++;
		}

		public void OnRamKill()
		{
			UpdateKillQuests();
			Hud.EventsFeed.SetEvent(EventType.RAMKILL);
			_result.RamKills++;
		}

		public void OnCubeKill()
		{
			UpdateKillQuests();
		}

		public void OnFlightDamage()
		{
			Hud.EventsFeed.SetEvent(EventType.FLIGHT_DAMAGE);
			_result.FlightDamages++;
		}

		public void OnLongFlight()
		{
		}

		public void OnLongRangeKill()
		{
			UpdateKillQuests();
			Hud.EventsFeed.SetEvent(EventType.LONGRANGEKILL);
		}

		public void OnPickUp(protobuff.PickableType type)
		{
			switch (type)
			{
				case protobuff.PickableType.MINE:
					break;
				case protobuff.PickableType.ExtraDamage:
					_damagePickedUpCount++;
					// All extra-damage pickups are counted, but only the first two are announced
					// in the feed, with their number.
					if (_damagePickedUpCount <= 2)
						Hud.EventsFeed.SetEvent(EventType.PICKUP_DAMAGE, _damagePickedUpCount);
					break;
				case protobuff.PickableType.PickableHealth:
					break;
				default:
					break;
			}

		}

		public void OnKill()
		{
			UpdateKillQuests();
			// A kill within 4 seconds of the previous one is shown as a splash kill when the main
			// weapon is Discharge or Cloud, and as a multikill otherwise.
			if (Time.time - _lastKillTimeStamp < 4f)
			{
				if (_carsModule.CurrentMainWeapon.WeaponType == F3DFXType.Discharge ||
					_carsModule.CurrentMainWeapon.WeaponType == F3DFXType.Cloud)
					Hud.EventsFeed.SetEvent(EventType.SPLASHKILL);
				else
					Hud.EventsFeed.SetEvent(EventType.MULTIKILL);
			}
			else
			{
				// UpdateKillQuests has already incremented Destroyed, so the feed shows the count
				// including this kill.
				Hud.EventsFeed.SetEvent(EventType.KILL, _result.Destroyed);
			}

			_lastKillTimeStamp = Time.time;
		}

		void UpdateKillQuests()
		{
			_result.Destroyed++;
		}

		public void KillUnderPickupDamageBonus()
		{
			_result.KillUnderBonus++;
		}

		public void SmashBoxes(int amount)
		{
			_result.BoxesSmashed += amount;
		}

		public void OnDamage(int viewId, int amount, bool isRam)
		{
			if (CarScript.GetByViewId(viewId).IsMainPlayer)
			{
				_result.Damage += amount;

				if (GameModePicker.GameModeController != null && GameModePicker.GameModeController.MatchStarted)
				{
					firstEncounter = true;
					// A hit more than 4 seconds after the last damage dealt or received starts a
					// new encounter, and closer hits continue the current one.
					if (timeSinceLastEncounter > 4f)
						encounterCounter++;
					
					timeSinceLastEncounter = 0f;
				}

				if (isRam)
					ramDamage += amount;
				else
					weaponDamage += amount;
			}
			else
			{
				// Damage from cars of another team is dropped, so only teammates compete with the
				// player for MVP.
				if (CarScript.GetByViewId(viewId).Team != CarScript.PlayerTeam)
					return;

				if (!_damageAccumulator.ContainsKey(viewId))
					_damageAccumulator[viewId] = 0;

				_damageAccumulator[viewId] += amount;
			}
		}

		public void OnPickup()
		{
			_result.Collected++;
		}

		public void OnDamageReceived(float amount)
		{
			// Damage is summed as a float and rounded only as a total: three hits of 0.4 give 1.2,
			// reported as 1, where rounding each hit would give 0.
			_damageReceivedAccumulator += amount;
			_result.DamageReceived = Mathf.RoundToInt(_damageReceivedAccumulator);

			if (GameModePicker.GameModeController != null && GameModePicker.GameModeController.MatchStarted)
			{
				firstEncounter = true;
				if (timeSinceLastEncounter > 4f)
					encounterCounter++;
				timeSinceLastEncounter = 0f;
			}
		}

		public void SetMostKills(bool mostKills)
		{
			_result.MostKills = mostKills;
		}

		public void SetMostPickups(bool mostPickups)
		{
			_result.MostPickups = mostPickups;
		}

		public void SetWaveCount(int waveCount)
		{
			_result.WaveCount = waveCount;
		}

		public void CheckForMVP()
		{
			_result.MVP = true;
			// MVP stays true unless some teammate dealt strictly more damage, so ties and a battle
			// with no teammate damage still give MVP.
			foreach (var item in _damageAccumulator.Values)
			{
				if (item > _result.Damage)
				{
					_result.MVP = false;
					return;
				}
			}
		}

		public void OnBattleEnd(bool win)
		{
			var team = PhotonNetwork.player.GetTeam();
			// Assumes exactly two teams; any team other than Alpha is treated as facing Alpha.
			var enemyTeam = team == protobuff.Team.Alpha ? protobuff.Team.Beta : protobuff.Team.Alpha;

			_result.Victory = win;
			// The scoreboard is optional; without it the teams' kills stay unrecorded.
			if (_scoreboardStateHolder == null)
				return;

			_result.PlayerTeamKills = _scoreboardStateHolder.GetTeamFrags(team);
			_result.EnemyTeamKills = _scoreboardStateHolder.GetTeamFrags(enemyTeam);
		}

		public void OnDeath()
		{
			_result.Deaths++;
		}


		void SaveTempResults(BattleResult battleResult)
		{
			var resultsByteArray = MessagePack.MessagePackSerializer.Serialize(battleResult);
			// The MessagePack bytes are stored as Base64 text under BATTLE_RESULT_SAVE.
			_storage.SetString(BATTLE_RESULT_SAVE, Org.BouncyCastle.Utilities.Encoders.Base64.ToBase64String(resultsByteArray));
		}

		public void RegisterBattleResult(BattleResult battleResult)
		{
			// The result is marked as processed before it is handed to the results module.
			battleResult.Processed = true;
			SharedLogicCommand.BattleResultsModule.RegisterResult(battleResult, _purchaser.IsAnySubscriptionActive());
		}

		[ContextMenu("Save results")]
		public void DEBUG_SAVE()
		{
			SaveTempResults(BattleResult);
		}
	}
}
