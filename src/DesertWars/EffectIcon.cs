using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // A HUD icon of one effect on the player's car: the effect's sprite ("effect_" and its type) and its progress as the fill.
    public class EffectIcon : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _progress;

        [Inject] private SpritesDatabase _spritesDatabase;

        public Effect effect;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
        }

        public void SetEffect(Effect e)
        {
            effect = e;
            _icon.sprite = _spritesDatabase.GetSprite("effect_" + e.type);
        }

        private void Update()
        {
            _progress.fillAmount = effect.progress;
        }
    }
}
