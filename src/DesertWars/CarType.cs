namespace DesertWars
{
    // A car's kind, named as its car id (CarState.CarId, CarDef.Id), which is parsed into it.
    public enum CarType
    {
        Police,
        Golf,
        Buggy,
        Jeep,
        TutorialSedan
    }
}
