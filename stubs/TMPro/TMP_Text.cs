// Stand-in for TextMesh Pro's TMP_Text: the base of the TMP text components, holding the text and its settings.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Holds the text and settings without laying out or drawing anything, so nothing that TMP
    /// derives from the text mesh is available.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex FormatPattern = new Regex(@"\{(\d+)(?::(\d+))?\}");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected TextRenderFlags m_renderMode = TextRenderFlags.Render;

        public virtual string text
        {
            get => m_text;
            // Setting the text only stores it here; TMP_Text also marks its layout and mesh for
            // rebuild.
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
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>
    /// Only Render is defined here; TMP's TextRenderFlags also has DontRender (0).
    /// </summary>
    public enum TextRenderFlags
    {
        Render = 255
    }
}
