using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 몇 초 뒤에 하나의 일을 한다 — XR Simple Interactable의 Interactable Events에 건다.
/// </summary>
public class DelayedEvent : MonoBehaviour
{
    [Tooltip("기다릴 시간(초)")]
    public float delay = 2f;
    public UnityEvent onTime = new UnityEvent();
    [Tooltip("켜질 때 자동으로 시작")]
    public bool runOnEnable;

    void OnEnable()
    {
        if (runOnEnable) Run();
    }

    public void Run()
    {
        if (!isActiveAndEnabled) return;   // 꺼진 오브젝트에서는 코루틴이 시작되지 않는다
        // Calling again restarts the countdown, so only the last Run within delay fires onTime.
        StopAllCoroutines();
        StartCoroutine(Wait());
    }

    public void RunNow()
    {
        // A pending countdown is cancelled, so the event does not fire a second time when it ends.
        StopAllCoroutines();
        onTime?.Invoke();
    }

    System.Collections.IEnumerator Wait()
    {
        yield return new WaitForSeconds(delay);
        onTime?.Invoke();
    }
}
