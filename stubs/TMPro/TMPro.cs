/*
 * Stand-in for TextMesh Pro: text components and font assets keep what is set on them; nothing
 * is drawn. The settings' default font stands for the one the package ships.
 */
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { Left = 257, Center = 258, Right = 260, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100 }
    public enum TextOverflowModes { Overflow, Ellipsis }
    public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_FontAsset : ScriptableObject { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; } = new TMP_FontAsset { name = "LiberationSans SDF" };
    }

    public class TMP_Text : MonoBehaviour
    {
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize;
        public Color color = Color.white;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public bool richText = true;
        public bool raycastTarget = true;
        public string text = "";
        public FontStyles fontStyle;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
