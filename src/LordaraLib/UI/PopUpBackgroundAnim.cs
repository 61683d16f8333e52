/*
 * Fades the CanvasGroup's alpha over _duration seconds, activating the object before a fade-in and
 * deactivating it after a fade-out.
 */
using DG.Tweening;
using UnityEngine;

namespace LordaraLib.UI
{
    // Fades a popup's background in when it is shown and out before it is hidden.
    [RequireComponent(typeof(CanvasGroup))]
    public class PopUpBackgroundAnim : MonoBehaviour
    {
        [SerializeField] private float _duration = 0.2f;

        private Tweener _tweener;

        public void SetActive(bool active)
        {
            var group = GetComponent<CanvasGroup>();
            // Killing the running tween stops a fade-out's OnComplete from deactivating the object
            // after a newer show.
            _tweener?.Kill();
            if (active)
            {
                gameObject.SetActive(true);
                group.alpha = 0f;
            }
            _tweener = DOTween.To(() => group.alpha, a => group.alpha = a, active ? 1f : 0f, _duration);
            if (!active)
            {
                _tweener.OnComplete(() => gameObject.SetActive(false));
            }
        }
    }
}
