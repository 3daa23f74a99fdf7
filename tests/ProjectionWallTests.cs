/*
 * Checks ProjectionWall stage by stage by starting its coroutines, stepping the scene and reading
 * shader properties, renderer states and the room light. The plain wall projects, opens into a
 * hall, pulses a portal and expands away. After HideAll it starts over from its first state. With
 * city layers, those layers take the place of the sphere mesh, and Immerse pushes them out.
 * DrawOnTop is checked for a shared overlay material and TextMeshPro shader swaps.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProjectionWallTests
{
    // 방 조명(세기 2)을 어둡게 하는 벽
    static ProjectionWall Wall(params Texture[] city)
    {
        Scene.New(fader: false);
        var room = new GameObject("Room Light").AddComponent<Light>();
        // Intensity 2 makes the dimmed light read as 2 × the wall's factors.
        room.intensity = 2f;
        var go = new GameObject("Projection Wall");
        // Configured while inactive, so the wall starts with dimLight and any city layers already
        // set.
        go.SetActive(false);
        var wall = go.AddComponent<ProjectionWall>();
        wall.dimLight = room;
        if (city.Length > 0) wall.cityLayers = city;
        go.SetActive(true);
        return wall;
    }

    static Renderer Part(ProjectionWall wall, string name) => wall.transform.Find(name).GetComponent<Renderer>();

    static void Play(ProjectionWall wall, System.Collections.IEnumerator routine, float seconds)
    {
        wall.StartCoroutine(routine);
        Scene.Run(seconds);
    }

    [Fact]
    public void ProjectOpensTheHallPulsesAPortalAndExpandsAway()
    {
        var wall = Wall();
        var room = wall.dimLight;
        var wallMat = Part(wall, "WallMesh").sharedMaterial;
        Assert.Equal("Belmevel/Projection Wall", wallMat.shader.name);

        // After projecting, the wall is fully revealed, the beam idles and the room light is
        // dimmed to 2 × dimTo.
        Play(wall, wall.Project(new Vector3(0f, 2f, -1f), 1f), 3.2f);
        Assert.True(Part(wall, "WallMesh").enabled);
        Assert.Equal(1f, wallMat.GetFloat("_Reveal"));
        Assert.Equal(wall.beamIdle, Part(wall, "Beam").sharedMaterial.GetFloat("_Intensity"), 4);
        Assert.Equal(2f * wall.dimTo, room.intensity, 4);

        Play(wall, wall.OpenHall(1f), 1.1f);
        Assert.True(wall.IsHall);
        // An open hall spans the full 360° and shows its floor and ceiling discs.
        Assert.Equal(360f, wallMat.GetFloat("_ArcDeg"));
        Assert.Equal(1f, wallMat.GetFloat("_Hall"));
        foreach (var disc in new[] { "HallFloor", "HallCeiling" })
        {
            Assert.True(Part(wall, disc).enabled);
            Assert.Equal(1f, Part(wall, disc).sharedMaterial.GetFloat("_Alpha"));
        }
        var spot = wall.PortalSpot(1, 0f);
        // Portal 1 at angle 0 lies straight ahead on +z at hallRadius, centred halfway up the
        // portal.
        Assert.True((spot - new Vector3(0f, wall.portalBottom + wall.portalSize.y * 0.5f, wall.hallRadius)).magnitude < 1e-3f);

        int glowId = Shader.PropertyToID("_PortalGlow");
        wall.PulsePortal(2);
        Scene.Run(0.1f);
        // PulsePortal raises the z of _PortalGlow close to 1, and it falls back to 0 within 1.4 s.
        Assert.InRange(wallMat.GetVector(glowId).z, 0.9f, 1f);
        Scene.Run(1.3f);
        Assert.Equal(0f, wallMat.GetVector(glowId).z);

        Play(wall, wall.ExpandAway(1f), 1.1f);
        Assert.False(Part(wall, "WallMesh").enabled);
        Assert.False(wall.IsOn);
        // Expanding away turns the wall off and sets the room light to 2 × hallLight.
        Assert.Equal(2f * wall.hallLight, room.intensity, 4);

        // 다 숨긴 뒤 다시 비추면 처음의 벽에서 시작한다
        wall.HideAll();
        // HideAll resets reveal, hall and arc to their starting values and the mesh scale to one,
        // so a new Project works again.
        Assert.Equal((0f, 0f, wall.arcDegrees), (wallMat.GetFloat("_Reveal"), wallMat.GetFloat("_Hall"), wallMat.GetFloat("_ArcDeg")));
        Assert.Equal(Vector3.one, wall.transform.Find("WallMesh").localScale);
        Play(wall, wall.Project(new Vector3(0f, 2f, -1f), 1f), 3.2f);
        Assert.True(wall.transform.Find("WallGlow").GetComponent<Light>().enabled);
    }

    [Fact]
    public void CityLayersReplaceTheSphereAndImmersePushesThemOut()
    {
        var city = Enumerable.Range(0, 5).Select(_ => (Texture)new Texture2D(64, 32)).ToArray();
        var wall = Wall(city);
        Assert.True(wall.IsLayered);

        Play(wall, wall.Project(new Vector3(0f, 2f, -1f), 1f), 3.2f);
        // With city layers the sphere mesh stays hidden, and each of the five layers is revealed.
        Assert.False(Part(wall, "WallMesh").enabled);
        for (int i = 0; i < 5; i++)
        {
            Assert.True(Part(wall, "CityLayer_" + i).enabled);
            Assert.Equal(1f, Part(wall, "CityLayer_" + i).sharedMaterial.GetFloat("_Reveal"));
        }

        Play(wall, wall.Immerse(1f), 2.5f);
        Assert.True(wall.IsImmersed);
        // Immerse scales each layer to layerDistances[i] / radius, e.g. a layer at twice the
        // radius ends at scale 2.
        for (int i = 0; i < 5; i++)
            Assert.Equal(wall.layerDistances[i] / wall.radius, wall.transform.Find("CityLayer_" + i).localScale.x, 3);
        Assert.Equal(360f, Part(wall, "CityLayer_0").sharedMaterial.GetFloat("_ArcDeg"));

        // 홀을 거쳐 다 숨기면 구체와 하늘의 원호가 처음으로 돌아간다
        Play(wall, wall.OpenHall(1f), 1.1f);
        wall.HideAll();
        // Hiding after a hall restores the sphere alpha and the layers' arc.
        Assert.Equal(1f, Part(wall, "WallMesh").sharedMaterial.GetFloat("_SphereAlpha"));
        Assert.Equal(wall.arcDegrees, Part(wall, "CityLayer_0").sharedMaterial.GetFloat("_ArcDeg"));
    }

    [Fact]
    public void DrawOnTopSharesTheOverlayMaterialAndSwapsTextShaders()
    {
        Scene.New(fader: false);
        var a = new GameObject("A").AddComponent<Image>();
        var b = new GameObject("B").AddComponent<RawImage>();
        DrawOnTop.Apply(a);
        DrawOnTop.Apply(b);
        Assert.Equal("Belmevel/UI Overlay", a.material.shader.name);
        // Image and RawImage end up sharing one overlay material instance.
        Assert.Same(a.material, b.material);

        var text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        DrawOnTop.Apply(text);
        Assert.Equal("TextMeshPro/Distance Field Overlay", text.fontMaterial.shader.name);
        var mobile = new GameObject("Mobile").AddComponent<TextMeshProUGUI>();
        mobile.fontMaterial.shader = Shader.Find("TextMeshPro/Mobile/Distance Field");
        DrawOnTop.Apply(mobile);
        // Text keeps its shader family and gets that family's Overlay variant, and no warning is
        // logged.
        Assert.Equal("TextMeshPro/Mobile/Distance Field Overlay", mobile.fontMaterial.shader.name);
        Assert.DoesNotContain("[Warning]", Scene.Printed);
    }
}
