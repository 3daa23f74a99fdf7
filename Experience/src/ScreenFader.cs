/*
 * Builds a world-space canvas when the component wakes, parented to the camera, with three
 * overlays: a fade image that stretches over the whole canvas, a photo and a text label. It starts
 * fully covered, with the photo and text hidden. Coroutines change each overlay's alpha over
 * Time.deltaTime: FadeTo drives the cover, PhotoIn, PhotoFadeOut and PhotoOut drive the photo, and
 * ShowTextRoutine and ShowTextHold drive the text. None of them stops another, so two routines on
 * one overlay both write to it every frame. Canvas units are millimetres, and the photo's size
 * comes from canvasDistance so that it spans a set horizontal angle.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 카메라 앞에 붙은 화면 막(월드 캔버스)으로 화면을 원하는 색으로 덮습니다.
/// 같은 캔버스에 사진과 문장을 띄우고 페이드할 수 있습니다.
/// 화면 막은 Awake에서 자동으로 만들어지며, 처음에는 완전히 덮인 상태로 시작합니다.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    [Header("페이드")]
    public Color fadeColor = Color.black;

    [Tooltip("페이드에 걸리는 시간(초)")]
    public float duration = 1f;

    [Tooltip("비워 두면 Main Camera를 사용")]
    public Camera targetCamera;

    public Color textColor = Color.white;

    [Tooltip("켜 두면 페이드 색이 어두우면 흰 글자, 밝으면 검은 글자로 자동 선택 (Text Color 무시)")]
    public bool autoTextContrast = true;

    [Header("텍스트")]
    [Tooltip("TMP 폰트 에셋. 비워 두면 TextMeshPro 기본 폰트(영문)를 사용")]
    public TMP_FontAsset font;

    public float fontSize = 24f;

    [Header("사진 연출")]
    [Tooltip("사진이 시야에서 차지하는 가로 각도(도). 원본 사진의 화각과 비슷하게 (보통 60~80)")]
    public float photoHorizontalFov = 70f;

    /// <summary>
    /// Canvas local units per metre. The canvas is scaled by the inverse, so 1 unit is 1 mm and a
    /// size like 360 x 160 is 0.36 m x 0.16 m.
    /// </summary>
    private const float UnitsPerMeter = 1000f;

    /// <summary>
    /// Distance from the camera to the canvas in metres. Build overwrites it, and FullPhotoSize
    /// depends on it, so photo sizes match the view only after Build has run.
    /// </summary>
    private float canvasDistance = 0.3f;

    // 내부
    private Image image;
    private RawImage photo;
    private TextMeshProUGUI label;
    private RectTransform canvasRect;

    /// <summary>
    /// Starts fully covered, so nothing behind the cover shows until a caller fades it out. Photo
    /// and text alphas of 0 also disable those graphics.
    /// </summary>
    void Awake()
    {
        Build();
        SetAlpha(1f);
        SetPhotoAlpha(0f);
        SetTextAlpha(0f);
    }

    private void Build()
    {
        if (!targetCamera) targetCamera = Camera.main;
        // Without a camera, Build stops here and image, photo and label stay null. Every public
        // method then returns early or changes nothing because of its null checks.
        if (!targetCamera) { Debug.LogError("[ScreenFader] Main Camera를 찾지 못했어요. Target Camera를 직접 넣어 주세요."); return; }

        // 캔버스는 카메라의 자식으로 카메라 앞 가까이(nearClipPlane + 0.05m)에 둡니다
        // (고개를 돌려도 따라옴). 배율은 1/1000을 씁니다.
        var go = new GameObject("ScreenFader_Canvas");
        go.transform.SetParent(targetCamera.transform, false);
        // Kept just past the near clip plane so the canvas isn't clipped, with a floor of 0.3 m. A
        // near plane of 0.1 gives max(0.3, 0.15) = 0.3, and a near plane of 0.5 gives 0.55.
        canvasDistance = Mathf.Max(0.3f, targetCamera.nearClipPlane + 0.05f);     // 0.30m 아래로는 내리지 않습니다.
        go.transform.localPosition = new Vector3(0f, 0f, canvasDistance);
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one / UnitsPerMeter;      // 1 단위 = 1mm
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.sortingOrder = 1000;                                 // 다른 월드 캔버스보다 앞
        canvasRect = (RectTransform)go.transform;
        // 사진·텍스트가 캔버스 밖으로 나가지 않도록 넉넉한 논리 영역(4m x 4m)을 둡니다.
        canvasRect.sizeDelta = new Vector2(4000f, 4000f);

        // 캔버스 전체를 덮는 페이드 이미지
        var fadeGo = new GameObject("Fade");
        fadeGo.transform.SetParent(go.transform, false);
        image = fadeGo.AddComponent<Image>();
        image.raycastTarget = false;
        var rt = image.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        // Full anchors with zero offsets stretch the fade image over the whole 4 m square canvas.
        rt.offsetMax = Vector2.zero;

        var photoGo = new GameObject("Photo");
        photoGo.transform.SetParent(go.transform, false);
        // The photo keeps its default pose here. PhotoIn sets its size, position and rotation each
        // time it runs.
        photo = photoGo.AddComponent<RawImage>();
        photo.raycastTarget = false;

        var textGo = new GameObject("Text");
        textGo.transform.SetParent(go.transform, false);
        label = textGo.AddComponent<TextMeshProUGUI>();
        if (font) label.font = font;
        label.fontSize = fontSize;
        label.alignment = TextAlignmentOptions.Center;
        label.textWrappingMode = TextWrappingModes.Normal;
        label.raycastTarget = false;
        label.text = "";
        // The text box is 360 x 160 units, that is 0.36 m x 0.16 m, and longer text wraps within
        // that width.
        label.rectTransform.sizeDelta = new Vector2(360f, 160f);

        DrawOnTop.Apply(image);
        DrawOnTop.Apply(photo);
        DrawOnTop.Apply(label);
    }

    // 화면 막 알파(0=투명, 1=완전히 막힘). 거의 0이면 이미지를 꺼 둡니다.
    public void SetAlpha(float a)
    {
        if (!image) return;
        var c = fadeColor; c.a = a;
        image.color = c;
        // Below 0.001 the image is disabled, so a fully faded cover isn't drawn at all, and
        // CurrentAlpha then reads 0 rather than the tiny stored alpha.
        image.enabled = a > 0.001f;
    }

    /// <summary>
    /// The alpha the cover actually shows at: 0 when the image is missing or disabled. Fades
    /// therefore start from what is on screen.
    /// </summary>
    private float CurrentAlpha
    {
        get { return image && image.enabled ? image.color.a : 0f; }
    }

    public IEnumerator FadeTo(float target)
    {
        // Uses the inspector duration; the overload below takes an explicit time.
        return FadeTo(target, duration);
    }

    public IEnumerator FadeTo(float target, float seconds)
    {
        if (!image) yield break;
        float start = CurrentAlpha;
        float t = 0f;
        // Eases from the current alpha with SmoothStep, so the fade starts and ends slowly.
        // Halfway through, t/seconds 0.5 maps to 0.5 and the alpha is the midpoint. A seconds
        // value of 0 or less skips the loop, and t can overshoot on the last frame, so the
        // SetAlpha(target) after the loop is what makes the end value exact.
        while (t < seconds)
        {
            t += Time.deltaTime;
            SetAlpha(Mathf.Lerp(start, target, Mathf.SmoothStep(0f, 1f, t / seconds)));
            yield return null;
        }
        SetAlpha(target);
    }

    public IEnumerator PhotoIn(Texture tex, float seconds)
    {
        return PhotoIn(tex, seconds, null);
    }

    // 사진을 띄웁니다. from이 없으면 시야 정중앙에서 서서히 나타나고,
    // 있으면 그 위치·회전·크기에서 시야 정중앙으로 움직이며 커집니다.
    public IEnumerator PhotoIn(Texture tex, float seconds, Transform from)
    {
        // Does nothing without a photo graphic or a texture. The texture is assigned first so that
        // FullPhotoSize can use its aspect ratio.
        if (!photo || !tex) yield break;
        photo.texture = tex;
        var rt = photo.rectTransform;
        Vector2 endSize = FullPhotoSize(tex);

        // Without a source transform, the photo appears at full size in the canvas centre and only
        // its alpha animates.
        if (!from)
        {
            rt.localPosition = Vector3.zero;
            rt.localRotation = Quaternion.identity;
            rt.sizeDelta = endSize;
            float t0 = 0f;
            while (t0 < seconds)
            {
                t0 += Time.deltaTime;
                SetPhotoAlpha(Mathf.SmoothStep(0f, 1f, t0 / seconds));
                yield return null;
            }
            SetPhotoAlpha(1f);
            yield break;
        }

        Vector3 startWorldPos = from.position;
        Quaternion startWorldRot = from.rotation;
        // The start width is the source's world x scale in canvas units, so 0.2 becomes 200. The
        // height follows the texture's aspect ratio, and Max(1, width) avoids dividing by a zero
        // width.
        float startWidth = Mathf.Abs(from.lossyScale.x) * UnitsPerMeter;
        var startSize = new Vector2(startWidth, startWidth * tex.height / Mathf.Max(1f, tex.width));
        // In this mode the photo is opaque throughout; only its pose and size animate.
        SetPhotoAlpha(1f);

        float t = 0f;
        while (true)
        {
            // Max(0.01, seconds) keeps the division finite when seconds is 0. In that case k is 0
            // on the first pass, the loop breaks at once, and the pose snaps to the end values
            // below.
            float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / Mathf.Max(0.01f, seconds)));
            // 머리가 움직여도 출발점이 월드에 머물도록 매 프레임 캔버스 기준으로 다시 계산합니다.
            Vector3 startLocalPos = canvasRect.InverseTransformPoint(startWorldPos);
            // Moves the source's world rotation into canvas space so that the slerp runs in the
            // same space as localRotation.
            Quaternion startLocalRot = Quaternion.Inverse(canvasRect.rotation) * startWorldRot;
            rt.localPosition = Vector3.Lerp(startLocalPos, Vector3.zero, k);
            rt.localRotation = Quaternion.Slerp(startLocalRot, Quaternion.identity, k);
            rt.sizeDelta = Vector2.Lerp(startSize, endSize, k);
            // Checked after the pose is set, so the frame on which t reaches seconds still draws k
            // = 1 before the loop exits.
            if (t >= seconds) break;
            t += Time.deltaTime;
            yield return null;
        }
        rt.localPosition = Vector3.zero;
        rt.localRotation = Quaternion.identity;
        rt.sizeDelta = endSize;
    }

    public IEnumerator PhotoFadeOut(float seconds)
    {
        // Starts from the photo's current alpha, or from 0 if it is hidden. On a hidden photo this
        // simply waits out the time and leaves it hidden.
        float start = photo && photo.enabled ? photo.color.a : 0f;
        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            SetPhotoAlpha(Mathf.Lerp(start, 0f, Mathf.SmoothStep(0f, 1f, t / seconds)));
            yield return null;
        }
        SetPhotoAlpha(0f);
    }

    // 사진과 화면 막을 함께 걷어 냅니다.
    public IEnumerator PhotoOut(float seconds)
    {
        // The photo and the cover share one eased factor k, so both reach 0 together even when
        // they start at different alphas.
        float startPhoto = photo && photo.enabled ? photo.color.a : 0f;
        float startFade = CurrentAlpha;
        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            float k = Mathf.SmoothStep(0f, 1f, t / seconds);
            SetPhotoAlpha(Mathf.Lerp(startPhoto, 0f, k));
            SetAlpha(Mathf.Lerp(startFade, 0f, k));
            yield return null;
        }
        SetPhotoAlpha(0f);
        SetAlpha(0f);
    }

    public void SetPhotoAlpha(float a)
    {
        if (!photo) return;
        // White tint, so the texture shows unchanged. The photo is enabled only when the alpha is
        // visible and a texture is assigned.
        photo.color = new Color(1f, 1f, 1f, a);
        photo.enabled = a > 0.001f && photo.texture;
    }

    // 사진이 시야에서 photoHorizontalFov만큼 차지하는 크기(캔버스 로컬 단위)
    private Vector2 FullPhotoSize(Texture tex)
    {
        // The width that spans photoHorizontalFov at canvasDistance is 2·d·tan(fov/2). With d =
        // 0.3 m and 70°, tan 35° ≈ 0.700, so w ≈ 420 units (0.42 m), and a 1920x1080 texture gives
        // h ≈ 236.
        float w = 2f * canvasDistance * Mathf.Tan(photoHorizontalFov * 0.5f * Mathf.Deg2Rad) * UnitsPerMeter;
        float h = w * tex.height / Mathf.Max(1f, tex.width);
        return new Vector2(w, h);
    }

    public IEnumerator ShowTextRoutine(string text, float seconds)
    {
        if (!label) yield break;
        label.text = text;
        // Fades in over 0.5 s, holds for seconds, fades out over 0.5 s, then clears the text, for
        // a total of seconds + 1.
        yield return FadeText(0f, 1f, 0.5f);
        yield return new WaitForSeconds(seconds);
        yield return FadeText(1f, 0f, 0.5f);
        label.text = "";
    }

    // 문장을 올려 보여주기만 하고 가만히 둡니다(지우지 않음). 지우기는 호출하는 쪽이 맡아요.
    public IEnumerator ShowTextHold(string text)
    {
        if (!label) yield break;
        label.text = text;
        // Fades in over 1.5 s and leaves the text at alpha 1.
        yield return FadeText(0f, 1f, 1.5f);
    }

    private IEnumerator FadeText(float from, float to, float time)
    {
        float t = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            // A linear ramp with no easing. The final SetTextAlpha(to) removes any overshoot of t.
            SetTextAlpha(Mathf.Lerp(from, to, t / time));
            yield return null;
        }
        SetTextAlpha(to);
    }

    private void SetTextAlpha(float a)
    {
        if (!label) return;
        var c = textColor;
        if (autoTextContrast)   // 페이드 색의 밝기로 글자 색을 고릅니다.
            c = 0.2126f * fadeColor.r + 0.7152f * fadeColor.g + 0.0722f * fadeColor.b < 0.5f ? Color.white : new Color(0.1f, 0.1f, 0.1f);
        c.a = a;
        label.color = c;
    }
}
