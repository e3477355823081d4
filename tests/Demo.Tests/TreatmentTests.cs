using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PaintIn3D;
using PaintIn3D.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MiniGameLevel;

/// <summary>Mini-games J25-J28: cupping, ear cleaning, acupuncture and scraping, each started
/// as MainManager starts it (or by its own scene) and played by the driver's pointer and the
/// trigger messages the physics would send.</summary>
public class TreatmentTests : EngineTest
{
    // ---- the level around a mini-game ----

    /// <summary>What a level scene holds around a mini-game: the camera, the canvas with the
    /// slider, guides, progress bar and the upsell bar that a finished job opens, sound, comfort
    /// tips, and MainManager (kept asleep: its fields are set as its ShowBody/SetParameter would).</summary>
    const string LevelSpec = @"
        Main Camera#MainCamera: Camera
        Canvas: Canvas
        Canvas/Slider/null
        Canvas/Guide/CuppingGuide/g0
        Canvas/Guide/CuppingGuide/g1
        Canvas/Guide/CuppingGuide/g2
        -Canvas/Guide/PinGuide
        -Canvas/Guide/GuashaGuide
        -Canvas/Progress/fill: Image
" + MiniGameLevel.NewSell + @"
        Audio: AudioManager
        Comfort: ComfortManager
        Upsell: NewCellManager
        -Main: MainManager, AudioSource
        -Data: LevelData
        -Offer: SellManager
        -Pox: SmallPoxManager, PoxLeftHandController";

    static MainManager main;

    /// <summary>Completions still expected by MainManager: each CheckPlayEnd lowers it by one.</summary>
    static int PlaysLeft => (int)Field(main, "bodyPlayCount");

    static GameObject Tip(string name)
    {
        SceneBuilder p = SceneBuilder.Build(name + "\n" + name + "/text: Image, Text\n" + name + "/image: Image");
        return p[name];
    }

    static void At(SceneBuilder b, string path, float x, float y, float z) => b[path].transform.localPosition = new Vector3(x, y, z);

    /// <summary>Builds the level around a mini-game's own objects (spec) and puts it in the
    /// scene; MainManager's singletons are set as its ShowBody sets them.</summary>
    static SceneBuilder Level(string spec, Action<SceneBuilder> inspector)
    {
        foreach (string n in new[] { "good1", "good2", "good3", "good4", "good5", "bad1", "bad2", "doubt", "fail" })
            Host.Resources["comfortTip/comfort_" + n] = Tip("comfort_" + n);
        Host.Resources["tip"] = Tip("tip");
        SceneBuilder b = World.Build(LevelSpec + "\n" + spec);
        main = b.Get<MainManager>("Main");
        b.Get<AudioManager>("Audio").audioSource = SceneBuilder.Build("audio: AudioSource")["audio"];
        b.Get<PoxLeftHandController>("Pox").backCamera = b["Main Camera"].transform;
        b.Get<SmallPoxManager>("Pox").leftHandController = b.Get<PoxLeftHandController>("Pox");
        b.Get<SellManager>("Offer").cellSprites = new List<Sprite[]> { new Sprite[9] };
        main.tongkuAudio = b.Get<AudioSource>("Main");
        inspector(b);
        b.Load();
        Field(typeof(MainManager), "instance", main);
        Field(typeof(MainManager), "poxInstance", b.Get<SmallPoxManager>("Pox"));
        Field(typeof(LevelData), "instance", b.Get<LevelData>("Data"));
        Field(typeof(SellManager), "instance", b.Get<SellManager>("Offer"));
        Field(main, "curPlayTypeList", new List<int> { 5, 5 });
        Field(main, "bodyPlayCount", 10);
        main.bodyType = 1;
        Host.Step();
        return b;
    }

    /// <summary>A drag of the pointer from one screen point by a pixel offset, frame by frame.</summary>
    static void Drag(Vector3 from, Vector3 by, int frames = 3)
    {
        Host.Pointer(from);
        Host.Mouse(0, true);
        Host.Step();
        for (int i = 1; i <= frames; i++)
        {
            Host.Pointer(from + by * i / frames);
            Host.Step();
        }
        Host.Mouse(0, false);
        Host.Step();
    }

    static void Tap()
    {
        Host.Mouse(0, true);
        Host.Step();
        Host.Mouse(0, false);
        Host.Step();
    }

    static void StepUntil(Func<bool> done, float seconds = 5f)
    {
        for (float t = 0; t < seconds && !done(); t += 1f / 30f) Host.Step();
        Assert.True(done());
    }

    // ---- J25 cupping ----

    static string CuppingSpec()
    {
        string s = @"
            Cupping: CuppingManager
            Cupping/target
            Cupping/bound/up
            Cupping/bound/down
            Cupping/bound/left
            Cupping/bound/right
            Cupping/person/skin: MeshCollider
            Cupping/body: BoxCollider
            Cupping/back: Animator
            Cupping/back/fade: P3dGraduallyFade";
        for (int i = 0; i < 5; i++)
            s += $@"
            Cupping/pos{i}
            Cupping/points/point{i}: CuppingPoint, P3dPaintSphere, BoxCollider
            Cupping/points/point{i}/Paint
            -Cupping/points/point{i}/PaintRing: P3dPaintDecal
            Cupping/points/point{i}/fx1: ParticleSystem
            Cupping/points/point{i}/fx2: ParticleSystem
            Cupping/points/point{i}/fx4: ParticleSystem
            Cupping/points/point{i}/fx5: ParticleSystem";
        return s;
    }

    static GameObject CupPrefab(string name) => SceneBuilder.Build($@"
        {name}: CuppingController, BoxCollider
        -{name}/Paint
        -{name}/knife/knife
        {name}/knife/target
        {name}/knifePath/a
        {name}/knifePath/b
        -{name}/Sphere
        {name}/enter
        {name}/dir")[name];

    static CuppingManager Cupping(out SceneBuilder level, int cups = 3)
    {
        level = Level(CuppingSpec(), b =>
        {
            for (int i = 0; i < 5; i++)
            {
                At(b, $"Cupping/pos{i}", 0.6f, 0.1f, -0.6f + 0.1f * i);
                At(b, $"Cupping/points/point{i}", -0.4f + 0.2f * i, 0f, 0.3f);
            }
            At(b, "Cupping/target", 0f, 0.1f, -0.3f);
            At(b, "Cupping/bound/up", 0, 0, 1); At(b, "Cupping/bound/down", 0, 0, -1);
            At(b, "Cupping/bound/left", -1, 0, 0); At(b, "Cupping/bound/right", 1, 0, 0);
            At(b, "Cupping/body", 0, -0.5f, 0);
            b["Cupping/body"].transform.localScale = new Vector3(2, 1, 2);
            b["Cupping/body"].layer = 14;
            var m = b.Get<CuppingManager>("Cupping");
            m.cuppingPos = Enumerable.Range(0, 5).Select(i => b[$"Cupping/pos{i}"].transform).ToArray();
            m.targetPos = b["Cupping/target"].transform;
            m.acupointParent = b["Cupping/points"].transform;
            m.animators = new[] { b.Get<Animator>("Cupping/back") };
            main.cuppingTool = new[] { CupPrefab("cup"), CupPrefab("goldCup") };
            main.cuppingYuqing = Host.Prefab("yuqing");
            main.cuppingClear = Host.Prefab("clear");
        });
        CuppingManager mgr = level.Get<CuppingManager>("Cupping");
        Field(typeof(MainManager), "cuppingInstance", mgr);
        // MainManager.SetParameter: the count from the level, the bruises; then NextPlay → Play.
        mgr.cuppingCount = cups;
        mgr.GenerateYuqing();
        Host.Run(0.1f);
        mgr.Play();
        Host.Run(1.2f);
        return mgr;
    }

    static List<CuppingController> Cups(CuppingManager mgr) => (List<CuppingController>)Field(mgr, "cuppingControllers");

    /// <summary>Drags the cup over the point (screen x → world x, screen y → world z), then the
    /// physics reports the touch.</summary>
    static void DragCupOnto(CuppingController cup, GameObject point)
    {
        Vector3 d = point.transform.position - cup.transform.position;
        float k = 0.001f * 0.35f;
        Drag(new Vector3(500, 500, 0), new Vector3(d.x / (k * 750f / Screen.width), d.z / (k * 1334f / Screen.height), 0));
        Assert.InRange(Vector3.Distance(cup.transform.position, point.transform.position + Vector3.up * 0.1f), 0f, 0.01f);
        Host.Trigger("Enter", cup.GetComponent<Collider>(), point.GetComponent<Collider>());
    }

    [Fact]
    public void Cupping_cups_dragged_onto_each_acupoint_placed_on_the_pulse_then_lifted_off()
    {
        CuppingManager mgr = Cupping(out SceneBuilder level, 3);
        List<GameObject> points = Enumerable.Range(0, 5).Select(i => level[$"Cupping/points/point{i}"]).Where(p => p.activeSelf).ToList();
        Assert.Equal(3, points.Count);

        for (int i = 0; i < 3; i++)
        {
            CuppingController cup = Cups(mgr)[i];
            Assert.Equal(mgr.targetPos.position, cup.transform.position);
            DragCupOnto(cup, points[i]);
            Host.Run(0.5f);
            P3dPaintDecal ring = points[i].transform.Find("PaintRing").GetComponent<P3dPaintDecal>();
            Assert.True(ring.gameObject.activeSelf);
            StepUntil(() => ring.Radius <= 0.02f);
            Tap();
            Assert.False(ring.gameObject.activeSelf);
            Host.Run(2.3f);
            Transform sphere = cup.transform.Find("Sphere");
            Assert.True(sphere.gameObject.activeSelf);
            Host.Run(1.2f);
        }
        Assert.Equal(0, mgr.finishCount);
        Host.Run(2.4f);
        Assert.Equal(10, PlaysLeft);
        Host.Run(0.5f);
        Assert.Equal(9, PlaysLeft); // one completion, into the upsell bar
        Assert.True(GameObject.Find("Canvas").transform.Find("NewSell").gameObject.activeSelf);
        Host.Run(3f);
        Assert.All(Cups(mgr), c => Assert.False(c.gameObject.activeSelf));
        Assert.True(mgr.animators[0].GetComponentInChildren<P3dGraduallyFade>().enabled);
        Assert.Equal(9, PlaysLeft);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Cupping_saved_skin_pulsing_point_a_tap_off_the_pulse_and_the_bulge_rising_into_the_cup()
    {
        ES3.Save("toolSkinLevel4", 2); // 拔火罐 is toolQueue[4]: its skin level picks the cup
        CuppingManager mgr = Cupping(out SceneBuilder level, 1);
        Assert.Equal("goldCup", mgr.cuppingPrefab.name);
        GameObject point = Enumerable.Range(0, 5).Select(i => level[$"Cupping/points/point{i}"]).Single(p => p.activeSelf);
        P3dPaintSphere glow = point.GetComponent<P3dPaintSphere>();
        Assert.InRange(glow.Color.a, 40f / 255 + 0.01f, 100f / 255); // the chosen point pulses

        CuppingController cup = Cups(mgr)[0];
        DragCupOnto(cup, point);
        Host.Run(0.5f);
        P3dPaintDecal ring = point.transform.Find("PaintRing").GetComponent<P3dPaintDecal>();
        Assert.InRange(ring.Radius, 0.021f, 0.04f);
        Tap(); // off the pulse: a tip, and the cup keeps waiting
        Assert.Contains(GameObject.Find("Canvas").GetComponentsInChildren<Text>(), t => t.text == "大哥，你对准点儿啊!");
        Assert.True(ring.gameObject.activeSelf);

        StepUntil(() => ring.Radius <= 0.02f);
        Tap();
        Host.Run(2.3f);
        Transform bulge = cup.transform.Find("Sphere");
        Assert.True(bulge.gameObject.activeSelf);
        Assert.InRange(bulge.localPosition.y, -0.05f, -0.03f); // starts below the skin line
        Host.Run(1f);
        Assert.Equal(0f, bulge.localPosition.y, 3);
        Host.Run(5f);
        Assert.Equal(9, PlaysLeft);
        Assert.Empty(Host.Errors);
    }

    // ---- J28 scraping ----

    const string GuashaSpec = @"
        Guasha: GuashaManager
        Guasha/initPos
        Guasha/birthPos
        Guasha/guashaban: GuashaController, BoxCollider
        Guasha/guashaban/toolParent/old
        -Guasha/guashaban/Paint1
        -Guasha/guashaban/Paint2
        Guasha/finishFx: ParticleSystem
        Guasha/bound/up
        Guasha/bound/down
        Guasha/bound/left
        Guasha/bound/right
        Guasha/FillBg/Fill: SpriteRenderer
        Guasha/body: BoxCollider
        Guasha/back: Animator
        Guasha/counter: P3dChannelCounter
        Guasha/counter2: P3dChannelCounter";

    static GuashaManager Guasha(out SceneBuilder level)
    {
        level = Level(GuashaSpec, b =>
        {
            At(b, "Guasha/initPos", 0, 0.02f, 0.5f); At(b, "Guasha/birthPos", 0, 0.5f, 0.5f);
            At(b, "Guasha/bound/up", 0, 0, 1); At(b, "Guasha/bound/down", 0, 0, -1);
            At(b, "Guasha/bound/left", -1, 0, 0); At(b, "Guasha/bound/right", 1, 0, 0);
            At(b, "Guasha/body", 0, -0.5f, 0);
            b["Guasha/body"].transform.localScale = new Vector3(2, 1, 2);
            b["Guasha/body"].layer = 16;
            var m = b.Get<GuashaManager>("Guasha");
            m.counter = b.Get<P3dChannelCounter>("Guasha/counter");
            m.counter2 = b.Get<P3dChannelCounter>("Guasha/counter2");
            m.animators = new[] { b.Get<Animator>("Guasha/back") };
            m.shiqi = new[] { SceneBuilder.Build("shiqi: ParticleSystem, ShiqiTrigger, BoxCollider")["shiqi"] };
            main.guashaTool = new[] { Host.Prefab("board"), Host.Prefab("jadeBoard") };
        });
        GuashaManager mgr = level.Get<GuashaManager>("Guasha");
        Field(typeof(MainManager), "guashaInstance", mgr);
        mgr.counter.RatioA = mgr.counter2.RatioA = 1f; // nothing painted yet
        // MainManager.SetParameter: the stone dust; then NextPlay → Play.
        mgr.GenerateShiqi();
        Host.Run(0.1f);
        mgr.Play();
        Host.Run(1.1f);
        return mgr;
    }

    /// <summary>One stroke of the pointer by dy pixels a frame; the renderer reports the share
    /// still unpainted (ratio) halfway through.</summary>
    static void Stroke(GuashaManager mgr, float dy, float ratio)
    {
        Host.Pointer(new Vector3(500, 1000, 0));
        Host.Mouse(0, true);
        Host.Step();
        for (int i = 1; i <= 12; i++)
        {
            if (i == 6) mgr.counter.RatioA = ratio;
            Host.Pointer(new Vector3(500, 1000 + dy * i, 0));
            Host.Step();
        }
        Host.Mouse(0, false);
        Host.Step();
    }

    [Fact]
    public void Guasha_downward_strokes_fill_the_bar_by_the_painted_share_until_it_finishes()
    {
        GuashaManager mgr = Guasha(out SceneBuilder level);
        Transform board = level["Guasha/guashaban"].transform;
        Image fill = GameObject.Find("Canvas").transform.Find("Progress/fill").GetComponent<Image>();
        Assert.True(fill.transform.parent.gameObject.activeSelf);
        Assert.InRange(Vector3.Distance(new Vector3(0, 0.02f, 0.5f), board.position), 0f, 1e-4f);
        Assert.Equal("board(Clone)", board.Find("toolParent").GetChild(board.Find("toolParent").childCount - 1).name);

        Stroke(mgr, -20, 0.98f);
        Assert.InRange(fill.fillAmount, 0.55f, 0.62f); // (1 - 0.98) / (1 - 0.966)
        Assert.InRange(board.position.z, -1f, 0.48f);
        Assert.Equal(0f, board.position.x, 4);
        GameObject dust = GameObject.Find("shiqi(Clone)");
        Host.Trigger("Enter", board.GetComponent<Collider>(), dust.GetComponent<Collider>());
        Assert.False(dust.GetComponent<ParticleSystem>().main.loop); // the dust stops at the board's first touch

        Stroke(mgr, -20, 0.95f);
        Assert.False(fill.transform.parent.gameObject.activeSelf);
        Assert.True(level.Get<ParticleSystem>("Guasha/finishFx").isPlaying);
        Assert.Equal(10, PlaysLeft);
        Host.Run(2.1f);
        Assert.Equal(9, PlaysLeft);
        Host.Run(2f);
        Assert.Equal(Vector3.zero, board.localScale);
        Assert.Equal(9, PlaysLeft);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Guasha_saved_skin_picks_the_board_and_upward_strokes_or_other_touches_scrape_nothing()
    {
        ES3.Save("toolSkinLevel7", 2); // 刮痧 is toolQueue[7]
        GuashaManager mgr = Guasha(out SceneBuilder level);
        Transform tools = level["Guasha/guashaban/toolParent"].transform;
        Assert.Equal("jadeBoard(Clone)", tools.GetChild(tools.childCount - 1).name);
        Image fill = GameObject.Find("Canvas").transform.Find("Progress/fill").GetComponent<Image>();

        Stroke(mgr, 20, 0.9f); // upward: the board only hovers
        Assert.Equal(0f, fill.fillAmount);
        Assert.False(level["Guasha/guashaban/Paint1"].activeSelf);
        GameObject dust = GameObject.Find("shiqi(Clone)");
        Host.Trigger("Enter", level.Get<Collider>("Guasha/body"), dust.GetComponent<Collider>());
        Assert.True(dust.GetComponent<ParticleSystem>().main.loop);
        Host.Run(3f);
        Assert.Equal(10, PlaysLeft);
        Assert.Empty(Host.Errors);
    }

    // ---- J27 acupuncture in a level ----

    static string PinSpec()
    {
        string s = @"
            Pin: PinManager, Animator
            Pin/step1fx: ParticleSystem
            Pin/pinPos
            Pin/Cube
            Pin/body: BoxCollider, SkinnedMeshRenderer
            Pin/floor: BoxCollider";
        for (int i = 0; i < 4; i++) s += $"\n Pin/PointParent/c{i}";
        for (int i = 0; i < 10; i++) s += $"\n -Pin/linePoint/l{i}: MeshRenderer";
        return s;
    }

    static PinManager Pins(out SceneBuilder level)
    {
        level = Level(PinSpec(), b =>
        {
            for (int i = 0; i < 4; i++) At(b, $"Pin/PointParent/c{i}", -0.3f + 0.2f * i, 0f, 0.3f);
            At(b, "Pin/pinPos", 0, 0.1f, -0.3f);
            At(b, "Pin/body", 0, -0.5f, 0.3f);
            b["Pin/body"].transform.localScale = new Vector3(1, 1, 0.4f);
            At(b, "Pin/floor", 0, -0.6f, 0);
            b["Pin/floor"].transform.localScale = new Vector3(4, 1, 4);
            var m = b.Get<PinManager>("Pin");
            m.animator = b.Get<Animator>("Pin");
            m.bloodPs = Host.Prefab("blood");
            m.successPs = Host.Prefab("success");
            main.pinTool = new[] { Host.Prefab("pin"), Host.Prefab("silverPin") };
            main.shizhen = new[] { SceneBuilder.Build("stone1\nstone1/c")["stone1"], SceneBuilder.Build("stone2\nstone2/c")["stone2"] };
        });
        PinManager mgr = level.Get<PinManager>("Pin");
        Field(typeof(MainManager), "pinInstance", mgr);
        // MainManager.SetParameter: the stones; then NextPlay → Play.
        mgr.GenerateShizhen();
        Host.Run(0.1f);
        mgr.Play();
        Host.Run(0.2f);
        return mgr;
    }

    /// <summary>Aims the front pin at a spot on the body by a drag and lets go.</summary>
    static void Fire(PinManager mgr, Vector3 at)
    {
        Vector3 d = at - mgr.transform.Find("pinPos").GetChild(0).position;
        Drag(new Vector3(500, 500, 0), new Vector3(d.x / 0.001f, d.z / 0.001f, 0));
    }

    static List<Transform> Stones(PinManager mgr) => (List<Transform>)Field(mgr, "shizhenList");
    static List<int> Lives(PinManager mgr) => (List<int>)Field(mgr, "shizhenLife");

    [Fact]
    public void Pins_fired_at_each_stone_lower_its_life_until_the_bar_is_full()
    {
        PinManager mgr = Pins(out SceneBuilder level);
        Assert.InRange(Stones(mgr).Count, 2, 3);
        Assert.Equal(100, level["Pin/pinPos"].transform.childCount);
        Image fill = GameObject.Find("Canvas").transform.Find("Progress/fill").GetComponent<Image>();
        int total = Lives(mgr).Sum(), hits = 0;
        while (Lives(mgr).Any(l => l > 0))
        {
            int k = Lives(mgr).FindIndex(l => l > 0), before = Lives(mgr)[k];
            Fire(mgr, Stones(mgr)[k].position);
            Host.Run(0.7f);
            Assert.Equal(before - 1, Lives(mgr)[k]);
            hits++;
            if (hits < total) Assert.Equal((float)hits / total, fill.fillAmount, 3);
        }
        Assert.Equal(total, mgr.animator.triggers.Count(t => t == "tongku"));
        Assert.Equal(10, PlaysLeft);
        Host.Run(1.1f);
        Assert.Equal(9, PlaysLeft);
        Assert.False(fill.transform.parent.gameObject.activeSelf);
        Assert.True(level.Get<ParticleSystem>("Pin/step1fx").isPlaying);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Pins_saved_skin_misses_on_skin_or_beside_and_a_last_pin_fired_in_haste_end_once()
    {
        ES3.Save("toolSkinLevel6", 2); // 针灸 is toolQueue[6]
        PinManager mgr = Pins(out SceneBuilder level);
        Assert.StartsWith("silverPin", level["Pin/pinPos"].transform.GetChild(0).name);
        Transform canvas = GameObject.Find("Canvas").transform;
        int total = Lives(mgr).Sum();

        Fire(mgr, new Vector3(0.3f, 0, 0.45f)); // on the body, off every stone
        Host.Run(0.7f);
        Assert.NotNull(canvas.Find("comfort_fail(Clone)"));
        Fire(mgr, new Vector3(0.8f, 0, -0.5f)); // beside the body
        Host.Run(0.7f);
        Assert.NotNull(canvas.Find("comfort_doubt(Clone)"));
        Assert.Equal(total, Lives(mgr).Sum());
        Assert.Equal(0f, canvas.Find("Progress/fill").GetComponent<Image>().fillAmount);

        while (Lives(mgr).Sum() > 1)
        {
            Fire(mgr, Stones(mgr)[Lives(mgr).FindIndex(l => l > 0)].position);
            Host.Run(0.7f);
        }
        Vector3 last = Stones(mgr)[Lives(mgr).FindIndex(l => l > 0)].position;
        Fire(mgr, last);
        Host.Run(0.2f);
        Fire(mgr, last); // a second pin already on its way when the last stone goes
        Host.Run(3f);
        Assert.Equal(9, PlaysLeft);
        Assert.Empty(Host.Errors);
    }

    // ---- J26 ear cleaning ----

    const string EarSpec = @"
        Global: Global
        Ear: New_EarMgr
        Ear/camera: Camera
        Ear/far
        Ear/close
        Ear/light/lamp: Light";

    static GameObject Tool(string spec, string name, int index)
    {
        GameObject go = SceneBuilder.Build(spec)[name];
        typeof(New_EarTools).GetField("index", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(go.GetComponent<New_EarTools>(), index);
        return go;
    }

    static New_EarMgr Ear(out GameObject mainCamera)
    {
        ((System.Collections.IDictionary)Field(typeof(Utils), "prefabsDic")).Clear();
        SceneBuilder level = SceneBuilder.Build(@"
            ear
            ear/hair1: New_Ear_Hair, BoxCollider
            ear/dirt: New_Ear_Dirty, BoxCollider, Rigidbody
            ear/hair2: New_Ear_Hair, BoxCollider
            ear/lump: New_Ear_Tumour, BoxCollider, Rigidbody, MeshRenderer");
        Host.Resources["EarMode/1"] = level["ear"];
        Host.Resources["EarMode/EarUI"] = SceneBuilder.Build("EarUI: Canvas\nEarUI/bar/fill: Image\nEarUI/hint")["EarUI"];
        Host.Resources["Ear_Cut"] = Tool("Ear_Cut: New_EarTools, BoxCollider\nEar_Cut/blade", "Ear_Cut", 1);
        GameObject cleaner = Tool("Ear_Cleaner: New_EarTool2, BoxCollider\nEar_Cleaner/tip\nEar_Cleaner/tip/cup/slot", "Ear_Cleaner", 2);
        Field(cleaner.GetComponent<New_EarTool2>(), "pointGroup", cleaner.transform.Find("tip/cup"));
        Host.Resources["Ear_Cleaner"] = cleaner;
        GameObject laser = Tool("Ear_Laser: New_EarTool3, BoxCollider\nEar_Laser/head\nEar_Laser/line1\nEar_Laser/line2", "Ear_Laser", 3);
        Field(laser.GetComponent<New_EarTool3>(), "line1", laser.transform.Find("line1").gameObject);
        Field(laser.GetComponent<New_EarTool3>(), "line2", laser.transform.Find("line2").gameObject);
        Host.Resources["Ear_Laser"] = laser;

        SceneBuilder b = Level(EarSpec, l =>
        {
            At(l, "Ear/far", 0, 0.5f, -0.5f);
            At(l, "Ear/close", 0.1f, 0, 0);
            main.earMgr = l.Get<New_EarMgr>("Ear");
        });
        // MainManager.SetParameter: the ear level; then NextPlay → Init.
        main.earMgr.levelIndex = 1;
        Host.Run(0.1f);
        mainCamera = Camera.main.gameObject;
        main.earMgr.Init();
        return main.earMgr;
    }

    static Collider Part(string name) => GameObject.Find("ear(Clone)").transform.Find(name).GetComponent<Collider>();
    static Collider ToolNow(string name) => GameObject.Find(name + "(Clone)").GetComponent<Collider>();

    [Fact]
    public void Ear_each_ailment_is_cleared_by_its_own_tool_group_by_group_then_the_camera_flies_back()
    {
        New_EarMgr mgr = Ear(out GameObject mainCamera);
        Assert.False(mainCamera.activeSelf);
        Host.Run(1.6f); // the camera flies in, the cutter slides in
        Transform cam = mgr.transform.GetChild(0);
        Assert.Equal(39.2f, cam.GetComponent<Camera>().fieldOfView, 2);
        Image fill = GameObject.Find("EarUI(Clone)").transform.GetChild(0).GetChild(0).GetComponent<Image>();

        Collider cutter = ToolNow("Ear_Cut");
        float x = cutter.transform.position.x;
        Drag(new Vector3(500, 500, 0), new Vector3(-200, 0, 0), 4);
        Assert.True(cutter.transform.position.x > x); // the tool follows the finger
        Host.Trigger("Enter", cutter, Part("dirt")); // the wrong tool: nothing
        Assert.False(Part("dirt").GetComponent<New_Ear_Dirty>().IsDone);
        Host.Trigger("Enter", cutter, Part("hair1"));
        Assert.Equal(0.5f, fill.fillAmount);
        Host.Trigger("Enter", cutter, Part("hair2"));
        Host.Run(1.1f);
        Assert.True(cutter == null);

        Collider cleanerTool = ToolNow("Ear_Cleaner");
        Collider dirt = Part("dirt");
        Host.Trigger("Enter", cleanerTool, dirt);
        Assert.Equal(1f, fill.fillAmount);
        Assert.Equal(cleanerTool.transform.Find("tip/cup/slot"), dirt.transform.parent); // scooped into the cup
        Host.Run(1.1f);
        Assert.Equal(0f, fill.fillAmount); // the next group's bar starts empty

        Collider laser = ToolNow("Ear_Laser");
        Transform lump = Part("lump").transform;
        Host.Trigger("Enter", laser, lump.GetComponent<Collider>());
        for (int i = 0; i < 90 && lump.localScale.x > 0; i++)
        {
            Host.Trigger("Stay", laser, lump.GetComponent<Collider>());
            Host.Step();
        }
        Assert.Equal(Vector3.zero, lump.localScale);
        Assert.Equal(10, PlaysLeft);
        Host.Run(1.6f);
        Assert.Equal(9, PlaysLeft);
        Host.Run(0.5f);
        Assert.True(mainCamera.activeSelf);
        Assert.Equal(60f, cam.GetComponent<Camera>().fieldOfView, 2);
        Host.Run(2f);
        Assert.Equal(9, PlaysLeft);
        Assert.Empty(Host.Errors);
    }
}

/// <summary>What the level's mini-game tests (TreatmentTests, MiniGameTests) share: the upsell bar
/// that a finished mini-game opens, and a field read or set by reflection (MainManager stays asleep,
/// so its singletons and counters are set as its ShowBody would).</summary>
static class MiniGameLevel
{
    public const string NewSell = @"
Canvas/NewSell/bg/target/tool: Image
Canvas/NewSell/point: Image
Canvas/NewSell/fillBg/addition: Text
Canvas/NewSell/fillBg/fill: Image
Canvas/NewSell/fillBg/fail
Canvas/NewSell/sellBtn: Image, Button
Canvas/NewSell/sellBtn/count: Text
Canvas/NewSell/failPop/bg/circle: Image
Canvas/NewSell/danmu/success
Canvas/NewSell/danmu/fail
Canvas/NewSell/danmu/star
Canvas/NewSell/danmu/up
Canvas/NewSell/danmu/down
Canvas/NewSell/successPop
Canvas/NewSell/rotate: Image
Canvas/NewSell/GuideFinger
";

    public static object Field(object o, string name, object value = null)
    {
        Type t = o as Type ?? o.GetType();
        FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
        if (value != null) f.SetValue(o is Type ? null : o, value);
        return f.GetValue(o is Type ? null : o);
    }
}
