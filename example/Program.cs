// 엔진이 하던 일을 대신하는 짧은 예제.
// 체험 장면을 에디터 장면처럼 만들고, 표준 입력에서 한 줄에 명령 하나를 읽어 프레임을 돌린 뒤
// 체험자가 보고 듣는 것(시간, 공간, 머리 위치, 화면 막, 글자, 사진, 소리와 로그)을 찍는다.
using System;
using System.IO;
using System.Linq;
using GaussianSplatting.Runtime;
using TMPro;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using Object = UnityEngine.Object;

/// <summary>
/// Builds one scene, then reads commands from stdin; after each command it prints what the viewer
/// would see and hear, followed by every line the scene wrote to the console during that command.
/// </summary>
static class Program
{
    /// <summary>
    /// Report reads CurrentIndex and worlds from it to name the current world.
    /// </summary>
    static WorldManager manager;
    /// <summary>
    /// head is the camera, used by face and Report; rightTip is the fingertip that touch moves.
    /// </summary>
    static Transform head, rightTip;

    static void Main()
    {
        // The real console is kept in screen while Console output is captured in printed, so log
        // and sound lines come out indented under the command that caused them.
        var screen = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        // Reset comes before Build so the clock, frame count and keyboard start from zero before
        // any scene object exists.
        EngineHost.Reset();
        Build();

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # print nothing at all.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            // Empty entries are dropped, so repeated spaces between words are fine; the whole line
            // also goes along so call can keep spaces inside its argument.
            string error = Do(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), line);
            screen.WriteLine("> " + line);
            // On error the report is skipped, but captured output is still printed below it.
            if (error != null) screen.WriteLine("  error: " + error);
            else Report(screen);
            foreach (var l in printed.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)) screen.WriteLine("  " + l.TrimEnd());
            // Clearing after printing keeps each command's captured lines to that command.
            printed.GetStringBuilder().Clear();
        }
    }

    // ------------------------------------------------------------------ 명령
    static string Do(string[] w, string line)
    {
        // wait and key need no target, so they are tried first; a failing guard falls through, and
        // since neither word is in the list below, "wait abc" ends as unknown command.
        switch (w[0])
        {
            case "wait" when w.Length == 2 && float.TryParse(w[1], out float s):
                // Run rounds up to whole 1/60 s frames, so wait 1 runs 60 frames.
                EngineHost.Run(s);
                return null;
            // Press marks the key for the next frame number and Step advances to exactly that
            // frame, so scripts see wasPressedThisFrame in this one step only.
            case "key" when w.Length == 2 && (w[1] == "n" || w[1] == "r" || w[1] == "p"):
                (w[1] == "n" ? Keyboard.current.nKey : w[1] == "r" ? Keyboard.current.rKey : Keyboard.current.pKey).Press();
                EngineHost.Step();
                return null;
        }
        if (w.Length < 2 || !new[] { "grab", "release", "move", "face", "touch", "call" }.Contains(w[0])) return "unknown command";
        // Inactive objects are searched too, and the first match wins, so of two objects with the
        // same name the one created first is used.
        var target = Find(w[1]);
        if (!target) return "no object named " + w[1];
        switch (w[0])
        {
            case "grab":
            case "release":
                // The interactable must sit on the named object itself, not on a child.
                var grab = target.GetComponent<XRBaseInteractable>();
                if (!grab) return w[1] + " can't be grabbed";
                if (w[0] == "grab") grab.Grab(); else grab.Release();
                break;
            case "move":
                // Coordinates are world space, and all three must parse or nothing moves.
                if (w.Length != 5 || !float.TryParse(w[2], out float x) || !float.TryParse(w[3], out float y) || !float.TryParse(w[4], out float z)) return "move NAME X Y Z";
                target.position = new Vector3(x, y, z);
                break;
            case "face":
                // The target goes 0.1 m along the camera's forward; with the camera unrotated at
                // (0, 1.6, 0) that is (0, 1.6, 0.1).
                target.position = head.position + head.forward * 0.1f;
                break;
            case "touch":
                var r = target.GetComponent<Renderer>();
                // The fingertip goes to the centre of the renderer's world bounds, or to the
                // object's position if it has no renderer.
                rightTip.position = r ? r.bounds.center : target.position;
                break;
            case "call":
                if (w.Length < 3) return "call NAME METHOD [ARG]";
                // The argument is everything after the method word that follows the object name,
                // so "call Sign SetText two words" passes "two words" with its inner spacing kept.
                string arg = w.Length > 3 ? line.Substring(line.IndexOf(w[2], line.IndexOf(w[1]) + w[1].Length) + w[2].Length).Trim() : null;
                if (!Call(target, w[2], arg)) return $"no public {w[2]}({arg}) on {w[1]}";
                break;
        }
        // One frame runs after every target command so its effect shows in the report.
        EngineHost.Step();
        return null;
    }

    static Transform Find(string name)
        => Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(t => t.name == name);

    // 에디터에서 이벤트에 연결한 것처럼: 인자가 없거나, 글자나 숫자 하나
    static bool Call(Transform target, string method, string arg)
    {
        // Only components on the target itself are tried, disabled ones and those on inactive
        // objects included; the transform filter drops components of children.
        foreach (var c in target.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.transform == target))
            foreach (var m in c.GetType().GetMethods().Where(m => m.Name == method))
            {
                var p = m.GetParameters();
                object value = null;
                // A parameterless method takes no argument; with an argument, the first overload
                // in reflection order whose single string, float or int parameter accepts it is
                // used, and a string parameter accepts any text.
                if (p.Length == 0 && arg == null) { }
                else if (p.Length == 1 && arg != null && p[0].ParameterType == typeof(string)) value = arg;
                else if (p.Length == 1 && arg != null && p[0].ParameterType == typeof(float) && float.TryParse(arg, out float f)) value = f;
                else if (p.Length == 1 && arg != null && p[0].ParameterType == typeof(int) && int.TryParse(arg, out int i)) value = i;
                else continue;
                m.Invoke(c, p.Length == 0 ? null : new[] { value });
                return true;
            }
        // False makes Do report that no matching public method exists.
        return false;
    }

    // ------------------------------------------------------------------ 보이고 들리는 것
    static void Report(TextWriter screen)
    {
        // A negative CurrentIndex prints as "-".
        string world = manager.CurrentIndex >= 0 ? manager.worlds[manager.CurrentIndex].name : "-";
        screen.WriteLine($"  t={Time.time:0.00}s world={world} head={head.position}");
        // Report expects the camera to have a direct child ScreenFader_Canvas holding Fade, an
        // Image, and Photo, a RawImage.
        var canvas = head.Find("ScreenFader_Canvas");
        var cover = canvas.Find("Fade").GetComponent<Image>();
        var c = cover.color;
        // A disabled cover counts as alpha 0 whatever its color.
        screen.WriteLine($"  cover=({c.r:0.00}, {c.g:0.00}, {c.b:0.00}) alpha={(cover.enabled ? c.a : 0f):0.00}");
        // Only texts that could be seen are listed: on active objects, enabled, alpha above 0.01
        // and non-empty.
        foreach (var text in Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (text.enabled && text.color.a > 0.01f && text.text.Length > 0) screen.WriteLine($"  text \"{text.text}\"");
        var photo = canvas.Find("Photo").GetComponent<RawImage>();
        // The photo line shows the texture's name, as given to the textures made in Build.
        if (photo.enabled) screen.WriteLine($"  photo {photo.texture.name} alpha={photo.color.a:0.00}");
    }

    // ------------------------------------------------------------------ 장면
    static GameObject Make(string name, Transform parent, Vector3 position, params Type[] components)
    {
        var go = new GameObject(name);
        // The parent is set without keeping world position and the world position is assigned
        // afterwards, so position is in world space even under a moved parent.
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        // Components are added in the given order.
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static GameObject Quad(string name, Transform parent, Vector3 local, float size)
    {
        var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
        q.name = name;
        q.transform.SetParent(parent, false);
        // Unlike Make, this takes a local position and a uniform scale relative to the parent.
        q.transform.localPosition = local;
        q.transform.localScale = Vector3.one * size;
        return q;
    }

    static void Build()
    {
        var rig = Make("XR Origin", null, Vector3.zero, typeof(XROrigin));
        // The camera sits 1.6 m above the rig origin.
        head = Make("Main Camera", rig.transform, new Vector3(0f, 1.6f, 0f), typeof(Camera)).transform;
        head.GetComponent<Camera>().nearClipPlane = 0.01f;
        Make("LeftTip", rig.transform, new Vector3(-0.2f, 1.1f, 0.2f), typeof(XRPokeInteractor));
        rightTip = Make("RightTip", rig.transform, new Vector3(0.2f, 1.1f, 0.2f), typeof(XRPokeInteractor)).transform;
        Make("XR Interaction Manager", null, Vector3.zero, typeof(XRInteractionManager));
        // Connecting makes Keyboard.current non-null for the key command and for scripts reading
        // it.
        Keyboard.Connect();
        Make("Screen Fader", null, Vector3.zero, typeof(ScreenFader));

        var experience = new GameObject("Experience");
        // Experience starts inactive so WorldManager and DeskSequence are not woken before worlds
        // and photos are filled in; the SetActive(true) at the end of Build wakes them.
        experience.SetActive(false);
        manager = experience.AddComponent<WorldManager>();
        var sequence = experience.AddComponent<DeskSequence>();

        // 책상: 폴라로이드 세 장과 추억의 물건 두 개
        var desk = World("Desk", Vector3.zero);
        // places[i] is the world name polaroid i visits and must match a name given to World
        // below.
        var places = new[] { "42Seoul", "Exhibit", "Future" };
        var photos = new BringToFace[3];
        string[] names = { "Polaroid42", "PolaroidExhibit", "PolaroidNow" };
        for (int i = 0; i < 3; i++)
        {
            // Polaroids sit at x = -0.3, 0 and 0.3, 0.8 m up and 0.5 m ahead.
            var p = Make(names[i], desk.root.transform, new Vector3(-0.3f + 0.3f * i, 0.8f, 0.5f));
            // The back sits 1 mm behind the frame and the photo 0.5 mm in front of it, 1 cm
            // higher.
            Quad("Back", p.transform, new Vector3(0f, 0f, 0.001f), 0.1f);
            Quad("Frame", p.transform, Vector3.zero, 0.1f);
            Quad("Photo", p.transform, new Vector3(0f, 0.01f, -0.0005f), 0.08f);
            photos[i] = p.AddComponent<BringToFace>();
            photos[i].visitWorld = places[i];
            var shake = p.AddComponent<ShakeToDevelop>();
            shake.photoRenderer = p.transform.Find("Photo").GetComponent<Renderer>();
            shake.frameAfter = new Texture2D(512, 620) { name = "frame_future" };
            shake.shakesToDevelop = 6;
            shake.enableWhenDeveloped = new Behaviour[] { photos[i] };
        }
        (sequence.photo42, sequence.photoExhibit, sequence.photoNow) = (photos[0], photos[1], photos[2]);

        var counter = Make("Collect Counter", desk.root.transform, Vector3.zero).AddComponent<CollectCounter>();
        counter.required = 2;
        // The note quad is made here and handed to the counter, which needs two items.
        counter.showWhenComplete = new[] { Quad("Note", desk.root.transform, new Vector3(0f, 0.9f, 0.7f), 0.15f) };
        for (int i = 1; i <= 2; i++)
        {
            // Item1 is at x -0.55 and Item2 at 0.55; each gets XRGrabInteractable so the grab
            // command works on it.
            var item = Make("Item" + i, desk.root.transform, new Vector3(i == 1 ? -0.55f : 0.55f, 0.8f, 0.4f), typeof(XRGrabInteractable));
            var memory = item.AddComponent<MemoryItem>();
            memory.showOnGrab = new[] { Quad("Item" + i + "Detail", item.transform, new Vector3(0f, 0.1f, 0f), 0.05f) };
            memory.counter = counter;
        }

        // 사진 공간들
        var seoul = World("42Seoul", new Vector3(0f, 0f, 20f));
        seoul.entryPhoto = new Texture2D(1200, 900) { name = "42Seoul" };
        Splat(seoul);
        var voice = seoul.root.AddComponent<Narration>();
        voice.lines = new[]
        {
            new Narration.Line { text = "This is where I learned to build things with code." },
            new Narration.Line { text = "Every night, the room stayed lit." },
        };

        var exhibit = World("Exhibit", new Vector3(0f, 0f, 40f));
        Splat(exhibit);
        exhibit.autoReturnSeconds = 6f;

        var future = World("Future", new Vector3(0f, 0f, 60f));
        Splat(future);
        future.root.AddComponent<Narration>();
        future.root.AddComponent<FutureStage>().mode = FutureStage.Mode.Story;
        future.stayAfterNarration = true;

        manager.worlds = new[] { desk, seoul, exhibit, future };
        manager.deskIndex = 0;
        // Only components under Experience wake here; world roots are separate objects and stay
        // inactive.
        experience.SetActive(true);
    }

    static WorldManager.World World(string name, Vector3 spawn)
    {
        var root = new GameObject(name);
        // The root stays inactive while the spawn child is added; with the root at the origin, the
        // spawn's world and local positions agree.
        root.SetActive(false);
        return new WorldManager.World { name = name, root = root, spawnPoint = Make(name + "Spawn", root.transform, spawn).transform };
    }

    /// <summary>
    /// The splat object goes at the spawn point, carrying GaussianSplatRenderer and SplatReveal.
    /// </summary>
    static void Splat(WorldManager.World w) => Make(w.name + "Splat", w.root.transform, w.spawnPoint.position, typeof(GaussianSplatRenderer), typeof(SplatReveal));
}
