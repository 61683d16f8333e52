using System;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // A game mode's object in the battle scene, which GameModePicker turns on when its mode is picked. While it prepares the
    // cars wait; the player's first respawn joins the match (a new battle for the results), and leaving the battle ends it.
    public class GameModeBase : MonoBehaviour
    {
        [SerializeField] private GameMode _mode;
        // Whether a destroyed car drops the items it carries.
        [SerializeField] private bool _isDropItemsAllowed;
        // Whether a dead car stays dead, so the player's death ends the match for him.
        [SerializeField] private bool _isResetDisabled;
        // Where the camera overlooks the level before the match.
        [SerializeField] private Transform _overviewCameraPosition;

        public GameMode Mode => _mode;
        public bool IsDropItemsAllowed => _isDropItemsAllowed;
        public bool IsResetDisabled => _isResetDisabled;
        public Transform overviewCameraPosition => _overviewCameraPosition;
        public bool PreparingToStart { get; private set; }
        public bool MatchStarted { get; private set; }

        public event Action GameEnded = delegate { };

        private void OnEnable()
        {
            PreparingToStart = true;
            MatchStarted = false;
        }

        public bool IsMovingAllowed()
        {
            return !PreparingToStart;
        }

        // The player's car respawns now, and the match starts for him if it has not.
        public void OnPlayerRespawn()
        {
            if (!MatchStarted)
            {
                ContainerHolder.Container.Resolve<BattleResultsCollector>().OnNewBattleStarted();
            }
            PreparingToStart = false;
            MatchStarted = true;
            CarScript.Player.ResetRespawnTimer();
        }

        public void OnPlayerDeath()
        {
            if (_isResetDisabled)
            {
                OnLeaveBatte("Death");
            }
        }

        public void OnLeaveBatte(string reason)
        {
            Debug.Log("Left the battle: " + reason);
            MatchStarted = false;
            GameEnded();
        }
    }
}
