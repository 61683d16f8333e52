using ElroZo.Achievements;
using DarkTonic.MasterAudio;
using LordaraLib.SharedLogic;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class PremiumShopItemBase : MonoBehaviour
    {
        /// <summary>
        /// Base for shop entries; redraws prices when store products load and free labels when the
        /// locale changes.
        /// </summary>
        protected virtual void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            // These static and long-lived events keep a reference to this item until OnDestroy
            // unsubscribes them.
            _purchaser.OnProductsLoaded += UpdatePrice;
            Localization.OnChangeLocale += UpdateFreeLabels;
            
            // The badge starts hidden and appears only through SetAsBestOffer.
            _bestOffer.SetActive(false);
            // Includes inactive children, so buttons enabled later also play the click sound.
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
        }

        /// <summary>
        /// Hooks that do nothing here; subclasses override those that apply.
        /// </summary>
        protected virtual void UpdatePrice(){}
        
        protected virtual void UpdateView(){}
        
        public virtual void OnClickBuy(){}
        
        protected virtual void UpdateFreeLabels(){}

        public void SetAsBestOffer()
        {
            _bestOffer.SetActiveFast(true);
        }
        
        public void SetAsPopular()
        {
            // Not every entry has a popular badge, so a missing one is ignored.
            if (_popular == null)
            {
                return;
            }
            
            _popular.SetActiveFast(true);
        }

        public void ShowParticles()
        {
            if (_freeStuffFrame != null)
            {
                _freeStuffFrame.SetActiveFast(true);
            }
            
            foreach (var particle in _particles) 
            {
                // The object is activated before Play so the particle system can actually emit.
                particle.gameObject.SetActiveFast(true);
                particle.Play();
            }
        }
        
        public void HideParticles()
        {
            if (_freeStuffFrame != null)
            {
                _freeStuffFrame.SetActiveFast(false);
            }
            
            foreach (var particle in _particles)
            {
                // Stopped before deactivation, so a later ShowParticles starts each system again.
                particle.Stop();
                particle.gameObject.SetActiveFast(false); 
            }
        }
    }
}
