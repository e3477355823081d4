using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A shift as the player starts it: saves past the opening story, the hub ("Develop"), the work
/// page's Start, and the level ("RubBack") that MainManager builds from its table row, all from
/// the example's scenes; then the player's finger and the buttons.
/// </summary>
public static class Shift
{
    /// <summary>Picks the title's level by the saves the hub reads (and the test's other saves),
    /// lets the test change that level's table row (LevelData holds the tables), then the hub and
    /// its Start lead into the level, whose first treatment has begun.</summary>
    public static void Start(int title, int level, System.Action<LevelData> row = null, params (string key, object value)[] saves) => Start(0, title, level, row, saves);

    /// <summary>The same, the level's random draws (pits, offers, tips) starting from the seed.</summary>
    public static void Start(int seed, int title, int level, System.Action<LevelData> row, params (string key, object value)[] saves)
    {
        ES3.Save("guideStep", 5);
        ES3.Save("buildPurchaseGuide", true);
        ES3.Save("titleLevel", title);
        ES3.Save("titleLevelIndex" + title, level);
        ES3.Save("ShowExpPop" + title, true);
        foreach (string guide in new[] { "titleGuide", "OnlineGuide", "SkillGuide", "peixunGuide" }) ES3.Save(guide, true);
        foreach (var (key, value) in saves) ES3.Save(key, value);
        Hub();
        if (row != null)
        {
            LevelData.Instance.SetUsedLevelData();
            row(LevelData.Instance);
        }
        Host.LoadScene("Develop");
        Host.Run(1f);
        if (!Shown("Canvas/StartGame"))
        {
            Assert.True(Host.Click("Canvas/Main/Start"));
            Host.Run(1f);
        }
        Assert.True(Host.Click("Canvas/StartGame/Start"));
        for (int i = 0; i < 20 && Host.ActiveScene != "RubBack"; i++) Host.Step(0.1f);
        Assert.Equal("RubBack", Host.ActiveScene);
        Random.InitState(seed);
        Host.Run(0.5f);
    }

    /// <summary>A VIP guest (a man from total level 13, a woman from 16) pops up as the hub opens
    /// on its main view after a level; his ad watched, the guided level ("GuideScene") starts.</summary>
    public static void Vip(bool man)
    {
        ES3.Save("guideStep", 5);
        ES3.Save("buildPurchaseGuide", true);
        ES3.Save("titleLevel", 2);
        ES3.Save("totalLevel", man ? 13 : 16);
        Hub();
        LevelData.Instance.returnMain = true;
        Host.LoadScene("Develop");
        Host.Run(1f);
        Together.TGSDK.SetAdReady(true);
        Assert.True(Host.Click($"Canvas/VipPop/content{(man ? "Man" : "Woman")}/Claim"));
        for (int i = 0; i < 20 && Host.ActiveScene != "GuideScene"; i++) Host.Step(0.1f);
        Assert.Equal("GuideScene", Host.ActiveScene);
        Host.Step(0.1f);
    }

    /// <summary>The program's start: the example's scenes and its persistent objects.</summary>
    public static void Hub()
    {
        Scenes.Register();
        Scenes.LoadPersistent();
    }

    /// <summary>A level's row: its body types and, per body, its treatments, each with the first
    /// parameter given (pits, cups, ...).</summary>
    public static System.Action<LevelData> Row(int level, int parameter1, int[] bodies, params int[][] plays) => data =>
    {
        data.bodyTypeArray[level - 1] = bodies;
        data.bodyPlayArray[level - 1] = plays;
        data.parameter1Array[level - 1] = plays.Select(p => p.Select(_ => parameter1).ToArray()).ToArray();
        data.parameter2Array[level - 1] = plays.Select(p => p.Select(_ => -1).ToArray()).ToArray();
    };

    /// <summary>How many treatments have ended: each end starts a round of the upsell bar, counted in sellCount.</summary>
    public static int Ends => NewCellManager.Instance.sellCount;

    /// <summary>An object of the scene by its path, shown or hidden.</summary>
    public static GameObject Find(string path)
    {
        int cut = path.IndexOf('/');
        GameObject root = GameObject.Find(cut < 0 ? path : path.Substring(0, cut));
        return cut < 0 ? root : root?.transform.Find(path.Substring(cut + 1))?.gameObject;
    }

    public static bool Shown(string path) => Find(path)?.activeInHierarchy == true;
    public static string Text(string path) => Find(path).GetComponent<Text>().text;
    public static string Bill(string path) => Text("Canvas/Settle/bg/Mask/CheckList/" + path);

    /// <summary>Presses low on the screen and pushes the finger up for a second: the pimple hand
    /// squeezes its pit (the first press after the hand comes in takes it to the pit).</summary>
    public static void Squeeze() => Player.Stroke(new Vector3(540, 200), new Vector3(540, 1700), 1f);

    /// <summary>The finger pressed at the top left of the screen, then across it row after row
    /// (over the given share of its width) down to the bottom, back to where it was pressed (so
    /// what it moved is back where it started), and released.</summary>
    public static void Rows(int rows, float seconds, float width = 1, System.Action<float> each = null)
    {
        float w = Screen.width * width, h = Screen.height, across = seconds * 0.8f;
        Vector3 At(float t)
        {
            float x = t / across * rows, f = x - Mathf.Min((int)x, rows - 1);
            int r = Mathf.Min((int)x, rows - 1);
            return new Vector3(r % 2 == 0 ? f * w : (1 - f) * w, h - h * r / (rows - 1), 0);
        }
        Player.Move(seconds, t =>
        {
            each?.Invoke(t);
            return t <= across ? At(t) : Vector3.Lerp(At(across), new Vector3(0, h, 0), (t - across) / (seconds * 0.1f));
        });
    }

    /// <summary>Plays one round of the upsell bar to its success: taps while the pointer is on
    /// the target (in the tutorial the bar waits there), then claims.</summary>
    public static void WinRound()
    {
        for (int i = 0; i < 3000 && !Shown("Canvas/NewSell/successPop"); i++)
        {
            Host.Step(0.01f);
            if (OnTarget(true)) Host.Click("Canvas/NewSell/sellBtn");
        }
        Assert.True(Host.Click("Canvas/NewSell/successPop/bg/claim"));
        Host.Run(0.6f);
    }

    /// <summary>Whether the bar's pointer is (well) on or (well) off the target.</summary>
    public static bool OnTarget(bool on)
    {
        float x = Find("Canvas/NewSell/point").transform.localPosition.x;
        Transform target = Find("Canvas/NewSell/bg/target").transform;
        float half = ((RectTransform)target).sizeDelta.x / 2, d = Mathf.Abs(x - target.localPosition.x);
        return on ? d < half - 5 : d > half + 5;
    }
}

/// <summary>A level from its play list to the bill (J20), the upsell bar (J29), the extra
/// offer (J30), the bill (J31) and the feedback pop-ups (J32).</summary>
public class LevelTests : EngineTest
{
    static MainManager Main => MainManager.Instance;

    /// <summary>Squeezes until the pimple treatment playing ends (its hand bursts each pit).</summary>
    static void PlayPox()
    {
        int ends = NewCellManager.Instance.sellCount;
        for (int i = 0; i < 8 && NewCellManager.Instance.sellCount == ends && !Shift.Shown("Canvas/Settle"); i++)
        {
            Shift.Squeeze();
            Host.Run(2f);
        }
    }

    [Fact]
    public void Level_plays_each_treatment_moves_on_to_the_next_body_and_ends_at_the_bill()
    {
        // Two pimple treatments (one pit each) on the back, one on the arm.
        Shift.Start(2, 1, Shift.Row(1, 1, new[] { 1, 2 }, new[] { 2, 2 }, new[] { 2 }), ("NewSellGuide", true));
        Assert.True(Shift.Shown("Body/back") && !Shift.Shown("Body/arm"));
        Assert.True(Shift.Shown("Body/back/Pox") && !Shift.Shown("Body/back/Brush"));
        Assert.True(Shift.Find("Body/arm/Pox").activeSelf);
        Assert.True(Shift.Shown("Body/back/Pox/hand/left")); // SmallPoxManager.Play began

        PlayPox();
        Assert.True(Shift.Shown("Canvas/NewSell"));
        Assert.Equal("x1", Shift.Text("Canvas/NewSell/fillBg/addition"));
        Shift.WinRound();
        PlayPox();
        Assert.Equal("x3", Shift.Text("Canvas/NewSell/fillBg/addition"));
        Shift.WinRound();
        Host.Run(1f);
        Assert.True(Shift.Shown("Body/arm") && !Shift.Shown("Body/back"));
        Assert.True(Shift.Shown("Body/arm/Pox/hand/left"));
        Assert.False(Shift.Shown("Canvas/Settle"));

        PlayPox();
        Assert.True(Shift.Shown("Canvas/Settle"));
        // 100 a pimple treatment, the later two raised x3 and x5 by the bar; no build buff.
        Assert.Equal("挤痘", Shift.Bill("grid/normal/r0/name"));
        Assert.Equal("500", Shift.Bill("grid/vip/normal/v1/price"));
        Assert.Equal("900", Shift.Bill("down/Normal/Reward"));
        Assert.Equal(900 + 150, ES3.Load("money", 0)); // with the first bill's gift
        Assert.Equal(3, ES3.Load("star", 0));
        Assert.Equal(3, ES3.Load("toolExp1", 0));
        Assert.False(Shift.Shown("Canvas/Settle/bg/Mask/CheckList/grid/vip/normal/v2"));
        Assert.Equal(841 - 2 * 42.5f, ((RectTransform)Shift.Find("Canvas/Settle/bg/Mask/CheckList").transform).sizeDelta.y);

        Assert.True(Host.Click("Canvas/Settle/bg/Mask/CheckList/down/Claim"));
        Host.Run(0.6f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Equal(2, ES3.Load("totalLevel", 1));
        Assert.Equal(2, ES3.Load("titleLevelIndex2", 1));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Each_body_plays_a_treatment_both_have_with_its_own_parameter()
    {
        // The back's pimples with one pit, the arm's with three.
        Shift.Start(2, 1, d => { Shift.Row(1, 1, new[] { 1, 2 }, new[] { 2 }, new[] { 2 })(d); d.parameter1Array[0][1][0] = 3; }, ("NewSellGuide", true));
        int Pits(string body) => Shift.Find($"Body/{body}/Pox/pits").transform.Cast<Transform>().Count(p => p.gameObject.activeSelf);
        Assert.Equal(1, Pits("back"));
        PlayPox();
        Shift.WinRound();
        Host.Run(1f);
        Assert.Equal(3, Pits("arm"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Upsell_bar_tutorial_waits_on_the_target_and_is_kept_done()
    {
        Shift.Start(2, 1, Shift.Row(1, 1, new[] { 1 }, new[] { 2, 2 }));
        PlayPox();
        Host.Run(3f);
        Assert.True(Shift.Shown("Canvas/NewSell/GuideFinger"));
        Assert.True(Shift.OnTarget(true)); // the pointer waits on the target
        Shift.WinRound();
        Assert.True(ES3.Load("NewSellGuide", false));
        Host.Run(0.5f);
        PlayPox();
        Assert.Equal("800", Shift.Bill("down/DoubleClaim/Reward")); // (100 + 300) x 2
        Assert.Empty(Host.Errors);
    }

    /// <summary>A level of three pimple treatments, the first played, then a tap on the bar
    /// while its pointer is off the target.</summary>
    static void MissTheBar()
    {
        Shift.Start(2, 1, Shift.Row(1, 1, new[] { 1 }, new[] { 2, 2, 2 }), ("NewSellGuide", true), ("sellFailGuide", true));
        PlayPox();
        Host.Run(0.6f);
        while (!Shift.OnTarget(false)) Host.Step(0.01f);
        Assert.True(Host.Click("Canvas/NewSell/sellBtn"));
        Assert.False(Host.Click("Canvas/NewSell/sellBtn")); // no second tap
        Host.Run(2f);
    }

    [Fact]
    public void Upsell_miss_runs_the_countdown_to_the_bill_of_what_was_done()
    {
        MissTheBar();
        Assert.True(Shift.Shown("Canvas/NewSell/failPop"));
        Assert.False(Shift.Shown("Canvas/NewSell/failPop/bg/guideClaim"));
        Assert.Equal("强买强卖,收入x3", Shift.Text("Canvas/NewSell/failPop/bg/claim/rate"));
        Host.Run(5.5f);
        Assert.False(Shift.Shown("Canvas/NewSell"));
        Assert.True(Shift.Shown("Canvas/Settle"));
        Assert.Equal("100", Shift.Bill("down/Normal/Reward")); // only the first treatment
        Assert.False(Shift.Shown("Canvas/Settle/bg/Mask/CheckList/grid/vip"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Upsell_miss_from_the_story_map_sold_free_by_the_guide_button_plays_one_more()
    {
        // The story map's start: no hub has run, so there is no DevelopManager.
        typeof(DevelopManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ES3.Save("NewSellGuide", true);
        Utils.InitForm();
        var save = new GameData(Utils.devForm) { firstIn = 1 };
        save.AddLevel();
        save.AddLevel(); // level 3: the play button leads straight into the level
        save.Save();
        Shift.Hub();
        Host.LoadScene("MainScene");
        Host.Run(1.5f);
        Assert.True(Host.Click("MainUI(Clone)/play"));
        LevelData.Instance.SetUsedLevelData();
        Shift.Row(LevelData.Instance.playLevel, 1, new[] { 1 }, new[] { 2, 2 })(LevelData.Instance);
        Host.Run(0.5f);
        Assert.Equal("RubBack", Host.ActiveScene);
        PlayPox();
        Host.Run(0.6f);
        while (!Shift.OnTarget(false)) Host.Step(0.01f);
        Assert.True(Host.Click("Canvas/NewSell/sellBtn"));
        Host.Run(2f);
        Assert.True(Host.Click("Canvas/NewSell/failPop/bg/guideClaim"));
        Host.Run(1f);
        Assert.True(ES3.Load("sellFailGuide", false));
        Assert.False(Shift.Shown("Canvas/NewSell"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Upsell_miss_sold_by_ad_plays_one_more_then_the_bill()
    {
        MissTheBar();
        Host.Click("Canvas/NewSell/failPop/bg/claim"); // no ad ready: a tip, the countdown runs on
        Assert.Equal("广告未准备好", GameObject.Find("Canvas").GetComponentsInChildren<Text>().Last().text);
        Together.TGSDK.SetAdReady(true);
        Host.Click("Canvas/NewSell/failPop/bg/claim");
        Host.Run(7f); // past the countdown: the ad stopped it
        Assert.False(Shift.Shown("Canvas/Settle"));
        Assert.False(Shift.Shown("Canvas/NewSell"));

        PlayPox(); // the sold treatment ends: straight to the bill
        Assert.True(Shift.Shown("Canvas/Settle"));
        Assert.Equal("400", Shift.Bill("down/Normal/Reward")); // 100 + 300
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Extra_offer_after_the_last_body_plays_the_chosen_service_and_bills_it()
    {
        // Title 7 offers scraping or wine; four treatments always roll an offer.
        Shift.Start(OfferSeed, 7, 1, Shift.Row(1, 1, new[] { 1 }, new[] { 2, 2, 2, 2 }), ("NewSellGuide", true), ("totalLevel", 10), ("toolUnlock7", true));
        for (int i = 0; i < 3; i++)
        {
            PlayPox();
            Shift.WinRound();
        }
        PlayPox();
        Assert.True(Main.hasVip);
        Assert.Equal(8, Main.vipIndex); // 刮痧
        Assert.Equal("刮痧", Shift.Text("Canvas/Sell/bg/CellParent/c0/typeName"));
        Assert.Equal("+50", Shift.Text("Canvas/Sell/bg/CellParent/c0/reward"));
        Assert.Equal("+500", Shift.Text("Canvas/Sell/bg/CellParent/c2/reward"));
        Shift.WinRound(); // the bar's success takes the normal offer
        Host.Run(2f);
        int body = Main.bodyType;
        Assert.InRange(body, 1, 3);
        Transform guasha = MainManager.GuashaInstance.transform;
        Assert.Same(Shift.Find($"Body/{new[] { "back", "arm", "leg" }[body - 1]}/Guasha").transform, guasha);
        Assert.True(guasha.gameObject.activeInHierarchy && MainManager.GuashaInstance.cellLevel == 1);
        Assert.Equal(1, guasha.Find("guashaban/toolParent").childCount);

        Scrape(guasha); // scraping ends
        Assert.True(Shift.Shown("Canvas/Settle"));
        Assert.Equal("刮痧", Shift.Bill("grid/vip/normal/v3/name"));
        Assert.Equal("收益x10", Shift.Bill("grid/vip/normal/v3/rate/rate"));
        Assert.Equal("2.6k", Shift.Bill("down/Normal/Reward")); // (1+3+5+7+10) x 100
        Assert.Equal(841f, ((RectTransform)Shift.Find("Canvas/Settle/bg/Mask/CheckList").transform).sizeDelta.y);
        Assert.Empty(Host.Errors);
    }

    const int OfferSeed = 2; // the draw at the level's start offers scraping first

    /// <summary>Strokes the board down the back until the scrape ends.</summary>
    static void Scrape(Transform guasha)
    {
        for (int i = 0; i < 10 && !Shift.Shown("Canvas/Settle"); i++)
        {
            Player.Stroke(new Vector3(540 + 60 * i, 1500), new Vector3(540 + 60 * i, 300), 1f);
            Host.Run(2.5f);
        }
    }

    [Fact]
    public void Extra_offer_is_not_rolled_below_level_10_or_from_title_8()
    {
        foreach (var (title, total) in new[] { (7, 9), (8, 10) })
        {
            Host.Reset();
            Shift.Start(title, 1, Shift.Row(1, 1, new[] { 1 }, new[] { 2, 2, 2, 2 }), ("totalLevel", total));
            Assert.False(Main.hasVip);
        }
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Bill_pays_by_tool_level_and_exp_then_doubles_by_ad()
    {
        // title 2 level 1: one pimple treatment of three pits; the hub's first item built
        Shift.Start(2, 1, null, ("toolLevel1", 3), ("toolExp1", 5), ("equip0_0", true));
        PlayPox();
        // 100 x (1.4 for level 3 + 0.02 x 5 exp)
        Assert.Equal("150", Shift.Bill("down/Buff/Reward"));
        Assert.Equal("153", Shift.Bill("down/Normal/Reward")); // by the hub's build buff, x 1.02
        Assert.Equal("+3", Shift.Bill("down/Normal/star"));
        Assert.Equal(150 + 153, ES3.Load("money", 0));
        Assert.Equal(3, ES3.Load("titleExp", 0));
        Assert.Equal(6, ES3.Load("toolExp1", 0));
        Assert.Equal(-1, ES3.Load("ticketRemainPerson", 0));
        Assert.True(Host.Click("Canvas/Settle/bg/Mask/CheckList/down/Buff")); // the buff's tip, for 3 s
        Assert.True(Shift.Shown("Canvas/Settle/bg/Mask/CheckList/down/Buff/tip"));
        Host.Run(3.1f);
        Assert.False(Shift.Shown("Canvas/Settle/bg/Mask/CheckList/down/Buff/tip"));

        const string twice = "Canvas/Settle/bg/Mask/CheckList/down/DoubleClaim";
        Host.Click(twice); // no ad ready
        Host.Run(0.5f);
        Assert.Equal(303, ES3.Load("money", 0));
        Together.TGSDK.SetAdReady(true);
        Host.Click(twice);
        Host.Run(0.6f);
        Assert.Equal(456, ES3.Load("money", 0));
        Assert.Equal(6, ES3.Load("titleExp", 0));
        Assert.Equal(2, ES3.Load("star", 0));
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Bill_claim_shows_the_full_screen_ad_only_past_level_5_and_its_cooldown()
    {
        Together.TGSDK.SetAdReady(true);
        Shift.Start(2, 1, null, ("totalLevel", 6));
        Assert.False(FullAdTime.Instance.CouldShow()); // 90 s cooldown from the start
        Host.Run(90f, 1f);
        Assert.True(FullAdTime.Instance.CouldShow());
        PlayPox();
        Host.Click("Canvas/Settle/bg/Mask/CheckList/down/Claim");
        Host.Step(0.1f);
        Assert.False(FullAdTime.Instance.CouldShow()); // shown: the cooldown starts again
        Host.Run(0.5f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Vip_guide_scene_shows_the_man_view_scrubs_and_its_bill_pays_five_times_after_its_animation()
    {
        Shift.Vip(man: true);
        Assert.True(Shift.Shown("Body/back") && !Shift.Shown("Body/leg"));
        Assert.True(Shift.Shown("View/posInit") && !Shift.Shown("View/viewMan"));
        Host.Run(0.4f);
        Assert.True(Shift.Shown("View/viewMan") && !Shift.Shown("View/viewWoman"));
        Assert.False(Shift.Find("Body/back/Brush").GetComponent<BrushManager>().enabled);
        Host.Run(2f);
        Assert.True(Shift.Find("Body/back/Brush").GetComponent<BrushManager>().enabled);

        Host.Run(1f); // the brush comes in
        Shift.Rows(9, 5f); // the back scrubbed clean
        Host.Run(1.2f);
        int paid = -1;
        Shift.Rows(9, 5f, 1, t => { if (paid < 0 && Shift.Shown("Canvas/Settle")) paid = ES3.Load("money", 0); }); // the ball rolls up the mud
        for (float t = 0; t < 3 && paid < 0; t += 0.1f)
        {
            Host.Step(0.1f);
            if (Shift.Shown("Canvas/Settle")) paid = ES3.Load("money", 0);
        }
        // the guide's bill: nothing paid until its animation ends
        Assert.Equal(0, paid);
        Assert.False(Shift.Shown("Canvas/Settle/bg/Mask/CheckList/grid/vip"));
        Host.Run(1.2f);
        Assert.Equal(500, ES3.Load("money", 0)); // 100 x 5
        Assert.Equal(5, ES3.Load("titleExp", 0));
        Assert.InRange(ES3.Load("mudCount", 0), 400, 495);
        Host.Click("Canvas/Settle/bg/Mask/CheckList/down/Claim");
        Host.Run(0.6f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.False(LevelData.Instance.inGuide);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Vip_woman_guide_scene_bathes_the_leg_then_its_bill_leads_back_to_the_hub()
    {
        Shift.Vip(man: false);
        Assert.True(Shift.Shown("Body/leg") && !Shift.Shown("Body/back"));
        Host.Run(0.4f);
        Assert.True(Shift.Shown("View/viewWoman") && !Shift.Shown("View/viewMan"));
        Host.Run(3.5f); // 2.3 s, then the bottle comes in
        Shift.Rows(9, 5f); // poured
        Host.Run(1.1f); // the hands come in
        Shift.Rows(9, 5f); // slapped off
        Host.Run(2.5f);
        Assert.True(Shift.Shown("Canvas/Settle"));
        Assert.Equal(500, ES3.Load("money", 0));
        Host.Click("Canvas/Settle/bg/Mask/CheckList/down/Claim");
        Host.Run(0.6f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Feedback_a_burst_pit_pops_a_praise_that_rises_and_goes()
    {
        Shift.Start(2, 1);
        Transform canvas = GameObject.Find("Canvas").transform;
        Shift.Squeeze();
        Shift.Squeeze(); // the first pit bursts: a praise pops up
        Transform pop = canvas.Cast<Transform>().Last(t => t.name.StartsWith("comfort_"));
        Assert.Matches("comfort_(good|bad)", pop.name);
        float y = pop.localPosition.y;
        Host.Run(0.5f);
        Assert.True(pop.localPosition.y > y);
        Host.Run(1.5f);
        Assert.True(pop == null);
        Assert.Empty(Host.Errors);
    }
}
