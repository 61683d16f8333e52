/*
 * Awake injects the services and wires the close button; Setup then fills the league name through
 * localization and both amounts; Close hides the dialog through Gui. Setup needs Awake to have run
 * first, since the name lookup uses injected fields.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // The dialog that tells the player of the league reached, with the soft and premium money of its battles; its
    // button closes it.
    public class LeaderboardRewardScreen : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _leagueName;
        [SerializeField] private TextMeshProUGUI _softMoney;
        [SerializeField] private TextMeshProUGUI _premiumMoney;
        [SerializeField] private Button _closeButton;
        [Inject] private Gui _gui;
        [Inject] private LocalizationData _loc;
        [Inject] private LordaraLib.SharedLogic.Definitions _definitions;

        private void Awake()
        {
            // Fills the [Inject] fields; without it _gui, _loc and _definitions stay null.
            ContainerHolder.Container.BuildUp(this);
            _closeButton.onClick.AddListener(Close);
        }

        public void Setup(string leagueId, int softMoney, int premiumMoney)
        {
            // The league id must be a key of the league definitions; its Name is a localization
            // key.
            _leagueName.SetText(_loc.Get(_definitions.LeaderboardLeagueDefDict[leagueId].Name));
            _softMoney.SetText("{0}", softMoney);
            _premiumMoney.SetText("{0}", premiumMoney);
        }

        private void Close()
        {
            _gui.Hide(gameObject, false);
        }
    }
}
