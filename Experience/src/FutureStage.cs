/*
 * Runs the final space in one of two ways, chosen by mode. In Story mode, OnEnable prepares the
 * space: it dims every SplatReveal child and builds hidden polaroid copies. RunStory then shows
 * the copy that matches the narration's current line, starts the reveal after a chosen line, and
 * plays the closing lines. Once the reveal and the linger time run out, EndHere hands a title to
 * WorldManager. In Orbs mode, and in desk mode entered through Begin, a pooled set of orbs is
 * placed around the eye and the component waits until narration finishes, then arms. Touching the
 * armed center orb, skipping, or staying idle leads to Pass, which whites out and then returns to
 * the desk or calls the caller's callback. The armed and passing flags are shared by every path,
 * and passing blocks any second ending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 마지막 공간. 두 가지 방식:
//   Story = 어둠 속에서 이야기를 줄마다 폴라로이드와 함께 들려주고, 공간(포인트 클라우드)이 모여든 뒤 제목으로 끝낸다.
//   Orbs  = 주황 구체들을 배치하고, 가운데 구체를 만지면 하얀 화면을 거쳐 책상으로 돌아간다.
// 책상에서는 DeskSequence가 Begin()으로 부르며, 그때는 포탈 구체도 함께 둔다.
public class FutureStage : MonoBehaviour
{
    public enum Mode { Story, Orbs }     // Story = 어둠 속에서 이야기를 마무리하고 공간이 모여 끝 (페이드아웃 → 제목), Orbs = 구체가 있는 끝

    [Header("미래 공간에서 하는 일")]
    [Tooltip("Story = 어둠 속에서 지나온 이야기를 마무리하면 공간이 모여들고, 그 안에서 끝난다 (페이드아웃 → 제목)\nOrbs = 예전처럼 주황 구체를 만지면 책상으로 돌아간다")]
    public Mode mode = Mode.Story;

    [Header("이야기 줄마다 폴라로이드 (Mode = Story)")]
    [Tooltip("이야기의 1·2·3번째 줄에 차례로 보여 줄 폴라로이드. 비우면 DeskSequence의 42서울·전시관·대학원 폴라로이드")]
    public Transform[] storyPolaroids;

    [Tooltip("직접 놓은 구체 (예: 문 앞). 비워도 된다. 빈 오브젝트면 그 자리에 구체를 만든다")]
    public Transform[] placedSpheres;

    [Tooltip("공간(World)에 붙어 있을 때 들어오면 자동으로 시작. 책상에서 DeskSequence가 부를 땐 꺼진다")]
    public bool autoStart = true;

    [Header("이야기로 끝내기 (Mode = Story)")]
    [Tooltip("어둠 속에서 하는 말 (지나온 이야기). 여러 줄은 | 로 나눈다. 이 공간의 나레이션 문구를 대신한다")]
    [TextArea(3, 6)]
    public string storyLines = "I drew pictures with code.|I filled rooms with light.|I brought worlds close enough to step into.|Each time, what I imagined came a little closer.|Until it became a place.";
    [Tooltip("공간이 모여드는 동안과 그 뒤에 하는 말. 여러 줄은 | 로 나눈다. 두 번째 줄 = 이 공간은 AI가 내 과거로 추측한 미래라는 설명")]
    [TextArea(2, 5)]
    public string placeLines = "This is that place.|An AI built it from where I've been, as its guess at where I'll be.|Here, I build the worlds I imagine, and I live inside them.";
    [Tooltip("미래의 나 글자 색")]
    public Color voiceColor = Color.white;
    [Tooltip("도착했을 때 공간이 모인 정도 (0 = 거의 안 보이는 점들)")]
    [Range(0f, 1f)] public float darkProgress = 0.05f;
    [Tooltip("공간이 점들에서 다 모이는 시간 (초)")]
    public float revealSeconds = 7f;
    [Tooltip("이야기의 몇 번째 줄(0부터)이 끝나면 공간이 모이기 시작할지. -1 = 마지막 폴라로이드 줄 (지금은 2 = 대학원 사진 줄)")]
    public int revealAfterLine = -1;
    [Tooltip("마지막 말 뒤에 둘러볼 시간 (초). 그다음 페이드아웃")]
    public float lingerSeconds = 6f;
    [Tooltip("페이드아웃 뒤 제목. 비우면 DeskSequence의 Work Title")]
    public string endTitle = "";
    [Tooltip("폴라로이드가 뜨는 자리: 눈에서 앞으로 (m)")]
    public float photoDistance = 1.2f;
    [Tooltip("폴라로이드가 뜨는 자리: 눈높이에서 위로 (m). 글자는 그 아래에 나온다")]
    public float photoLift = 0.22f;
    /// <summary>
    /// PhotoIn grows the copy's root uniformly from near zero up to this scale.
    /// </summary>
    [Tooltip("폴라로이드 크기 배율 (1 = 책상 위 크기)")]
    public float photoScale = 3.2f;

    [Header("가운데 구체 (만지면 다른 세계로)")]
    [Tooltip("눈에서 앞으로 (m)")]
    public float centerDistance = 0.45f;
    [Tooltip("눈높이에서 아래로 (m)")]
    public float centerDrop = 0.15f;
    public float centerDiameter = 0.2f;

    [Header("가까운 구체 (손이 닿는 거리)")]
    public int nearCount = 4;
    public float nearDistance = 0.5f;
    [Tooltip("가까운 구체가 퍼지는 좌우 각도 (도)")]
    public float nearSpread = 110f;
    public float nearDiameter = 0.12f;

    [Header("먼 구체 (공간을 채움)")]
    public int farCount = 12;
    [Tooltip("거리 범위 (m)")]
    public Vector2 farDistance = new Vector2(1.8f, 6f);
    [Tooltip("바닥에서의 높이 범위 (m)")]
    public Vector2 farHeight = new Vector2(0.8f, 3.2f);
    [Tooltip("먼 구체가 퍼지는 좌우 각도 (도)")]
    public float farSpread = 220f;
    /// <summary>
    /// Each far orb gets a random diameter between x and y; desk placement also multiplies it by
    /// 0.7.
    /// </summary>
    public Vector2 farDiameter = new Vector2(0.15f, 0.45f);

    public Color color = new Color(1f, 0.48f, 0.08f);
    [Tooltip("구체 배치를 바꾸고 싶으면 다른 숫자로")]
    public int seed = 7;

    [Header("넘어가기")]
    public float passSeconds = 1.8f;
    [Tooltip("하얀 화면을 유지하는 시간 (초)")]
    public float whiteHold = 0.8f;
    [Tooltip("나레이션이 끝나고 만지지 않으면 이 시간(초) 뒤 힌트")]
    public float hintDelay = 12f;
    public string hint = "Touch the brightest one.";
    public Color hintColor = new Color(0.55f, 0.9f, 1f);
    [Tooltip("힌트 뒤에도 만지지 않으면 이 시간(초) 뒤 저절로 넘어감 (0 = 넘어가지 않음)")]
    public float autoPassSeconds = 45f;
    [Tooltip("넘어갈 때 소리. 비워 두면 서서히 커지는 화음")]
    public AudioClip passSound;

    /// <summary>
    /// Pool indexed by placement order. GetOrb reuses entries by index, so orbs persist across
    /// placements and only the surplus is hidden.
    /// </summary>
    readonly List<Orb> orbs = new List<Orb>();            // 만들어 둔 구체 (비활성인 건 숨김)
    WorldManager wm;
    Narration narration;
    Orb center;
    Transform spawn;
    Narration hintSay;
    bool armed;                                            // 나레이션이 끝난 뒤 = 만질 수 있음
    /// <summary>
    /// Set by Pass and EndHere. It ends WaitForTouch, and Pass and Skip return early while it is
    /// set.
    /// </summary>
    bool passing;

    public Orb CenterOrb { get { return center; } }
    public bool Armed { get { return armed && !passing; } }

    /// <summary>
    /// Resets the touch flags on each enable; deskMode is left as it was.
    /// </summary>
    void OnEnable()
    {
        armed = false;
        passing = false;
        if (!autoStart) return;
        // Story preparation runs right away, so the reveals are dimmed in this same frame before
        // the coroutine's first yield.
        if (mode == Mode.Story) { PrepareStory(); StartCoroutine(RunStory()); }
        else StartCoroutine(Run());
    }

    // ------------------------------------------------------------------ 책상 모드 (DeskSequence가 부른다)
    // centerOrb가 가운데 구체가 되고, portals[i] 자리의 구체를 만지면 portalTouched(i),
    // 가운데 구체로 넘어가면 하얀 화면 뒤에 whiteDone을 부른다.
    public void Begin(Orb centerOrb, Narration voice, Narration.Line[] lines,
                      Vector3[] portals, Vector3 hallCenterPos, float hallR,
                      System.Action<int> portalTouched, System.Action whiteDone)
    {
        // Ends any Run or RunStory coroutine already going, so desk mode takes over cleanly.
        StopAllCoroutines();
        deskMode = true;
        deskCenter = centerOrb;
        portalSpots = portals;
        hallCenter = hallCenterPos;
        hallRadius = hallR;
        onPortal = portalTouched;
        onWhite = whiteDone;
        armed = false;
        passing = false;

        narration = voice;
        // The voice is started only when lines are given. It is still stored as narration, so
        // RunDesk waits for it if it is already playing.
        if (voice != null && lines != null && lines.Length > 0)
        {
            voice.lines = lines;
            voice.Play();
        }

        StartCoroutine(RunDesk());
    }

    IEnumerator RunDesk()
    {
        // Requests the same swell length that PassRoutine later plays when no passSound is set.
        if (!passSound) Chime.Swell(passSeconds + whiteHold + 1f);

        wm = WorldManager.Instance ? WorldManager.Instance : FindAnyObjectByType<WorldManager>();
        PlaceDeskOrbs();

        yield return null;
        while (narration && narration.IsPlaying && !armed) yield return null;
        Arm();

        yield return WaitForTouch();
    }

    void OnDisable()
    {
        StopAllCoroutines();
        // The hint object is created at scene root, not under this object, so it is destroyed
        // explicitly here.
        if (hintSay) Destroy(hintSay.gameObject);
        hintSay = null;
    }

    // 건너뛰기. Story 모드: 나레이션 끊기 → 공간 모이기 시작 → 끝.
    // 그 밖: armed 전이면 나레이션을 끊거나 arm으로, armed 후면 넘어간다.
    public void Skip()
    {
        // Once passing or ended, skips do nothing.
        if (passing) return;
        if (mode == Mode.Story && !deskMode)
        {
            // 이야기 줄 나레이션 → 공간 나레이션 → (모이는 동안) 바로 끝으로
            if (narration && narration.IsPlaying) { narration.Stop(); return; }
            // Stopping narration lets RunStory fall through to its next phase by itself.
            // forceReveal matters only while nothing is playing yet, such as during the start-up
            // wait. After the reveal has begun, a skip forces the end.
            if (!revealStarted) { forceReveal = true; return; }
            forceEnd = true;
            return;
        }
        // Before arming, a skip first stops narration, which lets the wait loop in Run or RunDesk
        // arm on its own. A skip with nothing playing arms directly, and a skip after arming
        // passes.
        if (!armed) { if (narration && narration.IsPlaying) narration.Stop(); else Arm(); return; }
        Pass();
    }

    // ------------------------------------------------------------------ 모드 Orbs
    IEnumerator Run()
    {
        yield return null;
        if (!passSound) Chime.Swell(passSeconds + whiteHold + 1f);

        // Prefers the singleton and falls back to a scene search.
        wm = WorldManager.Instance ? WorldManager.Instance : FindAnyObjectByType<WorldManager>();
        FindWorld();
        PlaceOrbs();

        while (wm && wm.IsTransitioning) yield return null;
        yield return null;
        while (narration && narration.IsPlaying && !armed) yield return null;
        Arm();

        yield return WaitForTouch();
    }

    // ------------------------------------------------------------------ 모드 Story (어둠 → 서서히 나타나기)
    bool revealStarted, forceReveal, forceEnd, ended;
    SplatReveal[] reveals;
    GameObject[] storyPhotos;       // 폴라로이드 모양 사본 (비활성, 이야기 줄에 맞춰 ShowStoryPhoto가 켠다)
    GameObject shownPhoto;

    void PrepareStory()
    {
        wm = WorldManager.Instance ? WorldManager.Instance : FindAnyObjectByType<WorldManager>();
        FindWorld();
        // Reset on each preparation, so re-entering the space starts the story over.
        revealStarted = forceReveal = forceEnd = ended = false;
        reveals = GetComponentsInChildren<SplatReveal>(true);
        foreach (var rv in reveals)
        {
            if (!rv) continue;
            rv.playOnWorldEnter = false;     // 자동 모이기는 줄 순서에 맞게 직접 시작한다
            rv.SetProgress(darkProgress);    // 도착 때 포인트 클라우드를 읽을 순 있되 가늘게
        }
        if (narration)
        {
            var st = Lines(storyLines);
            // An empty storyLines keeps the narration's own lines; only the text color is changed.
            if (st.Length > 0) narration.lines = st;
            narration.textColor = voiceColor;
        }
        BuildStoryPhotos();
    }

    IEnumerator RunStory()
    {
        yield return null;               // 한 프레임 뒤에 (공간 자식이 켜진 뒤) 다시 맞춘다
        SetReveal(darkProgress);
        Chime.Swell(revealSeconds + 2f); // 모이는 동안의 화음을 미리 만들어 둔다

        // 이야기 — 줄마다 그 폴라로이드가 나온다.
        while (wm && wm.IsTransitioning) yield return null;         // 공간 전환이 끝난 뒤부터 시작한다
        // Gives the narration up to 1.5 seconds to start on its own; the loop ends at once if
        // there is no narration.
        for (float w = 0f; narration && !narration.IsPlaying && w < 1.5f && !forceReveal; w += Time.deltaTime) yield return null;
        int lastPhotoLine = revealAfterLine >= 0 ? revealAfterLine : (storyPhotos != null ? storyPhotos.Length - 1 : -1);
        bool sawLast = lastPhotoLine < 0;
        // A negative value means the reveal hasn't started; StartReveal returns Time.time.
        float revealStart = -1f;
        while (narration && narration.IsPlaying && !forceReveal)
        {
            // Polled every frame; ShowStoryPhoto ignores repeats of the same line.
            int l = narration.CurrentLine;
            ShowStoryPhoto(l);
            if (l == lastPhotoLine) sawLast = true;
            if (revealStart < 0f && sawLast && l > lastPhotoLine) revealStart = StartReveal();
            yield return null;
        }
        // Passing -1 hides whatever photo is still up.
        ShowStoryPhoto(-1);
        if (revealStart < 0f) revealStart = StartReveal();   // 나레이션 컴포넌트가 없거나 슬롯이 없는 경우

        // 마무리 — 같은 Narration에 다른 줄 집합을 준다
        var ps = Lines(placeLines);
        if (narration && ps.Length > 0 && !forceEnd)
        {
            narration.lines = ps;
            narration.textColor = voiceColor;
            narration.Play();
            // Waits one frame after Play before polling IsPlaying.
            yield return null;
            while (narration.IsPlaying && !forceEnd) yield return null;
        }

        while (Time.time < revealStart + revealSeconds && !forceEnd) yield return null;
        // Snaps every cloud to full in case the animation was cut short by forceEnd or hadn't
        // quite finished.
        SetReveal(1f);

        // Linger time runs only after the reveal is complete; forceEnd cuts it.
        for (float t = 0f; t < lingerSeconds && !forceEnd; t += Time.deltaTime) yield return null;
        EndHere();
    }

    // 모이기 시작. 이야기는 계속 읽히는 동안 공간이 모인다.
    float StartReveal()
    {
        revealStarted = true;
        // Without a main camera, the chime plays at this object's position.
        var head = Camera.main ? Camera.main.transform : transform;
        Chime.Play(Chime.Swell(revealSeconds + 2f), head.position, 0.8f);
        if (reveals != null)
            foreach (var rv in reveals)
                if (rv) rv.AnimateTo(1f, revealSeconds);
        return Time.time;
    }

    // 이야기 줄마다 보여 줄 폴라로이드 사본을 이 오브젝트의 자식으로 만든다 (비활성).
    // 슬롯이 비어 있으면 DeskSequence의 폴라로이드 3장을 쓴다.
    void BuildStoryPhotos()
    {
        // Copies from an earlier preparation are destroyed before rebuilding.
        if (storyPhotos != null) foreach (var g in storyPhotos) if (g) Destroy(g);

        var src = storyPolaroids;
        if (src == null || src.Length == 0)
        {
            var ds = FindAnyObjectByType<DeskSequence>();
            if (ds) src = new[] { ds.photo42 ? ds.photo42.transform : null, ds.photoExhibit ? ds.photoExhibit.transform : null, ds.photoNow ? ds.photoNow.transform : null };
        }
        int n = src != null ? src.Length : 0;
        storyPhotos = new GameObject[n];
        // Copies are parented to this object; a missing source gives a null slot.
        for (int i = 0; i < n; i++) storyPhotos[i] = CopyPolaroidLook(src[i], transform);
        // -2 differs from every line index and from -1, so the first ShowStoryPhoto call always
        // runs.
        shownLine = -2;
        shownPhoto = null;
    }

    // 폴라로이드 한 장의 Back·Frame·Photo 모양을 그대로 사본으로 만든다
    // (parent 자식, 같은 Mesh·머터리얼·로컬 자세, 그림자 끔, 비활성 상태로 돌려준다).
    static GameObject CopyPolaroidLook(Transform src, Transform parent)
    {
        if (!src) return null;
        var go = new GameObject("StoryPhoto_" + src.name);
        go.transform.SetParent(parent, false);
        bool any = false;
        foreach (var part in new[] { "Back", "Frame", "Photo" })
        {
            // Find looks only at direct children with these exact names.
            var p = src.Find(part);
            if (!p) continue;
            var f = p.GetComponent<MeshFilter>();
            var r = p.GetComponent<MeshRenderer>();
            // Parts without both a mesh filter and a renderer are skipped.
            if (!f || !r) continue;
            var gp = new GameObject(part);
            gp.transform.SetParent(go.transform, false);
            gp.transform.localPosition = p.localPosition;
            gp.transform.localRotation = p.localRotation;
            gp.transform.localScale = p.localScale;
            gp.AddComponent<MeshFilter>().sharedMesh = f.sharedMesh;
            var rr = gp.AddComponent<MeshRenderer>();
            // Meshes and materials are shared, not duplicated. The property block is copied so
            // per-renderer overrides look the same on the copy.
            rr.sharedMaterials = r.sharedMaterials;
            rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(mpb);
            rr.SetPropertyBlock(mpb);
            any = true;
        }
        // If no part was copied, the empty object is destroyed and the slot stays null.
        if (!any) { Destroy(go); return null; }
        go.SetActive(false);
        return go;
    }

    // 이야기 줄 순서에 맞게 폴라로이드를 눈앞에 보여 준다.
    int shownLine = -2;
    void ShowStoryPhoto(int line)
    {
        if (line == shownLine) return;
        shownLine = line;
        // The previous photo shrinks away on its own coroutine while the new one appears.
        if (shownPhoto) StartCoroutine(PhotoOut(shownPhoto));
        shownPhoto = null;
        // Out-of-range lines, -1 and null slots only hide the current photo.
        if (storyPhotos == null || line < 0 || line >= storyPhotos.Length || !storyPhotos[line]) return;
        var go = storyPhotos[line];
        var head = Camera.main ? Camera.main.transform : null;
        var at = head ? head.position : transform.position + Vector3.up * 1.4f;
        // Flat keeps placement level even when the viewer looks up or down.
        var fwd = Flat(head ? head.forward : transform.forward);
        var pos = at + fwd * photoDistance + Vector3.up * photoLift;
        // The rotation faces along the flat line from the eye to the photo, so the photo sits
        // straight ahead of the viewer.
        go.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(Flat(pos - at), Vector3.up));
        shownPhoto = go;
        StartCoroutine(PhotoIn(go, line));
    }

    IEnumerator PhotoIn(GameObject go, int line)
    {
        var pt = go.transform;
        var p0 = pt.position;
        go.SetActive(true);
        // The note is picked by line index and wraps around the Pentatonic table.
        Chime.Play(Chime.Note(Chime.Pentatonic[line % Chime.Pentatonic.Length], 1.6f), p0, 0.5f);
        float k = 0f;
        // Stops early if the photo is deactivated during its entrance.
        while (k < 1f && go.activeSelf)
        {
            k = Mathf.Min(1f, k + Time.deltaTime / 0.6f);
            // Ease-out cubic over 0.6 s. At k = 0.5, u = 1 − 0.125 = 0.875.
            var u = 1f - Mathf.Pow(1f - k, 3f);
            pt.localScale = Vector3.one * photoScale * Mathf.Max(0.001f, u);
            // The photo rises 3 cm into its final position as it grows.
            pt.position = p0 + Vector3.down * (0.03f * (1f - u));
            yield return null;
        }
    }

    IEnumerator PhotoOut(GameObject go)
    {
        var pt = go.transform;
        var from = pt.localScale;
        float k = 0f;
        while (k < 1f)
        {
            k = Mathf.Min(1f, k + Time.deltaTime / 0.45f);
            // Shrinks over 0.45 s by 1 − k², slow at first and fast at the end.
            pt.localScale = from * Mathf.Max(0.001f, 1f - k * k);
            yield return null;
        }
        // A photo that became current again during the shrink stays active.
        if (go != shownPhoto) go.SetActive(false);
    }

    // 마무리 끝 — 글을 치우고 제목으로 끝낸다
    void EndHere()
    {
        if (ended) return;
        ended = true;
        // Setting passing makes Skip and Pass ignore any later calls.
        passing = true;
        if (narration) narration.Stop();
        var title = endTitle;
        if (string.IsNullOrWhiteSpace(title))
        {
            var ds = FindAnyObjectByType<DeskSequence>();
            // Falls back to DeskSequence's title, then to a built-in string.
            title = ds ? ds.workTitle : "A Gift for My Future Self";
        }
        // Without a WorldManager, nothing happens after the text is cleared.
        if (wm) wm.EndWithTitle(title);
    }

    // 공간의 모든 포인트 클라우드 표시 정도 (0 = 흩어진 점들, 1 = 완전한 공간)
    void SetReveal(float p)
    {
        if (reveals == null) return;
        foreach (var rv in reveals) if (rv) rv.SetProgress(p);
    }

    /// <summary>
    /// For example, "a| |b" yields two lines, "a" and "b"; seconds keeps the Line default.
    /// </summary>
    static Narration.Line[] Lines(string text)
    {
        var list = new List<Narration.Line>();
        if (!string.IsNullOrWhiteSpace(text))
            foreach (var segment in text.Split('|'))
                if (!string.IsNullOrWhiteSpace(segment))
                    list.Add(new Narration.Line { text = segment.Trim() });
        return list.ToArray();
    }

    IEnumerator WaitForTouch()
    {
        // Idle time counts from arming; touches don't reset it.
        float idle = 0f;
        bool hinted = false;
        while (!passing)
        {
            idle += Time.deltaTime;
            // Pulses the center's extra glow between 0 and 0.5.
            if (center) center.extraGlow = 0.25f + 0.25f * Mathf.Sin(Time.time * 3f);
            if (!hinted && hintDelay > 0f && idle > hintDelay) { hinted = true; Hint(); }
            // Pass sets passing, so the loop ends on its next check and repeat calls do nothing.
            if (autoPassSeconds > 0f && idle > hintDelay + autoPassSeconds) Pass();
            yield return null;
        }
    }

    void Arm()
    {
        armed = true;
        if (center) center.Flash();
    }

    // 책상 모드: 포탈 구체를 만지면 그 번호로 portalTouched를 부르고, 넘어가기의 하얀 화면 뒤에 whiteDone을 부른다
    bool deskMode;
    Orb deskCenter;
    System.Action<int> onPortal;
    System.Action onWhite;
    /// <summary>
    /// Maps each portal orb to its index in portalSpots; rebuilt on each desk placement.
    /// </summary>
    readonly Dictionary<Orb, int> portalOf = new Dictionary<Orb, int>();

    void OnOrbTouched(Orb orb)
    {
        // Touches on the center before arming are ignored.
        if (orb == center) { if (armed) Pass(); return; }
        int i;
        if (portalOf.TryGetValue(orb, out i) && onPortal != null) onPortal(i);
        // 그 밖의 구체는 여기서 아무 일도 하지 않는다
    }

    // ------------------------------------------------------------------ 넘어가기
    void Pass()
    {
        if (passing) return;
        // Disarms at once so Armed reads false during the pass.
        passing = true; armed = false;
        if (hintSay) hintSay.Stop();
        if (narration) narration.Stop();
        StartCoroutine(PassRoutine());
    }

    IEnumerator PassRoutine()
    {
        // Every step below checks for a missing fader or camera and still runs the timing.
        var fader = wm ? wm.fader : null;
        var head = Camera.main ? Camera.main.transform : null;
        var worldPos = center ? center.transform.position : (head ? head.position : transform.position);
        Chime.Play(passSound ? passSound : Chime.Swell(passSeconds + whiteHold + 1f), worldPos, 0.9f);
        if (fader) fader.fadeColor = Color.white;                 // 화이트 페이드
        if (fader) StartCoroutine(fader.FadeTo(1f, passSeconds));

        // The orb flies to 12 cm in front of the eye and grows fivefold. With e = u², at u = 0.5
        // it has covered only a quarter of the way.
        if (center && head)
        {
            center.bob = false; center.touchable = false;
            var start = center.transform.position;
            float startD = center.Diameter;
            float t = 0f;
            while (t < passSeconds)
            {
                t += Time.deltaTime;
                float u = Mathf.Clamp01(t / passSeconds);
                float e = u * u;                                  // 점점 빨라지며 삼킴
                center.transform.position = Vector3.Lerp(start, head.position + head.forward * 0.12f, e);
                center.SetSize(Mathf.Lerp(startD, startD * 5f, e));
                center.extraGlow = Mathf.Lerp(0.3f, 3f, u);       // 하얘진다
                yield return null;
            }
        }
        else yield return new WaitForSeconds(passSeconds);

        // Forces full white in case the fade coroutine hasn't reached 1 yet.
        if (fader) fader.SetAlpha(1f);                            // 하얀 화면 유지
        yield return new WaitForSeconds(whiteHold);
        if (deskMode) { if (onWhite != null) onWhite(); }          // 책상 모드: DeskSequence에 알린다
        else if (wm) wm.ReturnToDesk();                            // 책상으로 돌아간다
    }

    // ------------------------------------------------------------------ 힌트 (카메라 앞 문장)
    void Hint()
    {
        if (string.IsNullOrWhiteSpace(hint)) return;
        if (!hintSay)
        {
            var go = new GameObject("FutureHint");
            // Kept inactive while configuring, so Narration's OnEnable runs only after
            // playOnEnable is set to false.
            go.SetActive(false);
            hintSay = go.AddComponent<Narration>();
            hintSay.distance = 1f;
            hintSay.fontSize = 38f;
            hintSay.maxWidth = 900f;
            hintSay.textColor = hintColor;
            hintSay.startDelay = 0f;
            hintSay.endDelay = 0f;
            hintSay.playOnEnable = false;
            go.SetActive(true);
        }
        // The one line is replaced and replayed each time Hint is called.
        hintSay.lines = new[] { new Narration.Line { text = hint, seconds = 3.5f } };
        hintSay.Play();
    }

    // ------------------------------------------------------------------ 세계에서 나 찾기
    void FindWorld()
    {
        // Both are cleared first, so they stay null when this object isn't under any world root.
        narration = null;
        spawn = null;
        if (!wm || wm.worlds == null) return;
        foreach (var w in wm.worlds)
        {
            if (!w.root || !transform.IsChildOf(w.root.transform)) continue;
            // Without an assigned narration, takes the first one under the root, inactive ones
            // included.
            narration = w.narration ? w.narration : w.root.GetComponentInChildren<Narration>(true);
            spawn = w.spawnPoint;
            return;
        }
    }

    // ------------------------------------------------------------------ 구체 배치
    // 가운데 구체는 눈앞 조금 아래, 가까운 구체는 좌우로 번갈아 반원, 먼 구체는 정면 쪽으로 흩어 둔다.
    // placedSpheres는 그 자리에 구체를 둔다.
    void PlaceOrbs()
    {
        var head = Camera.main ? Camera.main.transform : null;
        // Without a camera, the eye is taken as 1.4 m above the spawn point.
        var at = head ? head.position
                      : (spawn ? spawn.position + Vector3.up * 1.4f : transform.position);
        var fwd = Flat(head ? head.forward : (spawn ? spawn.forward : transform.forward));
        // The far orbs' heights are measured from this floor level.
        float clusterY = spawn ? spawn.position.y : at.y - 1.4f;     // 바닥 높이

        var rng = new System.Random(seed);
        int k = 0;

        // 가운데 구체 (만지면 넘어가기)
        center = GetOrb(k++, centerDiameter);
        center.SetHome(at + fwd * centerDistance + Vector3.down * centerDrop);
        center.glow = 0.3f; center.note = 523.25f; center.bob = true; center.touchable = true;  // 높은 도 = 가운데

        // 가까운 구체 — 좌우로 번갈아 반원
        float a = 30f, b = Mathf.Max(a, nearSpread * 0.5f);
        int half = Mathf.Max(1, (nearCount + 1) / 2);
        for (int i = 0; i < nearCount; i++)
        {
            int si = i / 2;
            float spread = Mathf.Lerp(a, b, half > 1 ? si / (float)(half - 1) : 0f);
            if (i % 2 == 0) spread = -spread;                           // 짝수 번째는 왼쪽
            // Distance runs from nearDistance to 0.15 m beyond it; height from 0.3 m below the eye
            // to 0.1 m above it.
            float d = nearDistance + (float)rng.NextDouble() * 0.15f;
            var pos = at + Quaternion.AngleAxis(spread, Vector3.up) * fwd * d;
            pos.y = at.y - 0.3f + (float)rng.NextDouble() * 0.4f;
            var nc = GetOrb(k++, nearDiameter * (0.85f + (float)rng.NextDouble() * 0.3f));
            nc.SetHome(pos); nc.glow = 0.12f; nc.note = Chime.Pentatonic[(i + 1) % Chime.Pentatonic.Length];
        }

        // 먼 구체 — 정면 쪽 farSpread 각도 안에 흩어 둔다
        for (int i = 0; i < farCount; i++)
        {
            // Angle is uniform within ±farSpread/2, so the default 220 gives ±110 degrees around
            // the view direction.
            float ang = ((float)rng.NextDouble() - 0.5f) * farSpread;
            float d = Mathf.Lerp(farDistance.x, farDistance.y, (float)rng.NextDouble());
            var pos = at + Quaternion.AngleAxis(ang, Vector3.up) * fwd * d;
            pos.y = clusterY + Mathf.Lerp(farHeight.x, farHeight.y, (float)rng.NextDouble());
            var fc = GetOrb(k++, Mathf.Lerp(farDiameter.x, farDiameter.y, (float)rng.NextDouble()));
            fc.SetHome(pos); fc.glow = 0.18f;
            fc.bobHeight = 0.04f; fc.bobSpeed = 0.2f; fc.note = Chime.Pentatonic[i % Chime.Pentatonic.Length] * 0.5f;
        }

        if (placedSpheres != null)
            foreach (var t in placedSpheres)
            {
                if (!t) continue;
                var s = t.GetComponentInChildren<Orb>();
                if (!s)
                {
                    var go = t.gameObject;
                    // A bare transform gets a 0.3 sphere under it, placed exactly on it.
                    if (!t.GetComponent<Renderer>()) { go = MakeSphere(t, 0.3f); go.transform.position = t.position; }
                    s = go.GetComponent<Orb>();
                    if (!s) s = go.AddComponent<Orb>();
                    s.color = color; s.Touched += OnOrbTouched;
                }
                s.glow = 0.18f;
            }

        // 이번에 쓴 구체만 켜고 나머지는 숨긴다 (이전 배치에서 만든 게 남아 있을 수 있다)
        for (int i = 0; i < orbs.Count; i++) orbs[i].gameObject.SetActive(i < k);
    }

    // 책상 배치: DeskSequence가 넘긴 가운데 구체를 쓰고(없으면 새로 만든다), 가까운 구체·포탈 구체·먼 구체를 홀 안에 둔다.
    Vector3[] portalSpots;
    Vector3 hallCenter; float hallRadius;
    void PlaceDeskOrbs()
    {
        var head = Camera.main ? Camera.main.transform : null;
        var at = head ? head.position : hallCenter + Vector3.up * 1.4f;
        var fwd = Flat(head ? head.forward : transform.forward);
        var rng = new System.Random(seed);
        int k = 0;
        portalOf.Clear();
        // 가운데 구체 — 넘겨받은 구체를 그대로 쓴다 / 없거나 꺼져 있으면 새로 만든다
        if (center && center != deskCenter && !orbs.Contains(center)) center.Touched -= OnOrbTouched;
        if (deskCenter && deskCenter.gameObject.activeInHierarchy)
        {
            center = deskCenter;
            // Removing before adding keeps a single subscription across repeated Begin calls.
            center.Touched -= OnOrbTouched; center.Touched += OnOrbTouched;
        }
        else { center = GetOrb(k++, centerDiameter); center.SetHome(at + fwd * centerDistance + Vector3.down * centerDrop); }
        // A passed-in orb keeps its own glow if it is higher than 0.3.
        center.touchable = true; center.bob = true; center.glow = Mathf.Max(center.glow, 0.3f);
        // 가까운 구체 — 좌우로 번갈아 반원
        float a0 = 30f, b0 = Mathf.Max(a0, nearSpread * 0.5f);
        int half = Mathf.Max(1, (nearCount + 1) / 2);
        for (int i = 0; i < nearCount; i++)
        {
            int si = i / 2;
            float spread = Mathf.Lerp(a0, b0, half > 1 ? si / (float)(half - 1) : 0f);
            if (i % 2 == 0) spread = -spread;
            float d = nearDistance + (float)rng.NextDouble() * 0.15f;
            var pos = at + Quaternion.AngleAxis(spread, Vector3.up) * fwd * d;
            pos.y = at.y - 0.3f + (float)rng.NextDouble() * 0.4f;
            var nc = GetOrb(k++, nearDiameter * (0.85f + (float)rng.NextDouble() * 0.3f));
            nc.SetHome(pos); nc.glow = 0.12f;
            nc.note = Chime.Pentatonic[(i + 1) % Chime.Pentatonic.Length];
        }
        // 포탈 구체 — 넘겨받은 자리마다 하나 (만지면 portalTouched(i))
        if (portalSpots != null)
            for (int i = 0; i < portalSpots.Length; i++)
            {
                // Portal orbs are 0.3 m and follow the near orbs in pool order.
                var p = GetOrb(k++, 0.3f);
                p.SetHome(portalSpots[i]);
                p.glow = 0.25f; p.bobHeight = 0.04f; p.bobSpeed = 0.25f; p.touchPadding = 0.06f;
                p.note = Chime.Pentatonic[(i * 2) % Chime.Pentatonic.Length] * 0.5f;
                portalOf[p] = i;
            }
        // 먼 구체 — 홀 안에 흩어 둔다 (눈에 너무 가까우면 앞으로 민다)
        float maxD = Mathf.Max(1.8f, hallRadius - 0.9f);
        for (int i = 0; i < farCount; i++)
        {
            // Unlike PlaceOrbs, the angle covers the full circle around the hall center, not the
            // view direction.
            float ang = (float)rng.NextDouble() * Mathf.PI * 2f;
            float d = Mathf.Lerp(1.5f, maxD, (float)rng.NextDouble());
            var pos = hallCenter + new Vector3(Mathf.Sin(ang), 0f, Mathf.Cos(ang)) * d;
            pos.y = hallCenter.y + Mathf.Lerp(farHeight.x, farHeight.y, (float)rng.NextDouble());
            // 0.64 is 0.8 squared, so any orb within 0.8 m of the eye is pushed 1.2 m forward.
            if (head && (pos - at).sqrMagnitude < 0.64f) pos += fwd * 1.2f;
            var fc = GetOrb(k++, Mathf.Lerp(farDiameter.x, farDiameter.y, (float)rng.NextDouble()) * 0.7f);
            fc.SetHome(pos); fc.glow = 0.18f;
            fc.bobHeight = 0.04f; fc.bobSpeed = 0.2f; fc.note = Chime.Pentatonic[i % Chime.Pentatonic.Length] * 0.5f;
        }
        // When the passed-in center is used, k starts at 0, so pool index 0 holds a near orb here.
        for (int i = 0; i < orbs.Count; i++) orbs[i].gameObject.SetActive(i < k);
    }

    // 구체 — 있는 것을 쓰고, 부족하면 스크립트가 만든다(Orb 붙임)
    Orb GetOrb(int index, float diameter)
    {
        // Grows the pool until the index exists; names follow creation order.
        while (orbs.Count <= index)
        {
            var go = MakeSphere(transform, diameter);
            go.name = orbs.Count == 0 ? "Orb_Center" : ("Orb_" + orbs.Count);
            var o = go.AddComponent<Orb>();
            o.color = color;
            o.Touched += OnOrbTouched;
            orbs.Add(o);
        }
        var r = orbs[index];
        r.gameObject.SetActive(true);
        // Reused orbs are reactivated and resized to the new diameter.
        r.SetSize(diameter);
        return r;
    }

    static GameObject MakeSphere(Transform parent, float diameter)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        var col = go.GetComponent<Collider>();
        // The primitive's collider is destroyed, so spheres made here have no physics collider.
        if (col) Destroy(col);
        go.transform.SetParent(parent, false);
        go.transform.localScale = Vector3.one * diameter;
        var r = go.GetComponent<Renderer>();
        if (r) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        return go;
    }

    /// <summary>
    /// Drops the vertical part and normalizes. A vector that is nearly vertical, such as a
    /// straight-down view, falls back to world forward.
    /// </summary>
    static Vector3 Flat(Vector3 v) { v.y = 0f; return v.sqrMagnitude < 0.0001f ? Vector3.forward : v.normalized; }
}
