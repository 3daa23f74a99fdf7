// TextMeshPro 패키지의 대역: TMPro의 TMP_Text, TextMeshProUGUI, TMP_FontAsset과 정렬·줄바꿈 값.
// 글꼴을 그리지 않고, 크기는 글자 수와 글자 크기로 잰다. TMP의 셰이더 이름은 여기서 등록한다.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center }
    public enum TextWrappingModes { NoWrap, Normal }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        static readonly Shader defaultShader;

        // TMP가 들고 오는 셰이더 이름들
        static TMP_Text()
        {
            defaultShader = Shader.Register("TextMeshPro/Distance Field");
            Shader.Register("TextMeshPro/Mobile/Distance Field");
            Shader.Register("TextMeshPro/Distance Field Overlay");
            Shader.Register("TextMeshPro/Mobile/Distance Field Overlay");
        }

        Material ownFontMaterial;
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TMP_FontAsset font { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        // 이 글자만의 머터리얼. 셰이더는 TMP 기본
        public Material fontMaterial => ownFontMaterial ??= new Material(defaultShader);

        // 글자 폭 = 크기의 절반, 줄 높이 = 크기의 1.2배. 줄바꿈이 켜져 있으면 width에서 꺾는다
        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            float full = (value ?? "").Length * fontSize * 0.5f;
            int lines = textWrappingMode == TextWrappingModes.Normal && width > 0f && full > width ? Mathf.CeilToInt(full / width) : 1;
            return new Vector2(lines > 1 ? width : full, lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
