// Stand-in for TextMesh Pro's TMP_Text: the base of the TMP text components, holding the text and its settings.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex TagPattern = new Regex("<[^<>]*>");
        private static readonly Regex FormatPattern = new Regex(@"\{(\d+)(?::(\d+))?\}");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected TextRenderFlags m_renderMode = TextRenderFlags.Render;
        [NonSerialized] private TMP_TextInfo m_textInfo;
        [NonSerialized] private string m_textInfoSource;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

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

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set => m_enableAutoSizing = value;
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public bool richText
        {
            get => m_isRichText;
            set => m_isRichText = value;
        }

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }

        public Vector4 margin
        {
            get => m_margin;
            set => m_margin = value;
        }

        public TextRenderFlags renderMode
        {
            get => m_renderMode;
            set => m_renderMode = value;
        }

        /// <summary>The characters of the parsed text, rebuilt when the text has changed.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || m_textInfoSource != m_text)
                {
                    ForceMeshUpdate();
                }
                return m_textInfo;
            }
        }

        /// <summary>An estimate: the longest line at about half the font size a character, plus the margins.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in GetParsedText().Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * m_fontSize * 0.5f + m_margin.x + m_margin.z;
            }
        }

        /// <summary>An estimate: the number of lines times 1.2 times the font size, plus the margins.</summary>
        public float preferredHeight
        {
            get
            {
                int lines = m_text.Length == 0 ? 0 : GetParsedText().Split('\n').Length;
                return lines * m_fontSize * 1.2f + m_margin.y + m_margin.w;
            }
        }

        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText?.ToString();
        }

        public void SetText(string sourceText, float arg0)
        {
            text = Format(sourceText, arg0);
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            text = Format(sourceText, arg0, arg1);
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            text = Format(sourceText, arg0, arg1, arg2);
        }

        /// <summary>Replaces {i} with the i-th value, and {i:n} with it to n decimals, as TMP's SetText does.</summary>
        private static string Format(string sourceText, params float[] args)
        {
            if (sourceText == null)
            {
                return "";
            }
            return FormatPattern.Replace(sourceText, m =>
            {
                int index = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                if (index >= args.Length)
                {
                    return m.Value;
                }
                int decimals = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
                float arg = args[index];
                if (float.IsNaN(arg) || Math.Abs(arg) > 1e27f)
                {
                    return arg.ToString("F" + decimals, CultureInfo.InvariantCulture);
                }
                decimal value = Math.Round((decimal)arg, Math.Min(decimals, 15), MidpointRounding.AwayFromZero);
                return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
            });
        }

        /// <summary>The text without its rich-text tags (when rich text is on).</summary>
        public string GetParsedText()
        {
            return m_isRichText ? TagPattern.Replace(m_text, "") : m_text;
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            string parsed = GetParsedText();
            var info = new TMP_TextInfo();
            info.characterCount = parsed.Length;
            info.characterInfo = new TMP_CharacterInfo[parsed.Length];
            for (int i = 0; i < parsed.Length; i++)
            {
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = parsed[i],
                    index = i,
                    isVisible = !char.IsWhiteSpace(parsed[i]) && i < m_maxVisibleCharacters
                };
            }
            m_textInfo = info;
            m_textInfoSource = m_text;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>The characters of a text, as the last mesh update parsed them.</summary>
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public bool isVisible;
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
        Justified
    }

    public enum TextRenderFlags
    {
        DontRender = 0,
        Render = 255
    }
}
