/*
 * Builds at runtime a projected wall show around this object: an inward-facing cylinder mesh, up
 * to five layered city images that share that mesh, floor and ceiling discs, a cone-shaped beam
 * and a point light. Project uncovers the wall picture (or the city layers) while the beam
 * flickers on and an optional room light dims. OpenHall then widens the wall into a full ring with
 * three portal images, a floor and a ceiling; ExpandAway fades the wall out, and Immerse pushes
 * the city layers outward around the viewer. The coroutines drive shared 0..1 values (reveal,
 * beam, hall, bright, wallAlpha, sphereAlpha) through setters that push them into materials and
 * recompute the glow light. Build runs lazily and only once, so every public entry point calls it
 * before touching the objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 프로젝터의 원형 벽. 처음에는 뒤쪽만 열린 원호 벽 하나 (360도가 아님).
/// 프로젝터를 켜면: 빛줄기가 벽을 비추고, 벽의 그림(구체, 또는 층 그림의 도시)이 드러난다.
///
/// 그 다음 "홀" 단계 (OpenHall): 벽이 더 넓어지고 높아지며 360도 둥근 벽이 되고,
/// 벽에 문 세 개가 밝아져 세계 그림이 보인다. 바닥과 천장이 덮인다.
///
/// 구체는 벽의 한가운데 (프로젝터가 있는 쪽). 다 펼쳐진 뒤에도 빛줄기는 약하게 남는다.
/// </summary>
public class ProjectionWall : MonoBehaviour
{
    /// <summary>
    /// The wall mesh is generated from radius and height once in Build; later size changes are
    /// applied as transform scale relative to these two values.
    /// </summary>
    [Header("벽 모양")]
    [Tooltip("중심에서 벽까지 거리 (m)")]
    public float radius = 2.6f;
    [Tooltip("프로젝터 그림이 둘러싸는 각도 (도). 270 = 뒤쪽만 열려 있음")]
    [Range(60, 360)]
    public float arcDegrees = 270f;
    [Tooltip("벽 높이 (m)")]
    public float height = 3.2f;
    /// <summary>
    /// Column count of the wall mesh; values below 16 are raised to 16.
    /// </summary>
    public int segments = 128;

    [Header("그림")]
    [Tooltip("벽에 그려질 구체의 반지름 (m)")]
    public float sphereRadius = 0.7f;
    [Tooltip("구체 중심의 높이 (벽 아래에서, m). 바닥의 수평선도 이 높이")]
    public float sphereHeight = 1.55f;
    public Color sphereColor = new Color(1f, 0.48f, 0.08f);
    [Range(0f, 2f)]
    public float brightness = 0.9f;

    [Header("하늘 도시 (층 그림, 뒤에서 앞 순서)")]
    [Tooltip("하늘, 구름, 먼 건물, 가까운 건물, 나무 (투명 PNG). 비워 두면 Resources/City 의 그림을 쓴다")]
    public Texture[] cityLayers = new Texture[5];
    /// <summary>
    /// Names tried in order for empty cityLayers slots; their count caps the number of layers at
    /// five.
    /// </summary>
    static readonly string[] CityNames =
        { "city_0_sky", "city_1_clouds", "city_2_far", "city_3_near", "city_4_trees" };
    [Tooltip("층 그림이 둘러싸는 각도 (도)")]
    public float layerArc = 270f;
    [Tooltip("헤드셋을 쓰면 각 층이 물러날 거리 (m). 하늘, 구름, 먼 건물, 가까운 건물, 나무")]
    public float[] layerDistances = { 18f, 12f, 8.5f, 5.5f, 3.6f };
    [Tooltip("구름이 흘러가는 빠르기")]
    public float cloudDrift = 0.003f;
    /// <summary>
    /// Holds only the layers whose image was found, back to front; an empty list means the sphere
    /// picture is shown instead.
    /// </summary>
    readonly List<Layer> layers = new List<Layer>();

    [Header("빛")]
    [Tooltip("다 펼쳐진 뒤 남겨 둘 빛줄기 세기 (0 = 끔)")]
    [Range(0f, 1f)]
    public float beamIdle = 0.12f;
    [Tooltip("벽의 그림이 방을 비추는 빛 세기")]
    public float roomLight = 1.2f;
    [Range(0f, 1f)]
    public float dimTo = 0.55f;

    [Header("미래 홀 (벽이 넓어지며 문 세 개가 있는 홀이 된다)")]
    public float hallRadius = 4.2f;
    public float hallHeight = 4.4f;
    [Tooltip("문 세 개 안의 세계 그림 (왼쪽, 가운데, 오른쪽)")]
    public Texture[] portalImages = new Texture[3];
    [Tooltip("문 사이 간격 (벽을 따라 m)")]
    public float portalSpacing = 3.0f;
    [Tooltip("문 크기 (가로, 세로 m)")]
    public Vector2 portalSize = new Vector2(1.5f, 2.5f);
    [Tooltip("문 아래 끝 높이 (m)")]
    public float portalBottom = 0.55f;
    public Color hallColor = new Color(0.88f, 0.86f, 0.82f);
    public Color hallGlow = new Color(1f, 0.86f, 0.66f);
    [Tooltip("홀이 된 뒤 방 조명 밝기 (처음 밝기에 곱함)")]
    public float hallLight = 1.1f;
    [Tooltip("프로젝터가 켜지면 어둡게 할 방 조명 (선택. 예: Directional Light)")]
    public Light dimLight;

    /// <summary>벽의 그림이 펼쳐져 방을 비추는 중</summary>
    public bool IsOn { get; private set; }
    /// <summary>홀이 된 상태 (문 셋과 바닥, 천장이 보인다)</summary>
    public bool IsHall { get; private set; }
    /// <summary>층 그림이 있는지 — 있으면 구체 대신 도시가 펼쳐진다</summary>
    public bool IsLayered => layers.Count > 0;
    /// <summary>헤드셋 쓰고 서서 도시에 둘러싸인 상태</summary>
    public bool IsImmersed { get; private set; }

    /// <summary>구체의 월드 중심 (벽 한가운데)</summary>
    public Vector3 SphereCenter
    {
        // Uses the flattened forward so a tilted transform still keeps the sphere level; once
        // built, the distance follows the current, possibly enlarged, wall radius.
        get
        {
            Vector3 ahead = Flat(transform.forward);
            return transform.position + ahead * CurRadius + Vector3.up * sphereHeight;
        }
    }
    /// <summary>구체의 지름 (미터)</summary>
    public float SphereDiameter => sphereRadius * 2f;

    /// <summary>
    /// Property IDs are looked up once; a few other properties are set by string name instead.
    /// </summary>
    static readonly int SizeId = Shader.PropertyToID("_Size");
    static readonly int SphereId = Shader.PropertyToID("_Sphere");
    static readonly int SphereColorId = Shader.PropertyToID("_SphereColor");
    static readonly int SphereAlphaId = Shader.PropertyToID("_SphereAlpha");
    static readonly int RevealId = Shader.PropertyToID("_Reveal");
    static readonly int BrightnessId = Shader.PropertyToID("_Brightness");
    static readonly int IntensityId = Shader.PropertyToID("_Intensity");
    static readonly int ArcId = Shader.PropertyToID("_ArcDeg");
    static readonly int HallId = Shader.PropertyToID("_Hall");
    static readonly int HallSpreadId = Shader.PropertyToID("_HallSpread");
    static readonly int PortalGlowId = Shader.PropertyToID("_PortalGlow");
    static readonly int AlphaId = Shader.PropertyToID("_Alpha");

    /// <summary>
    /// One city layer. scale mirrors the uniform localScale so LayersAway can continue from
    /// whatever size Immerse left.
    /// </summary>
    class Layer
    {
        public Transform tf;
        public MeshRenderer rend;
        public Material mat;
        public float scale = 1f;
    }

    Material wallMat, beamMat, floorMat, ceilMat;
    MeshRenderer wallRenderer, beamRenderer, floorRenderer, ceilRenderer;
    MeshFilter beamFilter;
    Transform wallTf, floorTf, ceilTf;
    Light glowLight;

    /// <summary>
    /// reveal, beam and hall are 0..1 animation values: how far the picture is uncovered, the beam
    /// strength, and how much of the wall the hall colour covers.
    /// </summary>
    float reveal;
    float beam;
    float hall;
    float curRadius;
    float curHeight;
    bool built;
    float sphereAlpha = 1f;
    float bright = 1f;
    float wallAlpha = 1f;
    /// <summary>
    /// -1 means the room light's original intensity has not been captured yet; the first coroutine
    /// that touches dimLight stores it, and later dims and restores are computed from it.
    /// </summary>
    float dimBase = -1f;

    float cloudScroll;

    /// <summary>
    /// Before Build runs, curRadius is still zero, so the configured radius is used instead.
    /// </summary>
    float CurRadius => built ? curRadius : radius;

    /// <summary>
    /// One glow value per portal; PulsePortal sets it to 1 and Update decays it.
    /// </summary>
    readonly float[] portalGlow = new float[3];

    /// <summary>
    /// The built flag lets the public methods call Build again safely; only this first call does
    /// the work.
    /// </summary>
    void Awake() { Build(); }

    void Update()
    {
        // Clouds scroll only while the picture is on and at least two layers exist; index 1 is
        // whichever image loaded second.
        if (IsOn && layers.Count > 1 && layers[1].mat)
        {
            cloudScroll += cloudDrift * Time.deltaTime;
            layers[1].mat.SetFloat("_ScrollX", cloudScroll);
        }
        // 문의 반짝임을 천천히 가라앉힌다
        if (wallMat)
        {
            bool changed = false;
            for (int i = 0; i < portalGlow.Length; i++)
            {
                if (portalGlow[i] <= 0f) continue;
                // Decays at 0.8 per second, so a pulse of 1 fades out in 1.25 seconds; entries
                // already at zero are skipped.
                portalGlow[i] = Mathf.MoveTowards(portalGlow[i], 0f, Time.deltaTime * 0.8f);
                changed = true;
            }
            // In hall mode the vector is sent every frame, even when no entry changed.
            if (changed || IsHall)
                wallMat.SetVector(PortalGlowId, new Vector4(portalGlow[0], portalGlow[1], portalGlow[2], 0f));
        }
    }

    // =====================================================================

    /// <summary>프로젝터가 벽을 비춘다 (빛줄기가 켜지고, 벽의 그림이 드러난다)</summary>
    public IEnumerator Project(Vector3 lens, float seconds)
    {
        // The city layers and the sphere wall are exclusive: with layers present the wall renderer
        // stays off.
        Build();
        IsOn = true;

        // 층 그림이 있으면 (구체 없이) 도시가 펼쳐진다
        if (IsLayered)
            foreach (var l in layers) l.rend.enabled = true;
        else if (wallRenderer) wallRenderer.enabled = true;

        // The original intensity is captured only on first use so repeated runs never treat an
        // already dimmed value as the base.
        if (dimLight && dimBase < 0f) dimBase = dimLight.intensity;

        // The cone ends at the sphere centre with 1.9 sphere radii, 0.7 × 1.9 = 1.33 m by default;
        // it is rebuilt on each call because the lens position is passed in.
        BuildBeam(lens, SphereCenter, sphereRadius * 1.9f);

        // 프로젝터의 반짝임
        float t = 0f;
        // Flicker for 0.6 s: each frame has a 65% chance of showing the ramp t / 0.6, otherwise
        // the beam drops to 0.15.
        while (t < 0.6f)
        {
            t += Time.deltaTime;
            SetBeam(Random.value > 0.35f ? Mathf.Clamp01(t / 0.6f) : 0.15f);
            yield return null;
        }

        // 그림이 드러나고, 방 조명은 어두워진다
        t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            float u = Mathf.Clamp01(t / seconds);
            SetBeam(1f);
            // Ease-out curve: u = 0.5 gives 0.75, so most of the picture appears early. The room
            // light moves linearly from dimBase to dimBase × dimTo.
            SetReveal(1f - (1f - u) * (1f - u));
            if (dimLight) dimLight.intensity = Mathf.Lerp(dimBase, dimBase * dimTo, u);
            yield return null;
        }
        // Guarantees the final value even when seconds is zero or negative and the loop never
        // runs.
        SetReveal(1f);

        // 다 펼쳐진 뒤에는 빛줄기를 약하게 남긴다
        yield return BeamTo(beamIdle, 1.5f);
    }

    /// <summary>
    /// 미래 홀. 벽이 넓어지며 360도가 되고, 문이 밝아진다. 바닥과 천장이 나타난다.
    /// 층 그림의 도시가 펼쳐진 상태에서 들어오면 도시는 뒤로 빠지며 사라진다.
    /// </summary>
    public IEnumerator OpenHall(float seconds)
    {
        Build();
        IsOn = true;
        IsHall = true;
        // The wall is enabled even in layered mode, where Project left it off.
        if (wallRenderer) wallRenderer.enabled = true;
        if (floorRenderer) floorRenderer.enabled = true;
        if (ceilRenderer) ceilRenderer.enabled = true;
        ApplyPortals();
        if (dimLight && dimBase < 0f) dimBase = dimLight.intensity;

        // 층 그림이 있으면: 도시는 자라 뒤로 빠지며 페이드 아웃, 세계 그림이 그 자리에 나온다
        if (IsLayered)
        {
            // The layers retreat in a parallel coroutine over 60% of the duration. Meanwhile the
            // wall is forced fully revealed with no sphere and zero brightness, so it brightens
            // from dark through the lerp below.
            StartCoroutine(LayersAway(seconds * 0.6f, 1.5f));
            SetReveal(1f);
            SetSphere(0f);
            SetBright(0f);
        }

        // Start values are captured so the widening continues from wherever earlier calls left the
        // wall.
        float r0 = curRadius, h0 = curHeight, b0 = bright, beam0 = beam;
        float light0 = dimLight ? dimLight.intensity : 0f;

        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / seconds);
            float e = Mathf.SmoothStep(0f, 1f, k);

            // 벽이 넓어지고 (원호 270도 → 360도), 바닥과 천장이 그 크기로 커진다
            curRadius = Mathf.Lerp(r0, hallRadius, e);
            curHeight = Mathf.Lerp(h0, hallHeight, e);
            ApplySize();
            // The arc always starts from arcDegrees rather than the material's current arc.
            if (wallMat) wallMat.SetFloat(ArcId, Mathf.Lerp(arcDegrees, 360f, e));
            // 홀 무늬가 벽에 퍼진다 (10~95%)
            if (wallMat) wallMat.SetFloat(HallSpreadId, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.10f, 0.95f, k)));

            // 홀의 색이 벽을 덮는다 (5~50%)
            hall = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.05f, 0.50f, k));
            // The phases overlap on k: hall colour runs over 5–50%, pattern over 10–95%, discs
            // over 35–100%. At k = 0.5 hall is already 1, which drives the glow light to zero
            // through UpdateLight, while the discs are at about 0.14.
            if (wallMat) wallMat.SetFloat(HallId, hall);

            // 밝기와 빛줄기, 바닥과 천장
            SetBright(Mathf.Lerp(b0, 1f, k));
            SetBeam(Mathf.Lerp(beam0, 0f, k));
            SetDiscs(Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.35f, 1f, k)));

            // The room light ends at dimBase × hallLight, starting from whatever intensity it had.
            if (dimLight) dimLight.intensity = Mathf.Lerp(light0, dimBase * hallLight, k);
            yield return null;
        }

        // The final values are set explicitly in case the loop never ran.
        if (wallMat) wallMat.SetFloat(HallId, 1f);
        SetDiscs(1f);
    }

    /// <summary>
    /// 벽이 넓어지며 사라지고, 방 조명이 돌아온다.
    /// 층 그림이면 도시가 자라며 뒤로 빠진다.
    /// </summary>
    public IEnumerator ExpandAway(float seconds, float layerGrow = 1.5f)
    {
        // In layered mode the method returns early and never enlarges or fades the wall.
        Build();

        // 층 그림이면: 도시가 자라며 뒤로 빠지고, 밝기가 돌아온다
        if (IsLayered)
        {
            if (dimLight && dimBase < 0f) dimBase = dimLight.intensity;
            float lightFrom = dimLight ? dimLight.intensity : 0f;
            // The beam fade and the layer retreat run in parallel; this loop only ramps the room
            // light back up.
            StartCoroutine(BeamTo(0f, 1f));
            var away = StartCoroutine(LayersAway(seconds, layerGrow));
            float tt = 0f;
            while (tt < seconds)
            {
                tt += Time.deltaTime;
                if (dimLight) dimLight.intensity = Mathf.Lerp(lightFrom, dimBase * hallLight, Mathf.Clamp01(tt / seconds));
                yield return null;
            }
            // Waits for the retreat, which has the same length, then turns the glow light off via
            // IsOn and UpdateLight.
            yield return away;
            IsOn = false;
            UpdateLight();
            yield break;
        }

        IsOn = true;

        if (wallRenderer) wallRenderer.enabled = true;
        if (dimLight && dimBase < 0f) dimBase = dimLight.intensity;

        float r0 = curRadius, h0 = curHeight, beam0 = beam;
        // Target radius is 1.25 × hallRadius, 5.25 m by default; the height goes to hallHeight.
        float rTo = hallRadius * 1.25f, hTo = hallHeight;
        float light0 = dimLight ? dimLight.intensity : 0f;

        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / seconds);
            float e = Mathf.SmoothStep(0f, 1f, k);

            curRadius = Mathf.Lerp(r0, rTo, e);
            curHeight = Mathf.Lerp(h0, hTo, e);
            ApplySize();
            if (wallMat) wallMat.SetFloat(ArcId, Mathf.Lerp(arcDegrees, 360f, e));

            // Wall alpha holds at 1 for the first quarter, then smooths to 0; UpdateLight
            // multiplies by wallAlpha, so the glow fades with the wall.
            SetWallAlpha(1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.25f, 1f, k)));
            SetBeam(Mathf.Lerp(beam0, 0f, k));
            if (dimLight) dimLight.intensity = Mathf.Lerp(light0, dimBase * hallLight, k);

            yield return null;
        }

        // Alpha stays at 0 after this; HideAll resets it to 1.
        if (wallRenderer) wallRenderer.enabled = false;
        IsOn = false;
        UpdateLight();
    }

    /// <summary>
    /// 헤드셋을 쓴 사람을 도시가 둘러싼다. 먼저 층 그림을 훑는 효과 (1.4초),
    /// 그 다음 각 층이 제 거리로 물러나고 하늘은 360도로 펼쳐진다.
    /// </summary>
    public IEnumerator Immerse(float seconds)
    {
        Build();
        // Needs city layers and an earlier Project; otherwise it ends at once.
        if (!IsLayered || !IsOn) yield break;

        // 먼저 층 그림을 훑는 효과
        float t = 0f;
        // The scan value sweeps 0 to 1 over 1.4 s on every layer, then is set to -1.
        while (t < 1.4f) { t += Time.deltaTime; SetLayerFloat("_Scan", Mathf.Clamp01(t / 1.4f)); yield return null; }
        SetLayerFloat("_Scan", -1f);

        // The beam fades in parallel over half the duration.
        StartCoroutine(BeamTo(0f, seconds * 0.5f));
        if (dimLight && dimBase < 0f) dimBase = dimLight.intensity;
        float light0 = dimLight ? dimLight.intensity : 0f;

        // Eye height relative to this object: the main camera's height if there is one, else 1.3
        // m.
        float eye = (Camera.main ? Camera.main.transform.position.y : transform.position.y + 1.3f)
                    - transform.position.y;

        t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / seconds));
            for (int i = 0; i < layers.Count; i++)
            {
                // Example targets with radius 2.6: sky 18 / 2.6 ≈ 6.92, trees 3.6 / 2.6 ≈ 1.38.
                // Layers past the distance array get 1 and stay put; the Max guards a zero radius.
                float target = (i < layerDistances.Length ? layerDistances[i] : radius)
                               / Mathf.Max(0.01f, radius);
                SetLayerScale(layers[i], Mathf.Lerp(1f, target, k), eye);
            }
            // Only the sky's arc opens to 360 degrees.
            if (layers[0].mat) layers[0].mat.SetFloat(ArcId, Mathf.Lerp(arcDegrees, 360f, k));
            // The room light returns to its captured original, not to the hall level.
            if (dimLight) dimLight.intensity = Mathf.Lerp(light0, dimBase, k);
            yield return null;
        }
        // Set only after the full duration has passed.
        IsImmersed = true;
    }

    /// <summary>층들이 눈높이를 축으로 자라며 뒤로 빠지고 사라진다</summary>
    IEnumerator LayersAway(float seconds, float grow)
    {
        float eye = (Camera.main ? Camera.main.transform.position.y : transform.position.y + 1.3f)
                    - transform.position.y;
        // 지금 크기에서 시작하되, 이미 커져 있으면 거기서 이어간다
        float[] from = new float[layers.Count];
        // Starting from the current scale means after Immerse the sky grows from 6.92 to 6.92 ×
        // 1.5 rather than from 1.
        for (int i = 0; i < layers.Count; i++) from[i] = layers[i].scale;
        // The sky's current arc is read back so the arc continues smoothly; 360 is used if the
        // material lacks the property.
        float skyArc0 = layers.Count > 0 && layers[0].mat && layers[0].mat.HasProperty("_ArcDeg")
            ? layers[0].mat.GetFloat("_ArcDeg") : 360f;
        // 크게 자랄 때는 페이드 아웃을 늦춘다
        float fadeFrom = grow > 2f ? 0.30f : 0.20f;

        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / seconds);
            float e = Mathf.SmoothStep(0f, 1f, k);
            for (int i = 0; i < layers.Count; i++)
            {
                SetLayerScale(layers[i], from[i] * Mathf.Lerp(1f, grow, e), eye);
                if (layers[i].mat)
                    layers[i].mat.SetFloat(AlphaId,
                        1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(fadeFrom, 1f, k)));
            }
            if (layers.Count > 0 && layers[0].mat) layers[0].mat.SetFloat(ArcId, Mathf.Lerp(skyArc0, 360f, e));
            yield return null;
        }
        // Only the renderers are turned off; scale, alpha and arc stay as they are until HideAll
        // resets them.
        foreach (var l in layers) l.rend.enabled = false;
    }

    void SetLayerScale(Layer l, float s, float eye)
    {
        // Scaling happens about the object's origin, so the offset eye × (1 − s) keeps points at
        // eye height fixed, e.g. eye 1.6, s 2: offset -1.6, and 1.6 × 2 − 1.6 = 1.6.
        l.scale = s;
        l.tf.localScale = Vector3.one * s;
        l.tf.localPosition = new Vector3(0f, eye * (1f - s), 0f);
    }

    void SetLayerFloat(string name, float value)
    {
        foreach (var l in layers) if (l.mat) l.mat.SetFloat(name, value);
    }

    /// <summary>문 i 의 월드 위치 (벽에서 inset 만큼 안쪽, 가운데 문이 정면)</summary>
    public Vector3 PortalSpot(int i, float inset)
    {
        // Before the hall opens, hallRadius is used so spots match where the portals will appear.
        float r = IsHall ? curRadius : hallRadius;
        // Spacing is treated as arc length: 3 / 4.2 ≈ 0.714 rad (about 41°) per step, with i = 1
        // facing forward. Any i gives a position, not only 0 to 2.
        float a = (i - 1) * portalSpacing / Mathf.Max(0.1f, r);
        Vector3 local = Quaternion.LookRotation(Flat(transform.forward), Vector3.up)
                        * new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
        // Height is the portal's vertical centre, 0.55 + 2.5 / 2 = 1.8 m by default.
        return transform.position + local * (r - inset) + Vector3.up * (portalBottom + portalSize.y * 0.5f);
    }

    /// <summary>문 i 의 그림을 잠깐 밝힌다</summary>
    public void PulsePortal(int i)
    {
        // Out-of-range indices are ignored.
        if (i >= 0 && i < portalGlow.Length) portalGlow[i] = 1f;
    }

    public void HideAll()
    {
        Build();
        IsOn = false;
        IsHall = false;
        if (wallRenderer) wallRenderer.enabled = false;
        if (floorRenderer) floorRenderer.enabled = false;
        if (ceilRenderer) ceilRenderer.enabled = false;
        SetBeam(0f);
        SetWallAlpha(1f);
        // 홀과 크기, 원호, 구체도 처음(Build) 값으로 되돌린다
        hall = 0f; curRadius = radius; curHeight = height;
        ApplySize();
        if (wallMat) { wallMat.SetFloat(HallId, 0f); wallMat.SetFloat(ArcId, arcDegrees); }
        SetSphere(1f);
        SetReveal(0f);
        foreach (var l in layers) { l.rend.enabled = false; SetLayerScale(l, 1f, 0f); if (l.mat) { l.mat.SetFloat(AlphaId, 1f); l.mat.SetFloat(ArcId, arcDegrees); } }
        IsImmersed = false;
        UpdateLight();
        // The room light is restored only if an intensity was ever captured.
        if (dimLight && dimBase >= 0f) dimLight.intensity = dimBase;
    }

    /// <summary>구체를 직접 사라지게/나타나게 한다</summary>
    public void SetSphere(float alpha)
    {
        // Build itself calls SetSphere; the built flag is already set by then, so this does not
        // recurse.
        Build();
        sphereAlpha = Mathf.Clamp01(alpha);
        if (wallMat) wallMat.SetFloat(SphereAlphaId, sphereAlpha);
        // Sphere alpha feeds the glow light through the (0.35 + 0.65 × alpha) term.
        UpdateLight();
    }

    // ---------------------------------------------------------------------

    public IEnumerator Dim(float to, float seconds)
    {
        // Starts from the current brightness; SmoothStep clamps its input, and a zero duration
        // jumps straight to the target.
        float from = bright;
        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            SetBright(Mathf.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t / seconds)));
            yield return null;
        }
        SetBright(to);
    }

    /// <summary>프로젝터의 빛줄기 세기를 서서히 바꾼다 (0이면 빛줄기가 사라진다)</summary>
    public IEnumerator BeamTo(float to, float seconds)
    {
        // Same shape as Dim but for the beam; reaching zero also hides the beam renderer through
        // SetBeam.
        float from = beam;
        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            SetBeam(Mathf.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t / seconds)));
            yield return null;
        }
        SetBeam(to);
    }

    [ContextMenu("Test: Show Now")]
    public void ShowNow()
    {
        // Uncovers the sphere wall at once with no beam and no light dimming; city layers are not
        // enabled.
        Build();
        IsOn = true;
        if (wallRenderer) wallRenderer.enabled = true;
        SetReveal(1f);
    }

    [ContextMenu("Test: Open Hall")]
    void TestHall()
    {
        // Coroutines need a running game, so this menu entry does nothing in edit mode.
        if (Application.isPlaying) StartCoroutine(OpenHall(4f));
    }

    // =====================================================================
    void SetReveal(float r)
    {
        reveal = r;
        // Reveal goes to the wall and to every city layer alike.
        if (wallMat) wallMat.SetFloat(RevealId, r);
        foreach (var l in layers)
            if (l.mat) l.mat.SetFloat(RevealId, r);
        UpdateLight();
    }

    void SetBright(float b)
    {
        bright = b;
        // The wall gets brightness × b, while layers get b alone with a floor of 0.001, so layers
        // never receive exactly zero.
        if (wallMat) wallMat.SetFloat(BrightnessId, brightness * b);
        foreach (var l in layers)
            if (l.mat) l.mat.SetFloat(BrightnessId, Mathf.Max(b, 0.001f));
        UpdateLight();
    }

    void SetBeam(float b)
    {
        beam = b;
        if (beamMat) beamMat.SetFloat(IntensityId, b);
        // The renderer is hidden below 0.001, not only at exactly zero.
        if (beamRenderer) beamRenderer.enabled = b > 0.001f;
    }

    void SetWallAlpha(float a)
    {
        wallAlpha = a;
        if (wallMat)
        {
            // Only the wall uses this alpha; city layers fade separately in LayersAway.
            wallMat.SetFloat(AlphaId, a);
        }
        UpdateLight();
    }

    void SetDiscs(float a)
    {
        // Floor and ceiling always share one alpha.
        if (floorMat) floorMat.SetFloat(AlphaId, a);
        if (ceilMat) ceilMat.SetFloat(AlphaId, a);
    }

    void UpdateLight()
    {
        if (!glowLight) return;
        // Example: roomLight 1.2 with full reveal and brightness but the sphere hidden gives 1.2 ×
        // 0.35 = 0.42; a full hall or zero wall alpha gives zero.
        glowLight.intensity = roomLight * reveal * bright * (0.35f + 0.65f * sphereAlpha) * (1f - hall) * wallAlpha;
        // The light is on only while IsOn is true and the computed intensity is above 0.001.
        glowLight.enabled = IsOn && glowLight.intensity > 0.001f;
    }

    /// <summary>현재 반지름/높이를 벽, 바닥, 천장 크기에 반영한다</summary>
    void ApplySize()
    {
        // Scale is relative to the mesh's built size, e.g. hall radius 4.2 / 2.6 ≈ 1.62 and height
        // 4.4 / 3.2 = 1.375.
        float s = curRadius / Mathf.Max(0.01f, radius);
        if (wallTf) wallTf.localScale = new Vector3(s, curHeight / Mathf.Max(0.01f, height), s);
        // The x value is the full circumference at the current radius, 2π × 4.2 ≈ 26.4 m for the
        // hall.
        if (wallMat) wallMat.SetVector(SizeId, new Vector4(Mathf.PI * 2 * curRadius, curHeight, 0, 0));
        // The disc mesh has radius 1, so the current radius is used directly as scale; the ceiling
        // also moves up to the current height.
        if (floorTf) floorTf.localScale = new Vector3(curRadius, 1f, curRadius);
        if (ceilTf)
        {
            ceilTf.localScale = new Vector3(curRadius, 1f, curRadius);
            ceilTf.localPosition = new Vector3(0f, curHeight, 0f);
        }
    }

    void ApplyPortals()
    {
        if (!wallMat) return;
        // Always fills exactly three slots, with a grey texture wherever no image is set.
        for (int i = 0; i < 3; i++)
        {
            Texture t = portalImages != null && i < portalImages.Length ? portalImages[i] : null;
            wallMat.SetTexture("_Portal" + i, t ? t : Texture2D.grayTexture);
        }
        wallMat.SetVector("_Portal", new Vector4(portalSpacing, portalSize.x, portalSize.y, portalBottom));
        wallMat.SetColor("_HallColor", hallColor);
        wallMat.SetColor("_GlowColor", hallGlow);
    }

    // =====================================================================

    void Build()
    {
        // The flag is set before anything is built so nested calls back into Build, such as
        // through SetSphere below, return at once.
        if (built) return;
        built = true;
        curRadius = radius;
        curHeight = height;

        // --- 벽 ---
        var go = new GameObject("WallMesh");
        wallTf = go.transform;
        wallTf.SetParent(transform, false);
        var mf = go.AddComponent<MeshFilter>();
        // The same mesh is later shared by every city layer.
        mf.sharedMesh = BuildWallMesh();
        wallRenderer = go.AddComponent<MeshRenderer>();
        wallRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        wallRenderer.receiveShadows = false;

        // Without the shader the wall has no material; every setter checks wallMat before using
        // it.
        var shader = Shader.Find("Belmevel/Projection Wall");
        if (shader)
        {
            wallMat = new Material(shader);
            wallMat.SetVector(SphereId, new Vector4(0, sphereHeight, sphereRadius, 0));
            wallMat.SetColor(SphereColorId, sphereColor);
            wallMat.SetFloat(ArcId, arcDegrees);
            wallMat.SetFloat(HallId, 0f);
            wallRenderer.sharedMaterial = wallMat;
        }
        else
        {
            Debug.LogWarning("[ProjectionWall] Belmevel/Projection Wall 셰이더를 못 찾았어요 (Resources 폴더 확인).");
        }
        // The wall stays hidden until Project, OpenHall, ExpandAway or ShowNow turn it on.
        wallRenderer.enabled = false;

        // --- 바닥과 천장 (원판) ---
        var discShader = Shader.Find("Belmevel/Hall Disc");
        // One disc mesh is shared by floor and ceiling.
        var discMesh = BuildDiscMesh(64);
        floorRenderer = MakeDisc("HallFloor", discMesh, discShader, out floorMat, out floorTf);
        // The floor is lifted 4 mm above this object's origin.
        floorTf.localPosition = new Vector3(0f, 0.004f, 0f);
        if (floorMat) floorMat.SetVector("_Ring", new Vector4(0.34f, 0.012f, 1.3f, 0.6f));
        ceilRenderer = MakeDisc("HallCeiling", discMesh, discShader, out ceilMat, out ceilTf);
        if (ceilMat) ceilMat.SetVector("_Ring", new Vector4(0.62f, 0.02f, 1.6f, 0.4f));

        // --- 빛줄기 ---
        var beamGo = new GameObject("Beam");
        beamGo.transform.SetParent(transform, false);
        beamFilter = beamGo.AddComponent<MeshFilter>();
        beamRenderer = beamGo.AddComponent<MeshRenderer>();
        beamRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        beamRenderer.receiveShadows = false;
        var beamShader = Shader.Find("Belmevel/Beam");
        if (beamShader)
        {
            beamMat = new Material(beamShader);
            beamRenderer.sharedMaterial = beamMat;
        }
        beamRenderer.enabled = false;

        // --- 벽의 빛 (벽 앞에 놓이는 자리) ---
        var light = new GameObject("WallGlow");
        light.transform.SetParent(transform, false);
        // Placed 0.8 m back from the sphere toward the centre; curRadius already equals radius at
        // this point.
        light.transform.position = SphereCenter - Flat(transform.forward) * 0.8f;
        glowLight = light.AddComponent<Light>();
        glowLight.type = LightType.Point;
        glowLight.color = new Color(1f, 0.72f, 0.5f);
        // 층 그림들 (하늘, 구름, 건물, ...) — 있으면 구체 대신 이 도시가 펼쳐진다
        BuildLayers(mf.sharedMesh);
        if (IsLayered) glowLight.color = new Color(0.8f, 0.9f, 1f);   // 하늘의 낮 (차가운 빛)
        // The range is set from the base radius here and does not follow later size changes.
        glowLight.range = radius * 1.6f;
        glowLight.shadows = LightShadows.None;
        glowLight.enabled = false;

        // Pushes the starting state into every material and the light: full sphere, full
        // brightness, hidden picture, no beam, invisible discs.
        ApplySize();
        SetSphere(1f);
        SetBright(1f);
        SetReveal(0f);
        SetBeam(0f);
        SetDiscs(0f);
    }

    void BuildLayers(Mesh mesh)
    {
        layers.Clear();
        Shader sh = Shader.Find("Belmevel/Projection Layer");
        // Without the layer shader the list stays empty and the sphere picture is used.
        if (!sh) return;
        for (int i = 0; i < CityNames.Length; i++)
        {
            Texture tex = cityLayers != null && i < cityLayers.Length ? cityLayers[i] : null;
            if (!tex) tex = Resources.Load<Texture2D>("City/" + CityNames[i]);
            if (!tex) continue;
            var go = new GameObject("CityLayer_" + i);
            go.transform.SetParent(transform, false);
            var mff = go.AddComponent<MeshFilter>();
            mff.sharedMesh = mesh;
            var rend = go.AddComponent<MeshRenderer>();
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false;
            var mat = new Material(sh);
            mat.SetTexture("_MainTex", tex);
            mat.SetVector(SizeId, new Vector4(Mathf.PI * 2 * radius, height, 0, 0));
            mat.SetFloat("_TexArc", layerArc);
            mat.SetFloat(ArcId, arcDegrees);
            mat.SetFloat("_Wrap", i == 0 ? 1f : 0f);   // 하늘만 360도로 돈다
            mat.SetFloat("_Scan", -1f);
            // Queues 2900 to 2904 draw the sky first and the trees last, on top.
            mat.renderQueue = 2900 + i;   // 뒤부터 순서대로
            rend.sharedMaterial = mat;
            rend.enabled = false;
            layers.Add(new Layer { tf = go.transform, rend = rend, mat = mat });
        }
    }

    MeshRenderer MakeDisc(string name, Mesh mesh, Shader shader, out Material mat, out Transform tf)
    {
        var go = new GameObject(name);
        tf = go.transform;
        tf.SetParent(transform, false);
        var mf = go.AddComponent<MeshFilter>();
        mf.sharedMesh = mesh;
        var r = go.AddComponent<MeshRenderer>();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;
        // mat stays null when the shader is missing, and the renderer starts disabled either way.
        mat = null;
        if (shader)
        {
            mat = new Material(shader);
            mat.SetColor("_Color", hallColor);
            mat.SetColor("_GlowColor", hallGlow);
            r.sharedMaterial = mat;
        }
        r.enabled = false;
        return r;
    }

    // ---------------------------------------------------------------------

    /// <summary>원통형 벽 (안쪽을 향한다)</summary>
    Mesh BuildWallMesh()
    {
        // Builds n + 1 columns because the seam column is duplicated so u can run from 0 to 1.
        int n = Mathf.Max(16, segments);
        var verts = new Vector3[(n + 1) * 2];
        var uvs = new Vector2[verts.Length];
        var normals = new Vector3[verts.Length];
        var tris = new int[n * 6];

        for (int i = 0; i <= n; i++)
        {
            float u = (float)i / n;
            // The angle runs from -π to π, so u = 0.5 faces local +z, the wall's centre where the
            // sphere sits; the mesh is always a full ring whatever arcDegrees says.
            float a = (u - 0.5f) * 2f * Mathf.PI;
            Vector3 dir = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
            verts[i * 2] = dir * radius;
            verts[i * 2 + 1] = dir * radius + Vector3.up * height;
            uvs[i * 2] = new Vector2(u, 0f);
            uvs[i * 2 + 1] = new Vector2(u, 1f);
            normals[i * 2] = -dir;
            normals[i * 2 + 1] = -dir;
        }
        for (int i = 0; i < n; i++)
        {
            int b = i * 2, t = i * 6;
            // Two triangles per column pair; the normals are -dir, pointing at the centre.
            tris[t + 0] = b;     tris[t + 1] = b + 1; tris[t + 2] = b + 2;
            tris[t + 3] = b + 2; tris[t + 4] = b + 1; tris[t + 5] = b + 3;
        }

        var mesh = new Mesh { name = "ProjectionWall", vertices = verts, uv = uvs, normals = normals, triangles = tris };
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>반지름 1의 원판 (위를 향한다)</summary>
    static Mesh BuildDiscMesh(int seg)
    {
        // A triangle fan around vertex 0; the modulo joins the last rim vertex back to the first
        // (for 64 segments, i = 63 wraps to vertex 1).
        var verts = new Vector3[seg + 1];
        var normals = new Vector3[seg + 1];
        var tris = new int[seg * 3];
        verts[0] = Vector3.zero;
        normals[0] = Vector3.up;
        for (int i = 0; i < seg; i++)
        {
            float a = (float)i / seg * Mathf.PI * 2f;
            verts[i + 1] = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            normals[i + 1] = Vector3.up;
            tris[i * 3 + 0] = 0;
            tris[i * 3 + 1] = 1 + (i + 1) % seg;
            tris[i * 3 + 2] = 1 + i;
        }
        var mesh = new Mesh { name = "HallDisc", vertices = verts, normals = normals, triangles = tris };
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>프로젝터에서 그림의 중심까지 이어지는 원뿔</summary>
    void BuildBeam(Vector3 from, Vector3 to, float endRadius)
    {
        // Nothing is rebuilt if there is no beam object or the lens sits on the target.
        if (!beamFilter) return;
        Vector3 axis = to - from;
        if (axis.sqrMagnitude < 0.0001f) return;
        Vector3 dir = axis.normalized;
        Vector3 side = Vector3.Cross(dir, Vector3.up);
        // If the beam is vertical, the cross with up is zero, so right is used to find a side
        // vector.
        if (side.sqrMagnitude < 0.0001f) side = Vector3.Cross(dir, Vector3.right);
        side.Normalize();
        Vector3 up = Vector3.Cross(side, dir);

        const int N = 24;
        var verts = new Vector3[(N + 1) * 2];
        var uvs = new Vector2[verts.Length];
        var normals = new Vector3[verts.Length];
        var tris = new int[N * 6];

        var local = beamFilter.transform;
        for (int i = 0; i <= N; i++)
        {
            float a = (float)i / N * Mathf.PI * 2f;
            Vector3 d = side * Mathf.Cos(a) + up * Mathf.Sin(a);
            // The lens end has a 3 cm radius; points are converted into the beam object's local
            // space because the mesh is stored there.
            verts[i * 2]     = local.InverseTransformPoint(from + d * 0.03f);
            verts[i * 2 + 1] = local.InverseTransformPoint(to + d * endRadius);
            Vector3 n = local.InverseTransformDirection(d);
            normals[i * 2] = n; normals[i * 2 + 1] = n;
            uvs[i * 2] = new Vector2((float)i / N, 0f);
            uvs[i * 2 + 1] = new Vector2((float)i / N, 1f);
        }
        for (int i = 0; i < N; i++)
        {
            int b = i * 2, t = i * 6;
            tris[t + 0] = b;     tris[t + 1] = b + 1; tris[t + 2] = b + 2;
            tris[t + 3] = b + 2; tris[t + 4] = b + 1; tris[t + 5] = b + 3;
        }

        var mesh = new Mesh { name = "ProjectorBeam", vertices = verts, uv = uvs, normals = normals, triangles = tris };
        mesh.RecalculateBounds();
        // The old mesh is destroyed so repeated Project calls don't pile up meshes.
        if (beamFilter.sharedMesh) Destroy(beamFilter.sharedMesh);   // 지난 빛줄기 메시는 버린다
        beamFilter.sharedMesh = mesh;
    }

    static Vector3 Flat(Vector3 v)
    {
        v.y = 0f;
        // Drops the vertical part; a nearly vertical vector falls back to world forward instead of
        // normalising zero.
        return v.sqrMagnitude < 0.0001f ? Vector3.forward : v.normalized;
    }

    void OnDrawGizmosSelected()
    {
        // Editor-only drawing of the base arc, the sphere and the hall with its three portals.
        Quaternion rot = Quaternion.LookRotation(Flat(transform.forward), Vector3.up);
        Gizmos.color = new Color(1f, 0.6f, 0.2f, 0.9f);
        DrawArc(rot, radius, height, arcDegrees);
        // 구체
        Gizmos.DrawWireSphere(transform.position + Flat(transform.forward) * radius + Vector3.up * sphereHeight, sphereRadius);
        // 홀: 360도 벽과 문 세 개
        Gizmos.color = new Color(0.4f, 0.85f, 1f, 0.8f);
        DrawArc(rot, hallRadius, hallHeight, 360f);
        for (int i = 0; i < 3; i++)
        {
            // Same angle rule as PortalSpot, but always at hallRadius.
            float a = (i - 1) * portalSpacing / Mathf.Max(0.1f, hallRadius);
            Vector3 local = rot * new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
            Gizmos.DrawWireCube(transform.position + local * hallRadius + Vector3.up * (portalBottom + portalSize.y * 0.5f),
                                new Vector3(portalSize.x * 0.6f, portalSize.y, portalSize.x * 0.6f));
        }
    }

    void DrawArc(Quaternion rot, float r, float h, float degrees)
    {
        const int S = 48;
        Vector3 prevL = Vector3.zero, prevT = Vector3.zero;
        for (int i = 0; i <= S; i++)
        {
            // Angles run from -degrees / 2 to +degrees / 2 around forward; the vertical end edges
            // are drawn only when the arc is not a full circle.
            float a = ((float)i / S - 0.5f) * degrees * Mathf.Deg2Rad;
            Vector3 b = transform.position + rot * new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * r;
            Vector3 t = b + Vector3.up * h;
            if (i > 0) { Gizmos.DrawLine(prevL, b); Gizmos.DrawLine(prevT, t); }
            if (i == 0 || i == S)
            {
                if (degrees < 359f) Gizmos.DrawLine(b, t);
            }
            prevL = b; prevT = t;
        }
    }
}
