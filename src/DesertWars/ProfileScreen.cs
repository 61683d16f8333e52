/*
 * Runs the profile panel: after injection, every child button, inactive ones included, plays a
 * click sound, and Close hides the panel through the Gui.
 */
using DarkTonic.MasterAudio;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public class ProfileScreen : MonoBehaviour
    {
        #region Injections
        [Inject]
        private LordaraLib.UI.Gui _gui;
        [Inject]
        private LocalizationData _localizationData;
        #endregion

        #region Main Methods
        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);

            foreach (var btn in GetComponentsInChildren<Button>(true))
            {
                btn.onClick.AddListener(() => { MasterAudio.PlaySound("UiClick"); });
            }
        }

        /// <summary>
        /// Converts meters to kilometers, then to miles; 5000 m gives 5 km, about 3.11 miles, for
        /// the localized format.
        /// </summary>
        private string FormatTravelledDistance(int distanceMeters)
        {
            float dist = distanceMeters / 1000f;

            return string.Format(_localizationData.Get("distance_in_miles"), dist / 1.60934f);
        }

        public void Close()
        {
            _gui.Hide(gameObject, false);
        }
        #endregion
    }
}
