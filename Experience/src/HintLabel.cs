/*
 * Builds a world-space name tag from a background box, a small rotated square as a pointer and a
 * text line, and floats it above a target object. Show picks the target and text and sets the
 * wanted opacity, and Hide clears it. LateUpdate fades toward that opacity, places the tag over
 * the top of the target's bounds and turns it toward the main camera. Create runs Build, so the
 * child objects exist before Show is called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

/// <summary>
/// 손이 닿은 물건 위에 떠 있는 이름표.
/// </summary>
public class HintLabel : MonoBehaviour
{
    // 유니티 UI는 픽셀 단위라 월드 크기로 그대로 두면 너무 크다. 1/이 값이 월드 스케일 (1단위 = 1m = 1000픽셀)
    const float UnitsPerMeter = 1000f;

    [Tooltip("글자 크기 (1 = 1mm)")]
    public float fontSize = 26f;
    [Tooltip("물건 윗면에서 이만큼(m) 위에 뜬다")]
    public float lift = 0.06f;
    [Tooltip("물건이 눈에서 이 거리(m)보다 가까우면 숨긴다 (얼굴로 가져갈 때 가리지 않게)")]
    public float hideNear = 0.35f;

    Transform target;
    Renderer area;
    Renderer[] targetRenderers;
    RectTransform canvasRect;
    Canvas canvas;
    CanvasGroup group;
    TextMeshProUGUI label;
    Image back, tail;
    /// <summary>
    /// alpha is the current opacity and want is the opacity Show or Hide asked for; LateUpdate
    /// moves one toward the other.
    /// </summary>
    float alpha, want;

    /// <summary>이름표를 만든다.</summary>
    public static HintLabel Create(Transform parent, TMP_FontAsset font = null)
    {
        var go = new GameObject("HintLabel");
        go.transform.SetParent(parent, true); // 월드 스케일 유지
        var h = go.AddComponent<HintLabel>();
        h.Build(font);
        return h;
    }

    public void Show(Transform t, string text, Renderer areaRenderer = null)
    {
        if (!t) { Hide(); return; }
        if (t != target || areaRenderer != area)
        {
            target = t;
            area = areaRenderer;
            // Renderers are gathered only when the target or area changes, and only when no area
            // renderer is given.
            targetRenderers = area ? null : t.GetComponentsInChildren<Renderer>();
        }
        if (label && label.text != text)
        {
            label.text = text;
            Resize();
        }
        want = 1f;
    }

    public void Hide() => want = 0f;

    void Build(TMP_FontAsset font)
    {
        var go = new GameObject("HintLabel_Canvas");
        go.transform.SetParent(transform, false);
        // With this scale one canvas unit is 1 mm, so a fontSize of 26 is 26 mm in the world.
        go.transform.localScale = Vector3.one / UnitsPerMeter;
        canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.sortingOrder = 400;
        canvasRect = (RectTransform)go.transform;
        canvasRect.sizeDelta = new Vector2(600, 200);
        group = go.AddComponent<CanvasGroup>();
        group.interactable = false;
        group.blocksRaycasts = false;

        Color bg = new Color(0.03f, 0.04f, 0.06f, 1f);

        var tg = new GameObject("Tail");
        tg.transform.SetParent(go.transform, false);
        tail = tg.AddComponent<Image>();
        tail.color = bg;
        tail.raycastTarget = false;
        tail.rectTransform.sizeDelta = new Vector2(18, 18);
        // A square turned 45 degrees shows as a diamond; the background box covers its upper half,
        // leaving a point facing down.
        tail.rectTransform.localRotation = Quaternion.Euler(0, 0, 45);

        var bg2 = new GameObject("Back");
        bg2.transform.SetParent(go.transform, false);
        back = bg2.AddComponent<Image>();
        back.color = bg;
        back.raycastTarget = false;

        var ct = new GameObject("Text");
        ct.transform.SetParent(go.transform, false);
        label = ct.AddComponent<TextMeshProUGUI>();
        if (font) label.font = font;
        // fontSize is read only here, right after Create adds the component.
        label.fontSize = fontSize;
        label.color = Color.white;
        label.alignment = TextAlignmentOptions.Center;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        label.raycastTarget = false;
        label.text = "";

        DrawOnTop.Apply(tail);
        DrawOnTop.Apply(back);
        DrawOnTop.Apply(label);
        group.alpha = 0f;
        canvas.enabled = false;
    }

    void Resize()
    {
        const float padX = 22f;
        const float padY = 10f;
        var pref = label.GetPreferredValues(label.text, 2000f, 0f);
        Vector2 box = pref + new Vector2(padX * 2f, padY * 2f);
        // 말풍선 끝(꼬리 중심)이 물건 윗면에 오도록 글자 블록을 위로 올린다
        float tailY = box.y * 0.5f + 12f;
        back.rectTransform.sizeDelta = box;
        back.rectTransform.anchoredPosition = new Vector2(0f, tailY);
        label.rectTransform.sizeDelta = pref + new Vector2(10f, 4f);
        label.rectTransform.anchoredPosition = new Vector2(0f, tailY);
        tail.rectTransform.anchoredPosition = new Vector2(0f, 12f);
    }

    void LateUpdate()
    {
        var cam = Camera.main ? Camera.main.transform : null;
        bool on = target && target.gameObject.activeInHierarchy && cam;
        Vector3 pos = Vector3.zero;
        if (on)
        {
            pos = TopOf() + Vector3.up * (lift + Mathf.Sin(Time.time * 2.2f) * 0.005f);
            // Hidden when the target's pivot is closer to the camera than hideNear.
            if ((target.position - cam.position).sqrMagnitude < hideNear * hideNear) on = false;
        }
        // Fades at 4 per second, so a full fade in or out takes 0.25 s.
        alpha = Mathf.MoveTowards(alpha, on ? want : 0f, Time.deltaTime * 4f);
        group.alpha = alpha;
        canvas.enabled = alpha > 0.01f;
        if (!canvas.enabled || !on) return;

        // 뒤집히지 않게 수평에 가깝게 눈을 바라본다
        Vector3 to = pos - cam.position;
        // Shrinking the vertical part keeps the tag near upright when seen from above or below;
        // the forward fallback avoids a zero look direction.
        to.y *= 0.3f;
        canvasRect.SetPositionAndRotation(pos, Quaternion.LookRotation(to.sqrMagnitude > 1e-4f ? to : Vector3.forward, Vector3.up));
    }

    Vector3 TopOf()
    {
        bool any = false;
        Bounds b = default;
        if (area)
        {
            b = area.bounds;
            any = true;
        }
        else if (targetRenderers != null)
        {
            foreach (var r in targetRenderers)
            {
                if (!r || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                if (!any) { b = r.bounds; any = true; }
                else b.Encapsulate(r.bounds);
            }
        }
        // With no usable renderer the label sits above the target's pivot.
        if (!any) return target.position;
        return new Vector3(b.center.x, b.max.y, b.center.z);
    }
}
