using UnityEngine;
using UnityEngine.Events;

// 달린 오브젝트를 from → to로 부드럽게 "날려" 보낸다.
// 구체를 집에서 본문 자리로 보낼 때, 도착하면 본문이 그려지게(FillReveal) 켜는 용도.
// 날아가는 동안엔 작게, 도착하면 원래 크기로 커진다 (화면 속 저 멀리 있는 느낌을 살리기 위함).
// 도착하면 enableOnArrive에 적힌 컴포넌트를 켠다(본문 FillReveal 등).
public class FlyTo : MonoBehaviour
{
    [Tooltip("출발 위치 (비우면 지금 위치)")]
    public Transform from;
    [Tooltip("도착 위치")]
    public Transform to;
    [Tooltip("날아오는 시간(초)")]
    public float seconds = 1.5f;
    [Tooltip("출발할 때 크기 배율 (화면 속 작은 구체 → 실제 크기)")]
    public float startScale = 0.15f;
    [Tooltip("도착하면 켤 컴포넌트들. 시작할 때 자동으로 꺼 둔다")]
    public Behaviour[] enableOnArrive;
    public UnityEvent onArrive = new UnityEvent();

    Vector3 baseScale;
    bool scaleSaved;

    void Awake()
    {
        // 원래 크기를 저장해 두고, 도착 전까지 켤 컴포넌트들을 꺼 둔다.
        baseScale = transform.localScale;
        scaleSaved = true;
        // Parts are switched off here and on each later flight (OnEnable), and only switched on at
        // arrival.
        SetEnabled(false);
    }

    void OnEnable()
    {
        // 켜질 때마다 출발 위치에서 다시 날아온다.
        if (!scaleSaved)
        {
            // 인스펙터에서 끈 채 시작해 Awake에 못 잡혀도, 지금 값이라도 잡아 둔다.
            baseScale = transform.localScale;
            scaleSaved = true;
        }
        StopAllCoroutines();
        SetEnabled(false);
        StartCoroutine(Fly());
    }

    System.Collections.IEnumerator Fly()
    {
        Vector3 a = from ? from.position : transform.position;
        // With no destination, the object grows in place at its start point.
        Vector3 b = to ? to.position : a;
        transform.position = a;
        // Scale begins at startScale times the saved size; 0.15 of 2 gives 0.3.
        transform.localScale = baseScale * startScale;

        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            // SmoothStep eases the start and end, and position and scale share the same curve so
            // they arrive together.
            float s = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / seconds));
            transform.position = Vector3.Lerp(a, b, s);
            transform.localScale = baseScale * Mathf.Lerp(startScale, 1f, s);
            yield return null;
        }
        transform.position = b;
        transform.localScale = baseScale;
        // The parts are switched on only after the position and scale are final, so a FillReveal
        // begins its reveal at the destination.
        SetEnabled(true);
        onArrive?.Invoke();
    }

    void SetEnabled(bool on)
    {
        if (enableOnArrive == null) return;
        foreach (var c in enableOnArrive) if (c) c.enabled = on;
    }
}
