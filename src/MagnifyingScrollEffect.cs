/*
 * On start, caches the ScrollRect on this object and the screen's horizontal center, half of
 * Screen.width.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class MagnifyingScrollEffect : MonoBehaviour
{
    private ScrollRect _scrollrect;
    private float _screenCenter;

    private void Start()
    {
        _scrollrect = GetComponent<ScrollRect>();
        _screenCenter = Screen.width / 2f;
    }
}
