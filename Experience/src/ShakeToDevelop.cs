/*
 * Turns shaking a held photo into a development progress value. While the grab interactable is
 * selected, Update calls TrackShake, which counts sharp reversals of the smoothed velocity into
 * shakes. Update then turns shakes into a target ratio and moves Progress toward it at
 * displaySpeed, tinting the photo and cross-fading the frame overlay through ApplyColor. When
 * Progress reaches 1, Finish runs once, enabling the listed behaviours and raising onDeveloped.
 * Configure resets the counters, and DevelopNow and the context-menu tests add to shakes directly.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

/// <summary>
/// 사진을 '흔들어서' 현상하는 연출.
/// 사진을 집기(XR Grab Interactable) → 흔들기 → 사진 색이 서서히 원래대로 선명해짐.
///
/// 사용법:
///   1) 사진 오브젝트에 XR Grab Interactable을 달아요.
///   2) photoRenderer에 사진이 그려진 Renderer를 연결해요. undevelopedColor로 시작해서 흔들수록 developedColor로 바뀌어요.
///      (URP Unlit/Lit 재질이면 색 속성은 "_BaseColor", 다르면 Inspector에서 바꿀 수 있어요.)
///   3) shakesToDevelop(다 현상되기까지 필요한 흔들기 횟수)을 정해요. 방향이 바뀔 때마다 한 번이에요.
///   4) 다 현상되면 켤 컴포넌트를 enableWhenDeveloped에 넣어 두면 자동으로 켜져요(예: BringToFace).
///
/// * 흔들지 않고 바로 현상하고 싶으면 컨텍스트 메뉴 "Test: Develop Now"를 써도 돼요.
/// </summary>
[RequireComponent(typeof(XRGrabInteractable))]
public class ShakeToDevelop : MonoBehaviour
{
    [Header("사진")]
    public Renderer photoRenderer;

    [Header("프레임 글자 바뀜 (선택)")]
    [Tooltip("프레임 렌더러. 비워 두면 자식 중 이름이 Frame인 것")]
    public Renderer frameRenderer;

    [Tooltip("현상 전 프레임 그림 (예: frame_you — Where will you be in N years?)")]
    public Texture frameBefore;

    [Tooltip("현상되면 바뀔 프레임 그림 (예: frame_future — N years from now)")]
    public Texture frameAfter;

    [Header("소리 (선택)")]
    [Tooltip("흔들 때마다 재생할 소리")]
    public AudioSource shakeSound;

    [Header("이벤트")]
    [Tooltip("다 현상되면 켤 컴포넌트들. 시작할 때 자동으로 꺼 둔다 (예: BringToFace)")]
    public Behaviour[] enableWhenDeveloped;

    [Header("흔들기")]
    [Tooltip("다 현상되기까지 필요한 흔들기 횟수 (방향이 바뀔 때마다 1)")]
    public int shakesToDevelop = 10;

    [Tooltip("이 속도(m/s)보다 빠르게 움직여야 흔들기로 센다 (손 떨림 무시)")]
    public float minSpeed = 0.35f;

    [Tooltip("속도를 부드럽게 하는 정도 (클수록 덜 부드러움)")]
    public float smoothing = 12f;

    [Tooltip("현상되는 표시가 따라오는 속도")]
    public float displaySpeed = 1.2f;

    [Tooltip("현상 전 사진 색")]
    public Color undevelopedColor = new Color(0.16f, 0.17f, 0.19f, 1f);

    [Tooltip("현상 후 사진 색 (보통 흰색 = 원래 사진 그대로)")]
    public Color developedColor = Color.white;

    [Tooltip("재질의 색 속성 이름 (URP Unlit/Lit은 _BaseColor)")]
    public string colorProperty = "_BaseColor";

    [Tooltip("진행도가 이 범위를 지나는 동안 글자가 서서히 바뀐다 (0~1)")]
    public Vector2 frameSwapRange = new Vector2(0.3f, 0.9f);

    /// <summary>
    /// Raised on every frame that Progress moves, with the new value. It stays silent once Progress
    /// equals its target.
    /// </summary>
    public UnityEvent<float> onProgress = new UnityEvent<float>();
    public UnityEvent onDeveloped = new UnityEvent();

    public float Progress { get; private set; }     // 0(현상 전) ~ 1(현상 끝)
    public bool Developed { get; private set; }

    private XRGrabInteractable grab;
    private MaterialPropertyBlock block;
    /// <summary>
    /// Cached in Awake from colorProperty, so a later edit to colorProperty isn't picked up.
    /// </summary>
    private int colorId;
    private Material frameAfterMat;
    private GameObject frameAfterGo;
    /// <summary>
    /// Counted direction reversals. Only TrackShake, DevelopNow, TestShake and Configure change it.
    /// </summary>
    private int shakes;
    private Vector3 lastPos;
    /// <summary>
    /// Exponentially smoothed velocity, so jitter in a single frame of the tracked position doesn't
    /// register as a reversal.
    /// </summary>
    private Vector3 smoothVel;
    private Vector3 lastDir;
    private bool hasLastDir;
    /// <summary>
    /// False until the first held frame has recorded lastPos. It is cleared on release so that the
    /// next grab starts fresh.
    /// </summary>
    private bool tracking;

    void Awake()
    {
        grab = GetComponent<XRGrabInteractable>();
        block = new MaterialPropertyBlock();
        colorId = Shader.PropertyToID(colorProperty);
        // The listed behaviours are switched off up front, and only Finish switches them on.
        if (enableWhenDeveloped != null)
            foreach (var b in enableWhenDeveloped) if (b) b.enabled = false;
        SetupFrame();
        // Paints the undeveloped state at Progress 0 before the first frame.
        ApplyColor(Progress);
    }

    void Update()
    {
        if (!Developed) TrackShake();

        // Target ratio: 4 of 10 shakes gives 0.4. Max(1, …) avoids dividing by zero; with
        // shakesToDevelop at 0 or below, a single shake fills it.
        float target = Mathf.Clamp01((float)shakes / Mathf.Max(1, shakesToDevelop));
        if (Progress != target)
        {
            // The display lags behind shakes. At displaySpeed 1.2 a full move from 0 to 1 takes
            // about 0.83 s, so progress keeps rising after the shaking stops.
            Progress = Mathf.MoveTowards(Progress, target, Time.deltaTime * displaySpeed);
            ApplyColor(Progress);
            onProgress?.Invoke(Progress);

            // Developed limits Finish to a single call and also stops shake tracking from the next
            // frame.
            if (Progress >= 1f && !Developed) Finish();
        }
    }

    /// <summary>손에 든 동안의 속도 방향 변화를 보고 흔들기를 셉니다.</summary>
    private void TrackShake()
    {
        // Shakes count only while the photo is held. Releasing resets tracking, so a reversal
        // split across two grabs isn't counted.
        if (!grab.isSelected) { tracking = false; hasLastDir = false; return; }

        // The clamp avoids a zero divisor on a frame with zero deltaTime.
        float dt = Mathf.Max(Time.deltaTime, 0.0001f);
        Vector3 pos = transform.position;
        // The first held frame only records the position, since there is no earlier point from
        // which to form a velocity.
        if (!tracking)
        {
            tracking = true;
            lastPos = pos;
            smoothVel = Vector3.zero;
            return;
        }

        Vector3 raw = (pos - lastPos) / dt;
        lastPos = pos;
        // A blend that doesn't depend on frame rate, with weight 1 − e^(−smoothing·dt). With
        // smoothing 12 and dt 1/72 s, about 0.15 of the new velocity is taken per frame.
        smoothVel = Vector3.Lerp(smoothVel, raw, 1f - Mathf.Exp(-smoothing * dt));

        // Below minSpeed nothing updates, so lastDir survives a slow pause and a reversal after
        // the pause still counts.
        if (smoothVel.magnitude > minSpeed)
        {
            Vector3 dir = smoothVel.normalized;
            // A dot product below −0.3 means the new direction is more than about 107° from the
            // last one. Each such reversal is one shake, so forward, back and forward again counts
            // two.
            if (hasLastDir && Vector3.Dot(dir, lastDir) < -0.3f)
            {
                shakes++;
                if (shakeSound) shakeSound.Play();
            }
            lastDir = dir;
            hasLastDir = true;
        }
    }

    private void Finish()
    {
        Developed = true;
        if (enableWhenDeveloped != null)
            foreach (var b in enableWhenDeveloped) if (b) b.enabled = true;
        onDeveloped?.Invoke();
    }

    /// <summary>사진 렌더러와 현상 후 켤 컴포넌트를 지정하고 현상 전 상태로 되돌립니다.</summary>
    public void Configure(Renderer photo, params Behaviour[] enableLater)
    {
        if (photo) photoRenderer = photo;
        // Replaces the list outright, so calling with no behaviours leaves an empty list.
        enableWhenDeveloped = enableLater;
        if (enableWhenDeveloped != null)
            foreach (var b in enableWhenDeveloped) if (b) b.enabled = false;
        shakes = 0; Progress = 0f; Developed = false;
        // Runs the frame setup again, but the overlay is created only if none exists yet.
        SetupFrame();
        ApplyColor(0f);
    }

    /// <summary>프레임 렌더러에는 frameBefore를 입히고, 바로 앞에 같은 메시로 frameAfter 쿼드를 겹쳐 둡니다.
    /// 현상이 진행되면 뒤 쿼드의 알파만 올려서 글자가 서서히 바뀌어 보이게 합니다.</summary>
    private void SetupFrame()
    {
        if (!frameRenderer)
        {
            // Looks only among the direct children for one named Frame.
            var found = transform.Find("Frame");
            if (found) frameRenderer = found.GetComponent<Renderer>();
        }
        if (!frameRenderer) return;

        if (frameBefore)
        {
            var frameBlock = new MaterialPropertyBlock();
            frameRenderer.GetPropertyBlock(frameBlock);
            // Sets both the URP and the built-in main texture names, so whichever one the frame's
            // shader reads gets frameBefore.
            frameBlock.SetTexture("_BaseMap", frameBefore);
            frameBlock.SetTexture("_MainTex", frameBefore);
            frameRenderer.SetPropertyBlock(frameBlock);
        }

        if (frameAfter && !frameAfterGo)
        {
            var meshFilter = frameRenderer.GetComponent<MeshFilter>();
            var shader = Shader.Find("Belmevel/Fade Quad");
            // Without a mesh filter on the frame or without the named shader, no overlay is made
            // and ApplyFrame does nothing.
            if (!meshFilter || !shader) return;

            var frameTransform = frameRenderer.transform;
            frameAfterGo = new GameObject("FrameAfter");
            frameAfterGo.transform.SetParent(frameTransform.parent, false);
            // Same parent, rotation, scale and mesh as the frame, offset 0.0002 along the parent's
            // −z so that it isn't coplanar with the frame.
            frameAfterGo.transform.localPosition = frameTransform.localPosition + new Vector3(0f, 0f, -0.0002f);
            frameAfterGo.transform.localRotation = frameTransform.localRotation;
            frameAfterGo.transform.localScale = frameTransform.localScale;
            frameAfterGo.AddComponent<MeshFilter>().sharedMesh = meshFilter.sharedMesh;
            var meshRenderer = frameAfterGo.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            // A material of its own, so changing _Alpha leaves other renderers alone. OnDestroy
            // destroys it.
            frameAfterMat = new Material(shader);
            frameAfterMat.SetTexture("_MainTex", frameAfter);
            frameAfterMat.SetFloat("_Alpha", 0f);
            meshRenderer.sharedMaterial = frameAfterMat;
        }
    }

    // 흔들기 횟수를 다 채웁니다(표시는 displaySpeed로 따라옴).
    public void DevelopNow()
    {
        // Only sets the count. Update then animates Progress up at displaySpeed and calls Finish,
        // so the result isn't immediate.
        shakes = shakesToDevelop;
    }

    private void ApplyColor(float p)
    {
        ApplyFrame(p);
        if (!photoRenderer) return;
        // Rebuilds block and colorId if ApplyColor runs before Awake has created them.
        if (block == null) { block = new MaterialPropertyBlock(); colorId = Shader.PropertyToID(colorProperty); }
        photoRenderer.GetPropertyBlock(block);
        // Eased tint: Progress 0.5 gives SmoothStep 0.5, halfway between the two colours. Reading
        // the block first keeps the renderer's other overrides.
        block.SetColor(colorId, Color.Lerp(undevelopedColor, developedColor, Mathf.SmoothStep(0f, 1f, p)));
        photoRenderer.SetPropertyBlock(block);
    }

    private void ApplyFrame(float p)
    {
        if (!frameAfterMat) return;
        // InverseLerp clamps to 0..1, so the overlay is invisible below frameSwapRange.x and fully
        // shown above .y. With the range 0.3–0.9, Progress 0.6 gives 0.5.
        float a = Mathf.InverseLerp(frameSwapRange.x, frameSwapRange.y, p);
        frameAfterMat.SetFloat("_Alpha", Mathf.SmoothStep(0f, 1f, a));
    }

    void OnDestroy() { if (frameAfterMat) Destroy(frameAfterMat); }

    [ContextMenu("Test: Shake Once")]
    private void TestShake() { shakes += 1; }

    [ContextMenu("Test: Develop Now")]
    private void TestDevelop() { DevelopNow(); }
}
