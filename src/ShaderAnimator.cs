using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Plays animations of a UI graphic's shader: each drives one float property of its own copy of the material along a curve.
public class ShaderAnimator : MonoBehaviour
{
    [Serializable]
    public class ShaderAnimation
    {
        public string Property;
        public AnimationCurve Curve;
        public float Duration;
    }

    [SerializeField] private Graphic _graphic;
    [SerializeField] private ShaderAnimation[] _animations;

    private Material _material;

    private void Awake()
    {
        _material = _graphic.material = new Material(_graphic.material);
    }

    public void DoAnimations()
    {
        foreach (var animation in _animations)
        {
            StartCoroutine(Animate(animation));
        }
    }

    private IEnumerator Animate(ShaderAnimation animation)
    {
        for (var time = 0f; time < animation.Duration; time += Time.deltaTime)
        {
            _material.SetFloat(animation.Property, animation.Curve.Evaluate(time / animation.Duration));
            yield return null;
        }
        _material.SetFloat(animation.Property, animation.Curve.Evaluate(1f));
    }
}
