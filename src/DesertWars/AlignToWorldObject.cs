using UnityEngine;

namespace DesertWars
{
    // Keeps a HUD widget over a world object: each frame the widget moves to where the main camera shows the target,
    // within its parent's rect.
    public class AlignToWorldObject : MonoBehaviour
    {
        public Transform Target { get; set; }

        private void LateUpdate()
        {
            if (Target == null)
            {
                return;
            }

            var point = Camera.main.WorldToViewportPoint(Target.position);
            var rect = ((RectTransform)transform.parent).rect;
            transform.localPosition = new Vector3(rect.x + point.x * rect.width, rect.y + point.y * rect.height, 0f);
        }
    }
}
