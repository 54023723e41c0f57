// Stand-in for TextMeshPro (Unity's package can't be had here): a UI text that keeps what is set
// and measures its text from its length, font size and character spacing.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left = 257, Center = 514, Right = 516 }

    public enum TextOverflowModes { Overflow, Ellipsis }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public sealed class TMP_FontAsset : Object { }

    public class TextMeshProUGUI : Graphic
    {
        /// <summary>Average advance of a glyph as a share of the font size.</summary>
        const float Advance = 0.55f;
        static readonly Regex Tags = new("<[^>]*>");

        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public float characterSpacing { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;

        /// <summary>The text as drawn: rich-text tags left out.</summary>
        public string GetParsedText() => Parse(text);

        /// <summary>Character spacing is in hundredths of an em, added after every glyph.</summary>
        public Vector2 GetPreferredValues(string value)
        {
            return new Vector2(Parse(value).Length * fontSize * (Advance + characterSpacing / 100f), fontSize * 1.2f);
        }

        string Parse(string value) => richText ? Tags.Replace(value ?? "", "") : value ?? "";
    }
}
