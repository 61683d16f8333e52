// Stand-in for TextMesh Pro (TMPro): text components that keep their text, font settings and colour and draw nothing;
// SetText formats its numbers as TMP does ("{0}" as written, "{0:2}" with two decimals).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Each property reads and writes its own serialized field, and only the text setter turns null
    /// into an empty string; every SetText overload ends by setting the text property.
    /// </summary>
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] float m_fontSizeMax = 72f;
        [SerializeField] Material m_sharedMaterial;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText.ToString();
        public void SetText(string sourceText, float arg0) => SetText(sourceText, arg0, 0f, 0f);
        public void SetText(string sourceText, float arg0, float arg1) => SetText(sourceText, arg0, arg1, 0f);
        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            var args = new[] { arg0, arg1, arg2 };
            text = Regex.Replace(sourceText, @"\{([0-2])(?::(\d))?\}", m =>
            {
                var value = args[m.Groups[1].Value[0] - '0'];
                return m.Groups[2].Success
                    ? value.ToString("F" + m.Groups[2].Value, CultureInfo.InvariantCulture)
                    : value.ToString(CultureInfo.InvariantCulture);
            });
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
