using System.Collections.Generic;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The game's sprites by name, loaded once from the resources (a blank placeholder where the art is missing).
    public class SpritesDatabase : UnityEngine.ScriptableObject
    {
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        public Sprite GetSprite(string name)
        {
            Sprite sprite;
            if (!_sprites.TryGetValue(name, out sprite))
            {
                sprite = Resources.Load<Sprite>(name);
                _sprites[name] = sprite;
            }
            return sprite;
        }
    }
}
