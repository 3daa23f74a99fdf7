/*
 * Hides a set of objects until this object's interactable is grabbed, then shows them, plays an
 * optional sound, counts the first grab and invokes onGrabbed. Enabling resets the item to unused
 * and hidden and subscribes to selectEntered, and disabling unsubscribes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

/// <summary>
/// 집어 들면 숨겨져 있던 것이 나타나는 오브젝트.
/// </summary>
public class MemoryItem : MonoBehaviour
{
    [Tooltip("잡았을 때 켜질 오브젝트들. 시작할 때는 자동으로 꺼 둔다")]
    public GameObject[] showOnGrab;

    [Tooltip("처음 잡을 때 한 번만 실행")]
    public bool onlyFirstTime = true;

    [Tooltip("켜진 오브젝트를 몇 초 뒤 다시 끌지 (0 = 계속 켜 둠)")]
    public float hideAfterSeconds = 0f;

    [Tooltip("잡았을 때 재생할 소리 (선택)")]
    public AudioSource sound;

    [Tooltip("모은 개수를 세는 카운터 (선택)")]
    public CollectCounter counter;

    [Tooltip("처음 잡았을 때 추가로 실행할 것 (선택)")]
    public UnityEvent onGrabbed;

    XRBaseInteractable interactable;
    bool used;

    void Awake()
    {
        interactable = GetComponent<XRBaseInteractable>();
        if (!interactable) Debug.LogWarning("[MemoryItem] '" + name + "'에 XR Grab Interactable이 없어요.");
    }

    void OnEnable()
    {
        used = false;
        SetShown(false);
        if (interactable) interactable.selectEntered.AddListener(OnSelected);
    }

    void OnDisable()
    {
        if (interactable) interactable.selectEntered.RemoveListener(OnSelected);
    }

    void OnSelected(SelectEnterEventArgs args)
    {
        // With onlyFirstTime off, every grab shows the objects, plays the sound and invokes
        // onGrabbed again, but counter.Add runs only on the first grab since enabling.
        if (onlyFirstTime && used) return;
        bool firstTime = !used;
        used = true;

        SetShown(true);
        if (sound) sound.Play();
        if (firstTime && counter) counter.Add(); // 한 번만 센다
        onGrabbed.Invoke();

        if (hideAfterSeconds > 0f)
        {
            // A new grab restarts the hide timer instead of running a second one.
            StopAllCoroutines();
            StartCoroutine(HideLater());
        }
    }

    IEnumerator HideLater()
    {
        yield return new WaitForSeconds(hideAfterSeconds);
        SetShown(false);
    }

    void SetShown(bool shown)
    {
        if (showOnGrab == null) return;
        foreach (var go in showOnGrab)
            if (go) go.SetActive(shown);
    }
}
