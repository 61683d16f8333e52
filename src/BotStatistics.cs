/*
 * Measures how long each enemy bot keeps the local player as its current car target, and logs the
 * per-bot totals as JSON when the component is destroyed. Each frame it skips the player, the
 * player's teammates and cars without a BotBrain, then adds deltaTime for every bot whose
 * TargetCar is the player.
 */
using DesertWars;
using Newtonsoft.Json;
using UnityEngine;

public partial class BotStatistics : MonoBehaviour
{
    /// <summary>
    /// Seconds of targeting, keyed by the bot's GameObject name, so bots that share a name add to
    /// one total.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, float> _playerIsBotTargetTime = new System.Collections.Generic.Dictionary<string, float>();

    private void OnDestroy()
    {
        Debug.Log("BotStatistics: " + JsonConvert.SerializeObject(_playerIsBotTargetTime));
    }

    private void Update()
    {
        if (CarScript.Player == null)
        {
            return;
        }

        foreach (var car in CarScript.PlayersList)
        {
            if (car == CarScript.Player || car.Team == CarScript.Player.Team)
            {
                continue;
            }

            var botBrain = car.GetComponent<BotBrain>();
            
            if (botBrain == null)
            {
                continue;
            }

            if (botBrain.CurrentTargetType == BotBrain.TargetType.Car)
            {
                if (botBrain.TargetCar == CarScript.Player)
                {
                    if (!_playerIsBotTargetTime.ContainsKey(car.name))
                    {
                        _playerIsBotTargetTime[car.name] = 0;
                    }
                    _playerIsBotTargetTime[car.name] += Time.deltaTime;
                }
            }
        }
    }
}
