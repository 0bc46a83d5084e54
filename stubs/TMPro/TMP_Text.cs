// Stand-in for TextMeshPro (TMPro) text: TMP_Text, TextMeshProUGUI, font asset, settings. No drawing.
// Serialized fields: TMP_Text _text, _font, _fontSize, _alignment, _maxVisibleCharacters.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
        MidlineLeft = 4097
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public static class TMP_Settings
    {
        private static TMP_FontAsset _defaultFont;

        /// <summary>
        /// The stub makes an empty font asset on first use, unlike TMP, which returns the default
        /// font set in its TMP Settings asset.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (_defaultFont == null)
                {
                    _defaultFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
                    _defaultFont.name = "Default Font";
                }

                return _defaultFont;
            }
        }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex Tag = new Regex("</?[A-Za-z#][^<>]*>");

        [SerializeField] private string _text = "";
        [SerializeField] private TMP_FontAsset _font;
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private int _maxVisibleCharacters = 99999;
        [NonSerialized] private TMP_TextInfo _textInfo;

        public virtual string text { get => _text; set => _text = value ?? ""; }
        public TMP_FontAsset font { get => _font; set => _font = value; }
        public float fontSize { get => _fontSize; set => _fontSize = value; }
        public TextAlignmentOptions alignment { get => _alignment; set => _alignment = value; }
        public int maxVisibleCharacters { get => _maxVisibleCharacters; set => _maxVisibleCharacters = value; }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        // Updated by ForceMeshUpdate, as TMP does when it regenerates the mesh.
        public TMP_TextInfo textInfo => _textInfo ??= new TMP_TextInfo();

        // The text as shown: without rich-text tags.
        private string ParsedText => Tag.Replace(_text ?? "", "");

        /// <summary>
        /// Here it only stores the tag-stripped character count in textInfo; TMP rebuilds the text
        /// mesh and fills the rest of textInfo as well.
        /// </summary>
        public void ForceMeshUpdate() => textInfo.characterCount = ParsedText.Length;

        // An estimate: half an em per character of the longest line, 1.2 em per line.
        public Vector2 GetPreferredValues()
        {
            string[] lines = ParsedText.Split('\n');
            int longest = 0;

            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);

            return new Vector2(longest * _fontSize * 0.5f, lines.Length * _fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
