using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // Sits on a point of a car and puts the car's copy of a HUD widget prefab (health bar, target marker, offscreen
    // indicator) on screen, following this point through its AlignToWorldObject.
    public class WidgetSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject _widgetPrefab;

        public GameObject Widget { get; private set; }

        // Without a parent the widget goes to the HUD's layer of world-aligned widgets, whose rect it is laid out in.
        public void ForceSpawn()
        {
            ForceSpawn(ContainerHolder.Container.Resolve<HUD>().healthbars);
        }

        public void ForceSpawn(Transform parent)
        {
            Widget = Instantiate(_widgetPrefab, parent);
            Widget.GetComponent<AlignToWorldObject>().Target = transform;
        }

        public void ForceDestroy()
        {
            if (Widget != null)
            {
                Destroy(Widget);
            }
        }
    }
}
