/*
 * Binds the Carousel on this GameObject to ten items, naming each instance and its child Text
 * after its index.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class CarouselTest : MonoBehaviour
{
    [SerializeField] private GameObject prefab;

    private void Start()
    {
        var carousel = GetComponent<Carousel>();
        carousel.Init(10, prefab, (go, i) =>
        {
            go.name = "Item(" + i + ")";
            go.GetComponentInChildren<Text>().text = "Item(" + i + ")";
        });
    }
}
