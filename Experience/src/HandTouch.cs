/*
 * Detects when a fingertip enters a zone and then plays an optional sound, briefly brightens an
 * optional light and raises both a UnityEvent and a C# event. Each frame Update asks AnyTipInside,
 * which checks the assigned fingertips or, if none are assigned, the XRPokeInteractor points
 * shared by all instances, against IsNear. Fire runs only on the frame the state turns from
 * outside to inside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

/// <summary>
/// 물건에 손이 닿으면 반응하는 감지기.
/// 렌더러 범위를 감지 구역으로 쓴다 — 컬라이더를 따로 만들 필요 없음.
/// 손끝은 Fingertips를 넣으면 그것을, 비워 두면 손의 Poke Interactor(검지 끝)를 자동으로 찾아 쓴다.
/// </summary>
public class HandTouch : MonoBehaviour
{
    [Tooltip("이 물체(렌더러) 어디든 손끝이 닿으면 반응 (범위 + Radius). 비워 두면 이 오브젝트 위치에서 Radius 안")]
    public Renderer area;

    [Tooltip("손끝 위치. 비워 두면 손의 Poke Interactor(검지 끝)를 자동으로 찾는다")]
    public Transform[] fingertips;

    [Tooltip("손끝이 이 거리(m) 안에 들어오면 닿은 것으로 본다")]
    public float radius = 0.06f;
    [Tooltip("한 번만 반응")]
    public bool onlyOnce = true;

    [Header("반응 (모두 선택)")]
    [Tooltip("닿으면 잠깐 밝아질 빛 (예: 캐릭터 손바닥의 Point Light)")]
    public Light glow;
    public float glowIntensity = 3f;
    public float glowSeconds = 1.2f;
    [Tooltip("닿으면 재생할 소리")]
    public AudioClip sound;
    [Range(0f, 1f)] public float volume = 0.8f;

    [Tooltip("닿았을 때 실행할 것")]
    public UnityEvent onTouched = new UnityEvent();

    public event Action Touched;

    /// <summary>
    /// Set by Fire, whether Update or outside code calls it; with onlyOnce it stops all further
    /// checks until ResetTouch.
    /// </summary>
    public bool WasTouched { get; private set; }

    /// <summary>
    /// Whether a tip was near on the previous checked frame, so a finger resting in the zone does
    /// not fire every frame.
    /// </summary>
    bool inside;
    float glowBase;

    void Awake()
    {
        if (glow) glowBase = glow.intensity;
    }

    // 빛나는 중에 꺼지면 코루틴이 멈추므로 빛을 여기서 되돌린다
    void OnDisable()
    {
        if (glow) glow.intensity = glowBase;
    }

    void Update()
    {
        if (onlyOnce && WasTouched) return;
        bool tip = AnyTipInside();
        if (tip && !inside) Fire();
        inside = tip;
    }

    public void Fire()
    {
        WasTouched = true;
        if (sound) AudioSource.PlayClipAtPoint(sound, transform.position, volume);
        if (glow && isActiveAndEnabled) StartCoroutine(Glow());
        onTouched?.Invoke();
        Touched?.Invoke();
    }

    /// <summary>새 세션에서 처음부터 다시 감지하게 한다</summary>
    public void ResetTouch()
    {
        WasTouched = false;
        // Clearing this too means a finger already in the zone fires again on the next frame.
        inside = false;
    }

    bool AnyTipInside()
    {
        if (fingertips != null && fingertips.Length > 0)
        {
            foreach (var tip in fingertips)
                if (tip && IsNear(tip.position)) return true;
            return false;
        }
        // 자동: 손에 붙은 Poke Interactor(검지 끝)
        autoTips.RemoveAll(t => !t);
        if (autoTips.Count == 0 && Time.unscaledTime >= nextSearch)
        {
            // Searches at most once every 2 seconds of unscaled time and only while the list is
            // empty; list and timer are static, so one search serves every instance.
            nextSearch = Time.unscaledTime + 2f;
            FindTips();
        }
        foreach (var tip in autoTips)
            if (tip && tip.gameObject.activeInHierarchy && IsNear(tip.position)) return true;
        return false;
    }

    bool IsNear(Vector3 p)
    {
        if (area && area.enabled && area.gameObject.activeInHierarchy)
        {
            var b = area.bounds;
            // Expand grows the full size, so radius * 2 widens each side by radius: a 0.2 m wide
            // box with radius 0.06 becomes 0.32 m wide.
            b.Expand(radius * 2f);
            return b.Contains(p);
        }
        // With no active renderer the zone is a sphere of radius around this object.
        return (p - transform.position).sqrMagnitude < radius * radius;
    }

    static readonly List<Transform> autoTips = new List<Transform>();
    static float nextSearch;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatics()
    {
        autoTips.Clear();
        nextSearch = 0f; // 도메인 재로드 OFF로 다시 실행할 때 옛 손끝을 다시 찾게
    }

    static void FindTips()
    {
        autoTips.Clear();
        foreach (var p in FindObjectsByType<XRPokeInteractor>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            autoTips.Add(p.attachTransform ? p.attachTransform : p.transform);
    }

    IEnumerator Glow()
    {
        float t = 0f;
        while (t < glowSeconds)
        {
            t += Time.deltaTime;
            float p = t / glowSeconds;
            // Rises over the first 20% of glowSeconds and falls over the last 80%: with 1.2 s the
            // peak comes at 0.24 s.
            glow.intensity = Mathf.Lerp(glowBase, glowIntensity, Mathf.Clamp01(p < 0.2f ? p / 0.2f : 1f - (p - 0.2f) / 0.8f));
            yield return null;
        }
        glow.intensity = glowBase;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.3f, 0.9f, 1f, 0.8f);
        if (area)
        {
            var b = area.bounds;
            b.Expand(radius * 2f);
            Gizmos.DrawWireCube(b.center, b.size);
        }
        else Gizmos.DrawWireSphere(transform.position, radius);
    }
}
