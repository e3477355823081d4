using System.Linq;
using PaintIn3D;
using PaintIn3D.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The level's mini-games J21-J24 in the example's "RubBack": a shift started from the hub, the
/// level's table row picking the treatment, MainManager starting it, the finger playing it.
/// </summary>
public class MiniGameTests : EngineTest
{
    /// <summary>Treatments ended so far: each end opens the upsell bar or the bill once.</summary>
    static float Fill => Shift.Find("Canvas/Progress/fill").GetComponent<Image>().fillAmount;
    static float Top(string path) => Shift.Find(path).GetComponent<Collider>().bounds.center.y + Shift.Find(path).GetComponent<Collider>().bounds.size.y / 2;
    static float Ratio(string path) => Shift.Find(path).GetComponent<P3dChannelCounter>().RatioA;

    // ---- J21 back scrub and mud ball ----

    const string Back = "Body/back/Brush/";
    static Transform Mud => Shift.Find(Back + "MudGenerate/mud").transform;

    [Fact]
    public void J21_scrub_drops_mud_along_the_stroke_then_the_ball_rolls_it_up_and_the_job_ends_once()
    {
        Shift.Start(1, 2); // the back, mud, the second look
        Host.Run(1f); // the brush has slid in
        BrushManager brush = MainManager.BrushInstance;
        Assert.Same(brush.zangMat[1], brush.mesh.material);
        Assert.Equal("brush1(Clone)", Shift.Find(Back + "FadePaint/toolParent").transform.GetChild(0).name);
        Assert.True(Shift.Shown("Canvas/Guide/BrushGuide/step1Text"));
        float dirty = Ratio(Back + "Paint");

        Shift.Rows(3, 2f); // three strokes: the brush clears a band along each and drops mud on it
        float ratio = Ratio(Back + "Paint");
        Assert.InRange(ratio, 0.1f, 0.7f);
        Assert.InRange(Mud.childCount, 20, 200);
        float top = Top(Back + "Rub");
        foreach (Transform m in Mud)
        {
            Assert.Equal(top, m.position.y, 3); // on the back's surface
            Assert.InRange(m.position.z, -0.14f, 0.12f); // inside the bounds, off the neck
        }
        Assert.Equal(1 - (ratio - 0.0001f) / (dirty - 0.0001f), Fill, 2);
        Assert.False(Shift.Shown("Canvas/Guide/BrushGuide"));

        Shift.Rows(9, 5f); // all of it: the back is counted clean, the ball comes out
        Host.Step();
        Assert.True(Shift.Shown(Back + "Ball/Sphere"));
        Assert.False(Shift.Find(Back + "Paint").GetComponent<MeshRenderer>().enabled);
        Assert.False(Shift.Find(Back + "Rub").GetComponent<UpdateMeshCollider>().enabled);
        Assert.True(Shift.Shown("Canvas/Guide/BrushGuide/step2Text"));
        Host.Run(1.2f);
        int total = Mud.childCount;

        Shift.Rows(3, 2f); // the ball rolls over part of the mud, which sticks to it
        int rolled = total - Mud.childCount;
        Assert.InRange(rolled, 1, total - 5);
        Assert.Equal((float)rolled / total, Fill, 2);
        Assert.Equal(0, Shift.Ends);
        Shift.Rows(9, 5f);
        Host.Run(1.2f);
        Assert.False(Mud.gameObject.activeSelf);
        Assert.Equal(1, Shift.Ends);
        Assert.True(Shift.Shown("Canvas/Settle")); // the level's one treatment: the bill
        Host.Run(20f);
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J21_past_90_percent_the_timer_ends_the_scrub_once_on_oily_skin()
    {
        Shift.Start(4, 6); // the back oily (its third look) and bathed in milk, then the arm's hair
        Host.Run(1f);
        BrushManager brush = MainManager.BrushInstance;
        // Oily skin: the one oily material (the look clamped) and the oily cleaner.
        Assert.Same(brush.youqiMat[0], brush.mesh.material);
        Assert.True(brush.clearYouqi.activeSelf);
        Assert.False(brush.clearNormal.activeSelf);

        Shift.Rows(9, 5f, 0.68f); // all but the last column
        Assert.InRange(Ratio(Back + "Paint"), 0.01f, 0.1f);
        Assert.False(Shift.Shown(Back + "Ball/Sphere"));
        float t = 0;
        for (; t < 6 && !Shift.Shown(Back + "Ball/Sphere"); t += 0.1f) Host.Step(0.1f);
        Assert.InRange(t, 0.1f, 5.1f); // within five seconds of passing 90 %
        Host.Run(1.2f);
        Shift.Rows(9, 5f);
        Host.Run(20f);
        Assert.Equal(1, Shift.Ends);
        Assert.True(Shift.Shown("Canvas/NewSell"));
        Assert.Empty(Host.Errors);
    }

    // ---- J22 pimples ----

    const string Pox = "Body/back/Pox/";

    static int Burst() => Shift.Find(Pox + "pits").transform.Cast<Transform>()
        .SelectMany(slot => slot.Cast<Transform>()).Count(v => v.gameObject.activeInHierarchy && !v.Find("pox").gameObject.activeSelf);

    /// <summary>A short press low on the screen: the hand comes to the pit but hardly pushes.</summary>
    static void Touch() => Player.Stroke(new Vector3(540, 200), new Vector3(540, 300), 0.1f);

    [Fact]
    public void J22_each_pit_is_squeezed_until_it_bursts_then_the_hand_moves_on_and_the_job_ends_once()
    {
        Shift.Start(2, 1, null, ("toolSkinLevel1", 2)); // the back, three pits
        Host.Run(0.5f);
        Assert.Equal(3, Shift.Find(Pox + "pits").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        Assert.Equal("poxLeft2(Clone)", Shift.Find(Pox + "hand/left/toolParent2").transform.GetChild(0).name);
        Assert.Equal("poxRight2(Clone)", Shift.Find(Pox + "hand/right/toolParent1").transform.GetChild(0).name);

        Touch();
        Assert.True(Shift.Shown("Canvas/Guide/poxGuideText"));
        Assert.True(Shift.Shown("Canvas/PoxGuide"));
        Assert.Equal(0, Burst());
        Shift.Squeeze();
        Assert.Equal(1, Burst());
        Assert.Equal(1f / 3, Fill, 3);
        Assert.Contains("tongku", MainManager.PoxInstance.animator.triggers);
        for (int i = 2; i <= 3; i++)
        {
            Host.Run(1.8f); // the hand moves on to the next pit
            Shift.Squeeze();
            Assert.Equal(i, Burst());
        }
        Assert.Equal(1f, Fill, 3);
        Assert.Equal(0, Shift.Ends);
        Host.Run(2.5f);
        Assert.Equal(1, Shift.Ends);
        Assert.False(Shift.Shown("Canvas/Progress"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J22_more_pits_asked_than_the_body_has_are_clamped_and_a_light_press_bursts_nothing()
    {
        Shift.Start(2, 1, Shift.Row(1, 9, new[] { 1 }, new[] { 2 }));
        Host.Run(0.5f);
        int slots = Shift.Find(Pox + "pits").transform.childCount;
        Assert.Equal(slots, Shift.Find(Pox + "pits").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        for (int i = 1; i <= slots; i++)
        {
            Touch();
            Assert.Equal(i - 1, Burst());
            Shift.Squeeze();
            Assert.Equal(i, Burst());
            Host.Run(1.8f);
        }
        Host.Run(1f);
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    // ---- J23 milk or wine bath ----

    const string Bath = "Body/back/MilkBath/";

    [Fact]
    public void J23_wine_is_poured_until_the_body_is_covered_then_the_hands_slap_it_off_and_the_job_ends_once()
    {
        // The back's wine bath (a title 3 row; title 9's own rows throw at the level's start, in
        // SellManager.GetSellType's draw from an empty pool); 红酒浴 is toolQueue[8].
        Shift.Start(3, 1, Shift.Row(1, -1, new[] { 1 }, new[] { 9 }), ("toolSkinLevel8", 2));
        Host.Run(1.2f); // the bottle has come in
        MilkBathManager bath = MainManager.MilkInstance;
        Assert.Equal("wineBottle2(Clone)", Shift.Find(Bath + "Step1/wine/toolParent").transform.GetChild(0).name);
        Assert.False(Shift.Find(Bath + "Step1/milk").activeSelf);
        Assert.Same(bath.wineSkinMat, bath.skinRenderer.material);
        Assert.False(Shift.Find("Body/back/cucao").activeSelf); // taken out of the bath and hidden
        Assert.InRange(Vector3.Distance(Shift.Find(Bath + "Step1/initPos").transform.position, Shift.Find(Bath + "Step1/wine").transform.position), 0f, 1e-4f);

        Player.Stroke(new Vector3(0, 1920), new Vector3(540, 1920), 0.5f); // a first pour: the bar counts the share toward a quarter of the body
        float poured = Ratio(Bath + "person");
        Assert.InRange(poured, 0.05f, 0.25f);
        Assert.Equal(poured / 0.255f, Fill, 1); // as counted while the finger moved
        Shift.Rows(5, 2f);
        Assert.False(Shift.Find(Bath + "Step1").activeSelf);
        Assert.True(Shift.Shown("Canvas/Guide/MilkBathGuide/step2_wine"));

        Host.Run(1.1f); // the hands come in
        float wet = Ratio(Bath + "person");
        bool leftRing = false, rightRing = false;
        Player.Move(1.5f, t =>
        {
            leftRing |= GameObject.Find("lianyiLeft(Clone)") != null;
            rightRing |= GameObject.Find("lianyiRight(Clone)") != null;
            return new Vector3(t < 0.75f ? 720 * t : 720 * (1.5f - t), 1920, 0); // along the top and back
        });
        Assert.True(leftRing && rightRing);
        Assert.InRange(Shift.Find(Bath + "Step2/Paint").GetComponent<P3dPaintDecal>().Radius, 0.025f, 0.027f);
        float left = Ratio(Bath + "person");
        Assert.True(left < wet);
        Assert.Equal(1 - (left - 0.005f) / (wet - 0.005f), Fill, 2);
        float clean = -1, ended = -1;
        Shift.Rows(9, 5f, 1, t =>
        {
            if (clean < 0 && Ratio(Bath + "person") <= 0.005f) clean = t;
            if (ended < 0 && Shift.Ends == 1) ended = t;
        });
        Assert.InRange(ended - clean, 0.9f, 1.2f); // the body counted clean, the job ends a second later
        Host.Run(12f);
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J23_milk_bottle_dragged_past_the_tub_stays_inside_and_the_milk_slapped_off_ends_the_job_once()
    {
        Shift.Start(3, 1, null, ("toolSkinLevel2", 3)); // the back's milk bath
        Host.Run(1.2f);
        MilkBathManager bath = MainManager.MilkInstance;
        Assert.Equal("milkBottle3(Clone)", Shift.Find(Bath + "Step1/milk/toolParent").transform.GetChild(0).name);
        Assert.Same(bath.milkSkinMat, bath.skinRenderer.material);
        Player.Stroke(new Vector3(0, 0), new Vector3(1080, 1920), 0.5f);
        Vector3 corner = new Vector3(Shift.Find(Bath + "bound/right").transform.position.x, 0, Shift.Find(Bath + "bound/up").transform.position.z);
        Vector3 bottle = Shift.Find(Bath + "Step1/milk").transform.position;
        Assert.Equal(corner, new Vector3(bottle.x, 0, bottle.z));

        Shift.Rows(9, 5f);
        Host.Run(1.1f);
        Shift.Rows(9, 5f);
        Host.Run(10f);
        Assert.Equal(1, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J23_a_press_as_the_hands_land_counts_from_the_poured_body_and_arms_no_timed_finish()
    {
        Shift.Start(3, 1); // the back's milk bath
        Host.Run(1.2f);
        Host.Mouse(0, true); // poured row after row until the body is covered, then released
        for (float t = 0; t < 30 && Shift.Find(Bath + "Step1").activeSelf; t += 0.05f)
        {
            Host.Pointer(new Vector3(1080 * Mathf.Repeat(t, 0.5f) * 2, 1920 - 200 * t, 0));
            Host.Step(0.05f);
        }
        Host.Mouse(0, false);
        Host.Run(0.9f);
        Assert.False(Shift.Shown("Canvas/Progress"));
        Host.Mouse(0, true); // pressed on the frame the hands land
        Host.Step(0.2f);
        Host.Mouse(0, false);
        Assert.True(Shift.Shown("Canvas/Progress"));
        Host.Run(6f);
        Assert.Equal(0, Shift.Ends);
        Assert.Empty(Host.Errors);
    }

    // ---- J24 hair removal ----

    const string Pluck = "Body/arm/Pluck/";

    [Fact]
    public void J24_hairs_are_pulled_by_the_sweeping_tool_then_the_back_turns_and_is_pulled_out_and_the_job_ends_once()
    {
        Shift.Start(4, 1, null, ("toolSkinLevel3", 2)); // the arm, the first hair look; 脱毛 is toolQueue[3]
        Host.Run(1.1f); // the tool has come in
        PluckManager pluck = MainManager.PluckInstance;
        Transform hairs = Shift.Find(Pluck + "hairParent").transform;
        Assert.Equal("pluckTool2(Clone)", Shift.Find(Pluck + "Step1/pluck/toolParent").transform.GetChild(0).name);
        Assert.True(Shift.Find(Pluck + "model1").activeSelf);
        Assert.False(Shift.Find(Pluck + "model2").activeSelf);
        Assert.Equal(2000, hairs.childCount);
        Bounds patch = Shift.Find(Pluck + "area").GetComponent<Collider>().bounds;
        float top = Top(Pluck + "back");
        foreach (Transform h in hairs)
        {
            Assert.InRange(h.position.x, patch.center.x - patch.size.x / 2, patch.center.x + patch.size.x / 2);
            Assert.Equal(top, h.position.y, 3);
        }
        Assert.True(Shift.Shown("Canvas/Guide/PluckGuide/0"));

        Shift.Rows(4, 2f);
        Assert.InRange(pluck.hairFinishCount, 100, 1800);
        Assert.Equal(pluck.hairFinishCount / 2000f, Fill, 3);
        Assert.False(Shift.Shown("Canvas/Guide/PluckGuide/0"));
        for (int i = 0; i < 4 && pluck.hairFinishCount < 1900; i++) Shift.Rows(12, 4f);
        Assert.InRange(pluck.hairFinishCount, 1900, 2000);
        Assert.False(Shift.Shown("Canvas/Progress"));
        Assert.True(Shift.Shown("Canvas/Guide/PluckGuide/1"));

        Player.Stroke(new Vector3(540, 200), new Vector3(540, 1700), 1f); // pulled out upward, twice
        Assert.InRange(Shift.Find(Pluck + "back").GetComponent<Animator>().normalizedTime, 0.4f, 0.6f);
        Player.Stroke(new Vector3(540, 200), new Vector3(540, 1700), 1f);
        Animator back = Shift.Find(Pluck + "back").GetComponent<Animator>();
        Assert.InRange(back.normalizedTime, 0.7f, 0.75f);
        Assert.Equal("jiaoshui", back.state);
        Assert.Contains("tongku", pluck.animator.triggers);
        Host.Run(1.2f);
        Assert.Equal(1, Shift.Ends);
        Assert.Same(back.transform, hairs.parent);
        Assert.Empty(Host.Errors);
    }
}
