/*
 * Checks the opening: the openingText lines appear one after another over a fully black cover,
 * with the whitespace entry between them, while the desk stays off. When the transition ends, the
 * desk is active and the head stands on its spawn point, facing the way the spawn faces.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void OpeningLinesOnBlackThenTheDeskAppearsUnderTheHead()
    {
        Scene.New();
        // The head is offset from the rig, but the final x and z still equal the spawn's (2, 5),
        // so the rig is moved to put the head itself on the spawn, and the 1.6 height is kept.
        Scene.Head.transform.localPosition = new Vector3(0.3f, 1.6f, -0.2f);
        var desk = Scene.World("Desk", new Vector3(2f, 0f, 5f));
        desk.spawnPoint.rotation = Quaternion.Euler(0f, 90f, 0f);
        var wm = Scene.Manager(w => w.openingText = new[] { "First line", " ", "Second line" }, desk);

        Scene.Until(() => Scene.Caption == "First line", 3f);
        Assert.Equal(1f, Scene.CoverAlpha);
        Assert.Equal(Color.black, Scene.Cover.color);
        Scene.Until(() => Scene.Caption == "Second line", 5f);
        Assert.False(desk.root.activeSelf);

        Scene.Until(() => !wm.IsTransitioning, 10f);
        Assert.True(desk.root.activeInHierarchy);
        Assert.Equal(0, wm.CurrentIndex);
        var head = Scene.Head.transform.position;
        Assert.Equal(2f, head.x, 3);
        Assert.Equal(5f, head.z, 3);
        Assert.Equal(1.6f, head.y, 3);
        // The spawn is turned 90° about y, so the head must end up facing +x.
        Assert.True(Vector3.Angle(Scene.Head.transform.forward, Vector3.right) < 0.01f);
        Assert.Equal(0f, Scene.CoverAlpha);
    }
}
