/*
 * Checks presentation components by building each one configured, stepping the scene and reading
 * back transforms, colours and material values. Narration is followed through its lines, head
 * tracking, anchoring and Stop. The screen fader is checked through a fade, a photo fly-in and
 * captions, and SplatReveal through its scale range. HintLabel is checked through its fade and
 * near-face hiding, and FlyTo and FillReveal as a chain in which arrival enables the fill.
 * FaceCamera is checked with and without yaw-only.
 */
using GaussianSplatting.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PresentationTests
{
    // 설정을 마친 뒤에 켜지는 컴포넌트
    static T Make<T>(string name, System.Action<T> setup) where T : Component
    {
        // While the object is inactive, Unity holds back Awake and OnEnable, so the values from
        // setup are in place before they run.
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Drops the height and renormalises so yaw directions can be compared; a purely vertical
    /// vector yields zero.
    /// </summary>
    static Vector3 Flat(Vector3 v) { v.y = 0f; return v.normalized; }

    [Fact]
    public void NarrationPlaysItsLinesFollowsTheHeadAnchorsAndStops()
    {
        Scene.New(fader: false);
        var n = Make<Narration>("Narration", x =>
        {
            (x.startDelay, x.gap, x.fadeTime, x.endDelay) = (0.1f, 0.1f, 0.1f, 0.2f);
            // The blank middle line is skipped: CurrentLine goes negative between lines and next
            // reads 2.
            x.lines = new[] { new Narration.Line { text = "A", seconds = 1f }, new Narration.Line { text = " " }, new Narration.Line { text = "B", seconds = 1f } };
        });
        var canvas = n.transform.Find("Narration_Canvas");
        var label = canvas.Find("Text").GetComponent<TextMeshProUGUI>();
        int finished = 0, done = 0;
        n.onFinished.AddListener(() => finished++);
        n.Play(() => done++);

        Scene.Until(() => n.CurrentLine == 0, 1f);
        Assert.Equal("A", label.text);
        var head = Scene.Head.transform;
        // The canvas sits distance along world forward and heightOffset up from the head, within 1
        // mm.
        Assert.True((canvas.position - (head.position + Vector3.forward * n.distance + Vector3.up * n.heightOffset)).magnitude < 1e-3f);
        Scene.Until(() => n.CurrentLine != 0, 2f);
        Scene.Until(() => n.CurrentLine >= 0, 1f);
        Assert.Equal(2, n.CurrentLine);
        Assert.Equal("B", label.text);
        // Play's callback and onFinished each fire once, and the canvas is hidden afterwards.
        Scene.Until(() => done == 1, 3f);
        Assert.Equal(1, finished);
        Assert.False(canvas.gameObject.activeSelf);

        // 머리를 돌리면 따라온다
        n.lines[2].seconds = 10f;
        // The 10 s last line keeps the narration running while the head turns.
        n.Play();
        Scene.Until(() => n.CurrentLine == 0, 1f);
        head.localRotation = Quaternion.Euler(0f, 90f, 0f);
        Scene.Run(3f);
        // After a 90° yaw, the canvas has moved round to the head's +x side, within 5°.
        Assert.True(Vector3.Angle(Flat(canvas.position - head.position), Vector3.right) < 5f);

        // 한 점 위에 고정한다
        var point = new Vector3(1f, 0.5f, 2f);
        n.AnchorAbove(point);
        Scene.Run(0.1f);
        Assert.Equal(point.x, canvas.position.x, 3);
        Assert.Equal(point.z, canvas.position.z, 3);
        // AnchorAbove pins x and z to the point and keeps the canvas above it.
        Assert.True(canvas.position.y > point.y);

        // Stop: 숨기고, 끝 콜백은 버린다
        n.Stop();
        Assert.False(canvas.gameObject.activeSelf);
        Assert.Equal(-1, n.CurrentLine);
        Scene.Run(30f);
        // The second Play had no callback, and onFinished also stays at 1 through 30 s, so Stop
        // ends the run without finishing it.
        Assert.Equal(1, done);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void ScreenFaderFadesFliesThePhotoInAndShowsReadableCaptions()
    {
        Scene.New();
        var fader = Scene.Fader;
        fader.StartCoroutine(fader.FadeTo(0.4f, 0.5f));
        Scene.Run(0.6f);
        Assert.Equal(0.4f, Scene.CoverAlpha);

        var source = new GameObject("Polaroid Photo").transform;
        source.position = Scene.Head.transform.position + new Vector3(0.2f, -0.3f, 0.4f);
        source.localScale = Vector3.one * 0.08f;
        // A 400 × 300 texture gives a height of 0.75 × width.
        var tex = new Texture2D(400, 300);
        fader.StartCoroutine(fader.PhotoIn(tex, 0.5f, source));
        Scene.Run(0.1f);
        Assert.NotEqual(Vector3.zero, Scene.Photo.rectTransform.localPosition);
        Scene.Run(0.6f);
        // 2 × 0.3 × tan 35° × 1000 ≈ 420.1, so the photo lands centred at about 420 × 315.
        float width = 2f * 0.3f * Mathf.Tan(35f * Mathf.Deg2Rad) * 1000f;
        Assert.Equal(Vector3.zero, Scene.Photo.rectTransform.localPosition);
        Assert.Equal(width, Scene.Photo.rectTransform.sizeDelta.x, 2);
        Assert.Equal(width * 0.75f, Scene.Photo.rectTransform.sizeDelta.y, 2);

        fader.StartCoroutine(fader.ShowTextRoutine("Hi", 0.5f));
        Scene.Run(0.6f);
        Assert.Equal("Hi", Scene.Caption);
        // With the default fade colour the caption is white; against a white fade it switches to
        // dark grey 0.1.
        Assert.Equal(Color.white, Scene.Label.color);
        Scene.Run(1f);
        // The caption clears once its time is over.
        Assert.Equal("", Scene.Label.text);

        fader.fadeColor = Color.white;
        fader.StartCoroutine(fader.ShowTextRoutine("Dark", 0.5f));
        Scene.Run(0.6f);
        Assert.Equal(new Color(0.1f, 0.1f, 0.1f, 1f), Scene.Label.color);
    }

    [Fact]
    public void SplatRevealScalesTheSplatBetweenItsMinimumAndTheRenderersOwn()
    {
        Scene.New(fader: false);
        var reveal = Make<SplatReveal>("Splat", r =>
        {
            // Gives the renderer its own full values, 2 and 0.8, before SplatReveal starts at half
            // progress.
            var splat = r.GetComponent<GaussianSplatRenderer>();
            (splat.m_SplatScale, splat.m_OpacityScale) = (2f, 0.8f);
            r.startProgress = 0.5f;
        });
        var s = reveal.GetComponent<GaussianSplatRenderer>();
        Assert.Equal(0.5f, reveal.Progress);
        // Half progress sits halfway between each minimum and the renderer's value, e.g. scale =
        // (minSplatScale + 2) / 2.
        Assert.Equal(Mathf.Lerp(reveal.minSplatScale, 2f, 0.5f), s.m_SplatScale, 4);
        Assert.Equal(Mathf.Lerp(reveal.minOpacityScale, 0.8f, 0.5f), s.m_OpacityScale, 4);

        reveal.AnimateTo(1f, 0.5f);
        Scene.Run(0.6f);
        Assert.Equal(1f, reveal.Progress);
        Assert.Equal(2f, s.m_SplatScale);
        Assert.Equal(0.8f, s.m_OpacityScale);

        // After Hide and a re-enable, Progress is back at startProgress 0.5, and full progress
        // still maps to the original 2.
        reveal.Hide();
        Scene.Run(0.2f);
        reveal.gameObject.SetActive(false);
        reveal.gameObject.SetActive(true);
        Assert.Equal(0.5f, reveal.Progress);
        reveal.SetProgress(1f);
        Assert.Equal(2f, s.m_SplatScale);
    }

    [Fact]
    public void HintLabelFloatsOverTheTargetAndHidesNearTheFace()
    {
        Scene.New(fader: false);
        var target = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
        target.position = new Vector3(0.3f, 1f, 0.8f);
        target.localScale = Vector3.one * 0.1f;
        var hint = HintLabel.Create(null);
        var canvas = hint.transform.Find("HintLabel_Canvas");
        var group = canvas.GetComponent<CanvasGroup>();
        Assert.False(canvas.GetComponent<Canvas>().enabled);

        hint.Show(target, "Cup");
        Scene.Run(0.1f);
        // Show fades the group in: partway after 0.1 s, and full by 0.4 s.
        Assert.InRange(group.alpha, 0.2f, 0.6f);
        Scene.Run(0.3f);
        Assert.Equal(1f, group.alpha);
        Assert.Equal(target.position.x, canvas.position.x, 3);
        // A sphere scaled to 0.1 has radius 0.05, so its top is at 1.05; the label floats lift
        // above that, within 6 mm.
        Assert.InRange(canvas.position.y, 1.05f + hint.lift - 0.006f, 1.05f + hint.lift + 0.006f);

        // A target 0.2 m in front of the head hides the label, and moving the target back shows it
        // again.
        target.position = Scene.Head.transform.position + Vector3.forward * 0.2f;
        Scene.Run(0.3f);
        Assert.False(canvas.GetComponent<Canvas>().enabled);
        target.position = new Vector3(0.3f, 1f, 0.8f);
        Scene.Run(0.3f);
        Assert.True(canvas.GetComponent<Canvas>().enabled);
        hint.Hide();
        Scene.Run(0.3f);
        Assert.False(canvas.GetComponent<Canvas>().enabled);
    }

    [Fact]
    public void FlyToGrowsOnTheWayThenFillRevealDrawsTopDownInSteps()
    {
        Scene.New(fader: false);
        var from = Scene.Child(null, "From", Vector3.zero).transform;
        var to = Scene.Child(null, "To", new Vector3(1f, 2f, 3f)).transform;
        int done = 0;
        var go = new GameObject("Body");
        go.SetActive(false);
        go.transform.localScale = Vector3.one * 2f;
        var image = go.AddComponent<Image>();
        var fly = go.AddComponent<FlyTo>();
        var fill = go.AddComponent<FillReveal>();
        (fly.from, fly.to, fly.seconds, fly.startScale, fly.enableOnArrive) = (from, to, 0.5f, 0.2f, new Behaviour[] { fill });
        (fill.seconds, fill.lines) = (0.5f, 10);
        fill.onDone.AddListener(() => done++);
        go.SetActive(true);
        Assert.True(go.transform.position.magnitude < 0.05f);
        // startScale is a fraction of the object's own scale: 0.2 × 2 gives the 0.4 checked here.
        Assert.InRange(go.transform.localScale.x, 0.4f, 0.41f);

        Scene.Run(0.25f);
        Assert.InRange(go.transform.position.z, 0.5f, 2.5f);
        Assert.InRange(go.transform.localScale.x, 0.5f, 1.9f);
        // Fill stays off until FlyTo arrives and enables it.
        Assert.False(fill.enabled);
        Scene.Run(0.3f);
        Assert.Equal(to.position, go.transform.position);
        Assert.Equal(2f, go.transform.localScale.x);
        Assert.True(fill.enabled);
        // When enabled, FillReveal turns the image into a top-down filled image.
        Assert.Equal(Image.Type.Filled, image.type);
        Assert.Equal((int)Image.OriginVertical.Top, image.fillOrigin);

        Scene.Run(0.2f);
        Assert.InRange(image.fillAmount, 0.2f, 0.6f);
        // With 10 lines, fillAmount moves in steps of 0.1, so ten times it is a whole number.
        Assert.Equal(0f, image.fillAmount * 10f % 1f, 3);
        Scene.Run(0.4f);
        Assert.Equal(1f, image.fillAmount);
        Assert.Equal(1, done);

        // 다시 켜면 다시 날아오고, 본문은 도착한 뒤에야 다시 그려진다
        go.SetActive(false);
        go.SetActive(true);
        // Re-enabling restarts the flight and leaves the fill off until the 0.5 s arrival.
        Assert.False(fill.enabled);
        Scene.Run(0.55f);
        Assert.True(fill.enabled);
    }

    [Fact]
    public void FaceCameraTurnsAwayFromTheHeadLevelWhenYawOnly()
    {
        Scene.New(fader: false);
        var level = Scene.Child(null, "Level", new Vector3(0f, 3f, 2f), typeof(FaceCamera)).transform;
        var tilted = Scene.Child(null, "Tilted", new Vector3(0f, 3f, 2f), typeof(FaceCamera)).transform;
        tilted.GetComponent<FaceCamera>().yawOnly = false;
        Scene.Run(0.05f);
        Assert.Equal(Vector3.forward, level.forward);
        // Yaw-only keeps forward level; the free one points from the head to the object, (0,3,2)
        // minus a head at (0,1.6,0) giving (0,1.4,2).
        Assert.Equal(new Vector3(0f, 1.4f, 2f).normalized, tilted.forward);
    }
}
