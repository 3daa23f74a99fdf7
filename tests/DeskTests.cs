/*
 * Drives desk props through host Grab and Release calls and checks them over simulated time.
 * BringToFace must fire only after an unbroken, held stay at the face, then visit another world
 * and come back. ShakeToDevelop counts shakes only while the polaroid is held. Each MemoryItem
 * grab counts once toward CollectCounter, whose reward appears only after its delay.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using Xunit;

public class DeskTests
{
    /// <summary>
    /// Places the object 0.1 m along the head's current forward and keeps it there for the given
    /// time, so a hold timer can run.
    /// </summary>
    static void HoldAtFace(Transform t, float seconds)
    {
        var head = Scene.Head.transform;
        t.position = head.position + head.forward * 0.1f;
        Scene.Run(seconds);
    }

    [Fact]
    public void BringToFaceVisitsWhenHeldAtTheFaceAndReturnsToTheDesk()
    {
        Scene.New();
        var desk = Scene.World("Desk", Vector3.zero);
        var place = Scene.World("Place", new Vector3(0f, 0f, 10f));
        place.autoReturnSeconds = 1f;
        var p = Scene.Polaroid(desk.root.transform, "Polaroid", new Vector3(0.2f, 0.8f, 0.4f), typeof(BringToFace));
        var bring = p.GetComponent<BringToFace>();
        bring.visitWorld = "Place";
        p.SetActive(true);
        var wm = Scene.Started(desk, place);
        var grab = p.GetComponent<XRGrabInteractable>();
        var start = p.transform.position;

        // 들지 않았거나 스쳐 지나가면 발동하지 않는다
        HoldAtFace(p.transform, 1f);
        // The ungrabbed hold above must not count, and the held hold is split in half by a 0.1 s
        // trip back to the start, so firing here would mean the timer kept running across the
        // break.
        grab.Grab();
        HoldAtFace(p.transform, bring.holdSeconds * 0.5f);
        p.transform.position = start;
        Scene.Run(0.1f);
        HoldAtFace(p.transform, bring.holdSeconds * 0.5f);
        Assert.False(bring.HasFired);
        Assert.False(wm.IsTransitioning);

        // The polaroid is still at the face, so 0.5 + 0.6 gives 1.1 × holdSeconds of unbroken
        // holding, which is enough to fire; firing also drops the grab.
        Scene.Run(bring.holdSeconds * 0.6f);
        Assert.True(bring.HasFired);
        Assert.False(grab.isSelected);
        // Place is index 1, the second world passed to Scene.Started; after its 1 s auto return
        // the polaroid must be back at its start.
        Scene.Until(() => wm.CurrentIndex == 1, 5f);
        Scene.Until(() => wm.CurrentIndex == 0 && !wm.IsTransitioning, 10f);
        Assert.Equal(start, p.transform.position);
        Assert.True(p.transform.Find("Photo").GetComponent<Renderer>().enabled);

        // 한 번만: Rearm 전에는 다시 발동하지 않는다
        grab.Grab();
        HoldAtFace(p.transform, 1f);
        Assert.False(wm.IsTransitioning);
        // Rearm clears the one-shot state; because the polaroid is still held at the face, a
        // transition starts within 0.5 s.
        bring.Rearm();
        Scene.Run(0.5f);
        Assert.True(wm.IsTransitioning);
    }

    [Fact]
    public void ShakingWhileHeldDevelopsThePhotoThenEnablesBringToFace()
    {
        Scene.New(fader: false);
        var p = Scene.Polaroid(null, "Polaroid", new Vector3(0f, 1f, 0.4f), typeof(BringToFace), typeof(ShakeToDevelop));
        var shake = p.GetComponent<ShakeToDevelop>();
        var bring = p.GetComponent<BringToFace>();
        var photo = p.transform.Find("Photo").GetComponent<Renderer>();
        shake.photoRenderer = photo;
        shake.shakesToDevelop = 4;
        shake.enableWhenDeveloped = new Behaviour[] { bring };
        int developed = 0;
        shake.onDeveloped.AddListener(() => developed++);
        p.SetActive(true);
        Assert.False(bring.enabled);

        // Strokes made without a grab leave Progress at zero.
        Shake(p.transform, 8);
        Scene.Run(1f);
        Assert.Equal(0f, shake.Progress);

        p.GetComponent<XRGrabInteractable>().Grab();
        // Five held strokes exceed the four required, so onDeveloped fires exactly once.
        Shake(p.transform, 5);
        Scene.Until(() => shake.Developed, 3f);
        Assert.Equal(1f, shake.Progress);
        Assert.True(bring.enabled);
        Assert.Equal(1, developed);
        var block = new MaterialPropertyBlock();
        photo.GetPropertyBlock(block);
        // The colour is applied through a MaterialPropertyBlock, so it is read back from the
        // renderer's block rather than from its material.
        Assert.Equal(shake.developedColor, block.GetColor("_BaseColor"));
    }

    // 0.2초씩 좌우로 (1.5 m/s)
    static void Shake(Transform t, int strokes)
    {
        // Even strokes move toward +x and odd ones toward −x, 12 frame steps each, so every stroke
        // after the first reverses direction.
        for (int s = 0; s < strokes; s++)
            for (int f = 0; f < 12; f++)
            {
                t.position += Vector3.right * ((s % 2 == 0 ? 1.5f : -1.5f) * Time.deltaTime);
                Scene.Run(Time.deltaTime);
            }
    }

    [Fact]
    public void MemoryItemsCountOnceAndTheCounterShowsItsRewardsAfterTheDelay()
    {
        Scene.New(fader: false);
        var root = new GameObject("Desk");
        // The root stays inactive until every field is set, so the counter and items start already
        // configured.
        root.SetActive(false);
        var counter = Scene.Child(root.transform, "Counter", Vector3.zero, typeof(CollectCounter)).GetComponent<CollectCounter>();
        var note = Scene.Child(root.transform, "Note", Vector3.zero);
        counter.required = 2;
        counter.delay = 0.5f;
        counter.showWhenComplete = new[] { note };
        int completed = 0;
        var items = new MemoryItem[2];
        for (int i = 0; i < 2; i++)
        {
            items[i] = Scene.Child(root.transform, "Item" + i, Vector3.zero, typeof(XRGrabInteractable), typeof(MemoryItem)).GetComponent<MemoryItem>();
            items[i].showOnGrab = new[] { Scene.Child(items[i].transform, "Shown" + i, Vector3.zero) };
            items[i].counter = counter;
        }
        root.SetActive(true);
        counter.onComplete.AddListener(() => completed++);
        Assert.False(note.activeSelf);
        Assert.False(items[0].showOnGrab[0].activeSelf);

        var grab0 = items[0].GetComponent<XRGrabInteractable>();
        grab0.Grab();
        Assert.True(items[0].showOnGrab[0].activeSelf);
        // Grabbing the same item again must not count twice, so the note stays hidden even after a
        // full second.
        grab0.Release();
        grab0.Grab();
        Scene.Run(1f);
        Assert.False(note.activeSelf);

        items[1].GetComponent<XRGrabInteractable>().Grab();
        // With a 0.5 s delay the note is still hidden at 0.4 s and shown at 0.6 s.
        Scene.Run(0.4f);
        Assert.False(note.activeSelf);
        Scene.Run(0.2f);
        Assert.True(note.activeSelf);
        Assert.Equal(1, completed);
    }
}
