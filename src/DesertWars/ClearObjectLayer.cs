using UnityEngine;

namespace DesertWars
{
    // Puts its object back on the Default layer once the car it was added to has put all its parts on the car layer.
    public class ClearObjectLayer : MonoBehaviour
    {
        private void Start()
        {
            gameObject.layer = 0;
        }
    }
}
