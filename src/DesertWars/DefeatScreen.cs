using UnityEngine;

namespace DesertWars
{
    // The screen shown over a lost battle.
    public class DefeatScreen : MonoBehaviour
    {
    }
}
