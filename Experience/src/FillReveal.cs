/*
 * Reveals an Image from the top down by animating its vertical fill from 0 to 1 over `seconds`,
 * then invokes onDone. Awake sets up the fill mode, and each enable restarts the animation from
 * empty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Image의 Fill을 0→1로 채워 본문이 위에서부터 "그려지듯" 나타나게 한다.
[RequireComponent(typeof(Image))]
public class FillReveal : MonoBehaviour
{
    [Tooltip("다 그려지는 데 걸리는 시간(초)")]
    public float seconds = 3f;
    [Tooltip("부드럽게가 아니라 줄 단위로 끊어서 채우기 (렌더링 느낌)")]
    public bool stepped = true;
    [Tooltip("줄 단위로 채울 때 줄 수")]
    public int lines = 60;
    [Tooltip("다 그려졌을 때 실행")]
    public UnityEvent onDone = new UnityEvent();

    Image image;

    void Awake()
    {
        image = GetComponent<Image>();
        image.type = Image.Type.Filled;
        image.fillMethod = Image.FillMethod.Vertical;
        image.fillOrigin = (int)Image.OriginVertical.Top; // 위에서 아래로
        image.fillAmount = 0f;
    }

    void OnEnable()
    {
        // This stops a run that is still going, so two coroutines never write fillAmount at once.
        StopAllCoroutines();
        StartCoroutine(Run());
    }

    System.Collections.IEnumerator Run()
    {
        image.fillAmount = 0f;
        float t = 0f;
        while (t < seconds)
        {
            t += Time.deltaTime;
            float f = Mathf.Clamp01(t / seconds);
            // For example, with lines=60 and f=0.51, Floor(30.6)=30 gives a fill of 0.5.
            if (stepped) f = Mathf.Floor(f * lines) / lines;
            image.fillAmount = f;
            yield return null;
        }
        // A stepped final frame can stop below 1, so the fill is forced to full here.
        image.fillAmount = 1f;
        onDone?.Invoke();
    }
}
