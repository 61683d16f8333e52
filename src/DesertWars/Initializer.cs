using LordaraLib.SharedLogic.Defs;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using Newtonsoft.Json;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // The game's boot: the first scene's object that registers the services the scripts resolve from the container.
    public class Initializer : MonoBehaviour
    {
        [SerializeField] private Gui _gui;
        [SerializeField] private Rarity _rarity;
        [SerializeField] private SwitchCamerasWithAnim _switchCamerasWithAnim;

        public static Initializer Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            var container = ContainerHolder.Container;
            container.RegisterInstance(_gui);
            container.RegisterInstance(_rarity);
            container.RegisterInstance(_switchCamerasWithAnim);
            container.RegisterInstance(new LocalizationData(JsonConvert.DeserializeObject<LocalizationDefContainer>(Resources.Load<TextAsset>("Localization").text)));
            container.RegisterInstance(new SpritesDatabase());
            Debug.Log("Initializer: services registered");
        }
    }
}
