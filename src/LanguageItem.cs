/*
 * A selectable language row: SetSelected tints the marker image and the name with _colors[1] when
 * selected and _colors[0] otherwise, so _colors needs at least two entries.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class LanguageItem : MonoBehaviour
{
    [SerializeField] private Image _selected;
    [SerializeField] private Color[] _colors;
    public TextMeshProUGUI Name;
    public Button Button;
    public string Language;
    public int LanguageId;

    public void SetSelected(bool isSelected)
    {
        _selected.color = _colors[isSelected ? 1 : 0];
        Name.color = _colors[isSelected ? 1 : 0];
    }
}
