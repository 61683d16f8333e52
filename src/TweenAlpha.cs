using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class TweenAlpha : MonoBehaviour
{
    private Material _material;
    private Tweener _tweener;

    void OnEnable()
    {
        // Kills only this object's fade loop from an earlier enable, not other objects' tweens.
        _tweener?.Kill();
        _material = GetComponent<Image>().material;
        // The material is shared by every Image that uses it, so the fade shows on all of them.
        _material.DOFade(1, 0.01f);
        StartCoroutine(DoTweenAlpha());
    }

    IEnumerator DoTweenAlpha()
    {
        // Waits one frame so the reset to full alpha lands before the endless yoyo fade to 0
        // starts.
        yield return new WaitForEndOfFrame();
        _tweener = _material.DOFade(0f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }
}
