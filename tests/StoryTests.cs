using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests
{
    // 책상에 폴라로이드 세 장(DeskSequence), 미래 공간에 스플랫·나레이션·FutureStage(Story)
    static (WorldManager wm, FutureStage stage, Narration voice, SplatReveal splat, DeskSequence desk) Build(float revealSeconds, float lingerSeconds)
    {
        Scene.New();
        var desk = Scene.World("Desk", Vector3.zero);
        var photos = new BringToFace[3];
        for (int i = 0; i < 3; i++)
        {
            // Polaroid i becomes photo42, photoExhibit and photoNow in order, so story line i is
            // expected to show "StoryPhoto_Polaroid" + i.
            var p = Scene.Polaroid(desk.root.transform, "Polaroid" + i, new Vector3(i * 0.2f, 0.8f, 0.4f), typeof(BringToFace));
            p.SetActive(true);
            photos[i] = p.GetComponent<BringToFace>();
        }
        var future = Scene.World("Future", new Vector3(0f, 0f, 10f));
        // stayAfterNarration keeps the manager from taking the player back to the desk, so the run
        // ends on the title with CurrentIndex still 1.
        future.stayAfterNarration = true;
        var splat = Scene.Child(future.root.transform, "Splat", Vector3.zero, typeof(SplatReveal)).GetComponent<SplatReveal>();
        var voice = future.root.AddComponent<Narration>();
        voice.startDelay = 0.5f;
        var stage = future.root.AddComponent<FutureStage>();
        // The first test uses short reveal and linger times so it finishes within 80 s. The skip
        // test uses 30 s so that only Skip moves it on.
        stage.revealSeconds = revealSeconds;
        stage.lingerSeconds = lingerSeconds;
        var ds = new GameObject("Desk Sequence").AddComponent<DeskSequence>();
        (ds.photo42, ds.photoExhibit, ds.photoNow, ds.workTitle) = (photos[0], photos[1], photos[2], "Work Title");
        var wm = Scene.Started(desk, future);
        wm.VisitByName("Future");
        return (wm, stage, voice, splat, ds);
    }

    /// <summary>
    /// Inactive objects are excluded, so Single() checks that exactly one story photo is visible.
    /// </summary>
    static IEnumerable<Transform> ShownPhotos()
        => Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(t => t.name.StartsWith("StoryPhoto_"));

    [Fact]
    public void StoryLinesShowThePolaroidsThenThePlaceGathersAndEndsOnTheWorkTitle()
    {
        var (wm, stage, voice, splat, ds) = Build(4f, 1f);
        var photoLines = new HashSet<int>();
        int line = -1, revealLine = -2;
        float lineStart = 0f;
        bool placeLines = false;
        Scene.Until(() =>
        {
            int l = voice.CurrentLine;
            // Remembers when each line began, so that photos are only checked 0.1 s into a line,
            // after they have settled.
            if (l != line) { line = l; lineStart = Time.time; }
            bool story = voice.lines.Length == 5;
            if (story && l >= 0 && l < 3 && Time.time - lineStart > 0.1f)
            {
                var shown = ShownPhotos().Single();
                Assert.Equal("StoryPhoto_Polaroid" + l, shown.name);
                var head = Scene.Head.transform;
                // The shown photo must be within 5 cm of the point photoDistance ahead of the head
                // and photoLift above it.
                Assert.True((shown.position - (head.position + head.forward * stage.photoDistance + Vector3.up * stage.photoLift)).magnitude < 0.05f);
                photoLines.Add(l);
            }
            if (revealLine == -2 && voice.IsPlaying && splat.Progress > stage.darkProgress + 0.01f) revealLine = story ? l : 99;
            // placeLines is true only if the reveal had already started when the place narration
            // played.
            if (!story && l >= 0) placeLines = revealLine >= 0;
            return Scene.Caption == ds.workTitle;
        }, 80f);

        Assert.Equal(new[] { 0, 1, 2 }, photoLines.OrderBy(x => x));
        Assert.Equal(3, revealLine);
        Assert.True(placeLines);
        Assert.Equal(1f, splat.Progress);
        Assert.Equal(Color.black, Scene.Cover.color);
        Assert.Equal(1, wm.CurrentIndex);
    }

    [Fact]
    public void SkipStopsTheStoryThenThePlaceLinesThenEndsOnTheTitle()
    {
        var (wm, stage, voice, splat, ds) = Build(30f, 30f);
        Scene.Until(() => voice.CurrentLine == 1, 15f);
        Scene.Run(0.5f);
        Assert.Equal(stage.darkProgress, splat.Progress);
        // The first Skip stops the story voice at once and starts the reveal within one frame.
        stage.Skip();
        Assert.False(voice.IsPlaying);
        Scene.Run(0.1f);
        Assert.True(splat.Progress > stage.darkProgress);

        Scene.Until(() => voice.CurrentLine == 0 && voice.lines.Length == 3, 5f);
        // The second Skip stops the three-line place narration and leaves no caption. The third
        // Skip leads on to the title.
        stage.Skip();
        Assert.False(voice.IsPlaying);
        Scene.Run(1f);
        Assert.Equal("", Scene.Caption);

        stage.Skip();
        Scene.Until(() => Scene.Caption == ds.workTitle, 8f);
    }
}
