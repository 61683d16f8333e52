using UnityEngine;

namespace DesertWars
{
    // Sits on a point of a car and puts the car's copy of a HUD widget prefab (health bar, target marker, offscreen
    // indicator) on screen, following this point through its AlignToWorldObject.
    public class WidgetSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject _widgetPrefab;

        public GameObject Widget { get; private set; }

        // With no parent given, the widget joins the HUD's layer of widgets over the cars.
        public void ForceSpawn()
        {
            ForceSpawn(UnityDI.ContainerHolder.Container.Resolve<HUD>().healthbars);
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
