using UnityEngine;

// The health pack's low-quality light beam: a mesh whose colour the pack sets by who picked it up.
public class LightRay : MonoBehaviour
{
    [SerializeField] private Renderer _renderer;

    public void SetColor(Color color)
    {
        _renderer.material.color = color;
    }
}
