// Stand-in for the A* Pathfinding Project's Pathfinding.Util.Guid: a random 128-bit id written as hex.
namespace Pathfinding.Util
{
    public struct Guid
    {
        readonly System.Guid _value;
        Guid(System.Guid value) => _value = value;
        public static Guid NewGuid() => new Guid(System.Guid.NewGuid());
        public override string ToString() => _value.ToString("N");
    }
}
