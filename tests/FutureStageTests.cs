/*
 * Runs FutureStage in a future world entered from the desk and checks when its centre orb takes
 * effect. In Orbs mode the centre is ignored during narration and arms afterwards. If it is left
 * untouched, a hint appears; a touch turns the cover white and returns to the desk. In desk mode
 * Begin is called by hand: portals report their index, and the centre only reports white without
 * changing world.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FutureStageTests
{
    // 책상과 미래 공간 (나레이션 한 줄, 끝나도 머문다)
    static (WorldManager wm, WorldManager.World future, Narration voice) Worlds(System.Action<WorldManager.World> build)
    {
        Scene.New();
        var desk = Scene.World("Desk", Vector3.zero);
        var future = Scene.World("Future", new Vector3(0f, 0f, 10f));
        future.stayAfterNarration = true;
        var voice = future.root.AddComponent<Narration>();
        voice.startDelay = 0.2f;
        voice.endDelay = 0.2f;
        voice.lines = new[] { new Narration.Line { text = "Look around.", seconds = 1f } };
        // build runs before Scene.Started, so the stage is configured when the worlds start.
        build(future);
        var wm = Scene.Started(desk, future);
        return (wm, future, voice);
    }

    static void Touch(Component c)
    {
        // Moves the poke tip far away first, so each touch is a fresh contact.
        Scene.Tip.position = new Vector3(0f, -5f, 0f);
        Scene.Run(0.1f);
        Scene.Tip.position = c.transform.position;
        Scene.Run(0.1f);
    }

    [Fact]
    public void OrbsTheArmedCenterTurnsTheCoverWhiteAndReturnsToTheDesk()
    {
        FutureStage stage = null;
        var (wm, future, voice) = Worlds(f =>
        {
            stage = f.root.AddComponent<FutureStage>();
            stage.mode = FutureStage.Mode.Orbs;
            stage.hintDelay = 1f;
            stage.passSeconds = 0.5f;
            stage.whiteHold = 0.3f;
        });
        wm.VisitByName("Future");
        Scene.Until(() => voice.IsPlaying, 10f);
        Assert.Equal(17, Object.FindObjectsByType<Orb>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length);

        // 나레이션 중에는 가운데를 만져도 아무 일이 없다
        Touch(stage.CenterOrb);
        // Touching during narration leaves the stage unarmed and the cover clear, though a chime
        // is still logged.
        Assert.False(stage.Armed);
        Scene.Run(0.5f);
        Assert.Equal(0f, Scene.CoverAlpha);
        Assert.Contains("[Sound] Chime_n523_15", Scene.Printed);

        // 만지지 않으면 hintDelay 뒤에 힌트가 뜬다
        Scene.Until(() => stage.Armed, 5f);
        float armedAt = Time.time;
        Narration hint = null;
        Scene.Until(() => (hint = Object.FindObjectsByType<Narration>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                                        .FirstOrDefault(n => n.name == "FutureHint" && n.CurrentLine == 0)) != null, 2f);
        // The hint narration must appear no sooner than hintDelay after arming, with stage.hint as
        // its line.
        Assert.True(Time.time - armedAt >= stage.hintDelay);
        Assert.Equal(stage.hint, hint.lines[0].text);

        Touch(stage.CenterOrb);
        // Touching the armed centre fades the cover fully to white before the return transition
        // back to index 0.
        Scene.Until(() => Scene.CoverAlpha == 1f, 1f);
        Assert.Equal(Color.white, Scene.Cover.color);
        Scene.Until(() => wm.IsTransitioning, 1f);
        Scene.Until(() => !wm.IsTransitioning, 5f);
        Assert.Equal(0, wm.CurrentIndex);
    }

    [Fact]
    public void DeskModePortalsCallBackAndTheCenterEndsOnWhiteWithoutReturning()
    {
        var (wm, future, voice) = Worlds(f => f.narration = null);
        wm.VisitByName("Future");
        Scene.Until(() => wm.CurrentIndex == 1 && !wm.IsTransitioning, 10f);
        var go = new GameObject("Desk Stage");
        go.SetActive(false);
        var stage = go.AddComponent<FutureStage>();
        // With autoStart off, the stage stays idle until Begin is called.
        stage.autoStart = false;
        stage.passSeconds = 0.5f;
        stage.whiteHold = 0.4f;
        go.SetActive(true);

        var portals = new List<int>();
        float whiteAt = -1f;
        var spots = new[] { new Vector3(-3f, 1.5f, 12f), new Vector3(3f, 1.5f, 12f) };
        void Begin() => stage.Begin(null, voice, new[] { new Narration.Line { text = "Choose.", seconds = 0.5f } }, spots,
                                    new Vector3(0f, 0f, 10f), 4.2f, portals.Add, () => whiteAt = Time.time);
        Begin();
        // Portal orbs sit at the given spots; the one within 0.1 m of spots[1] is portal 1.
        var portal1 = Object.FindObjectsByType<Orb>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                            .Single(o => (o.transform.position - spots[1]).magnitude < 0.1f);
        Touch(portal1);
        Assert.Equal(new[] { 1 }, portals);

        Scene.Until(() => stage.Armed, 5f);
        Touch(stage.CenterOrb);
        float touchedAt = Time.time;
        Scene.Until(() => whiteAt > 0f, 2f);
        // White comes passSeconds + whiteHold = 0.9 s after contact; touchedAt is taken only after
        // Touch's final 0.1 s step, hence the 0.8 bound.
        Assert.True(whiteAt - touchedAt >= 0.5f + 0.4f - 0.1f);
        Scene.Run(1f);
        // Desk mode leaves the current world unchanged and keeps the cover fully white.
        Assert.Equal(1, wm.CurrentIndex);
        Assert.False(wm.IsTransitioning);
        Assert.Equal(1f, Scene.CoverAlpha);

        // 다시 Begin하면 같은 가운데 구체를 만져 또 넘어간다
        whiteAt = -1f;
        Begin();
        Scene.Until(() => stage.Armed, 5f);
        Touch(stage.CenterOrb);
        Scene.Until(() => whiteAt > 0f, 2f);
    }
}
