using UnityEngine.UI;

namespace DesertWars
{
    // A UI graphic that draws a sprite tinted by its colour.
    public class SpriteImage : Image
    {
    }
}
