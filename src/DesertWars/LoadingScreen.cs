using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // The screen shown while a scene loads, naming what loads. The screen manager counts as loading while it is up.
    public class LoadingScreen : MonoBehaviour
    {
        [SerializeField] private TMP_Text _levelName;

        [Inject] private Gui _gui;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
        }

        private void OnEnable()
        {
            _gui.IsLoading = true;
        }

        private void OnDisable()
        {
            _gui.IsLoading = false;
        }

        public void SetLevel(string levelName)
        {
            _levelName.text = levelName;
        }
    }
}
