/*
 * Passes itself to ContainerHolder.Container.BuildUp, then binds the sibling Carousel to ten items
 * named by index.
 */
using UnityDI;
using UnityEngine;

public partial class GarageCarousel : MonoBehaviour
{
    [SerializeField] private GameObject prefab;

    private void Start()
    {
        ContainerHolder.Container.BuildUp(this);

        var carousel = GetComponent<Carousel>();
        carousel.Init(10, prefab, (go, i) =>
        {
            go.name = "Item(" + i + ")";
        });
    }
}
