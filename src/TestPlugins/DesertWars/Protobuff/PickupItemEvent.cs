using MessagePack;

namespace TestPlugins.DesertWars.Protobuff
{
    // An item picked up, or dropped (then only ItemId is set): the item's view id, its spawn point, the car's view id and its kind.
    [MessagePackObject]
    public class PickupItemEvent
    {
        [Key(0)] public int ItemId;
        [Key(1)] public int PickupSpawnpointId;
        [Key(2)] public int PlayerPhotonViewId;
        [Key(3)] public PickableType PickableType;
    }
}
