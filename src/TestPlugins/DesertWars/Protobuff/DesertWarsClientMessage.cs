using System.Collections.Generic;
using LordaraLib.SharedLogic.Modules;
using MessagePack;

namespace TestPlugins.DesertWars.Protobuff
{
    // A client's message to the game server; one of its events is set.
    [MessagePackObject]
    public class DesertWarsClientMessage
    {
        [Key(0)] public RegisterDeath RegisterDeath;
        [Key(1)] public PickupItemEvent OnPickupItem;
        [Key(2)] public PickupItemEvent OnDropItem;
        // The cars of the bots that fill the room.
        [Key(3)] public List<CarState> BotStates;
    }
}
