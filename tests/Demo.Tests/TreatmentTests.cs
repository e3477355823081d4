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

/// <summary>Mini-games J25-J28: cupping, ear cleaning, acupuncture and scraping, in the example's
/// "RubBack" from the hub's Start, played by the pointer; the tools meet their targets by the
/// physics' trigger messages.</summary>
public class TreatmentTests : EngineTest
{
    /// <summary>Treatments ended so far: each end opens the upsell bar or the bill once.</summary>
    static Image Fill => GameObject.Find("Canvas").transform.Find("Progress/fill").GetComponent<Image>();

    /// <summary>The finger pressed at one point, moved to another in most of the time given and
    /// held there until it is released.</summary>
    static void Slide(Vector3 from, Vector3 to, float seconds = 0.5f) => Player.Move(seconds, t => Vector3.Lerp(from, to, t / (seconds * 0.7f)));

    /// <summary>A tap at the middle of the screen.</summary>
    static void Tap() => Player.Tap(GameObject.Find("Canvas"));

    static void StepUntil(Func<bool> done, float seconds = 5f)
    {
        for (float t = 0; t < seconds && !done(); t += 1f / 30f) Host.Step();
        Assert.True(done());
    }

    // ---- J25 cupping ----

    const string Cupping = "Body/back/Cupping/";

    /// <summary>The back's cupping (its cups) then a pimple treatment; the cups have come in and
    /// the first has come to the target.</summary>
    static CuppingManager StartCupping(int cups, params (string key, object value)[] saves)
    {
        Shift.Start(5, 1, Shift.Row(1, cups, new[] { 1 }, new[] { 5, 2 }), saves);
        Host.Run(1.2f);
        return MainManager.CuppingInstance;
    }

    static List<CuppingController> Cups(CuppingManager mgr) => (List<CuppingController>)Field(mgr, "cuppingControllers");

    /// <summary>The chosen points, the nearest to the cups' target first (a cup dragged straight
    /// to it meets no other on its way).</summary>
    static List<GameObject> Points(CuppingManager mgr) => Enumerable.Range(0, 6).Select(i => Shift.Find(Cupping + "points/point" + i))
        .Where(p => p.activeSelf).OrderBy(p => Vector3.Distance(p.transform.position, mgr.targetPos.position)).ToList();

    /// <summary>Drags the cup onto the point: the finger moves as far on screen as the cup must go
    /// (screen x is world x, screen y world z); the cup's trigger meets the point's.</summary>
    static void DragCupOnto(CuppingController cup, GameObject point)
    {
        Vector3 d = point.transform.position - cup.transform.position;
        float k = 0.001f * 0.35f;
        Vector3 start = new Vector3(300, 300, 0);
        Slide(start, start + new Vector3(d.x / (k * 750f / Screen.width), d.z / (k * 1334f / Screen.height), 0));
    }

    [Fact]
    public void Cupping_cups_dragged_onto_each_acupoint_placed_on_the_pulse_then_lifted_off()
    {
        CuppingManager mgr = StartCupping(3);
        List<GameObject> points = Points(mgr);
        Assert.Equal(3, points.Count);

        for (int i = 0; i < 3; i++)
        {
            CuppingController cup = Cups(mgr)[i];
            Assert.InRange(Vector3.Distance(mgr.targetPos.position, cup.transform.position), 0f, 1e-4f);
            DragCupOnto(cup, points[i]);
            Host.Run(0.5f);
            Assert.InRange(Vector3.Distance(points[i].transform.position, cup.transform.position), 0f, 1e-3f); // snapped onto it
            P3dPaintDecal ring = points[i].transform.Find("PaintRing").GetComponent<P3dPaintDecal>();
            Assert.True(ring.gameObject.activeSelf);
            StepUntil(() => ring.Radius <= 0.02f);
            Tap();
            Assert.False(ring.gameObject.activeSelf);
            Host.Run(2.3f);
            Assert.True(cup.transform.Find("Sphere").gameObject.activeSelf);
            Host.Run(1.2f);
        }
        Assert.Equal(0, mgr.finishCount);
        Host.Run(2.4f);
        Assert.Equal(0, Shift.Ends);
        Host.Run(0.5f);
        Assert.Equal(1, Shift.Ends); // one completion, into the upsell bar
        Assert.True(Shift.Shown("Canvas/NewSell"));
        Host.Run(3f);
        Assert.All(Cups(mgr), c => Assert.False(c.gameObject.activeSelf));
        Assert.True(mgr.animators[0].GetComponentInChildren<P3dGraduallyFade>().enabled);
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Cupping_saved_skin_pulsing_point_a_tap_off_the_pulse_and_the_bulge_rising_into_the_cup()
    {
        CuppingManager mgr = StartCupping(1, ("toolSkinLevel4", 2)); // 拔火罐 is toolQueue[4]: its skin level picks the cup
        Assert.Equal("cup2", mgr.cuppingPrefab.name);
        GameObject point = Assert.Single(Points(mgr));
        P3dPaintSphere glow = point.GetComponent<P3dPaintSphere>();
        float a = glow.Color.a;
        Host.Run(0.4f);
        Assert.NotEqual(a, glow.Color.a); // the chosen point pulses
        Assert.InRange(glow.Color.a, 40f / 255, 100f / 255);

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
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    // ---- J28 scraping ----

    const string Guasha = "Body/back/Guasha/";

    /// <summary>The back's scraping (title 8's first level); the board has come in.</summary>
    static GuashaManager StartGuasha(params (string key, object value)[] saves)
    {
        Shift.Start(8, 1, null, saves);
        Host.Run(1.1f);
        return MainManager.GuashaInstance;
    }

    /// <summary>A stroke of the finger down (or up) the screen by the given pixels, at a steady
    /// 300 pixels a second.</summary>
    static void Stroke(float dy) => Slide(new Vector3(540, 1000), new Vector3(540, 1000 + dy), Math.Abs(dy) / 300);

    /// <summary>What CheckFinish counts: the share the board cleared of both counted layers.</summary>
    static float Scraped(GuashaManager mgr) => (1 - mgr.counter.RatioA) + (1 - mgr.counter2.RatioA);

    [Fact]
    public void Guasha_downward_strokes_fill_the_bar_by_the_painted_share_until_it_finishes()
    {
        GuashaManager mgr = StartGuasha();
        Transform board = Shift.Find(Guasha + "guashaban").transform;
        Assert.True(Fill.transform.parent.gameObject.activeSelf);
        Assert.InRange(Vector3.Distance(Shift.Find(Guasha + "initPos").transform.position, board.position), 0f, 1e-4f);
        Assert.Equal("board1(Clone)", board.Find("toolParent").GetChild(board.Find("toolParent").childCount - 1).name);
        float z = board.position.z, x = board.position.x;

        GameObject dust = GameObject.Find("shiqi(Clone)");
        Assert.True(dust.GetComponent<ParticleSystem>().main.loop);
        Stroke(-200); // over the dust, which stops at the board's first touch
        Assert.False(dust.GetComponent<ParticleSystem>().main.loop);
        Assert.InRange(Fill.fillAmount, 0.2f, 0.95f);
        Assert.Equal(Scraped(mgr) / (1 - 0.966f), Fill.fillAmount, 1); // body 1 is done past 0.034
        Assert.True(board.position.z < z);
        Assert.Equal(x, board.position.x, 4);

        Stroke(-300);
        Assert.False(Fill.transform.parent.gameObject.activeSelf);
        Assert.True(Shift.Find(Guasha + "finishFx").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(0, Shift.Ends);
        Host.Run(2.1f);
        Assert.Equal(1, Shift.Ends);
        Host.Run(2f);
        Assert.Equal(Vector3.zero, board.localScale);
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Guasha_saved_skin_picks_the_board_and_upward_strokes_scrape_nothing()
    {
        GuashaManager mgr = StartGuasha(("toolSkinLevel7", 2)); // 刮痧 is toolQueue[7]
        Transform tools = Shift.Find(Guasha + "guashaban/toolParent").transform;
        Assert.Equal("board2(Clone)", tools.GetChild(tools.childCount - 1).name);

        Stroke(300); // upward: the board only hovers
        Assert.Equal(0f, Fill.fillAmount);
        Assert.Equal(0f, Scraped(mgr));
        Assert.False(Shift.Find(Guasha + "guashaban/Paint1").activeSelf);
        Assert.True(GameObject.Find("shiqi(Clone)").GetComponent<ParticleSystem>().main.loop);
        Host.Run(3f);
        Assert.Equal(0, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    // ---- J27 acupuncture in a level ----

    const string Pins = "Body/back/Pin/";

    /// <summary>The back's acupuncture (title 7's first level); the pins lie ready.</summary>
    static PinManager StartPins(params (string key, object value)[] saves)
    {
        Shift.Start(7, 1, null, saves);
        return MainManager.pinManager;
    }

    /// <summary>Aims the front pin at a spot on the body by a drag (the aim moves a millimetre a
    /// pixel) and lets go.</summary>
    static void Fire(Vector3 at)
    {
        Vector3 d = at - Shift.Find(Pins + "pinPos").transform.GetChild(0).position;
        Vector3 start = new Vector3(300, 300, 0);
        Slide(start, start + new Vector3(d.x / 0.001f, d.z / 0.001f, 0), 0.3f);
    }

    static List<Transform> Stones(PinManager mgr) => (List<Transform>)Field(mgr, "shizhenList");
    static List<int> Lives(PinManager mgr) => (List<int>)Field(mgr, "shizhenLife");

    [Fact]
    public void Pins_fired_at_each_stone_lower_its_life_until_the_bar_is_full()
    {
        PinManager mgr = StartPins();
        Assert.InRange(Stones(mgr).Count, 2, 3);
        Assert.Equal(100, Shift.Find(Pins + "pinPos").transform.childCount);
        int total = Lives(mgr).Sum(), hits = 0;
        while (Lives(mgr).Any(l => l > 0))
        {
            int k = Lives(mgr).FindIndex(l => l > 0), before = Lives(mgr)[k];
            Vector3 stone = Stones(mgr)[k].position;
            Transform pin = Shift.Find(Pins + "pinPos").transform.GetChild(0);
            Fire(stone);
            Host.Run(0.7f);
            Assert.InRange(Vector3.Distance(stone, pin.position), 0f, 0.022f); // the pin fell onto its stone
            Assert.Equal(before - 1, Lives(mgr)[k]);
            hits++;
            if (hits < total) Assert.Equal((float)hits / total, Fill.fillAmount, 3);
        }
        Assert.Equal(total, mgr.animator.triggers.Count(t => t == "tongku"));
        Assert.Equal(0, Shift.Ends);
        Host.Run(1.1f);
        Assert.Equal(1, Shift.Ends);
        Assert.False(Fill.transform.parent.gameObject.activeSelf);
        Assert.True(Shift.Find(Pins + "step1fx").GetComponent<ParticleSystem>().isPlaying);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Pins_saved_skin_misses_on_skin_or_beside_whose_pops_rise_and_go_and_a_last_pin_fired_in_haste_end_once()
    {
        PinManager mgr = StartPins(("toolSkinLevel6", 2)); // 针灸 is toolQueue[6]
        Assert.StartsWith("pin2", Shift.Find(Pins + "pinPos").transform.GetChild(0).name);
        Transform canvas = GameObject.Find("Canvas").transform;
        Vector3 body = Shift.Find(Pins + "body").transform.position;
        int total = Lives(mgr).Sum();

        Fire(body + new Vector3(0, 0, 0.14f)); // on the skin, off every stone
        Host.Run(0.7f);
        Transform fail = canvas.Find("comfort_fail(Clone)");
        Assert.NotNull(fail);
        float y = fail.localPosition.y;
        Host.Run(0.5f);
        Assert.True(fail.localPosition.y > y); // the pop rises
        Fire(body + new Vector3(0.2f, 0, 0)); // beside the body, on the bed
        Host.Run(0.7f);
        Assert.NotNull(canvas.Find("comfort_doubt(Clone)"));
        Assert.True(fail == null); // and is gone
        Assert.Equal(total, Lives(mgr).Sum());
        Assert.Equal(0f, Fill.fillAmount);

        while (Lives(mgr).Sum() > 1)
        {
            Fire(Stones(mgr)[Lives(mgr).FindIndex(l => l > 0)].position);
            Host.Run(0.7f);
        }
        Vector3 last = Stones(mgr)[Lives(mgr).FindIndex(l => l > 0)].position;
        Fire(last);
        Host.Run(0.2f);
        Fire(last); // a second pin already on its way when the last stone goes
        Host.Run(3f);
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    // ---- J26 ear cleaning ----

    static Collider Part(string name) => GameObject.Find("ear3(Clone)").transform.Find(name).GetComponent<Collider>();
    static Collider ToolNow(string name) => GameObject.Find(name + "(Clone)").GetComponent<Collider>();

    [Fact]
    public void Ear_each_ailment_is_cleared_by_its_own_tool_group_by_group_then_the_camera_flies_back()
    {
        Shift.Start(6, 3); // the ear, its third look: two hairs, dirt, a growth
        New_EarMgr mgr = MainManager.Instance.earMgr;
        GameObject mainCamera = (GameObject)Field(mgr, "lastCamera");
        Assert.Equal("Main Camera", mainCamera.name);
        Assert.False(mainCamera.activeSelf);
        Host.Run(0.5f);
        Tap(); // a tap while the camera flies in, before the ear's UI
        Host.Run(1.1f); // the camera flies in, the cutter slides in
        Transform cam = mgr.transform.GetChild(0);
        Assert.Equal(39.2f, cam.GetComponent<Camera>().fieldOfView, 2);
        Image fill = GameObject.Find("EarUI(Clone)").transform.GetChild(0).GetChild(0).GetComponent<Image>();

        Collider cutter = ToolNow("Ear_Cut");
        float x = cutter.transform.position.x;
        Slide(new Vector3(500, 500), new Vector3(700, 500), 0.3f); // the finger right: the cutter to the first hair
        Assert.True(cutter.transform.position.x < x); // the tool follows the finger
        Assert.Equal(0.5f, fill.fillAmount);
        Slide(new Vector3(700, 500), new Vector3(300, 500), 0.5f); // over the dirt (the wrong tool: nothing) to the other hair
        Assert.False(Part("dirt1").GetComponent<New_Ear_Dirty>().IsDone);
        Host.Run(1.1f);
        Assert.True(cutter == null);

        Collider cleanerTool = ToolNow("Ear_Cleaner");
        Collider dirt = Part("dirt1");
        Slide(new Vector3(540, 500), new Vector3(440, 560), 0.5f); // the scoop into the ear and across
        Assert.Equal(1f, fill.fillAmount);
        Assert.Equal(cleanerTool.transform.Find("tip/cup/slot0"), dirt.transform.parent); // scooped into the cup
        Host.Run(1.1f);
        Assert.Equal(0f, fill.fillAmount); // the next group's bar starts empty

        Transform lump = Part("lump").transform;
        Slide(new Vector3(540, 500), new Vector3(540, 610), 0.3f); // the laser down onto the growth
        StepUntil(() => lump.localScale == Vector3.zero, 4f);
        Assert.Equal(0, Shift.Ends);
        Host.Run(1.6f);
        Assert.Equal(1, Shift.Ends);
        Host.Run(0.5f);
        Assert.True(mainCamera.activeSelf);
        Assert.Equal(60f, cam.GetComponent<Camera>().fieldOfView, 2);
        Host.Run(2f);
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }
}

/// <summary>A mini-game's own state read by reflection, to assert on.</summary>
static class MiniGameLevel
{
    public static object Field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
}
