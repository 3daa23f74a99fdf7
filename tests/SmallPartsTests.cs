/*
 * Exercises small parts one at a time: HandTouch firing when the poke tip enters a renderer's
 * bounds widened by its radius, DelayedEvent timing, the clips Chime builds, and the default of
 * CollidersChangedEventArgs. Each test sets up its own scene with Scene.New and moves time with
 * Scene.Run, which also fails the test whenever the captured output contains "Exception".
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using Xunit;

public class SmallPartsTests
{
    [Fact]
    public void HandTouchFiresOncePerEntryGlowsAndWaitsForResetWhenOnlyOnce()
    {
        Scene.New(fader: false);
        var glow = new GameObject("Palm Light").AddComponent<Light>();
        glow.intensity = 0.5f;
        var cube = GameObject.CreatePrimitive(PrimitiveType.Quad);
        cube.transform.position = new Vector3(0f, 1f, 1f);
        cube.transform.localScale = Vector3.one * 0.1f;
        // The cube is kept inactive while HandTouch is added so that area, glow and glowSeconds
        // are set before the component is enabled.
        cube.SetActive(false);
        var touch = cube.AddComponent<HandTouch>();
        (touch.area, touch.glow, touch.glowSeconds) = (cube.GetComponent<Renderer>(), glow, 0.5f);
        cube.SetActive(true);
        int events = 0, touched = 0;
        touch.onTouched.AddListener(() => events++);
        touch.Touched += () => touched++;

        Scene.Run(0.1f);
        Assert.Equal(0, events);
        // 렌더러 범위 + radius 안이면 닿은 것
        Scene.Tip.position = new Vector3(0.05f + touch.radius * 0.9f, 1f, 1f);
        Scene.Run(0.1f);
        // One entry raises both the UnityEvent onTouched and the C# event Touched, once each.
        Assert.Equal((1, 1), (events, touched));
        Assert.True(glow.intensity > 0.5f);
        // After glowSeconds (0.5 s) the light returns exactly to its starting intensity of 0.5.
        Scene.Run(0.5f);
        Assert.Equal(0.5f, glow.intensity);

        // Leaving and re-entering does not fire again while onlyOnce keeps its default.
        Scene.Tip.position = Vector3.zero;
        Scene.Run(0.1f);
        Scene.Tip.position = cube.transform.position;
        Scene.Run(0.1f);
        Assert.Equal(1, events);

        // ResetTouch rearms the component, and because the tip is still inside, the next frames
        // fire the second event.
        touch.ResetTouch();
        Scene.Run(0.1f);
        Assert.Equal(2, events);
        touch.onlyOnce = false;
        Scene.Tip.position = Vector3.zero;
        Scene.Run(0.1f);
        Scene.Tip.position = cube.transform.position;
        Scene.Run(0.1f);
        Assert.Equal(3, touched);
        // 빛나는 중에 꺼져도 빛은 원래 세기로 돌아간다
        Assert.True(glow.intensity > 0.5f);
        // Disabling the object restores the base intensity at once, with no frame run in between.
        cube.SetActive(false);
        Assert.Equal(0.5f, glow.intensity);
    }

    [Fact]
    public void DelayedEventWaitsRestartsAndRunsNowOnce()
    {
        Scene.New(fader: false);
        var go = new GameObject("Delay");
        go.SetActive(false);
        var d = go.AddComponent<DelayedEvent>();
        (d.delay, d.runOnEnable) = (1f, true);
        int fired = 0;
        d.onTime.AddListener(() => fired++);
        go.SetActive(true);

        // runOnEnable started a 1 s wait at activation. Run at 0.6 s restarts it, so nothing has
        // fired 0.6 s later, and it fires once 1.1 s after the restart.
        Scene.Run(0.6f);
        d.Run();
        Scene.Run(0.6f);
        Assert.Equal(0, fired);
        Scene.Run(0.5f);
        Assert.Equal(1, fired);

        d.Run();
        Scene.Run(0.3f);
        // RunNow fires at once and drops the wait started 0.3 s earlier, so the following 1.5 s
        // adds no further call.
        d.RunNow();
        Assert.Equal(2, fired);
        Scene.Run(1.5f);
        Assert.Equal(2, fired);
    }

    [Fact]
    public void ChimeClipsAreCachedOfTheAskedLengthAndStayInRange()
    {
        // For each clip the test checks a rate of 44100, the requested length to 4 decimals, a
        // first sample near zero, and every sample within -1..1.
        foreach (var (clip, seconds) in new[] { (Chime.Note(440f, 0.5f), 0.5f), (Chime.Swell(1f), 1f), (Chime.Hum(0.8f), 0.8f) })
        {
            Assert.Equal(44100, clip.frequency);
            Assert.Equal(seconds, clip.length, 4);
            var data = new float[clip.samples];
            clip.GetData(data, 0);
            Assert.True(Mathf.Abs(data[0]) < 1e-3f);
            Assert.All(data, s => Assert.InRange(s, -1f, 1f));
        }
        // 440 and 440.2 Hz return the same clip object, so the cache matches nearby frequencies
        // and not only equal floats.
        Assert.Same(Chime.Note(440f, 0.5f), Chime.Note(440.2f, 0.5f));
    }

    [Fact]
    public void CollidersChangedEventArgsReadAddedByDefault()
    {
        // A new args object reads Added, so a sender that never sets updateType reports an
        // addition.
        Assert.Equal(ColliderUpdateType.Added, new CollidersChangedEventArgs().updateType);
    }
}
