/*
 * Shows one dot out of several for a scrollbar position: only the dot for the current value range
 * is enabled. The mapping runs on every value change of the required Scrollbar.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Scrollbar))]
public partial class DotScrollbar : MonoBehaviour
{
    [SerializeField] private Image[] _dots;
    private Scrollbar _scrollbar;
    private int _currentIdx;

    private void Awake()
    {
        _scrollbar = GetComponent<Scrollbar>();
        _scrollbar.onValueChanged.AddListener(OnValueChanged);
        for (int i = 0; i < _dots.Length; i++)
        {
            // At start only the first dot is enabled.
            _dots[i].enabled = i == 0;
        }
    }

    private void OnDestroy()
    {
        // Removes every listener on the scrollbar, not only the one added in Awake.
        _scrollbar.onValueChanged.RemoveAllListeners();
    }
    
    private void OnValueChanged(float value)
    {
        // Example: a value of 0.65 gives 6 / 3 = 2, and 1.0 gives 3. Indices past the last dot are
        // clamped to it.
        _currentIdx = ((int) (value * 10)) / 3;
        if (_currentIdx >= _dots.Length)
        {
            _currentIdx = _dots.Length - 1;
        }
        
        for (int i = 0; i < _dots.Length; i++)
        {
            _dots[i].enabled = i == _currentIdx;
        }
    }
}
