using System.Collections.Generic;

namespace DesertWars
{
    // The display names of the battle's units, players and bots, by unit id; a unit with no name registered reads as empty.
    public class NamesHolderRegistry
    {
        private readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        public void RegisterUnit(int unitId, string name)
        {
            _names[unitId] = name;
        }

        public void UnregisterUnit(int unitId)
        {
            _names.Remove(unitId);
        }

        public string GetUnitName(int unitId)
        {
            return _names.TryGetValue(unitId, out var name) ? name : string.Empty;
        }
    }
}
