using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityEngine;

namespace DesertWars
{
    // The HUD arrow at the screen's edge that points at an enemy car out of view, with the number of cubes the car carries.
    // Its car is the target of the AlignToWorldObject beside it, which it turns off, since it places itself.
    [RequireComponent(typeof(AlignToWorldObject))]
    public class OffscreenIndicator : MonoBehaviour
    {
        [SerializeField] private GameObject _content;
        [SerializeField] private RectTransform _arrow;
        [SerializeField] private TextMeshProUGUI _score;

        private AlignToWorldObject _align;

        public int Score
        {
            set { _score.SetText(value > 0 ? StringCache.ToStringFast(value) : string.Empty); }
        }

        private void Awake()
        {
            _align = GetComponent<AlignToWorldObject>();
            _align.enabled = false;
        }

        private void LateUpdate()
        {
            if (_align.Target == null)
            {
                return;
            }

            var point = Camera.main.WorldToViewportPoint(_align.Target.position);
            // Behind the camera the projection is mirrored, so the direction from the screen's centre is turned back.
            var dir = point.z < 0 ? new Vector2(0.5f - point.x, 0.5f - point.y) : new Vector2(point.x - 0.5f, point.y - 0.5f);
            var onScreen = point.z > 0 && Mathf.Abs(dir.x) <= 0.5f && Mathf.Abs(dir.y) <= 0.5f;
            _content.SetActive(!onScreen);
            if (onScreen)
            {
                return;
            }

            // The direction is stretched until it meets the edge of the parent's rect.
            var edge = dir * (0.5f / Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y)));
            var rect = ((RectTransform)transform.parent).rect;
            transform.localPosition = new Vector3(rect.center.x + edge.x * rect.width, rect.center.y + edge.y * rect.height, 0f);
            _arrow.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
        }
    }
}
