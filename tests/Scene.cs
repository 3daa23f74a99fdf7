using System;
using System.IO;
using TMPro;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 테스트가 함께 쓰는 장면: 리그(머리 카메라, 손끝), 화면 막, 세계 목록을 가진 WorldManager
static class Scene
{
    public static Camera Head;
    public static Transform Tip;
    public static ScreenFader Fader;
    static StringWriter output;

    /// <summary>장면을 비우고 리그와 화면 막을 놓는다. 스탠드인이 찍는 것은 Printed로 모인다</summary>
    public static void New(bool fader = true)
    {
        output = new StringWriter();
        Console.SetOut(output);
        EngineHost.Reset();
        var rig = new GameObject("XR Origin");
        rig.AddComponent<XROrigin>();
        Head = Child(rig.transform, "Main Camera", new Vector3(0f, 1.6f), typeof(Camera)).GetComponent<Camera>();
        Head.nearClipPlane = 0.01f;
        Tip = Child(rig.transform, "RightTip", new Vector3(0f, 0.5f, -3f), typeof(XRPokeInteractor)).transform;
        new GameObject("Interaction Manager").AddComponent<XRInteractionManager>();
        Fader = fader ? new GameObject("Fader").AddComponent<ScreenFader>() : null;
    }

    public static GameObject Child(Transform parent, string name, Vector3 local, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>Back, Frame, Photo 쿼드를 가진 폴라로이드. 꺼 둔 채로 돌려준다 (값을 넣은 뒤 켠다)</summary>
    public static GameObject Polaroid(Transform parent, string name, Vector3 position, params Type[] components)
    {
        var p = Child(parent, name, position);
        p.SetActive(false);
        foreach (var part in new[] { "Back", "Frame", "Photo" })
        {
            var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
            q.name = part;
            q.transform.SetParent(p.transform, false);
        }
        foreach (var c in components) p.AddComponent(c);
        return p;
    }

    /// <summary>꺼 둔 루트와 스폰 지점을 가진 세계</summary>
    public static WorldManager.World World(string name, Vector3 spawn)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        return new WorldManager.World { name = name, root = root, spawnPoint = Child(root.transform, "Spawn", spawn).transform };
    }

    /// <summary>설정을 마친 뒤에 켜지는 WorldManager (에디터 장면처럼 Awake 전에 값이 들어 있다)</summary>
    public static WorldManager Manager(Action<WorldManager> setup, params WorldManager.World[] worlds)
    {
        var go = new GameObject("Experience");
        go.SetActive(false);
        var wm = go.AddComponent<WorldManager>();
        wm.worlds = worlds;
        wm.startDelay = 0f;
        wm.openingText = new string[0];
        setup?.Invoke(wm);
        go.SetActive(true);
        return wm;
    }

    /// <summary>시작 문구 없이 책상이 보일 때까지 돌린다</summary>
    public static WorldManager Started(params WorldManager.World[] worlds)
    {
        var wm = Manager(null, worlds);
        Until(() => wm.CurrentIndex >= 0 && !wm.IsTransitioning, 10f);
        return wm;
    }

    public static void Run(float seconds)
    {
        EngineHost.Run(seconds);
        Assert.DoesNotContain("Exception", Printed);
    }

    /// <summary>조건이 참이 될 때까지 (최대 seconds) 프레임을 돌린다</summary>
    public static void Until(Func<bool> done, float seconds)
    {
        for (float t = 0f; !done(); t += Time.deltaTime)
        {
            Assert.True(t < seconds, "시간 안에 일어나지 않았다");
            Run(Time.deltaTime);
        }
    }

    public static string Printed => output.ToString();

    static Transform FaderCanvas => Head.transform.Find("ScreenFader_Canvas");

    public static TextMeshProUGUI Label => FaderCanvas.Find("Text").GetComponent<TextMeshProUGUI>();

    /// <summary>화면 막 위에 보이는 문장 (안 보이면 "")</summary>
    public static string Caption => Label.color.a > 0.01f ? Label.text : "";

    public static Image Cover => FaderCanvas.Find("Fade").GetComponent<Image>();
    public static float CoverAlpha => Cover.enabled ? Cover.color.a : 0f;
    public static RawImage Photo => FaderCanvas.Find("Photo").GetComponent<RawImage>();
}
