// Unity UI(uGUI) 패키지의 대역: UnityEngine.UI의 Graphic, Image, RawImage.
// 그리는 장치가 없어 색·머터리얼·채우기 값을 갖고만 있다.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;

        // 다시 그릴 화면이 없다
        public virtual void SetMaterialDirty() { }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Filled }
        public enum FillMethod { Horizontal, Vertical }
        public enum OriginVertical { Bottom, Top }

        float fill = 1f;
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public int fillOrigin { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}
