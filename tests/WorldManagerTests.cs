/*
 * Covers WorldManager navigation. It checks a visit by name with its entry photo, splat reveal,
 * narration and return. It checks the N, P and R keys with GoTo, GoToNext and ReturnToDesk,
 * requests refused during a transition, and auto return. It checks ShowMessage and EndWithTitle
 * screens. Each test builds worlds with Scene.World and starts at the desk through Scene.Started.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class WorldManagerTests
{
    [Fact]
    public void VisitByNameShowsThePhotoPlaysThePlaceAndReturnsAfterTheNarration()
    {
        Scene.New();
        var desk = Scene.World("Desk", Vector3.zero);
        var place = Scene.World("42Seoul", new Vector3(0f, 0f, 20f));
        place.entryPhoto = new Texture2D(400, 300);
        var splat = Scene.Child(place.root.transform, "Splat", Vector3.zero, typeof(SplatReveal)).GetComponent<SplatReveal>();
        var voice = place.root.AddComponent<Narration>();
        voice.startDelay = 0.2f;
        voice.lines = new[] { new Narration.Line { text = "One", seconds = 0.5f }, new Narration.Line { text = "Two", seconds = 0.5f } };
        int returned = 0;
        place.onReturnToDesk.AddListener(() => returned++);
        var wm = Scene.Started(desk, place);

        wm.VisitByName("42Seoul");
        // The entry photo is fully opaque over a full cover before the place root is switched on.
        Scene.Until(() => Scene.Photo.enabled && Scene.Photo.color.a == 1f && Scene.CoverAlpha == 1f, 2f);
        Assert.Same(place.entryPhoto, Scene.Photo.texture);
        Assert.False(place.root.activeSelf);
        Scene.Until(() => place.root.activeSelf, 3f);
        // After the root turns on, the splat reaches 1 and the head stands at the spawn's z of 20.
        Scene.Until(() => splat.Progress == 1f, 5f);
        Assert.Equal(20f, Scene.Head.transform.position.z, 3);
        Scene.Until(() => voice.CurrentLine == 1, 5f);
        // While the second line plays there has been no return. Once the narration ends, the
        // manager goes back to the desk, raises onReturnToDesk once, hides the place and puts the
        // head back at z 0.
        Assert.Equal(0, returned);

        Scene.Until(() => wm.CurrentIndex == 0 && !wm.IsTransitioning, 10f);
        Assert.Equal(1, returned);
        Assert.False(place.root.activeSelf);
        Assert.Equal(0f, Scene.Head.transform.position.z, 3);

        // An unknown name prints a message quoting it and starts no transition.
        wm.VisitByName("Nowhere");
        Assert.Contains("'Nowhere'", Scene.Printed);
        Scene.Run(0.5f);
        Assert.False(wm.IsTransitioning);
    }

    [Fact]
    public void GoingOnByNextKeysAutoReturnStayAndRefusalDuringATransition()
    {
        Scene.New();
        var desk = Scene.World("Desk", Vector3.zero);
        var a = Scene.World("A", new Vector3(0f, 0f, 10f));
        a.autoReturnSeconds = 3f;
        var b = Scene.World("B", new Vector3(0f, 0f, 20f));
        b.stayAfterNarration = true;
        b.autoReturnSeconds = 1f;
        var wm = Scene.Started(desk, a, b);
        // Input comes from a keyboard device that the test presses directly.
        var keys = Keyboard.Connect();
        System.Func<int, bool> at = i => wm.CurrentIndex == i && !wm.IsTransitioning;

        // N: 다음 공간. 전환 중의 요청은 거절된다
        keys.nKey.Press();
        Scene.Run(0.5f);
        Assert.True(wm.IsTransitioning);
        // N has already started a transition, so this GoTo(2) is refused and the player arrives at
        // index 1.
        wm.GoTo(2);
        Scene.Until(() => at(1), 5f);
        float arrived = Time.time;
        // 나레이션이 없으면 autoReturnSeconds 뒤에 책상으로
        Scene.Until(() => wm.IsTransitioning, 5f);
        // A has no narration and an autoReturnSeconds of 3, so the return starts 3 s (±0.1) after
        // arrival.
        Assert.InRange(Time.time - arrived, 3f - 0.1f, 3f + 0.1f);
        Scene.Until(() => at(0), 5f);

        // 다음은 마지막으로 다녀온 공간의 다음. 머무는 공간에서는 돌아가지 않는다
        wm.GoToNext();
        Scene.Until(() => at(2), 5f);
        // B stays even though its autoReturnSeconds is 1.
        Scene.Run(3f);
        Assert.True(at(2));

        // P: 이전 공간, R: 책상으로
        keys.pKey.Press();
        // P goes from B back to A, and R returns to the desk.
        Scene.Until(() => at(1), 5f);
        keys.rKey.Press();
        Scene.Until(() => at(0), 3f);

        // 마지막 공간 다음은 없다
        wm.GoToNext();
        // A was the last visit, so next is B. Returning from B makes B the last visit, which
        // leaves nothing after it.
        Scene.Until(() => at(2), 5f);
        wm.ReturnToDesk();
        Scene.Until(() => at(0), 5f);
        wm.GoToNext();
        Assert.Contains("[Warning] [WorldManager] 더 다녀올 사진 공간이 없어요.", Scene.Printed);
        Scene.Run(0.5f);
        // The warning is printed and the manager stays at the desk without a transition.
        Assert.True(at(0));
    }

    [Fact]
    public void ShowMessageShowsEachLineOnBlackThenEndWithTitleHoldsAndRefusesVisits()
    {
        Scene.New();
        var desk = Scene.World("Desk", Vector3.zero);
        var place = Scene.World("Place", new Vector3(0f, 0f, 10f));
        var wm = Scene.Started(desk, place);
        int done = 0;
        wm.onMessageDone.AddListener(() => done++);

        // '|' splits the text into lines. Hello and World each show over a full cover, and
        // onMessageDone fires only after the last line, then the label is cleared and the cover
        // lifts.
        wm.ShowMessage("Hello| |World");
        Scene.Until(() => Scene.Caption == "Hello", 3f);
        Assert.Equal(1f, Scene.CoverAlpha);
        Scene.Until(() => Scene.Caption == "World", 5f);
        Assert.Equal(0, done);
        Scene.Until(() => done == 1, 5f);
        Assert.Equal("", Scene.Label.text);
        Assert.Equal(0f, Scene.CoverAlpha);

        // EndWithTitle holds the title over a full cover. Afterwards VisitByName and ShowMessage
        // change nothing for 5 s: the index stays 0 and the caption stays the title.
        wm.EndWithTitle("The End");
        Scene.Until(() => Scene.Caption == "The End", 6f);
        Assert.Equal(1f, Scene.CoverAlpha);
        wm.VisitByName("Place");
        wm.ShowMessage("Again");
        Scene.Run(5f);
        Assert.Equal(0, wm.CurrentIndex);
        Assert.Equal("The End", Scene.Caption);
    }
}
