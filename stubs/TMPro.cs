// Stand-in for the text package (TMPro): a text component that holds what it shows; adding a
// TextMeshPro puts a MeshRenderer on its object, as in the engine.
using UnityEngine;

namespace TMPro
{
    public enum TextWrappingModes { NoWrap }
    public enum TextAlignmentOptions { Bottom }

    public class TMP_FontAsset : Object { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; } = new TMP_FontAsset { name = "Default" };
    }

    public class TMP_Text : MonoBehaviour
    {
        public TMP_FontAsset font;
        public string text;
        public Color color;
        public float fontSize;
        public TextWrappingModes textWrappingMode;
        public TextAlignmentOptions alignment;
        public RectTransform rectTransform { get; } = new RectTransform();
    }

    public class TextMeshPro : TMP_Text
    {
        private void Awake() => gameObject.AddComponent<MeshRenderer>();
    }
}
