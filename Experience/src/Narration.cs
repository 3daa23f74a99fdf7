using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.XR;

/// <summary>
/// AI가 사용자에게 말해 주는 문구 — 눈 앞에 떠 있는 3D 글자(화면에 고정되지 않고 머리를 따라 회전).
/// </summary>
public class Narration : MonoBehaviour
{
    [Serializable]
    public class Line
    {
        [TextArea(1, 3)] public string text;
        [Tooltip("이 줄의 음성 (선택). 있으면 음성 길이만큼 보여 준다")]
        public AudioClip voice;
        [Tooltip("보여 줄 시간(초). 0이면 글자 수나 음성 길이로 자동")]
        public float seconds;
    }

    public Line[] lines;

    [Header("타이밍")]
    [Tooltip("시작 전에 기다리는 시간(초). 공간이 나타나는 동안 둘러볼 여유")]
    public float startDelay = 2f;
    [Tooltip("줄 사이 쉬는 시간(초)")]
    public float gap = 0.4f;
    [Tooltip("글자가 나타나고 사라지는 시간(초)")]
    public float fadeTime = 0.5f;
    [Tooltip("마지막 줄이 사라진 뒤 끝나기까지 기다리는 시간(초)")]
    public float endDelay = 1.5f;

    [Header("모습")]
    [Tooltip("AI의 목소리처럼 다른 화자는 색을 바꾼다")]
    public Color textColor = Color.white;
    [Tooltip("글자 크기 (1 = 1mm). 1.5m 거리에서 56이면 약 5.6cm")]
    public float fontSize = 56f;
    [Tooltip("눈에서 문구까지 거리(m)")]
    public float distance = 1.5f;
    public TMP_FontAsset font;
    [Tooltip("눈높이 기준 위아래 (음수 = 아래)")]
    public float heightOffset = -0.12f;
    [Tooltip("고개를 이 각도(도) 이상 돌리면 문구가 따라온다")]
    public float followAngle = 35f;
    public float followSpeed = 2.5f;
    [Tooltip("글자 뒤 어두운 배경의 진하기 (0 = 없음)")]
    [Range(0f, 1f)] public float backdropOpacity = 0.82f;
    [Tooltip("한 줄의 최대 폭 (1 = 1mm)")]
    public float maxWidth = 1300f;

    [Header("이벤트")]
    [Tooltip("켜질 때 자동으로 재생 (사진 공간에서는 끄고 WorldManager에 맡긴다)")]
    public bool playOnEnable = false;
    public UnityEvent onFinished = new UnityEvent();

    public bool IsPlaying { get; private set; }
    public int CurrentLine { get; private set; } = -1;

    // 유니티 UI의 월드 캔버스는 픽셀 단위라 그대로 두면 1픽셀이 1m로 보인다.
    // localScale을 1/UnitsPerMeter로 줄여 1단위 = 1m(=1000픽셀)로 맞춘다 — 공간 오브젝트는 미터 단위.
    const float UnitsPerMeter = 1000f;

    Transform head;
    GameObject canvasGo;
    TextMeshProUGUI label;
    Image backdrop;
    AudioSource audioSource;
    Coroutine running;
    Action pendingDone;
    bool following;
    float anchorScale = 1f;     // 3D 문구가 씬의 글자와 같은 크기로 보이기 위한 거리 배율
    bool anchored;              // true면 head 대신 세계의 한 점에 고정한다 (씬의 글자 네모 위)
    Vector3 anchorBottom;       // 고정 자리: 씬 글자 네모의 아랫면 가운데
    float boxHeight = 100f;     // 현재 줄 높이 + 여백 (위치 계산용)

    void Awake()
    {
        Build();
        Show(false);
    }

    void OnEnable()
    {
        if (playOnEnable) Play();
    }

    void OnDisable()
    {
        StopInternal();
    }

    /// <summary>처음부터 재생 (이미 재생 중이면 처음부터 다시)</summary>
    public void Play() => Play(null);

    /// <summary>끝났을 때 한 번 실행할 동작과 함께 재생.
    /// 오브젝트가 꺼져 있으면 재생하지 않는다</summary>
    public void Play(Action onDone)
    {
        // Coroutines cannot start while inactive, so the call is ignored and onDone never runs.
        if (!isActiveAndEnabled) return;
        // Restarting drops the previous callback without invoking it.
        StopInternal();
        pendingDone = onDone;
        running = StartCoroutine(Run());
    }

    public void Stop() => StopInternal();

    void StopInternal()
    {
        if (running != null) StopCoroutine(running);
        running = null;
        pendingDone = null;
        IsPlaying = false;
        CurrentLine = -1;
        if (audioSource) audioSource.Stop();
        Show(false);
    }

    IEnumerator Run()
    {
        IsPlaying = true;
        yield return new WaitForSeconds(startDelay);

        PlaceInFront();
        Show(true);
        // Canvas is turned on at zero alpha so the first line fades in rather than popping.
        SetAlpha(0f);

        if (lines != null)
        {
            for (int li = 0; li < lines.Length; li++)
            {
                var line = lines[li];
                // Blank or null lines are skipped with no gap or fade.
                if (line == null || string.IsNullOrWhiteSpace(line.text)) continue;

                SetText(line.text.Trim());
                CurrentLine = li;
                if (line.voice && audioSource)
                {
                    audioSource.clip = line.voice;
                    audioSource.Play();
                }

                // Voice starts before the fade-in, so a line's voice begins with its fade.
                yield return FadeAlpha(0f, 1f, fadeTime);
                yield return new WaitForSeconds(Duration(line));
                yield return FadeAlpha(1f, 0f, fadeTime);
                CurrentLine = -1;
                yield return new WaitForSeconds(gap);
            }
        }

        // Hidden before endDelay so the end wait happens with nothing shown.
        Show(false);
        yield return new WaitForSeconds(endDelay);
        IsPlaying = false;
        running = null;
        // The callback is cleared before invoking so a Play started from inside it keeps its own
        // callback.
        var done = pendingDone;
        pendingDone = null;
        onFinished?.Invoke();
        done?.Invoke();
    }

    float Duration(Line line)
    {
        if (line.seconds > 0f) return line.seconds;
        if (line.voice) return line.voice.length + 0.3f; // 음성이 끝까지 들리게 넉넉히
        // Example: 40 characters gives 1.2 + 2.2 = 3.4 s; short lines get at least 2.5 s, long
        // ones at most 7.
        return Mathf.Clamp(1.2f + 0.055f * line.text.Length, 2.5f, 7f); // 글자 수에 비례, 2.5~7초
    }

    // 세계의 한 점 위에 고정한다 = 씬의 글자 네모와 같은 위치·같은 크기 (보는 각도가 달라도 같은 자리)
    public void AnchorAbove(Vector3 bottomCenter)
    {
        anchored = true;
        anchorBottom = bottomCenter;
        // 문구가 이미 떠 있으면 자리와 크기를 지금 맞춘다
        if (canvasGo && canvasGo.activeSelf && FindHead()) PlaceAnchored(true);
    }

    public void ClearAnchor()
    {
        if (!anchored) return;
        anchored = false;
        if (canvasGo) canvasGo.transform.localScale = Vector3.one / UnitsPerMeter;
        if (canvasGo && canvasGo.activeSelf) PlaceInFront(); // 재생 중이면 자리·크기를 다시 맞춘다
    }

    void PlaceAnchored(bool rescale)
    {
        var t = canvasGo.transform;
        if (rescale)
        {
            // 씬의 글자가 작아진 만큼 문구도 작아지도록 사용자와의 거리로 배율을 정한다
            float dist = Vector3.Distance(head.position, anchorBottom);
            // Scale is viewer distance over the normal distance: 3 m away with distance 1.5 gives
            // 2, clamped to 1.5.
            anchorScale = Mathf.Clamp(dist / Mathf.Max(0.1f, distance), 0.4f, 1.5f);
            t.localScale = Vector3.one * (anchorScale / UnitsPerMeter);
        }
        // 자리: 글자 네모 아랫면 중앙보다 박스 높이의 절반만큼 위
        var pos = anchorBottom + Vector3.up * (boxHeight * 0.5f * anchorScale / UnitsPerMeter);
        t.SetPositionAndRotation(pos, Quaternion.LookRotation(Flat(pos - head.position), Vector3.up));
    }

    void LateUpdate()
    {
        // 문구가 보일 때만 자리를 맞춘다
        if (!canvasGo || !canvasGo.activeSelf) return;
        if (!FindHead()) return;

        // Scale is not recomputed here, so it stays as set when anchored or placed, even if the
        // viewer moves.
        if (anchored) { PlaceAnchored(false); return; } // 글자 네모에 고정: 머리 방향을 따라가지 않는다 (재생 중에도)

        Vector3 fwd = Flat(head.forward);
        Vector3 toText = Flat(canvasGo.transform.position - head.position);
        float angle = Vector3.Angle(toText, fwd);
        // Once triggered, following continues until within 3 degrees, so it doesn't jitter around
        // the threshold.
        if (!following && angle > followAngle) following = true; // 바라보던 자리를 벗어나면 머리 방향으로 따라온다 (뻣뻣하게 굳지 않는다)
        if (following)
        {
            // Slerp toward the flat forward eases the text back rather than snapping.
            toText = Vector3.Slerp(toText, fwd, Time.deltaTime * followSpeed).normalized;
            if (Vector3.Angle(toText, fwd) < 3f) following = false; // 충분히 따라왔으면 멈춘다 (계속 움직이지 않는다)
        }

        Place(toText);
    }

    void PlaceInFront()
    {
        if (!FindHead()) return;
        following = false;
        if (anchored) { PlaceAnchored(true); return; }
        Place(Flat(head.forward));
    }

    void Place(Vector3 dir)
    {
        var t = canvasGo.transform;
        t.position = head.position + dir * distance + Vector3.up * heightOffset;
        t.rotation = Quaternion.LookRotation(dir, Vector3.up);
    }

    bool FindHead()
    {
        if (!head && Camera.main) head = Camera.main.transform;
        return head;
    }

    static Vector3 Flat(Vector3 v)
    {
        v = Vector3.ProjectOnPlane(v, Vector3.up);
        // Looking straight up or down leaves no horizontal direction, so world forward is used.
        return v.sqrMagnitude < 1e-4f ? Vector3.forward : v.normalized;
    }

    void Build()
    {
        canvasGo = new GameObject("Narration_Canvas");
        canvasGo.transform.SetParent(transform, false);
        // At 1/1000 scale fontSize 56 is about 56 mm, as the tooltip states.
        canvasGo.transform.localScale = Vector3.one / UnitsPerMeter;

        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.sortingOrder = 500;
        ((RectTransform)canvasGo.transform).sizeDelta = new Vector2(maxWidth + 200f, 600f);

        var bg = new GameObject("Backdrop");
        bg.transform.SetParent(canvasGo.transform, false);
        backdrop = bg.AddComponent<Image>();
        backdrop.raycastTarget = false;

        var text = new GameObject("Text");
        text.transform.SetParent(canvasGo.transform, false);
        label = text.AddComponent<TextMeshProUGUI>();
        if (font) label.font = font;
        label.fontSize = fontSize;
        label.alignment = TextAlignmentOptions.Center;
        label.textWrappingMode = TextWrappingModes.Normal;
        label.raycastTarget = false;
        // Text is wrapped to maxWidth; the backdrop is sized separately in SetText.
        label.rectTransform.sizeDelta = new Vector2(maxWidth, 400f);

        DrawOnTop.Apply(backdrop);
        DrawOnTop.Apply(label);

        audioSource = gameObject.AddComponent<AudioSource>(); // 내레이션 음성 — 2D 소리(목소리가 거리에 따라 줄어들지 않게)
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 0f;
    }

    void SetText(string text)
    {
        label.text = text;
        var pref = label.GetPreferredValues(text, maxWidth, 0f); // 한 줄의 실제 폭·높이
        // Keeps the backdrop from exceeding maxWidth even if a single word measures wider.
        pref.x = Mathf.Min(pref.x, maxWidth);
        const float padX = 65f, padY = 32f; // 배경이 글자보다 넉넉하게
        backdrop.rectTransform.sizeDelta = pref + new Vector2(padX * 2f, padY * 2f);
        // Stored for PlaceAnchored, which lifts the box by half this height.
        boxHeight = pref.y + padY * 2f;
        // 배경 크기가 바뀌면 위치(고정)도 다시 맞춘다 — 재생 중 Show(false)일 때를 대비해 가시성을 확인
        if (anchored && canvasGo && canvasGo.activeSelf && FindHead()) PlaceAnchored(false);
    }

    void Show(bool on)
    {
        if (canvasGo) canvasGo.SetActive(on);
    }

    IEnumerator FadeAlpha(float from, float to, float time)
    {
        float t = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            SetAlpha(Mathf.Lerp(from, to, t / time));
            yield return null;
        }
        SetAlpha(to);
    }

    void SetAlpha(float a)
    {
        if (label)
        {
            var c = textColor;
            // Multiplies by the chosen colour's alpha so a translucent textColor stays translucent
            // at full fade.
            c.a = a * textColor.a;
            label.color = c;
        }
        if (backdrop)
        {
            backdrop.color = new Color(0.02f, 0.03f, 0.05f, a * backdropOpacity);
            // The image is disabled at zero opacity so it isn't drawn at all.
            backdrop.enabled = backdropOpacity > 0.001f;
        }
    }
}
