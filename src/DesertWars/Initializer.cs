using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // The game's boot: the first scene's object that registers the services the scripts resolve from the container.
    public class Initializer : MonoBehaviour
    {
        public static Initializer Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            ContainerHolder.Container.RegisterInstance(FindObjectOfType<SwitchCamerasWithAnim>());
            Debug.Log("Initializer: services registered");
        }
    }
}
