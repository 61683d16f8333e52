using System;

namespace LordaraLib.SharedLogic.Modules
{
    // Who the player is: the name others see and the experiment group of the build; ads are shown unless the player
    // is premium.
    public class PlayerIdentity
    {
        [Serializable]
        public class ModuleState
        {
            public string PlayerName;
            public int ExperimentGroup;
        }

        private readonly ModuleState _state;
        private readonly SharedTime _time;
        private readonly Purchaser _purchaser;

        public PlayerIdentity(ModuleState state, SharedTime time, Purchaser purchaser)
        {
            _state = state;
            _time = time;
            _purchaser = purchaser;
        }

        public ModuleEvent<string> OnPlayerNameChanged { get; } = new ModuleEvent<string>();

        public string PlayerName => _state.PlayerName;

        public int ExperimentGroup => _state.ExperimentGroup;

        public void SetPlayerName(string playerName)
        {
            _state.PlayerName = playerName;
            OnPlayerNameChanged.Invoke(playerName);
        }

        public bool ShouldShowAds => !_purchaser.IsAnySubscriptionActive();

        // The ticks until the shared time's day ends, when the daily rewards open again.
        public long TimeUntilDayEnds
        {
            get
            {
                var now = _time.Now;
                return (now.Date.AddDays(1) - now).Ticks;
            }
        }
    }
}
