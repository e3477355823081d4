using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The "RubBack" scene as MainManager, the upsell bar, the extra offer and the bill look it up.
/// Each body (back, arm, leg) holds its nine treatment nodes in the inspector's order (brush, pox,
/// cupping, guasha, milk, wine, pluck, ear, pin); the pox (n1) and guasha (n3) nodes hold a small
/// rig of their mini-game. The ear body holds its one node.
/// </summary>
public static class LevelScene
{
    static readonly string[] bodies = { "back", "arm", "leg" };

    public static readonly string Spec = string.Join("\n", new[] { @"
Main Camera#MainCamera: Camera
Audio: AudioManager
Manager: LevelDataInit, MainManager, SellManager, NewCellManager, SettleManager, MoneyManager2, FullAdTime, TGManager, ComfortManager
Canvas: Canvas
-Canvas/mask: Image
-Canvas/Mask: Image
Canvas/Slider/null
Canvas/Progress/fill: Image
Canvas/Guide/GuashaGuide
Canvas/NewSell/bg: Image
Canvas/NewSell/bg/target/tool: Image
Canvas/NewSell/point: Image
Canvas/NewSell/fillBg/addition: Text
Canvas/NewSell/fillBg/fill: Image
-Canvas/NewSell/fillBg/fail: Image
Canvas/NewSell/sellBtn: Image, Button
Canvas/NewSell/sellBtn/count: Text
-Canvas/NewSell/failPop
Canvas/NewSell/failPop/bg/circle: Image
Canvas/NewSell/failPop/bg/tool: Image
Canvas/NewSell/failPop/bg/claim: Button
Canvas/NewSell/failPop/bg/claim/rate: Text
-Canvas/NewSell/failPop/bg/guideClaim: Button
Canvas/NewSell/failPop/bg/guideClaim/rate: Text
Canvas/NewSell/danmu/success: Text
Canvas/NewSell/danmu/fail: Text
Canvas/NewSell/danmu/star: Image
Canvas/NewSell/danmu/up
Canvas/NewSell/danmu/down
-Canvas/NewSell/successPop
Canvas/NewSell/successPop/bg/claim: Button
Canvas/NewSell/successPop/bg/rate: Text
Canvas/NewSell/successPop/bg/tool: Image
-Canvas/NewSell/rotate: Image
-Canvas/NewSell/GuideFinger
-Canvas/Sell
Canvas/Sell/bg/title
-Canvas/Sell/bg/Success
-Canvas/Sell/bg/Fail
-Canvas/Sell/bg/SuccessBg: Image
Canvas/Sell/bg/SuccessBg/ring: Image
Canvas/Sell/bg/back: Button
Canvas/Sell/bg/back/text: Text
-Canvas/Settle
Canvas/Settle/bg/Mask/shadow: Image
Canvas/Settle/bg/Mask/CheckList/grid/vip/cell
-Canvas/Settle/bg/x5
-Canvas/Settle/bg/x5Mask
Canvas/Settle/bg/Mask/CheckList/down/Buff/Reward: Text
Canvas/Settle/bg/Mask/CheckList/down/Buff/Buff: Text
Canvas/Settle/bg/Mask/CheckList/down/Normal/Reward: Text
Canvas/Settle/bg/Mask/CheckList/down/Normal/star: Text
Canvas/Settle/bg/Mask/CheckList/down/Mud/mud: Text
Canvas/Settle/bg/Mask/CheckList/down/DoubleClaim: Button
Canvas/Settle/bg/Mask/CheckList/down/DoubleClaim/Reward: Text
Canvas/Settle/bg/Mask/CheckList/down/DoubleClaim/star: Text
Canvas/Settle/bg/Mask/CheckList/down/Claim: Button
Body/ear/n0" }
        .Concat(Rows("Canvas/Settle/bg/Mask/CheckList/grid/normal/r0"))
        .Concat(Enumerable.Range(0, 4).SelectMany(i => Rows("Canvas/Settle/bg/Mask/CheckList/grid/vip/normal/v" + i)
            .Append($"Canvas/Settle/bg/Mask/CheckList/grid/vip/normal/v{i}/rate/rate: Text")))
        .Concat(Enumerable.Range(0, 3).SelectMany(i => new[] { $"Canvas/Sell/bg/CellParent/c{i}: Image", $"Canvas/Sell/bg/CellParent/c{i}/typeImage: Image",
            $"Canvas/Sell/bg/CellParent/c{i}/typeName: Text", $"Canvas/Sell/bg/CellParent/c{i}/reward: Text", $"Canvas/Sell/bg/CellParent/c{i}/Btn: Button",
            $"-Canvas/Sell/bg/CellParent/c{i}/selected", $"-Canvas/Sell/bg/CellParent/c{i}/success", $"-Canvas/Sell/bg/CellParent/c{i}/fail", $"-Canvas/Sell/bg/Descrip/d{i}" }))
        .Concat(new[] { "normal", "rate", "ad", "success", "fail" }.Select(n => $"-Canvas/Sell/bg/Button/{n}: Button"))
        .Concat(bodies.SelectMany(b => Enumerable.Range(0, 9).Select(i => $"Body/{b}/n{i}").Concat(new[] {
            // the pox rig
            $"Body/{b}/n1: SmallPoxManager", $"Body/{b}/n1/hand/right/FillBg/Fill: SpriteRenderer", $"Body/{b}/n1/hand/right/toolParent1",
            $"Body/{b}/n1/hand/left: PoxLeftHandController", $"Body/{b}/n1/hand/left/toolParent2", $"Body/{b}/n1/hand/leftPos", $"Body/{b}/n1/initPos",
            $"Body/{b}/n1/pits/p0/a", $"Body/{b}/n1/pits/p1/a", $"Body/{b}/n1/pits/p2/a",
            // the guasha rig
            $"Body/{b}/n3: GuashaManager", $"Body/{b}/n3/initPos", $"Body/{b}/n3/birthPos", $"Body/{b}/n3/guashaban: GuashaController",
            $"Body/{b}/n3/guashaban/toolParent", $"Body/{b}/n3/finishFx: ParticleSystem", $"Body/{b}/n3/FillBg/Fill: SpriteRenderer",
            $"Body/{b}/n3/bound/up", $"Body/{b}/n3/bound/down", $"Body/{b}/n3/bound/left", $"Body/{b}/n3/bound/right" }))));

    static IEnumerable<string> Rows(string row) => new[] { "name", "price", "exp" }.Select(t => $"{row}/{t}: Text");

    static GameObject Asset(string name, params System.Type[] components)
    {
        GameObject go = Host.Prefab(name);
        foreach (System.Type t in components) go.AddComponent(t);
        return go;
    }

    static T[] Nine<T>() where T : new() => Enumerable.Range(0, 9).Select(_ => new T()).ToArray();

    /// <summary>The level to play: the title's level 1 holds the given body types and, per
    /// body, its treatment numbers (the level table is the input: LevelData hands it on as
    /// is). Saves, LevelData (kept from the hub, with the hub's build buff) and the scene are
    /// made in the host's order; Load() is left to the caller.</summary>
    public static SceneBuilder Build(int title, int[] bodyTypes = null, params int[][] plays)
    {
        ES3.Save("titleLevel", title);
        World.Build("Global: LevelData").Load();
        // The hub ran before the level: its DevelopManager is gone, its instance is kept.
        Object.DestroyImmediate(World.Build("Hub: DevelopManager").Load()["Hub"]);
        LevelData data = LevelData.Instance;
        data.SetUsedLevelData();
        if (bodyTypes != null)
        {
            data.bodyTypeArray[0] = bodyTypes;
            data.bodyPlayArray[0] = plays;
            data.parameter1Array[0] = plays.Select(p => p.Select(_ => 3).ToArray()).ToArray();
            data.parameter2Array[0] = plays.Select(p => p.Select(_ => -1).ToArray()).ToArray();
        }
        data.playLevel = 1;
        data.totalBuildBuff = 1.5f;

        GameObject tip = Host.Prefab("tip");
        Host.Prefab("text").transform.SetParent(tip.transform, false);
        tip.transform.GetChild(0).gameObject.AddComponent<Text>();
        Host.Resources["tip"] = tip;
        Host.Scenes["Develop"] = () => { };

        SceneBuilder b = World.Build(Spec);
        var audio = b.Get<AudioManager>("Audio");
        audio.audioSource = Asset("source", typeof(AudioSource));
        audio.tongku = new[] { new AudioClip() };
        var main = b.Get<MainManager>("Manager");
        main.mask = b.Get<Image>("Canvas/mask");
        main.bodyScene = new[] { "back", "arm", "leg", "ear" }.Select(n => b["Body/" + n]).ToArray();
        GameObject[] Nodes(string body) => Enumerable.Range(0, 9).Select(i => b[$"Body/{body}/n{i}"]).ToArray();
        main.backPlays = Nodes("back");
        main.armPlays = Nodes("arm");
        main.legPlays = Nodes("leg");
        main.earPlays = new[] { b["Body/ear/n0"] };
        main.smallPoxManagers = bodies.Select(n => b.Get<SmallPoxManager>($"Body/{n}/n1")).ToArray();
        main.guashaManagers = bodies.Select(n => b.Get<GuashaManager>($"Body/{n}/n3")).ToArray();
        main.brushManagers = new BrushManager[3];
        main.cuppingManagers = new CuppingManager[3];
        main.milkBathManagers = new MilkBathManager[3];
        main.pluckManagers = new PluckManager[3];
        main.pinManagers = new PinManager[3];
        main.poxLeftTool = new[] { Asset("poxLeft") };
        main.poxRightTool = new[] { Asset("poxRight") };
        main.guashaTool = new[] { Asset("guashaTool") };
        foreach (string n in bodies)
        {
            var hand = b.Get<PoxLeftHandController>($"Body/{n}/n1/hand/left");
            hand.pitParent = b[$"Body/{n}/n1/pits"].transform;
            hand.backCamera = b["Main Camera"].transform;
            b.Get<SmallPoxManager>($"Body/{n}/n1").leftHandController = hand;
            b.Get<GuashaManager>($"Body/{n}/n3").shiqi = new[] { Asset("shiqi") };
        }
        var sell = b.Get<SellManager>("Manager");
        sell.sell = b["Canvas/Sell"];
        sell.cellSprites1 = Nine<Sprite>();
        sell.cellSprites2 = Nine<Sprite>();
        sell.cellSprites3 = Nine<Sprite>();
        sell.cellBgSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        b.Get<SettleManager>("Manager").settleNew = b["Canvas/Settle"];
        b.Get<RectTransform>("Canvas/NewSell/bg").sizeDelta = new Vector2(600, 60);
        b.Get<RectTransform>("Canvas/Settle/bg/Mask/shadow").sizeDelta = new Vector2(600, 841);
        return b;
    }

    /// <summary>Plays one round of the upsell bar to its success: taps while the pointer is on
    /// the target (in the tutorial the bar waits there), then claims.</summary>
    public static void WinRound(SceneBuilder b)
    {
        Button tap = b.Get<Button>("Canvas/NewSell/sellBtn");
        for (int i = 0; i < 3000 && !b["Canvas/NewSell/successPop"].activeSelf; i++)
        {
            Host.Step(0.01f);
            if (OnTarget(b, true)) Host.Click(tap);
        }
        Assert.True(Host.Click(b.Get<Button>("Canvas/NewSell/successPop/bg/claim")));
        Host.Run(0.6f);
    }

    /// <summary>Whether the bar's pointer is (well) on or (well) off the target.</summary>
    public static bool OnTarget(SceneBuilder b, bool on)
    {
        float x = b["Canvas/NewSell/point"].transform.localPosition.x;
        Transform target = b["Canvas/NewSell/bg/target"].transform;
        float half = ((RectTransform)target).sizeDelta.x / 2, d = Mathf.Abs(x - target.localPosition.x);
        return on ? d < half - 5 : d > half + 5;
    }

    public static string Shown(SceneBuilder b, string path) => b.Get<Text>("Canvas/Settle/bg/Mask/CheckList/" + path).text;
}

/// <summary>A level from its play list to the bill (J20), the upsell bar (J29), the extra
/// offer (J30), the bill (J31) and the feedback pop-ups (J32).</summary>
public class LevelTests : EngineTest
{
    static MainManager Main => MainManager.Instance;

    [Fact]
    public void Level_plays_each_treatment_moves_on_to_the_next_body_and_ends_at_the_bill()
    {
        ES3.Save("NewSellGuide", true);
        // Two pimple treatments on the back, one on the arm.
        SceneBuilder b = LevelScene.Build(2, new[] { 1, 2 }, new[] { 2, 2 }, new[] { 2 }).Load();
        Host.Run(0.5f);
        Assert.True(b["Body/back"].activeSelf && !b["Body/arm"].activeSelf);
        Assert.True(b["Body/back/n1"].activeSelf && !b["Body/back/n0"].activeSelf && b["Body/arm/n1"].activeSelf);
        Assert.True(b["Body/back/n1/hand/left"].activeSelf); // SmallPoxManager.Play began

        Main.CheckPlayEnd(); // the pimple game ends
        Assert.True(b["Canvas/NewSell"].activeSelf);
        Assert.Equal("x1", b.Get<Text>("Canvas/NewSell/fillBg/addition").text);
        LevelScene.WinRound(b);
        Main.CheckPlayEnd();
        Assert.Equal("x3", b.Get<Text>("Canvas/NewSell/fillBg/addition").text);
        LevelScene.WinRound(b);
        Host.Run(1f);
        Assert.True(b["Body/arm"].activeSelf && !b["Body/back"].activeSelf);
        Assert.True(b["Body/arm/n1/hand/left"].activeSelf);
        Assert.False(b["Canvas/Settle"].activeSelf);

        Main.CheckPlayEnd();
        Assert.True(b["Canvas/Settle"].activeSelf);
        // 100 a pimple treatment, the later two raised x3 and x5 by the bar; buff +50%.
        Assert.Equal("挤痘", LevelScene.Shown(b, "grid/normal/r0/name"));
        Assert.Equal("500", LevelScene.Shown(b, "grid/vip/normal/v1/price"));
        Assert.Equal("1.35k", LevelScene.Shown(b, "down/Normal/Reward"));
        Assert.Equal(1350 + 150, ES3.Load("money", 0)); // with the first bill's gift
        Assert.Equal(3, ES3.Load("star", 0));
        Assert.Equal(3, ES3.Load("toolExp1", 0));
        Assert.False(b["Canvas/Settle/bg/Mask/CheckList/grid/vip/normal/v2"].activeSelf);
        Assert.Equal(841 - 2 * 42.5f, b.Get<RectTransform>("Canvas/Settle/bg/Mask/CheckList").sizeDelta.y);

        Assert.True(Host.Click(b.Get<Button>("Canvas/Settle/bg/Mask/CheckList/down/Claim")));
        Host.Run(0.6f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Equal(2, ES3.Load("totalLevel", 1));
        Assert.Equal(2, ES3.Load("titleLevelIndex2", 1));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Upsell_bar_tutorial_waits_on_the_target_and_is_kept_done()
    {
        SceneBuilder b = LevelScene.Build(2, new[] { 1 }, new[] { 2, 2 }).Load();
        Host.Run(0.5f);
        Main.CheckPlayEnd();
        Host.Run(3f);
        Assert.True(b["Canvas/NewSell/GuideFinger"].activeSelf);
        Assert.True(LevelScene.OnTarget(b, true)); // the pointer waits on the target
        LevelScene.WinRound(b);
        Assert.True(ES3.Load("NewSellGuide", false));
        Host.Run(0.5f);
        Main.CheckPlayEnd();
        Assert.Equal("1.2k", LevelScene.Shown(b, "down/DoubleClaim/Reward")); // (100 + 300) x 1.5 x 2
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Upsell_miss_runs_the_countdown_to_the_bill_of_what_was_done()
    {
        ES3.Save("NewSellGuide", true);
        ES3.Save("sellFailGuide", true);
        SceneBuilder b = LevelScene.Build(2, new[] { 1 }, new[] { 2, 2, 2 }).Load();
        Host.Run(0.5f);
        Main.CheckPlayEnd();
        Host.Run(0.6f);
        while (!LevelScene.OnTarget(b, false)) Host.Step(0.01f);
        Assert.True(Host.Click(b.Get<Button>("Canvas/NewSell/sellBtn")));
        Assert.False(Host.Click(b.Get<Button>("Canvas/NewSell/sellBtn"))); // no second tap
        Host.Run(2f);
        Assert.True(b["Canvas/NewSell/failPop"].activeSelf);
        Assert.False(b["Canvas/NewSell/failPop/bg/guideClaim"].activeSelf);
        Assert.Equal("强买强卖,收入x3", b.Get<Text>("Canvas/NewSell/failPop/bg/claim/rate").text);
        Host.Run(5.5f);
        Assert.False(b["Canvas/NewSell"].activeSelf);
        Assert.True(b["Canvas/Settle"].activeSelf);
        Assert.Equal("150", LevelScene.Shown(b, "down/Normal/Reward")); // only the first treatment
        Assert.False(b["Canvas/Settle/bg/Mask/CheckList/grid/vip"].activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Upsell_miss_sold_by_ad_plays_one_more_then_the_bill()
    {
        ES3.Save("NewSellGuide", true);
        ES3.Save("sellFailGuide", true);
        SceneBuilder b = LevelScene.Build(2, new[] { 1 }, new[] { 2, 2, 2 }).Load();
        Host.Run(0.5f);
        Main.CheckPlayEnd();
        Host.Run(0.6f);
        while (!LevelScene.OnTarget(b, false)) Host.Step(0.01f);
        Host.Click(b.Get<Button>("Canvas/NewSell/sellBtn"));
        Host.Run(2f);
        Button claim = b.Get<Button>("Canvas/NewSell/failPop/bg/claim");
        Host.Click(claim); // no ad ready: a tip, the countdown runs on
        Assert.Equal("广告未准备好", b["Canvas"].GetComponentsInChildren<Text>().Last().text);
        Together.TGSDK.SetAdReady(true);
        Host.Click(claim);
        Host.Run(7f); // past the countdown: the ad stopped it
        Assert.False(b["Canvas/Settle"].activeSelf);
        Assert.False(b["Canvas/NewSell"].activeSelf);

        Main.CheckPlayEnd(); // the sold treatment ends: straight to the bill
        Assert.True(b["Canvas/Settle"].activeSelf);
        Assert.Equal("600", LevelScene.Shown(b, "down/Normal/Reward")); // (100 + 300) x 1.5
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Extra_offer_after_the_last_body_plays_the_chosen_service_and_bills_it()
    {
        ES3.Save("NewSellGuide", true);
        ES3.Save("totalLevel", 10);
        ES3.Save("toolUnlock7", true);
        // Title 7 offers scraping or wine; four treatments always roll an offer.
        SceneBuilder b = LevelScene.Build(7, new[] { 1 }, new[] { 2, 2, 2, 2 }).Load();
        Host.Step(0.05f);
        Random.InitState(3); // the draw below offers scraping first
        Host.Run(0.5f);
        for (int i = 0; i < 3; i++)
        {
            Main.CheckPlayEnd();
            LevelScene.WinRound(b);
        }
        Main.CheckPlayEnd();
        Assert.True(Main.hasVip);
        Assert.Equal(8, Main.vipIndex); // 刮痧
        Assert.Equal("刮痧", b.Get<Text>("Canvas/Sell/bg/CellParent/c0/typeName").text);
        Assert.Equal("+50", b.Get<Text>("Canvas/Sell/bg/CellParent/c0/reward").text);
        Assert.Equal("+500", b.Get<Text>("Canvas/Sell/bg/CellParent/c2/reward").text);
        LevelScene.WinRound(b); // the bar's success takes the normal offer
        Host.Run(2f);
        int body = Main.bodyType;
        Assert.InRange(body, 1, 3);
        Transform guasha = MainManager.GuashaInstance.transform;
        Assert.Same(b[$"Body/{new[] { "back", "arm", "leg" }[body - 1]}/n3"].transform, guasha);
        Assert.True(guasha.gameObject.activeInHierarchy && MainManager.GuashaInstance.cellLevel == 1);
        Assert.Equal(1, guasha.Find("guashaban/toolParent").childCount);

        Main.CheckPlayEnd(); // scraping ends
        Assert.True(b["Canvas/Settle"].activeSelf);
        Assert.Equal("刮痧", LevelScene.Shown(b, "grid/vip/normal/v3/name"));
        Assert.Equal("收益x10", LevelScene.Shown(b, "grid/vip/normal/v3/rate/rate"));
        Assert.Equal("3.9k", LevelScene.Shown(b, "down/Normal/Reward")); // (1+3+5+7+10) x 100 x 1.5
        Assert.Equal(841f, b.Get<RectTransform>("Canvas/Settle/bg/Mask/CheckList").sizeDelta.y);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Extra_offer_is_not_rolled_below_level_10_or_from_title_8()
    {
        foreach (var (title, total) in new[] { (7, 9), (8, 10) })
        {
            Host.Reset();
            ES3.Save("totalLevel", total);
            LevelScene.Build(title, new[] { 1 }, new[] { 2, 2, 2, 2 }).Load();
            Host.Run(0.5f);
            Assert.False(Main.hasVip);
        }
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Bill_pays_by_tool_level_and_exp_then_doubles_by_ad()
    {
        ES3.Save("toolLevel1", 3);
        ES3.Save("toolExp1", 5);
        SceneBuilder b = LevelScene.Build(2).Load(); // title 2 level 1: one pimple treatment
        Host.Run(0.5f);
        Main.CheckPlayEnd();
        // 100 x (1.4 for level 3 + 0.02 x 5 exp) x 1.5
        Assert.Equal("225", LevelScene.Shown(b, "down/Normal/Reward"));
        Assert.Equal("+3", LevelScene.Shown(b, "down/Normal/star"));
        Assert.Equal(225 + 150, ES3.Load("money", 0));
        Assert.Equal(3, ES3.Load("titleExp", 0));
        Assert.Equal(6, ES3.Load("toolExp1", 0));
        Assert.Equal(-1, ES3.Load("ticketRemainPerson", 0));

        Button twice = b.Get<Button>("Canvas/Settle/bg/Mask/CheckList/down/DoubleClaim");
        Host.Click(twice); // no ad ready
        Host.Run(0.5f);
        Assert.Equal(375, ES3.Load("money", 0));
        Together.TGSDK.SetAdReady(true);
        Host.Click(twice);
        Host.Run(0.6f);
        Assert.Equal(600, ES3.Load("money", 0));
        Assert.Equal(6, ES3.Load("titleExp", 0));
        Assert.Equal(2, ES3.Load("star", 0));
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Bill_claim_shows_the_full_screen_ad_only_past_level_5_and_its_cooldown()
    {
        ES3.Save("totalLevel", 6);
        Together.TGSDK.SetAdReady(true);
        SceneBuilder b = LevelScene.Build(2).Load();
        Host.Run(0.5f);
        Assert.False(FullAdTime.Instance.CouldShow()); // 90 s cooldown from the start
        Host.Run(90f, 1f);
        Assert.True(FullAdTime.Instance.CouldShow());
        Main.CheckPlayEnd();
        Host.Click(b.Get<Button>("Canvas/Settle/bg/Mask/CheckList/down/Claim"));
        Host.Step(0.1f);
        Assert.False(FullAdTime.Instance.CouldShow()); // shown: the cooldown starts again
        Host.Run(0.5f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Guide_bill_pays_five_times_after_its_animation()
    {
        SceneBuilder b = LevelScene.Build(2).Load();
        Host.Step(0.05f);
        SettleManager.Instance.ShowSettleGuide(); // as the guide's scrub ends
        Assert.Equal(0, ES3.Load("money", 0));
        Assert.False(b["Canvas/Settle/bg/Mask/CheckList/grid/vip"].activeSelf);
        Host.Run(1.2f);
        Assert.Equal(750, ES3.Load("money", 0)); // 100 x 5 x 1.5
        Assert.Equal(5, ES3.Load("titleExp", 0));
        Assert.InRange(ES3.Load("mudCount", 0), 400, 495);
        Host.Click(b.Get<Button>("Canvas/Settle/bg/Mask/CheckList/down/Claim"));
        Host.Run(0.6f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.False(LevelData.Instance.inGuide);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Vip_guide_scene_shows_the_man_view_and_starts_its_scrub()
    {
        World.Build("Global: LevelData").Load();
        LevelData.Instance.guideSceneType = 2; // as VipManager sets it for a man
        SceneBuilder b = World.Build(@"
Guide: GuideScenePlayCheck
View: PlayViewChange
-View/viewMan
-View/viewWoman
-View/viewGuide
-View/posInit
-Play1
-Play2
Play2/body: BrushManager
Play2/body/FillBgBrush/Fill: SpriteRenderer
Play2/body/FillBgMud/Fill: SpriteRenderer
Canvas/Progress/fill: Image
Canvas/Guide/BrushGuide");
        b.Get<GuideScenePlayCheck>("Guide").playType = new[] { b["Play1"], b["Play2"] };
        b.Get<BrushManager>("Play2/body").enabled = false;
        b.Load();
        Host.Run(0.2f);
        Assert.True(b["Play2"].activeSelf && !b["Play1"].activeSelf);
        Assert.True(b["View/posInit"].activeSelf && !b["View/viewMan"].activeSelf);
        Host.Run(0.2f);
        Assert.True(b["View/viewMan"].activeSelf && !b["View/viewWoman"].activeSelf);
        Assert.False(b.Get<BrushManager>("Play2/body").enabled);
        Host.Run(2f);
        Assert.True(b.Get<BrushManager>("Play2/body").enabled);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Feedback_pops_rise_and_go_and_a_toast_too_soon_after_another_is_dropped()
    {
        foreach (string n in new[] { "good1", "good2", "good3", "good4", "good5", "bad1", "bad2", "doubt", "fail" })
        {
            GameObject pop = Host.Prefab("comfort_" + n);
            foreach (string c in new[] { "text", "image" })
            {
                GameObject child = Host.Prefab(c);
                child.AddComponent<Image>();
                child.transform.SetParent(pop.transform, false);
            }
            Host.Resources["comfortTip/comfort_" + n] = pop;
        }
        GameObject toast = Host.Prefab("Toast");
        toast.tag = "toast";
        Host.Prefab("bg").transform.SetParent(toast.transform, false);
        Host.Prefab("text").transform.SetParent(toast.transform.GetChild(0), false);
        toast.transform.GetChild(0).GetChild(0).gameObject.AddComponent<Text>();
        Host.Resources["Toast"] = toast;
        SceneBuilder b = World.Build("Global: Global\nCanvas: Canvas\nComfort: ComfortManager").Load();
        Host.Step(0.05f);
        Transform canvas = b["Canvas"].transform;

        ComfortManager.Instance.GenerateTip();
        ComfortManager.Instance.GenerateDoubtTip();
        ComfortManager.Instance.GenerateFailTip();
        Assert.StartsWith("comfort_good", canvas.GetChild(0).name);
        Assert.StartsWith("comfort_doubt", canvas.GetChild(1).name);
        Assert.StartsWith("comfort_fail", canvas.GetChild(2).name);
        float y = canvas.GetChild(1).localPosition.y;
        Host.Run(1f);
        Assert.True(canvas.GetChild(1).localPosition.y > y);
        Host.Run(0.7f);
        Assert.Equal(0, canvas.childCount);

        // The last toast's time is kept to the second: start early in a second.
        while (System.DateTime.Now.Millisecond > 300) System.Threading.Thread.Sleep(10);
        New_Toast.CreateToast("hello");
        New_Toast.CreateToast("again"); // within half a second: dropped
        GameObject shown = Assert.Single(GameObject.FindGameObjectsWithTag("toast"));
        Assert.Equal("hello", shown.GetComponentInChildren<Text>().text);
        Host.Run(1.2f);
        Assert.True(shown == null);
        Assert.Empty(Host.Errors);
    }
}
