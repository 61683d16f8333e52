/*
 * Sets the renderer's reflection probe usage to the chosen value while this component is enabled.
 * It puts back the value read in Awake when the component is disabled.
 */
using UnityEngine;

public partial class SetMeshRendererSettings : MonoBehaviour
{
    [SerializeField] private Renderer _renderer;
    [SerializeField] private UnityEngine.Rendering.ReflectionProbeUsage _reflectionProbeUsage;

    private UnityEngine.Rendering.ReflectionProbeUsage _defaultReflectionProbeUsage;

    private void Awake()
    {
        // Awake runs before the first OnEnable, so the value saved here is the original one and
        // not the override.
        _defaultReflectionProbeUsage = _renderer.reflectionProbeUsage;
    }

    private void OnEnable()
    {
        _renderer.reflectionProbeUsage = _reflectionProbeUsage;
    }

    private void OnDisable()
    {
        _renderer.reflectionProbeUsage = _defaultReflectionProbeUsage;
    }

    private void Reset()
    {
        // Unity calls Reset in the editor when the component is added or reset, which fills in the
        // renderer from the same object.
        _renderer = GetComponent<Renderer>();
    }
}
