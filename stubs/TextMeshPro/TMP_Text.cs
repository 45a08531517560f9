// Stand-in for TextMeshPro (TMPro: TMP_Text, TextMeshProUGUI), written from this project's calls; not the package's code.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Text of the UI. Nothing is laid out or drawn: the text and its settings keep their values.</summary>
    public abstract class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }

        /// <summary>The colour's alpha.</summary>
        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
