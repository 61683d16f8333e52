/*
 * On start, punches the scale once by _scale over _duration, with _vibrato setting the shake count
 * and _elasticity how far it rebounds past rest.
 */
using DG.Tweening;
using UnityEngine;

namespace DesertWars
{
    public partial class TweenBlinkingText : MonoBehaviour
    {
        [SerializeField] private Vector3 _scale;
        [SerializeField] private float _duration;
        [SerializeField] private int _vibrato;
        [SerializeField] private float _elasticity;

        private void Start()
        {
            transform.DOPunchScale(_scale, _duration, _vibrato, _elasticity);
        }
    }
}
