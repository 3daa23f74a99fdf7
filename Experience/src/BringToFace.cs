using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

/// <summary>
/// 물건을 얼굴 가까이 가져오면 일이 한 번 일어나는 스크립트.
/// 책상에서 집어 얼굴에 잠깐 대면 "발동!" — 그 물건이 가리키는 공간으로 들어간다.
///
/// 몇 미터 안에서 몇 초 머물러야 하는지는 기기마다 느낌이 달라서 실험으로 조정한다 —
/// Inspector의 거리/시간이 그 값이다.
/// </summary>
[RequireComponent(typeof(XRGrabInteractable))]
public class BringToFace : MonoBehaviour
{
    /// <summary>
    /// Chosen per object in the Inspector and read only once, right after firing; Stay leaves the
    /// grab untouched.
    /// </summary>
    public enum AfterFire { ReturnToStart, Hide, Stay }

    [Tooltip("발동한 뒤 물건을 어떻게 할지. 폴라로이드 = Return To Start, 헤드셋 = Stay")]
    public AfterFire afterFire = AfterFire.ReturnToStart;

    [Header("사진이 떠오르는 연출")]
    [Tooltip("발동하면 이 사진이 프레임에서 떠올라 눈앞을 채운다 (폴라로이드). 헤드셋처럼 사진이 없으면 끈다")]
    public bool liftPhoto = true;
    [Tooltip("떠오를 사진 쿼드. 비워 두면 자식 중 이름이 Photo인 것을 쓴다")]
    public Renderer photoRenderer;

    [Tooltip("얼굴(카메라)과 이 거리(m)보다 가까워지면 발동")]
    public float triggerDistance = 0.25f;
    [Tooltip("그 거리 안에 이만큼(초) 머물러야 발동 (스치듯 지나갈 때 실수 방지)")]
    public float holdSeconds = 0.3f;
    [Tooltip("손에 들고 있을 때만 발동")]
    public bool requireHeld = true;

    [Header("발동하면")]
    [Tooltip("들어갈 공간 이름 (WorldManager 목록의 Name). DeskSequence를 쓰면 자동으로 채워진다. 비워 두면 목록의 다음 공간")]
    public string visitWorld = "";
    [Tooltip("추가로 실행할 것 (선택)")]
    public UnityEvent onBroughtToFace = new UnityEvent();
    [Tooltip("Return To Start일 때, 장면이 바뀌지 않으면 이 시간(초) 뒤 제자리로 돌아간다 (화면이 어두워진 뒤)")]
    public float returnDelay = 1.2f;
    [Tooltip("한 번만 발동. 책상에 돌아온 뒤 다시 얼굴에 가져가도 아무 일도 일어나지 않는다 (사진을 들고 보는 건 그대로 가능)")]
    public bool onlyOnce = true;

    public event System.Action<BringToFace> Fired;
    public bool HasFired => fired;

    XRGrabInteractable grab;
    Rigidbody body;
    Transform head;
    float timer;
    bool fired;
    bool returnPending;

    Transform startParent;
    Vector3 startLocalPos;
    Vector3 startWorldPos;
    Quaternion startLocalRot;
    Quaternion startWorldRot;

    void Awake()
    {
        grab = GetComponent<XRGrabInteractable>();
        body = GetComponent<Rigidbody>();
        if (!photoRenderer)
        {
            Transform p = transform.Find("Photo");
            if (p) photoRenderer = p.GetComponent<Renderer>();
        }
        // Both local and world start poses are kept, because a grab can reparent the object and
        // RestoreStart must then fall back to the world pose.
        startParent = transform.parent;
        startLocalPos = transform.localPosition;
        startLocalRot = transform.localRotation;
        startWorldPos = transform.position;
        startWorldRot = transform.rotation;
    }

    void OnEnable()
    {
        timer = 0f;
        // A pending return is finished here, because a coroutine started before the object was
        // disabled is stopped and never resumes.
        if (returnPending) RestoreStart();   // 공간을 다녀온 뒤 다시 돌아온다
        // 한 번만 발동 모드에서 이미 발동했다면 다시 준비하지 않는다
        armed = !onlyOnce || !fired;
    }

    bool armed = true;

    void Update()
    {
        if (!armed)
        {
            // 한 번만 발동 모드에서는 다시 깨우지 않는다 (Rearm으로만 풀린다)
            if (!onlyOnce && !grab.isSelected) armed = true;   // 내려놓으면 다시 발동 준비
            return;
        }
        if (!head)
        {
            if (!Camera.main) return;
            head = Camera.main.transform;
        }
        // The timer is reset rather than paused, so each new grab must hold near the face for the
        // full holdSeconds again.
        if (requireHeld && !grab.isSelected) { timer = 0f; return; }
        // Near-face time during a transition is discarded, so the object cannot start a second
        // visit while one is still running.
        if (WorldManager.Instance && WorldManager.Instance.IsTransitioning) { timer = 0f; return; }

        if (Vector3.Distance(transform.position, head.position) < triggerDistance)
        {
            timer += Time.deltaTime;
            // Example: at 90 fps with holdSeconds 0.3, it fires on about the 27th straight frame
            // within triggerDistance.
            if (timer >= holdSeconds) Fire();
        }
        else timer = 0f;
    }

    void Fire()
    {
        // State is cleared before any listener runs, so a listener that disables this object or
        // calls Rearm sees a consistent state.
        fired = true;
        armed = false;
        timer = 0f;

        bool willLift = liftPhoto && photoRenderer && WorldManager.Instance;
        if (willLift)
        {
            WorldManager.Instance.SetPhotoSource(photoRenderer.transform);
            photoRenderer.enabled = false;   // 사진이 날아갈 때 옛 모습으로 남지 않게 잠깐 숨긴다
        }

        // 이동 방식이 셋으로 나뉜다:
        //   visitWorld 지정                           → 그 공간으로
        //   onBroughtToFace에 연결된 것 또는 Fired 구독자 → 그쪽에 맡긴다
        //   그 외                                     → 다음 공간
        WorldManager wm = WorldManager.Instance;
        if (!string.IsNullOrEmpty(visitWorld))
        {
            if (wm) wm.VisitByName(visitWorld);
            else Debug.LogWarning("[BringToFace] 씬에 WorldManager가 없어요.");
        }
        else if (onBroughtToFace == null || onBroughtToFace.GetPersistentEventCount() == 0)
        {
            if (Fired == null)
            {
                if (wm) wm.GoToNext();
                else Debug.LogWarning("[BringToFace] 씬에 WorldManager가 없어요.");
            }
        }
        onBroughtToFace?.Invoke();
        Fired?.Invoke(this);

        switch (afterFire)
        {
            case AfterFire.ReturnToStart:
                Release();
                // Set before the delay, so whichever comes first, OnEnable or ReturnLater, does
                // the restore; the other sees false and skips it.
                returnPending = true;
                // returnDelay 뒤에 제자리로 돌아간다 (그 전에 공간을 다녀오면 OnEnable이 복원한다)
                StartCoroutine(ReturnLater());
                break;
            case AfterFire.Hide:
                Release();
                // 사진은 물건과 함께 숨으니, 다시 켜질 때 보이도록 지금 되돌려 둔다
                if (willLift && photoRenderer) photoRenderer.enabled = true;
                // Once disabled, Update stops; OnEnable later decides again whether the object
                // re-arms.
                gameObject.SetActive(false);
                break;
            case AfterFire.Stay:
                if (willLift) StartCoroutine(ShowPhotoLater());
                // Stay: 든 채로 둔다 (헤드셋처럼 계속 붙잡고 있는 것)
                break;
        }
    }

    System.Collections.IEnumerator ReturnLater()
    {
        yield return new WaitForSeconds(returnDelay);
        if (returnPending) RestoreStart();   // 공간을 다녀온 뒤엔 OnEnable이 이미 복원했을 수 있다
    }

    // returnDelay 뒤에 프레임의 사진을 다시 보이게 한다
    System.Collections.IEnumerator ShowPhotoLater()
    {
        yield return new WaitForSeconds(returnDelay);
        if (photoRenderer) photoRenderer.enabled = true;
    }

    void Release()
    {
        // Cancelling without an interaction manager is skipped, and cancelling an object that is
        // not held does nothing.
        if (grab.isSelected && grab.interactionManager)
            grab.interactionManager.CancelInteractableSelection(grab);
    }

    // 책상(처음 놓인 자리)으로 되돌린다.
    // 부모가 처음과 같으면 상대 좌표로, 바뀌어 있으면 처음에 기록한 월드 좌표로 돌아간다.
    public void RestoreStart()
    {
        returnPending = false;
        Release();
        if (photoRenderer) photoRenderer.enabled = true;
        if (transform.parent == startParent)
        {
            transform.localPosition = startLocalPos;
            transform.localRotation = startLocalRot;
        }
        else
        {
            transform.SetPositionAndRotation(startWorldPos, startWorldRot);
        }
        if (body)
        {
            // 물리 몸체도 같은 자리로 맞추고, 움직이는 물체라면 속도를 없앤다
            body.position = transform.position;
            body.rotation = transform.rotation;
            // Velocities are only cleared on a non-kinematic body.
            if (!body.isKinematic)
            {
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }
    }

    public void Rearm()
    {
        fired = false;
        armed = true;
        timer = 0f;
    }

    // 에디터에서 확인용: 컴포넌트 우클릭 > "Test: Bring To Face" (헤드셋 없이 테스트)
    [ContextMenu("Test: Bring To Face")]
    void TestFire() => ForceFire();

    // 다른 코드가 부를 때 쓴다 (컨텍스트 메뉴와 같은 동작)
    public void ForceFire()
    {
        if (!Application.isPlaying) return;
        // This guard matches OnEnable, which won't re-arm a one-shot object once it has fired;
        // other modes fire even while disarmed.
        if (onlyOnce && fired) return;
        Fire();
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, triggerDistance);
    }
}
