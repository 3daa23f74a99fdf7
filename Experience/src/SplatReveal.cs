/*
 * Scales a Gaussian splat renderer's splat size and opacity between minimum values and the values
 * it had when first read, driven by a 0–1 Progress passed through curve. OnEnable snaps back to
 * startProgress. Play, Hide and AnimateTo start a coroutine that moves Progress over time, after
 * stopping any coroutine already running.
 */
using System.Collections;
using GaussianSplatting.Runtime;
using UnityEngine;

/// <summary>
/// 가우시안 스플랫으로 만든 장소(오브젝트)를 점 크기와 불투명도로 서서히 나타나게(Play) 하거나 흩어지게(Hide) 합니다.
/// 켜질 때마다 startProgress 상태로 돌아갑니다.
/// </summary>
[RequireComponent(typeof(GaussianSplatRenderer))]
public class SplatReveal : MonoBehaviour
{
    [Tooltip("나타나는 데 걸리는 시간(초)")]
    public float revealDuration = 3f;

    [Tooltip("흩어지는 데 걸리는 시간(초)")]
    public float hideDuration = 1f;

    [Header("모습 조절")]
    [Tooltip("progress 0일 때 점의 크기 (작을수록 가는 점)")]
    public float minSplatScale = 0.1f;

    [Tooltip("progress 0일 때 불투명도")]
    public float minOpacityScale = 0.03f;

    [Tooltip("장면에 들어올 때 자동으로 나타나기 / 떠날 때 흩어지기")]
    public bool playOnWorldEnter = true;

    [Tooltip("시간에 따른 변화 곡선")]
    public AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Tooltip("시작 상태 (0 = 거의 안 보임, 1 = 완전히 보임). 전시 공간의 '어두운 시작'은 0.15 정도")]
    [Range(0f, 1f)]
    public float startProgress = 0f;

    private GaussianSplatRenderer splat;
    private float baseSplatScale = 1f;
    private float baseOpacityScale = 1f;
    /// <summary>
    /// Set once the base values are read, so later SetProgress calls never replace them with values
    /// that are already scaled.
    /// </summary>
    private bool captured;

    public float Progress { get; private set; } = 1f;

    void OnEnable()
    {
        // Every enable cancels any running animation and snaps to startProgress.
        ResetToStart();
    }

    void Awake() { Capture(); }

    void Capture()
    {
        if (captured) return;
        if (!splat) splat = GetComponent<GaussianSplatRenderer>();
        if (!splat) return;
        baseSplatScale = splat.m_SplatScale;
        baseOpacityScale = splat.m_OpacityScale;
        captured = true;
    }

    public void ResetToStart()
    {
        StopRunning();
        SetProgress(startProgress);
    }

    public void SetProgress(float p)
    {
        Capture();
        if (!splat) return;
        Progress = Mathf.Clamp01(p);
        // The curve remaps progress. With the default ease-in-out, Progress 0.5 gives k 0.5 and a
        // scale of minSplatScale + 0.5·(base − min).
        float k = curve.Evaluate(Progress);
        splat.m_SplatScale = Mathf.Lerp(minSplatScale, baseSplatScale, k);
        splat.m_OpacityScale = Mathf.Lerp(minOpacityScale, baseOpacityScale, k);
    }

    public void Play() { AnimateTo(1f, revealDuration); }
    public void Hide() { AnimateTo(0f, hideDuration); }

    public void AnimateTo(float target, float seconds)
    {
        // Returns without change on an inactive or disabled component, where a coroutine could not
        // run.
        if (!isActiveAndEnabled) return;
        StopRunning();
        running = StartCoroutine(Animate(target, seconds));
    }

    private System.Collections.IEnumerator Animate(float target, float seconds)
    {
        float start = Progress;
        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            // Linear in time from the current Progress, so an object that is already half revealed
            // still takes the full seconds to finish. The easing comes from curve in SetProgress.
            SetProgress(Mathf.Lerp(start, target, t / seconds));
            yield return null;
        }
        SetProgress(target);
        // Clearing the handle lets StopRunning skip a coroutine that has finished.
        running = null;
    }

    Coroutine running;

    private void StopRunning()
    {
        if (running != null) StopCoroutine(running);
        running = null;
    }
}
