using UnityEngine;

namespace DesertWars
{
    // The screen shown over a won battle.
    public class VictoryScreen : MonoBehaviour
    {
    }
}
