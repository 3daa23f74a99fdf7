/*
 * Counts Add calls and, once the count reaches required, waits delay seconds before activating the
 * showWhenComplete objects and invoking onComplete. OnEnable zeroes the count and hides those
 * objects, so re-enabling starts a new tally.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 물건을 여러 개 모았는지 센다.
/// Add가 불릴 때마다 하나씩 세고, 정해진 개수가 되면 잠시 뒤 오브젝트들을 켠다.
/// </summary>
public class CollectCounter : MonoBehaviour
{
    [Tooltip("몇 개를 모아야 완료되는지")]
    public int required = 3;
    [Tooltip("완료되면 켜질 오브젝트들 (쪽지, 다음 사진). 시작할 때는 자동으로 꺼 둔다")]
    public GameObject[] showWhenComplete;
    [Tooltip("마지막 물건을 잡고 나서 몇 초 뒤에 켤지")]
    public float delay = 1.5f;
    [Tooltip("완료됐을 때 추가로 실행할 것 (선택)")]
    public UnityEvent onComplete;

    int count;
    bool done;

    void OnEnable()
    {
        count = 0;
        done = false;
        SetShown(false);
    }

    public void Add()
    {
        // done stops counting after the target is reached, so Complete starts only once per
        // enable; with required at 0 or below, the first Add completes.
        if (done) return;
        count++;
        if (count >= required)
        {
            done = true;
            StartCoroutine(Complete());
        }
    }

    System.Collections.IEnumerator Complete()
    {
        yield return new WaitForSeconds(delay);
        SetShown(true);
        onComplete.Invoke();
    }

    void SetShown(bool shown)
    {
        if (showWhenComplete == null) return;
        foreach (var o in showWhenComplete) if (o) o.SetActive(shown);
    }
}
