/*
 * Fills one scoreboard row with a player's kills, deaths, item count, name, car and weapon, or
 * puts the row into a waiting state. A row either shows a networked player from a
 * ScoreboardPlayerState, polling each frame until that player's CarScript exists, or previews the
 * local player from the active car in CarsModule with zeroed counters. Both paths end in
 * SetUpPlayerInfo. SetUpPlayerInfo can also be called before Awake has run, and then it injects
 * the dependencies itself.
 */
using System.Collections;
using LordaraLib.SharedLogic.Modules;
using TestPlugins.DesertWars.Protobuff;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class MatchPlayerStatistic : MonoBehaviour
    {
        [Inject] private LocalizationData _localizationData;
        [Inject] private SpritesDatabase _spritesDatabase;
        [Inject] private Rarity _rarity;
        [Inject] private NamesHolderRegistry _namesHolderRegistry;
        [Inject] private DefinitionsContainer _definitionsContainer;
        [Inject] private CarsModule _carsModule;

        [SerializeField] private GameObject _isCubeMode;
        [SerializeField] private GameObject _waiting;
        [SerializeField] private GameObject _stats;
        [SerializeField] private GameObject _selected;
        [SerializeField] private Image _teamBand;
        [SerializeField] private Color _playerColor;
        [SerializeField] private Color _enemyColor;
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _nicknameText;
        [SerializeField] private TextMeshProUGUI _fragsText, _deathsText, _barrelsText;
        [SerializeField] private TextMeshProUGUI _carName, _carUpgrade, _weaponName, _weaponUpgrade;

        /// <summary>
        /// Set when SetUpPlayerInfo had to inject dependencies before Awake ran. Awake still
        /// injects afterwards, but the flag makes it skip the cube-mode toggle.
        /// </summary>
        private bool _initedFromOutside;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            if (_initedFromOutside)
            {
                return;
            }
            // The cube-mode marker is shown only in the GrabPoints game mode.
            _isCubeMode.SetActiveFast(GameModePicker.GameMode == GameMode.GrabPoints);
        }

        public void Init(bool isPlayerTeam)
        {
            _teamBand.color = (isPlayerTeam ? _playerColor : _enemyColor);
        }

        public void Waiting()
        {
            _waiting.SetActiveFast(true);
            _icon.gameObject.SetActiveFast(false);
            // The nickname field is reused for the localized waiting text, and the icon and stats
            // are hidden. The _selected highlight is left as it was.
            _nicknameText.SetText(_localizationData.Get("WaitingForPlayers"));
            _stats.SetActive(false);
        }

        public void ShowPlayer(ScoreboardPlayerState player)
        {
            // Cancels any wait still pending from an earlier call, so only the latest player state
            // gets drawn.
            StopAllCoroutines();
            // Coroutines cannot run on an inactive GameObject, so an inactive row is filled at
            // once. If that player's car does not exist yet, ShowPlayerInternal leaves the row
            // unchanged.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ShowPlayerRoutine(player));
            }
            else
            {
                ShowPlayerInternal(player);
            }
        }

        private IEnumerator ShowPlayerRoutine(ScoreboardPlayerState player)
        {
            // Polls once per frame. The loop only ends when a car with this UnitId appears, or
            // when StopAllCoroutines or deactivating the object stops it.
            while (CarScript.GetByUnitId(player.UnitId) == null)
            {
                yield return null;
            }
            ShowPlayerInternal(player);
        }

        private void ShowPlayerInternal(ScoreboardPlayerState player)
        {
            // Checked again because the inactive path in ShowPlayer reaches here without waiting.
            if (CarScript.GetByUnitId(player.UnitId) != null)
            {
                _fragsText.text = StringCache.ToStringFast(player.Kills);
                _deathsText.text = StringCache.ToStringFast(player.Deaths);
                _barrelsText.text = StringCache.ToStringFast(player.Items.Count);
                _nicknameText.text = _namesHolderRegistry.GetUnitName(player.UnitId);
                // The selection highlight marks the row whose UnitId equals the local Photon
                // player's ID.
                _selected.SetActiveFast(player.UnitId == PhotonNetwork.player.ID);
                _waiting.SetActiveFast(false);
                _icon.gameObject.SetActiveFast(true);
                CarUpgradeDef carUpgradeDef = CarScript.GetByUnitId(player.UnitId)._upgradeDef;
                WeaponUpgradeDef weaponUpgradeDef = CarScript.GetByUnitId(player.UnitId).WeaponController.WeaponUpgradeDef;
                // The car and weapon base definitions are looked up by the ItemId of the upgrade
                // definitions the live car carries. The row therefore shows what that car actually
                // has in the match.
                SetUpPlayerInfo(_definitionsContainer.Defs.CarDefDict[carUpgradeDef.ItemId], carUpgradeDef, _definitionsContainer.Defs.WeaponDefDict[weaponUpgradeDef.ItemId], weaponUpgradeDef);
                _stats.SetActive(true);
            }
        }

        public void ShowPlayer()
        {
            // Previews the local player before any scoreboard state exists. The counters read zero
            // and the name is the Photon player name.
            _fragsText.text = "0";
            _deathsText.text = "0";
            _barrelsText.text = "0";
            _nicknameText.text = PhotonNetwork.playerName;
            _selected.SetActiveFast(true);
            _waiting.SetActiveFast(false);
            _stats.SetActive(true);
            CarState activeCarClone = _carsModule.ActiveCarClone;
            // All four definitions come from ids stored on the active car clone, each looked up in
            // its own dictionary.
            SetUpPlayerInfo(_definitionsContainer.Defs.CarDefDict[activeCarClone.CarId], _definitionsContainer.Defs.CarUpgradeDefDict[activeCarClone.UpgradeId], _definitionsContainer.Defs.WeaponDefDict[activeCarClone.MainWeaponId], _definitionsContainer.Defs.WeaponUpgradeDefDict[activeCarClone.MainWeaponUpgradeId]);
            _icon.gameObject.SetActiveFast(true);
            // Overrides the colour Init set, since this row always stands for the local player.
            _teamBand.color = _playerColor;
        }

        public void SetUpPlayerInfo(CarDef carDef, CarUpgradeDef carUpgradeDef, WeaponDef weaponDef, WeaponUpgradeDef weaponUpgradeDef)
        {
            // Lets callers fill the row before its Awake has run. BuildUp fills the injected
            // fields, and the flag tells the later Awake to skip its mode check.
            if (_localizationData == null || _spritesDatabase == null || _rarity == null)
            {
                _initedFromOutside = true;
                ContainerHolder.Container.BuildUp(this);
            }
            _carName.text = _localizationData.Get(carDef.Name);
            // The car and weapon names are tinted with the colour of their rarity entry.
            _carName.color = _rarity.GetRarity(carDef.Rarity).Color;
            // Levels are zero-based in the definitions and shown one-based: Level 0 displays as 1,
            // Level 4 as 5.
            _carUpgrade.text = StringCache.ToStringFast(carUpgradeDef.Level + 1);
            _weaponUpgrade.text = StringCache.ToStringFast(weaponUpgradeDef.Level + 1);
            _weaponName.text = _localizationData.Get(weaponDef.Name);
            _weaponName.color = _rarity.GetRarity(weaponDef.Rarity).Color;
            _icon.gameObject.SetActiveFast(true);
            _icon.sprite = _spritesDatabase.GetSprite(carDef.Icon);
        }
    }
}
