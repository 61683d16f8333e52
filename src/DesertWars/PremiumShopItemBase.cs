/*
 * Base for shop tiles. It fills the [Dependency] services, holds the serialized labels, images,
 * blocker and badges, and exposes virtual hooks for subclasses to fill. Awake wires UpdatePrice to
 * the purchaser's product loading and UpdateFreeLabels to locale changes; OnDestroy removes both
 * and any countdowns. Countdowns start on the shared UpdateProvider through RestartOnProvider and
 * are kept in _adsCooldown and _dailyCooldown so StopOnProvider can end them. The badge and
 * particle methods switch extra decoration on and off.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class PremiumShopItemBase : MonoBehaviour
    {
        [Dependency] protected Purchaser _purchaser;
        [Dependency] protected Rarity _rarity;
        [Dependency] protected SpritesDatabase _spritesDatabase;
        [Dependency] protected FreeStuffModule _freeStuffModule;
        [Dependency] protected SharedTime _sharedTime;
        [Dependency] protected UpdateProvider _updateProvider;
        [Dependency] protected Gui _gui;
        [Dependency] protected AdsManager _ads;
        [Dependency] protected PlayerIdentity _playerIdentity;
        [Dependency] protected GameStatisticsModule _gameStatisticsModule;
        [Dependency] public LocalizationData Localization;
        [Dependency] protected DialogUtils _dialogUtils;

        [SerializeField] protected TMP_Text Price;
        [SerializeField] protected TMP_Text Name;
        [SerializeField] protected Image Icon;
        [SerializeField] protected TMP_Text _freeLabel;
        [SerializeField] protected Image _border;
        [SerializeField] protected GameObject _blocker;
        /// <summary>
        /// The buy and free click handlers check this flag; when it is false, a tap on the tile
        /// only plays the click sound.
        /// </summary>
        [SerializeField] protected bool _clickable = true;
        [SerializeField] private GameObject _bestOffer;
        [SerializeField] private GameObject _popular;
        [SerializeField] private GameObject _freeStuffFrame;
        [SerializeField] private ParticleSystem[] _particles;

        /// <summary>
        /// The pack handed to a subclass's Def setter. It stays null until then, and the update
        /// methods check for that before drawing.
        /// </summary>
        protected ShopItemDef _def;
        protected Button _btn;
        protected FreeStuffModule.CooldownTypes _moneyType;
        /// <summary>
        /// The countdown coroutines write this each time they read the remaining wait.
        /// </summary>
        protected TimeSpan _timeLeft;
        /// <summary>
        /// Handles returned by RestartOnProvider. Each stays null until its countdown first starts,
        /// which StopOnProvider allows for.
        /// </summary>
        protected Coroutine _adsCooldown;
        protected Coroutine _dailyCooldown;

        /// <summary>
        /// A subclass's UpdatePrice sets this; MoneyShopItem's UpdateFreeLabels uses it to skip
        /// paid items.
        /// </summary>
        public bool IsFree { get; protected set; }

        protected virtual void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            // Prices can arrive after the tile is built, so every products-loaded event reruns
            // UpdatePrice.
            _purchaser.OnProductsLoaded += UpdatePrice;
            Localization.OnChangeLocale += UpdateFreeLabels;
            
            // The best-offer badge starts hidden until SetAsBestOffer shows it.
            _bestOffer.SetActive(false);
            // The true argument also finds buttons on inactive children, so every button plays the
            // click sound alongside its own handlers.
            var buttons = GetComponentsInChildren<Button>(true);
            foreach (var btn in buttons)
            {
                btn.onClick.AddListener( () =>
                {
                    MasterAudio.PlaySound("UiClick");
                });
            }
        }

        protected virtual void OnDestroy()
        {
            _purchaser.OnProductsLoaded -= UpdatePrice;
            Localization.OnChangeLocale -= UpdateFreeLabels;
            // The countdowns run on the update provider, so they end with the item here.
            StopOnProvider(_adsCooldown);
            StopOnProvider(_dailyCooldown);
        }

        /// <summary>
        /// Countdowns run on the update provider, so they go on while the shop is hidden; one of
        /// each kind runs at a time, the new one in place of the one given.
        /// </summary>
        protected Coroutine RestartOnProvider(Coroutine running, IEnumerator routine)
        {
            StopOnProvider(running);
            return _updateProvider.StartCoroutine(routine);
        }

        /// <summary>
        /// StopCoroutine must be called on the MonoBehaviour that started the coroutine, so the
        /// provider stops it here; null means none was started.
        /// </summary>
        protected void StopOnProvider(Coroutine running)
        {
            if (running != null)
            {
                _updateProvider.StopCoroutine(running);
            }
        }

        /// <summary>
        /// These hooks do nothing here; MoneyShopItem and PremiumShopItem override them.
        /// </summary>
        protected virtual void UpdatePrice(){}
        
        protected virtual void UpdateView(){}
        
        public virtual void OnClickBuy(){}
        
        protected virtual void UpdateFreeLabels(){}

        public void SetAsBestOffer()
        {
            _bestOffer.SetActiveFast(true);
        }
        
        /// <summary>
        /// Unlike the best-offer badge, the popular badge may be absent, so a missing one is
        /// skipped.
        /// </summary>
        public void SetAsPopular()
        {
            if (_popular == null)
            {
                return;
            }
            
            _popular.SetActiveFast(true);
        }

        /// <summary>
        /// The free-stuff frame is optional. Each particle system's object is switched on, then the
        /// system is played.
        /// </summary>
        public void ShowParticles()
        {
            if (_freeStuffFrame != null)
            {
                _freeStuffFrame.SetActiveFast(true);
            }
            
            foreach (var particle in _particles) 
            {
                particle.gameObject.SetActiveFast(true);
                particle.Play();
            }
        }
        
        /// <summary>
        /// The reverse order: each system is stopped, then its object is switched off.
        /// </summary>
        public void HideParticles()
        {
            if (_freeStuffFrame != null)
            {
                _freeStuffFrame.SetActiveFast(false);
            }
            
            foreach (var particle in _particles)
            {
                particle.Stop();
                particle.gameObject.SetActiveFast(false); 
            }
        }
    }
}
