// Stand-in for TextMeshPro (TMPro): the UI text component holding its text and color; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        [SerializeField] string m_text = string.Empty;

        public string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
    }
}
