using UnityEngine;

namespace DesertWars
{
    // The screen shown over a won battle: its animator plays the victory, and the battle ends when the animation does.
    [RequireComponent(typeof(Animator))]
    public class VictoryScreen : MonoBehaviour
    {
    }
}
