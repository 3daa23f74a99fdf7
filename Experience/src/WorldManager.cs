using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Unity.XR.CoreUtils;

/// <summary>
/// 체험 전체의 흐름을 관리한다.
///
/// 구조는 '책상 중심'이다. 책상(허브)은 늘 활성화되어 있고, 체험자는 거기에서 시작한다.
///
///   책상 ──visit──→ 공간.1 (나레이션) ──→ 책상 ──visit──→ 공간.2 ──→ 책상 ── timer ──→ ...
///
/// 공간 하나에 다녀오기 = [어둠] → 공간이 보이는 위치로 워프 → [공간이 점들에서 모여 나타남] →
///                       나레이션 → [점들이 흩어지며 사라짐] → [어둠] → 책상 위치로 워프.
///
/// 안전장치: XR Origin(손 리그)과 Main Camera는 절대 끄지 않는다.
/// 꺼지면 손·머리 추적이 끊기고 체험이 멈춘다. 끄는 것은 각 장면의 Root(스플랫, 물건, 조명)뿐이다.
/// </summary>
public class WorldManager : MonoBehaviour
{
    [Header("연결 (비워 두면 씬에서 자동으로 찾음)")]
    public XROrigin xrOrigin;
    public ScreenFader fader;

    [Header("장면 목록")]
    public World[] worlds;
    [Tooltip("처음 시작할 장면 (보통 책상)")]
    public int startIndex = 0;
    [Tooltip("책상(허브) 장면 번호. 사진 공간을 다녀오면 여기로 돌아온다. -1이면 허브 없이 목록 순서대로 넘어간다")]
    public int deskIndex = 0;
    [Tooltip("켜면 예전 방식: 사진이 사라지지 않고 공간과 겹치며 녹아든다")]
    public bool photoCrossfade = false;

    public int CurrentIndex { get; private set; } = -1;
    public bool IsTransitioning { get; private set; }
    int lastVisited = -1;

    [Tooltip("시작할 때 손 리그의 중력(Gravity Provider, 이동 Provider의 Use Gravity)을 끈다")]
    public bool rigNoGravity = true;

    [Header("시작 문구 (어둠 속에서 차례로 뜬 뒤 책상이 밝아짐)")]
    [TextArea(1, 3)]
    public string[] openingText = {
        "Where will I be? What will I be doing?",
        "To guess, let me start with where I've been."
    };

    [Header("타이밍")]
    [Tooltip("검은 화면 문구를 보여 주는 시간(초)")]
    public float textSeconds = 2.5f;
    [Tooltip("처음 시작할 때 헤드셋 추적이 잡히길 기다리는 시간(초)")]
    public float startDelay = 0.5f;
    [Tooltip("(키보드 N처럼 손에 든 사진 없이 들어갈 때) 사진이 시야를 채우는 시간(초)")]
    public float photoInSeconds = 0.6f;
    [Tooltip("Photo Crossfade를 켰을 때, 사진과 공간이 겹치며 녹아드는 시간(초)")]
    public float photoOutSeconds = 1.5f;
    [Tooltip("새 장면을 켠 뒤 화면을 걷어 내기 전에 기다리는 프레임 수 (스플랫 로딩 끊김을 가림)")]
    public int settleFrames = 3;
    [Tooltip("그 뒤 추가로 기다리는 시간(초)")]
    public float settleSeconds = 0.15f;
    [Tooltip("엔딩에서 어두워지는 시간(초)")]
    public float endFadeSeconds = 3f;

    [Header("사진 → 공간 연출")]
    [Tooltip("손에 든 사진이 프레임에서 떠올라 눈앞을 채우는 시간(초). 그동안 주변은 어두워진다")]
    public float photoLiftSeconds = 1f;
    [Tooltip("사진을 눈앞에 두고 보여 주는 시간(초)")]
    public float photoHoldSeconds = 0.6f;
    [Tooltip("사진이 어둠 속으로 사라지는 시간(초)")]
    public float photoFadeSeconds = 0.8f;
    [Tooltip("어둠이 걷히며 공간이 점들에서 모여드는 시간(초)")]
    public float revealFadeSeconds = 2f;

    [Header("메시지 (ShowMessage) 가 끝났을 때")]
    [Tooltip("헤드셋 문구처럼 ShowMessage로 띄운 문구가 끝나고 화면이 다시 밝아지면 실행")]
    public UnityEvent onMessageDone = new UnityEvent();

    [Header("테스트")]
    [Tooltip("키보드 N/R/P로 장면 넘기기 (발표 중 문제가 생겼을 때도 쓸 수 있음)")]
    public bool debugKeys = true;

    Coroutine visitTimer;

    public static WorldManager Instance { get; private set; }

    /// <summary>
    /// 사진 공간 다녀오기 모드. 책상(허브가 있는 경우)이 있을 때만 켜진다.
    /// </summary>
    bool HubMode => deskIndex >= 0 && worlds != null && deskIndex < worlds.Length;

    void Awake()
    {
        // Set in Awake so other components can reach it from their own Start.
        Instance = this;
        if (!xrOrigin) xrOrigin = FindAnyObjectByType<XROrigin>();
        if (!fader) fader = FindAnyObjectByType<ScreenFader>();

        // Start()가 실행되기 전 첫 프레임에 모든 공간(및 스플랫)이 동시에
        // 켜지는 것을 막기 위해, 모든 공간을 먼저 꺼 둔다.
        foreach (var w in worlds)
            if (w.root) w.root.SetActive(false);

        if (rigNoGravity && xrOrigin) NoGravity();
    }

    /// <summary>
    /// 체험 시작: 검은 화면 + 시작 문구 → 책상으로 워프하며 밝아짐.
    /// </summary>
    IEnumerator Start()
    {
        // Blocks keys, messages and visits during the opening text; Transition clears the flag
        // once the first world is shown.
        IsTransitioning = true;
        if (fader) fader.SetAlpha(1f);
        yield return new WaitForSeconds(startDelay);

        // 어둠 속에 문구가 차례로 떴다가 넘어간다
        if (fader && openingText != null)
        {
            foreach (var line in openingText)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                yield return fader.ShowTextRoutine(line.Trim(), textSeconds);
            }
        }

        // No photo on the first entry, so the start world's transitionText is shown if set.
        yield return Transition(startIndex, usePhoto: false);
    }

    /// <summary>
    /// 손 리그에서 Gravity Provider의 중력을 끈다. 이동 Provider COMPONENT를 지우지 않도록
    /// 필드만 끄므로, 상속을 따라가며 useGravity 속성을 찾아 false로 바꾼다.
    /// 손 리그 자체의 Rigidbody는 물리로 저절로 낙하하므로 Kinematic으로 바꾼다.
    /// </summary>
    void NoGravity()
    {
        // Includes inactive children, so providers on disabled objects are also switched off.
        var all = xrOrigin.GetComponentsInChildren<MonoBehaviour>(true);
        foreach (var c in all)
        {
            if (!c) continue;
            var p = c.GetType().GetProperty("useGravity",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // Only a readable and writable bool property is touched; other types named useGravity
            // are ignored.
            if (p == null || p.PropertyType != typeof(bool) || !p.CanWrite || !p.CanRead) continue;
            // Only flips true to false; a getter or setter that throws leaves that component as it
            // is.
            try { if ((bool)p.GetValue(c)) p.SetValue(c, false); } catch { }
        }

        var rb = xrOrigin.GetComponent<Rigidbody>();
        if (rb)
        {
            rb.useGravity = false;
            // Kinematic so the rig is not pulled down or pushed by physics while MoveRigTo sets
            // its position directly.
            rb.isKinematic = true;
        }
    }

    void Update()
    {
        // Keyboard.current is null when no keyboard is present.
        if (!debugKeys || Keyboard.current == null) return;
        if (Keyboard.current.nKey.wasPressedThisFrame) GoToNext();
        if (Keyboard.current.rKey.wasPressedThisFrame) ReturnToDesk();
        // At index 0 this asks for -1, which CanGo rejects with a warning.
        if (Keyboard.current.pKey.wasPressedThisFrame) GoTo(CurrentIndex - 1);
    }

    // ------------------------------------------------------------------
    //  바깥(NarrationTrigger 등)이 부르는 공개 메서드
    // ------------------------------------------------------------------

    /// <summary>
    /// 버튼/이벤트에서 쓰는 짧은 이름.
    /// 사진 공간 다녀오기 모드에서는 아직 가지 않은 공간 중 다음 곳으로(키보드 N도 이 함수를 쓴다),
    /// 허브가 없으면 목록 순서
    /// </summary>
    public void GoToNext()
    {
        if (HubMode)
        {
            VisitNext();
            return;
        }
        GoTo(CurrentIndex + 1);
    }

    /// <summary>
    /// 마지막으로 다녀온 공간 다음 번호의 공간에 다녀온다
    /// (책상 자리는 건너뜀)
    /// </summary>
    public void VisitNext()
    {
        // With lastVisited at -1 the first visit is the lowest non-desk index; once past the end,
        // nothing is visited.
        for (int i = lastVisited + 1; i < worlds.Length; i++)
        {
            if (i == deskIndex) continue;
            Visit(i);
            return;
        }
        Debug.LogWarning("[WorldManager] 더 다녀올 사진 공간이 없어요.");
    }

    // 사진을 집어 들 때 AlbumOpen이 사진 큐브의 Transform을 넘겨 준다
    Transform nextPhotoSource;

    /// <summary>사진 원점을 직접 지정한다. 원점 없이 사진 공간을 다녀오면 사진이 photoInSeconds 동안 시야를 채운다</summary>
    public void SetPhotoSource(Transform source) => nextPhotoSource = source;

    /// <summary>
    /// 사진 공간에 들어간다: 사진이 시야를 채운 뒤 등장한다.
    /// 다 본 뒤 자동으로 책상에 돌아오는 시간차는 StartVisit에서 시작하고 다음 전환에서 멈춘다.
    /// </summary>
    public void Visit(int index)
    {
        if (!CanGo(index)) return;
        StartCoroutine(Transition(index, usePhoto: true));
    }

    /// <summary>UI나 이벤트에서는 인덱스보다 장면 이름으로 요청하는 편이 안전하다.</summary>
    public void VisitByName(string worldName)
    {
        int i = IndexOf(worldName);
        if (i >= 0) Visit(i);
    }

    /// <summary>사진 공간을 다녀와 책상(허브)으로 돌아온다. 허브가 없거나 이미 책상이면 아무것도 하지 않는다</summary>
    public void ReturnToDesk()
    {
        if (!HubMode || CurrentIndex == deskIndex) return;
        if (!CanGo(deskIndex)) return;
        StartCoroutine(Transition(deskIndex, usePhoto: false, returning: true));
    }

    /// <summary>
    /// 어둠 속에서 공간을 이동한다. 들어가는 장면의 나레이션(NarrationTrigger)이 자동으로 시작된다.
    /// </summary>
    public void GoTo(int index)
    {
        if (!CanGo(index)) return;
        StartCoroutine(Transition(index, usePhoto: false));
    }

    /// <summary>UnityEvent 연결용 이름 버전 (Inspector에서 문자열로 지정 가능)</summary>
    public void GoToByName(string worldName)
    {
        int i = IndexOf(worldName);
        if (i >= 0) GoTo(i);
    }

    /// <summary>
    /// 화면을 어둡게 하고 짧은 문구를 띄운 뒤 다시 밝아진다.
    /// 문구는 '|'로 구분하면 차례로 보여 준다 (예: "기기가 감지됐어요|헤드셋을 쓰세요")
    /// </summary>
    public void ShowMessage(string message)
    {
        // 전환이 진행 중일 때는 메시지를 띄우지 않는다.
        if (IsTransitioning || !fader) return;
        StartCoroutine(MessageRoutine(message));
    }

    /// <summary>화면을 어둡게 한 뒤 엔딩 문구를 띄워 둔다.</summary>
    public void EndWithTitle(string title)
    {
        StopVisitTimer();
        StartCoroutine(EndRoutine(title));
    }

    // ------------------------------------------------------------------
    //  Inspector 컨텍스트 메뉴 (체험 씬을 건드리지 않고 테스트)
    // ------------------------------------------------------------------

    /// <summary>Inspector 우클릭 → Test: Next</summary>
    [ContextMenu("Test: Next")]
    void TestNext() => GoToNext();

    /// <summary>Inspector 우클릭 → Test: Return To Desk</summary>
    [ContextMenu("Test: Return To Desk")]
    void TestReturn() => ReturnToDesk();

    /// <summary>Inspector 우클릭 → Test: Previous World</summary>
    [ContextMenu("Test: Previous World")]
    void TestPrevious() => GoTo(CurrentIndex - 1);

    bool CanGo(int index)
    {
        if (IsTransitioning)
            return false;

        if (worlds == null || index < 0 || index >= worlds.Length)
        {
            Debug.LogWarning($"[WorldManager] 없는 장면 번호예요: {index}");
            return false;
        }
        return true;
    }

    int IndexOf(string worldName)
    {
        for (int i = 0; i < worlds.Length; i++)
            if (worlds[i].name == worldName) return i;
        Debug.LogWarning($"[WorldManager] 이름이 '{worldName}'인 장면이 없어요.");
        return -1;
    }

    // ------------------------------------------------------------------
    //  전환 코루틴
    // ------------------------------------------------------------------

    IEnumerator Transition(int index, bool usePhoto, bool returning = false)
    {
        IsTransitioning = true;
        // A pending auto-return from the previous visit would otherwise fire mid-transition or in
        // the next world.
        StopVisitTimer();

        int from = CurrentIndex;
        var w = worlds[index];

        // The photo path needs a fader and an entry photo; without either, the plain fade runs and
        // transitionText is shown instead.
        bool photo = usePhoto && fader && w.entryPhoto;
        // 이번 전환의 사진 원점(AlbumOpen이 넘긴 것). 1회용이라 바로 비운다
        var source = nextPhotoSource;
        nextPhotoSource = null;

        // --- 현재 장면 마무리: 보던 나레이션을 멈추고, 사라지는 점들도 숨긴다 ---
        if (from >= 0 && from < worlds.Length && worlds[from].root)
        {
            foreach (var n in worlds[from].root.GetComponentsInChildren<Narration>())
                n.Stop();

            // 점들이 모여드는 연출을 쓰는 스플랫은 전환을 시작할 때 숨긴다.
            foreach (var r in worlds[from].root.GetComponentsInChildren<SplatReveal>())
                if (r.playOnWorldEnter) r.Hide();
        }

        if (photo)
        {
            // 주변을 어둑하게 + 사진을 프레임에서 떠올려 눈을 채운 뒤 등장
            float lift = source ? photoLiftSeconds : photoInSeconds;
            // The darkening runs alongside PhotoIn; waiting on both and then pinning alpha to 1
            // guarantees full black even if one finishes early.
            var darken = StartCoroutine(fader.FadeTo(1f, lift));
            yield return fader.PhotoIn(w.entryPhoto, lift, source);
            yield return darken;
            fader.SetAlpha(1f);
            if (photoHoldSeconds > 0) yield return new WaitForSeconds(photoHoldSeconds);

            if (!photoCrossfade)
                // 사진을 어둠 속으로 사라지게 한다 → 잠시 후 공간이 점들에서 모여든다(SplatReveal 연출)
                yield return fader.PhotoFadeOut(photoFadeSeconds);
        }
        else if (fader)
        {
            yield return fader.FadeTo(1f);
        }

        // --- 가기 전 화면: 이전 장면을 끄고 새 장면을 켠다 (아직 어두운 상태) ---
        if (from >= 0 && from < worlds.Length && worlds[from].root)
            worlds[from].root.SetActive(false);

        CurrentIndex = index;
        if (w.root) w.root.SetActive(true);
        // 책상(허브) 외의 공간은 모두 '방문한 공간'이다 (첫 장면이 목록상 0번이 아니어도)
        if (HubMode && index != deskIndex)
            lastVisited = index;

        // --- 이동: 장면의 Spawn Point로 손 리그를 옮긴다 ---
        if (w.spawnPoint)
            MoveRigTo(w.spawnPoint);
        else
            Debug.LogWarning($"[WorldManager] '{w.name}'에 Spawn Point가 비어 있어요.");

        // --- 도착 시 이벤트 ---
        w.onEnter?.Invoke();
        // 책상으로 돌아왔으면: 다녀온 공간의 onReturnToDesk 실행
        if (returning && from >= 0 && from < worlds.Length)
            worlds[from].onReturnToDesk?.Invoke();

        // --- 화면은 아직 어둡다 ---
        if (!photo && fader && !string.IsNullOrEmpty(w.transitionText))
            yield return fader.ShowTextRoutine(w.transitionText, textSeconds);

        // 새 스플랫이 로딩으로 잠깐 끊겨도 사용자에게는 보이지 않도록 어둠 속에서 몇 프레임 대기
        for (int s = 0; s < settleFrames; s++) yield return null;
        if (settleSeconds > 0) yield return new WaitForSeconds(settleSeconds);

        // --- 점들이 모여드는 연출(SplatReveal)은 어둠이 걷히기 직전 시작한다 ---
        if (w.root)
            foreach (var r in w.root.GetComponentsInChildren<SplatReveal>())
                if (r.playOnWorldEnter) r.Play();

        // --- 나타나기: 사진 공간은 겹치며 녹아들거나(Photo Crossfade) 천천히 밝아지고, 나머지는 fade in ---
        if (photo && photoCrossfade)
            yield return fader.PhotoOut(photoOutSeconds);
        else if (photo)
            yield return fader.FadeTo(0f, revealFadeSeconds);
        else if (fader)
            yield return fader.FadeTo(0f);

        // Cleared before StartVisit because the narration callback and AutoReturn go through
        // ReturnToDesk, and CanGo refuses every request while this flag is true.
        IsTransitioning = false;

        // 사진 공간에 도착했으면 나레이션 또는 자동 복귀를 시작한다.
        if (HubMode && index != deskIndex)
            StartVisit(index);
    }

    /// <summary>
    /// 공간에 온 뒤: 나레이션이 있으면 끝날 때까지, 없으면 자동 시간차만큼 보여 주고 책상으로 돌아간다.
    /// </summary>
    void StartVisit(int index)
    {
        var w = worlds[index];
        // Falls back to the first Narration under the root, including inactive ones.
        var narration = w.narration
            ? w.narration
            : (w.root ? w.root.GetComponentInChildren<Narration>(true) : null);

        if (narration)
        {
            narration.Play(() =>
            {
                // Only returns if the visitor is still in this world; a late callback after a
                // keyboard jump or another transition must not pull them back to the desk.
                if (!w.stayAfterNarration && CurrentIndex == index) ReturnToDesk();
            });
            return;
        }

        // 나레이션이 없는 공간은 정해진 시간만큼만 보여 주고 책상으로 돌아간다.
        if (!w.stayAfterNarration && w.autoReturnSeconds > 0)
            visitTimer = StartCoroutine(AutoReturn(index, w.autoReturnSeconds));
    }

    IEnumerator AutoReturn(int index, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        visitTimer = null;
        // Same guard as the narration callback: if the world changed while waiting, the timer does
        // nothing.
        if (CurrentIndex == index) ReturnToDesk();
    }

    void StopVisitTimer()
    {
        if (visitTimer != null) StopCoroutine(visitTimer);
        visitTimer = null;
    }

    /// <summary>문구(| 구분)를 차례로 띄운 뒤 다시 밝아진다. ShowMessage에서 호출됨</summary>
    IEnumerator MessageRoutine(string message)
    {
        IsTransitioning = true;
        yield return fader.FadeTo(1f);

        // Empty or blank segments are skipped, so "a||b" shows two lines.
        var parts = message.Split('|');
        foreach (var p in parts)
        {
            var line = p.Trim();
            if (line.Length > 0)
                yield return fader.ShowTextRoutine(line, textSeconds);
        }

        yield return fader.FadeTo(0f);
        IsTransitioning = false;
        // 메시지 다음에 할 일(예: 사진 앨범 열기)은 onMessageDone 이벤트에 연결해 둔다
        onMessageDone?.Invoke();
    }

    IEnumerator EndRoutine(string title)
    {
        IsTransitioning = true;
        // The flag is set before the fader check and never cleared here, so after the ending CanGo
        // and ShowMessage refuse every later request.
        if (!fader) yield break;

        yield return fader.FadeTo(1f, endFadeSeconds);
        yield return new WaitForSeconds(1f);
        yield return fader.ShowTextHold(title);
    }

    // ------------------------------------------------------------------
    //  손 리그(XR Origin) 이동
    //  카메라(머리)가 Spawn Point 위치에 오도록 XR Origin을 옮긴다.
    // ------------------------------------------------------------------
    void MoveRigTo(Transform spawn)
    {
        if (!xrOrigin) return;
        var rig = xrOrigin.transform;

        // 옮기는 동안 CharacterController를 꺼서 캡슐이 바닥에 끼지 않게 한다.
        var cc = rig.GetComponent<CharacterController>();
        // Disabled while moving so the controller does not block or adjust the teleport;
        // re-enabled right after.
        if (cc) cc.enabled = false;

        // 목표 방향을 먼저 적용한 뒤, 현재 Camera(HMD)를 목표 XZ로 정확히 옮긴다.
        Vector3 flatForward = Vector3.ProjectOnPlane(spawn.forward, Vector3.up);
        // If the spawn point's forward points straight up or down, the projection is near zero and
        // cannot be normalized, so the facing is left unchanged and only position moves.
        if (flatForward.sqrMagnitude > 0.0001f)
            xrOrigin.MatchOriginUpCameraForward(Vector3.up, flatForward.normalized);

        Vector3 cameraPosition = xrOrigin.Camera.transform.position;
        // XZ moves by the gap between the camera and the spawn point, so the head (not the rig
        // centre) lands over it, while Y uses the rig's own height so the floor meets the spawn
        // point and tracked head height is kept. Example: spawn (2,0,5), camera (0.3,1.6,-0.2),
        // rig (0,0,0) gives an offset of (1.7,0,5.2), and the camera ends at (2,1.6,5).
        rig.position += new Vector3(
            spawn.position.x - cameraPosition.x,
            spawn.position.y - rig.position.y,
            spawn.position.z - cameraPosition.z);

        if (cc) cc.enabled = true;

        // 옮긴 위치를 물리에 즉시 반영한다.
        Physics.SyncTransforms();
    }

    [System.Serializable]
    public class World
    {
        [Tooltip("알아보기 쉬운 이름 (예: 42Seoul)")]
        public string name;
        [Tooltip("이 장면의 모든 것(스플랫, 물건, 조명)이 들어 있는 루트 오브젝트")]
        public GameObject root;
        [Tooltip("체험자가 설 위치. 오브젝트의 파란 화살표(Z)가 바라볼 방향. 사진 공간은 사진을 찍은 시점에 둔다")]
        public Transform spawnPoint;
        [TextArea(1, 3)]
        [Tooltip("들어오기 직전 검은 화면에 띄울 한 줄 (비우면 생략). Entry Photo가 있으면 쓰지 않는다")]
        public string transitionText;

        [Header("사진 공간 (책상에서 다녀오는 곳)")]
        [Tooltip("들어갈 때 시야를 채웠다가 공간으로 녹아드는 사진. 폴라로이드와 같은 이미지")]
        public Texture entryPhoto;
        [Tooltip("비워 두면 Root 안의 Narration을 자동으로 찾는다. 나레이션이 끝나면 책상으로 돌아간다")]
        public Narration narration;
        [Tooltip("나레이션이 없을 때 이 시간(초) 뒤 책상으로 돌아간다 (0 = 자동으로 돌아가지 않음)")]
        public float autoReturnSeconds = 0f;
        [Tooltip("켜면 나레이션이 끝나도 책상으로 돌아가지 않는다. 미래 공간처럼 공간 안의 스크립트(FutureStage)가 끝을 정할 때")]
        public bool stayAfterNarration;

        [Header("이벤트")]
        [Tooltip("이 장면이 켜질 때 (화면이 밝아지기 전)")]
        public UnityEvent onEnter = new UnityEvent();
        [Tooltip("이 장면을 다녀와서 책상에 돌아왔을 때 (책상 위 물건 켜기 등). 화면이 밝아지기 전에 실행")]
        public UnityEvent onReturnToDesk = new UnityEvent();
    }
}
