// Stand-in for TextMeshPro (TMPro): texts as property bags, font assets found by name, the default
// font, and the input field the game types into. Width is measured roughly: half the font size per
// character.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
    }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_FontAsset : ScriptableObject
    {
        public TMP_FontAsset() { }
        public TMP_FontAsset(IntPtr pointeur) : base(pointeur) { }
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; internal set; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected TMP_Text() { }
        protected TMP_Text(IntPtr pointeur) : base(pointeur) { }

        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; } = TMP_Settings.defaultFontAsset;
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }
        public int maxVisibleLines { get; set; } = 99999;

        /// <summary>Taille voulue du texte donné : largeur ≈ caractères × taille × 0,5.</summary>
        public Vector2 GetPreferredValues(string texte) =>
            new Vector2((texte ?? "").Length * fontSize * 0.5f, fontSize * 1.2f);
    }

    public class TextMeshProUGUI : TMP_Text
    {
        public TextMeshProUGUI() { }
        public TextMeshProUGUI(IntPtr pointeur) : base(pointeur) { }
    }

    /// <summary>Champ de saisie ; il a le clavier quand <see cref="isFocused"/>.</summary>
    public class TMP_InputField : UIBehaviour
    {
        public TMP_InputField() { }
        public TMP_InputField(IntPtr pointeur) : base(pointeur) { }

        public string text { get; set; } = "";
        public bool isFocused { get; internal set; }

        public void ActivateInputField()
        {
            isFocused = true;
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField() => isFocused = false;
    }
}
