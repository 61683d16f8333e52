using UnityEngine;

namespace DesertWars
{
    // The screen shown while a scene loads.
    public class LoadingScreen : MonoBehaviour
    {
    }
}
