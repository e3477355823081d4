using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J7 titles and area unlocks, J8 skills: the hub ("Develop") managers that run them,
/// built from the objects they look up.</summary>
public class TitleSkillTests : EngineTest
{
    /// <summary>Lines for children named by their index (or the given names) under a parent,
    /// each with the same sub-lines ("suffix: Components", separated by ';').</summary>
    static string Cells(string parent, string body, params string[] names) =>
        string.Concat(names.SelectMany(n => body.Split(';').Select(l => l.Trim()).Select(l => $"\n{(l.StartsWith("-") ? "-" : "")}{parent}/{n}{l.TrimStart('-')}")));
    static string[] Index(int n) => Enumerable.Range(0, n).Select(i => i.ToString()).ToArray();

    /// <summary>The hub's managers for titles and skills with the UI they look up, the
    /// player past the opening story (guideStep 3), on the main view.</summary>
    static SceneBuilder Hub(System.Action<SceneBuilder> more = null)
    {
        if (ES3.Load("guideStep", 0) == 0) ES3.Save("guideStep", 3);
        string spec = @"
            Main Camera#MainCamera: Camera, MobileTouchCamera, TouchInputController
            Main Camera/view
            Cams/rub: CinemachineVirtualCamera
            Require/Text: TextMesh
            Mud: TextMesh
            maipiaoche
            Managers: LevelData, LevelDataInit, TimeManager, MoneyManager2, AudioManager, TGManager, UIPenetrate, LoadManager, OnlineRunManager
            Hub: TitleManager, AreaUnlockManager, GuideManager, PlotManager, VipManager, OnlineManager, ScratchManager, StartGameBuild
            Develop: DevelopManager
            Skill: SkillRemainTimeManager, SkillManager
            Areas/nicun: AreaTrigger, BoxCollider
            Areas/linyu: AreaTrigger, BoxCollider
            Areas/cuozao: AreaTrigger, BoxCollider
            Canvas: Canvas
            -Canvas/mask: Image
            -Canvas/Load
            Canvas/Load/bg/fill: Image
            Canvas/Load/bg/tag
            Canvas/Load/bg/leftPos
            Canvas/Load/bg/rightPos
            Canvas/Main/Start: Button
            Canvas/Main/Start/GuideFinger: FingerAnima
            Canvas/Main/Start/GuideFinger/finger1: Image
            Canvas/Main/Start/GuideFinger/finger2: Image
            Canvas/Main/Build: Button
            Canvas/Main/Build/buildPoint
            -Canvas/Main/BuildUnlock: Button
            Canvas/Main/skill: Button
            Canvas/Main/skill/skillPoint
            Canvas/Main/skill/skillAddAnima
            -Canvas/Main/SkillUnlock: Button
            Canvas/Main/Car
            -Canvas/Main/VipEnter
            Canvas/Main/VipEnter/Button: Button
            -Canvas/Main/OnlineEnter
            Canvas/Main/OnlineEnter/bg/fill: Image
            Canvas/Main/OnlineEnter/bg/speed: Text
            Canvas/Main/OnlineEnter/bg/reward: Text
            Canvas/Main/OnlineEnter/bg/Button: Button
            -Canvas/Main/OnlineEnterUnlock
            Canvas/Common/Setting: Button
            Canvas/Common/bg/money/moneyText#money: Text
            Canvas/Common/bg/title: Button
            Canvas/Common/bg/title/name: Text
            Canvas/Common/bg/title/level: Text
            Canvas/Common/bg/title/Image/titlePoint
            Canvas/Common/bg/title/Image/Text: Text
            Canvas/Common/bg/title/progress/fillBg/fill: Image
            Canvas/Common/bg/title/progress/fillBg/fillText: Text
            Canvas/Common/bg/buff/buffText: Text
            Canvas/Common/bg/tili/fill: Image
            -Canvas/StartGame
            Canvas/StartGame/level/Text: Text
            Canvas/StartGame/backBtn: Button
            Canvas/StartGame/backBtn/tip
            Canvas/StartGame/Start: Button
            Canvas/StartGame/buildCell: Button
            Canvas/StartGame/buildCell/Text: Text
            Canvas/StartGame/buildCell/image: Image
            Canvas/StartGame/buildCell/fill: Image
            Canvas/StartGame/buildCell/Light/Image: Image
            Canvas/StartGame/buildCell/tag
            -Canvas/Upgrade
            Canvas/Upgrade/bg/backBtn: Button
            Canvas/Upgrade/bg/equipImage: Image
            Canvas/Upgrade/bg/equipName: Text
            Canvas/Upgrade/bg/equipContent: Text
            Canvas/Upgrade/bg/equipContentBg/moneyRate: Text
            Canvas/Upgrade/bg/equipContentBg/expRate: Text
            Canvas/Upgrade/bg/upgradeBtn: Button
            Canvas/Upgrade/bg/upgradeBtn/price: Text
            Canvas/Upgrade/bg/upgradeBtn/Text: Text
            Canvas/Upgrade/bg/upgradeBtnAd: Button
            Canvas/Upgrade/bg/upgradeBtnAdVersionA: Button
            Canvas/Upgrade/bg/upgradeFinish
            Canvas/Upgrade/bg/equipBuff/Text: Text
            Canvas/Upgrade/bg/equipBuffBg
            Canvas/Upgrade/bg/equipArea/qiantai: Button
            Canvas/Upgrade/bg/equipArea/linyu: Button
            Canvas/Upgrade/bg/equipArea/paozao: Button
            Canvas/Upgrade/bg/equipArea/cuobei: Button
            Canvas/Upgrade/bg/equipArea/zuoyu: Button
            Canvas/Upgrade/bg/equipArea/sangna: Button
            -Canvas/Guide: Guide
            Canvas/Guide/carGuide
            Canvas/Guide/GuideFinger
            Canvas/Guide/guideText: Text
            -Canvas/guideMask
            Canvas/MainLine/main1
            Canvas/MainLine/main2
            Canvas/MainLine/main3
            Canvas/MainLine/mainWork
            -Canvas/OnlineGuideBtn: Button
            -Canvas/OnlinePop
            Canvas/OnlinePop/content/title: Text
            Canvas/OnlinePop/content/back: Button
            Canvas/OnlinePop/content/moneyRate: Text
            Canvas/OnlinePop/content/expRate: Text
            Canvas/OnlinePop/content/time: Text
            Canvas/OnlinePop/content/moneyReward: Text
            Canvas/OnlinePop/content/expReward: Text
            Canvas/OnlinePop/content/tip: Text
            Canvas/OnlinePop/content/DoubleClaim: Button
            Canvas/OnlinePop/content/DoubleClaim/moneyReward: Text
            Canvas/OnlinePop/content/DoubleClaim/expReward: Text
            Canvas/OnlinePop/content/Claim: Button
            Canvas/OnlinePop/content/full
            -Canvas/VipPop
            -Canvas/ScratchPop
            Canvas/ScratchPop/content/ticket
            Canvas/ScratchPop/content/ScratchGuide
            Canvas/ScratchPop/content/lottery/lastNumber: Text
            Canvas/ScratchPop/content/lottery/guide: Button
            Canvas/ScratchPop/content/lottery/normalContent
            Canvas/ScratchPop/content/lottery/winContent
            Canvas/ScratchPop/content/lottery/failContent
            Canvas/ScratchPop/content/lottery/curNumberBg/line
            Canvas/ScratchPop/content/lottery/curNumber
            Canvas/ScratchPop/content/lottery/winBtn
            Canvas/ScratchPop/content/lottery/failBtn
            Canvas/ScratchPop/content/lottery/expiredWinBtn
            Canvas/ScratchPop/content/lottery/selectBtn: Button
            Canvas/ScratchPop/content/lottery/addBtn: Button
            Canvas/ScratchPop/content/lottery/waitBtn
            Canvas/ScratchPop/content/lottery/rate
            Canvas/ScratchPop/content/SelectPop
            Canvas/ScratchPop/content/lotteryGuide
            -Canvas/Lihui
            Canvas/Lihui/Text: Text
            Canvas/Lihui/mei1
            Canvas/Qiantai: TextMesh
            -Canvas/Title
            Canvas/Title/back: Button
            Canvas/Title/bg/curTitle: Text
            Canvas/Title/bg/nextTitle: Text
            Canvas/Title/bg/grid/imageBg/image: Image
            Canvas/Title/bg/grid/imageBg/skillName: Text
            Canvas/Title/bg/grid/imageBg/waitImage
            Canvas/Title/bg/grid/areaBg: Image
            Canvas/Title/bg/grid/areaBg/areaName: Text
            Canvas/Title/bg/upgrade: Button
            Canvas/Title/bg/upgrade/mask
            Canvas/Title/bg/upgradeNot: Button
            Canvas/Title/bg/unlockText
            Canvas/Title/bg/waitText
            Canvas/Title/bg/backBtn: Button
            Canvas/Title/bg/requireBg/mask
            -Canvas/Title/upgradePop
            Canvas/Title/upgradePop/name: Text
            Canvas/Title/upgradePop/imageBg/image: Image
            Canvas/Title/upgradePop/imageBg/name: Text
            Canvas/Title/upgradePop/descriptionBg/description: Text
            Canvas/Title/upgradePop/claim: Button
            Canvas/Title/upgradePop/ring
            -Canvas/TitleExpPop
            Canvas/TitleExpPop/content/enter: Button
            -Canvas/skillMask
            -Canvas/Skill
            Canvas/Skill/bg/back: Button
            Canvas/Skill/bg/unlockDownBg/toolBg/tool: Image
            Canvas/Skill/bg/unlockDownBg/content: Text
            Canvas/Skill/bg/downBg/toolBg/tool: Image
            Canvas/Skill/bg/downBg/name: Text
            Canvas/Skill/bg/downBg/level: Text
            Canvas/Skill/bg/downBg/buffBg/normal/cur: Text
            Canvas/Skill/bg/downBg/buffBg/normal/exp: Text
            Canvas/Skill/bg/downBg/buffBg/upgrade/cur: Text
            Canvas/Skill/bg/downBg/buffBg/upgrade/next: Text
            Canvas/Skill/bg/downBg/buffBg/upgrade/curExp: Text
            Canvas/Skill/bg/downBg/buffBg/upgrade/nextExp: Text
            Canvas/Skill/bg/downBg/fillBg/fill: Image
            Canvas/Skill/bg/downBg/fillBg/fillText: Text
            Canvas/Skill/bg/downBg/jinxiu: Button
            Canvas/Skill/bg/downBg/jinxiu/price: Text
            Canvas/Skill/bg/downBg/jinxiu/peixunRemain/count: Text
            Canvas/Skill/bg/downBg/jinxiu/peixunRemain/time: Text
            Canvas/Skill/bg/downBg/jinxiuUnlock
            Canvas/Skill/bg/downBg/jinxiuAd: Button
            Canvas/Skill/bg/downBg/tupo: Button
            Canvas/Skill/bg/downBg/tupoAd: Button
            Canvas/Skill/bg/downBg/tupoAd/free
            Canvas/Skill/bg/downBg/tupoAd/Text
            Canvas/Skill/bg/downBg/tupoAd/Image
            Canvas/Skill/bg/downBg/tupoAd/time: Text
            Canvas/Skill/bg/downBg/manjiBtn
            Canvas/Skill/bg/downBg/jinxiuCountAd: Button
            -Canvas/Skill/bg/downBg/GuideFinger"
            + Cells("Canvas/Title/bg/requireBg", ": ; /content: Text; /true/target: Text; /false/target: Text", "cell1", "cell2", "cell3")
            + Cells("Canvas/Skill/bg/skillGrid", ": ; /tool: Image; /unlockTool: Image; /unlockTool/Text: Text; /info/name: Text; /info/level: Text; /selectedBtn: Button; -/selected; /cd/time: Text; /tag: Image; /tag/Text: Text; /upgradeTag", Index(9))
            + Cells("Canvas/Upgrade/bg/equipList", "", Index(10))
            + Cells("Build", "", Enumerable.Range(0, 6).Select(a => "old" + a).ToArray())
            + string.Concat(Enumerable.Range(0, 6).Select(a => Cells("Build/new" + a, "", Index(10))));
        SceneBuilder b = World.Build(spec);
        Sprite[] S(int n) => Enumerable.Range(0, n).Select(_ => new Sprite()).ToArray();
        GameObject audio = Host.Prefab("audio"); audio.AddComponent<AudioSource>();
        b.Get<AudioManager>("Managers").audioSource = audio;
        b.Get<LoadManager>("Managers").loadGo = b["Canvas/Load"];
        var skill = b.Get<SkillManager>("Skill");
        skill.skillSprite1 = S(9); skill.skillSprite2 = S(9); skill.skillSprite3 = S(9);
        skill.skillSpriteShadow = S(9); skill.skillSpriteShadow2 = S(9); skill.tagSprites = S(5);
        GameObject cell = Host.Prefab("skillAddCell");
        cell.AddComponent<SkillCellAnima>();
        foreach (string n in new[] { "image", "text" }) Host.Prefab(n).transform.SetParent(cell.transform, false);
        cell.transform.Find("image").gameObject.AddComponent<Image>(); cell.transform.Find("text").gameObject.AddComponent<Text>();
        skill.skillAddCell = cell;
        var dev = b.Get<DevelopManager>("Develop");
        dev.mask = b.Get<Image>("Canvas/mask");
        dev.mudCountText = b.Get<TextMesh>("Mud");
        dev.viewCamera = b["Main Camera/view"].transform;
        dev.rubPlayCamera = b.Get<Cinemachine.CinemachineVirtualCamera>("Cams/rub");
        dev.oldEquip = Enumerable.Range(0, 6).Select(a => b[$"Build/old{a}"].transform).ToArray();
        dev.newEquip = Enumerable.Range(0, 6).Select(a => b[$"Build/new{a}"].transform).ToArray();
        dev.area1Sprites = S(10); dev.area2Sprites = S(10); dev.area3Sprites = S(10); dev.area4Sprites = S(10); dev.area5Sprites = S(10); dev.area6Sprites = S(10);
        b.Get<TitleManager>("Hub").title = b["Canvas/Title"];
        var area = b.Get<AreaUnlockManager>("Hub");
        // The scene as built: every area shows its lock until InitState reads the title.
        GameObject[] Go(string kind) => Enumerable.Range(0, 5).Select(i => b.Make($"Areas/{kind}{i}")).Select(g => { g.SetActive(kind == "lock" || kind == "cam"); return g; }).ToArray();
        area.oldGos = Go("old"); area.newGos = Go("new"); area.unlockGos = Go("lock"); area.unlockPs = Go("ps");
        area.unlockCameraPos = Go("cam").Select(g => g.transform).ToArray();
        area.titleUnlockImage = S(5);
        area.linyuPs = b.Make("Areas/linyuPs"); area.paozaoPs = b.Make("Areas/paozaoPs"); area.sangnaPs = b.Make("Areas/sangnaPs");
        foreach (GameObject ps in new[] { area.linyuPs, area.paozaoPs, area.sangnaPs }) ps.SetActive(false);
        var plot = b.Get<PlotManager>("Hub");
        plot.lihuiPop = b["Canvas/Lihui"].transform; plot.vipPop = b["Canvas/VipPop"].transform; plot.qiantaiPop = b["Canvas/Qiantai"].transform;
        plot.meiAnimator = b.Make("Mei").AddComponent<Animator>();
        plot.vip1Person = b.Make("People/vip1"); plot.vip2Person = b.Make("People/vip2"); plot.normalPerson = b.Make("People/normal");
        b.Get<OnlineManager>("Hub").flySkillExp = Host.Prefab("flyExp").transform;
        GameObject tip = Host.Prefab("tip");
        b.Make("tipText").transform.SetParent(tip.transform, false);
        tip.transform.GetChild(0).gameObject.AddComponent<Text>();
        Host.Resources["tip"] = tip;
        more?.Invoke(b);
        b.Load();
        LevelData.Instance.returnMain = true; // back on the main view, as from a level
        return b;
    }

    /// <summary>The texts of the tips shown now.</summary>
    static string[] Tips() => GameObject.Find("Canvas").transform.Cast<Transform>().Where(t => t.name.StartsWith("tip"))
        .Select(t => t.GetComponentInChildren<Text>().text).ToArray();
    static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();
    static bool Active(string path) => GameObject.Find(path) != null;

    /// <summary>A player at title 1 who meets its three requirements: exp 10/10, 搓背 at
    /// level 2, one item built.</summary>
    static void ReadyForTitle2()
    {
        ES3.Save("totalLevel", 8);
        ES3.Save("titleExp", 10);
        ES3.Save("toolLevel0", 2);
        ES3.Save("equip0_0", true);
    }

    [Fact]
    public void J7_promotion_unlocks_the_next_skill_and_the_shower_area_which_stays_unlocked_after_a_reload()
    {
        ReadyForTitle2();
        Hub();
        Host.Run(1f);
        AreaUnlockManager areas = AreaUnlockManager.Instance;
        Assert.False(areas.CheckUnlock("淋浴区"));
        Assert.True(Active("Canvas/Common/bg/title/Image/titlePoint"));
        Assert.Equal("搓澡学徒", Get<Text>("Canvas/Common/bg/title/name").text);

        Assert.True(Host.Click("Canvas/Common/bg/title"));
        Assert.Equal("搓澡学徒", Get<Text>("Canvas/Title/bg/curTitle").text);
        Assert.Equal("搓澡工", Get<Text>("Canvas/Title/bg/nextTitle").text);
        Assert.Equal("淋浴区", Get<Text>("Canvas/Title/bg/grid/areaBg/areaName").text);
        Assert.Equal("挤痘", Get<Text>("Canvas/Title/bg/grid/imageBg/skillName").text);
        Assert.Equal("搓背等级达到", Get<Text>("Canvas/Title/bg/requireBg/cell1/content").text);
        Assert.Equal("2/2", Get<Text>("Canvas/Title/bg/requireBg/cell1/true/target").text);
        Assert.Equal("1/1", Get<Text>("Canvas/Title/bg/requireBg/cell2/true/target").text);
        Assert.False(Active("Canvas/Title/bg/requireBg/cell3"));

        Assert.True(Host.Click("Canvas/Title/bg/upgrade"));
        Assert.Equal(2, ES3.Load("titleLevel", 1));
        Assert.True(ES3.Load("toolUnlock1", false));
        Assert.Equal("Lv.2", Get<Text>("Canvas/Common/bg/title/level").text);
        Assert.Equal("挤痘技能", Get<Text>("Canvas/Title/upgradePop/name").text);
        Assert.True(Host.Click("Canvas/Title/upgradePop/claim"));
        Assert.False(Active("Canvas/Title"));
        Assert.True(Active("Canvas/StartGame")); // the first promotion goes back to work
        Host.Run(3f);
        Assert.True(areas.CheckUnlock("淋浴区"));
        Assert.False(Active("Areas/lock0"));
        Assert.Equal("10/25", Get<Text>("Canvas/Common/bg/title/progress/fillBg/fillText").text);

        Assert.Empty(Host.Errors);
        Host.Reset();
        Hub();
        Host.Run(1f);
        Assert.True(AreaUnlockManager.Instance.CheckUnlock("淋浴区"));
        Assert.True(Active("Areas/new0") && Active("Areas/linyuPs") && !Active("Areas/lock0"));
        Assert.False(AreaUnlockManager.Instance.CheckUnlock("泡澡区"));
        Assert.Equal("Lv.2", Get<Text>("Canvas/Common/bg/title/level").text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J7_title_is_refused_while_a_requirement_is_short_and_stops_at_the_top()
    {
        ReadyForTitle2();
        ES3.Save("equip0_0", false); // nothing built yet
        ES3.Save("titleExp", 3);
        Hub();
        Host.Run(1f);
        Assert.Equal("3/10", Get<Text>("Canvas/Common/bg/title/progress/fillBg/fillText").text);
        Assert.Equal(0.3f, Get<Image>("Canvas/Common/bg/title/progress/fillBg/fill").fillAmount, 3);
        Assert.False(Active("Canvas/Common/bg/title/Image"));
        Assert.False(Active("Canvas/Common/bg/title/Image/titlePoint"));

        TitleManager.Instance.OpenTitle();
        Assert.Equal("0/1", Get<Text>("Canvas/Title/bg/requireBg/cell2/false/target").text);
        Assert.True(Host.Click("Canvas/Title/bg/upgradeNot"));
        Assert.Contains("好评不足，干活可以获得好评", Tips());
        Assert.True(Host.Click("Canvas/Title/bg/backBtn"));
        Assert.False(Active("Canvas/Title"));
        Assert.Equal(0, LevelData.Instance.inPopCount);

        ES3.Save("titleExp", 10);
        TitleManager.Instance.UpdateTitleProgress();
        TitleManager.Instance.OpenTitle();
        Assert.True(Host.Click("Canvas/Title/bg/upgrade"));
        Assert.Contains("条件不满足", Tips());
        Assert.Equal(1, ES3.Load("titleLevel", 1));

        Assert.Empty(Host.Errors);
        Host.Reset();
        ES3.Save("FemaleWork", true); // the women's bath is open
        ES3.Save("titleLevel", 9);
        ES3.Save("titleExp", 400);
        Hub();
        Host.Run(1f);
        Assert.Equal("MAX", Get<Text>("Canvas/Common/bg/title/Image/Text").text);
        TitleManager.Instance.OpenTitle();
        Assert.Equal("???", Get<Text>("Canvas/Title/bg/nextTitle").text);
        Assert.False(Active("Canvas/Title/bg/upgrade"));
        Assert.False(Active("Canvas/Title/bg/grid/areaBg"));
        for (int i = 0; i < 5; i++) Assert.True(Active($"Areas/old{i}")); // every area reached
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J7_area_taps_give_the_lock_tip_or_enter_the_work_page()
    {
        ES3.Save("totalLevel", 8);
        ES3.Save("titleLevel", 2);
        Hub();
        Host.Run(1f);
        void Tap(string area) { Host.MouseDown(GameObject.Find("Areas/" + area)); Host.MouseUp(GameObject.Find("Areas/" + area)); }

        Tap("nicun");
        Assert.Equal(new[] { "Lv.4 解锁区域" }, Tips());
        Tap("linyu"); // unlocked at title 2: no tip
        Assert.Single(Tips());
        Host.Pointer(new Vector3(50, 0, 0)); // a drag, not a tap
        Host.MouseUp(GameObject.Find("Areas/nicun"));
        Assert.Single(Tips());
        Host.Pointer(Vector3.zero);
        Tap("cuozao");
        Assert.True(Active("Canvas/StartGame"));
        Assert.False(Active("Canvas/Main"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J7_money_pops_rise_from_title_2_and_over_the_bath_from_title_3()
    {
        void Pos(SceneBuilder b)
        {
            var money = b.Make("Money").AddComponent<MoneyUpManager>();
            money.posParent = b.Make("Money/pos").transform;
            b.Make("Money/pos/linyu"); b.Make("Money/pos/paozao");
            money.moneyUp = Host.Prefab("moneyUp");
        }
        ES3.Save("titleLevel", 1);
        Transform pos = Hub(Pos)["Money/pos"].transform;
        Host.Run(8f);
        Assert.Equal(0, pos.GetChild(0).childCount);
        Assert.Empty(Host.Errors);

        Host.Reset();
        ES3.Save("titleLevel", 2);
        pos = Hub(Pos)["Money/pos"].transform;
        Host.Run(7.5f); // the first pop comes 4 to 7 s after the start
        Assert.Equal(1, pos.GetChild(0).childCount);
        Assert.Equal(0, pos.GetChild(1).childCount);
        Assert.Empty(Host.Errors);
    }

    /// <summary>A player with skills and training open (guides done) and the skill page open.</summary>
    static void SkillPage(int money)
    {
        ES3.Save("totalLevel", 8);
        ES3.Save("peixunGuide", true);
        ES3.Save("SkillGuide", true);
        ES3.Save("money", money);
        Hub();
        Host.Run(1f);
        Assert.True(Host.Click("Canvas/Main/skill"));
    }
    const string Down = "Canvas/Skill/bg/downBg/";

    [Fact]
    public void J8_training_spends_coins_and_a_charge_and_a_breakthrough_cooldown_raises_the_level_and_unlocks_the_skin()
    {
        ES3.Save("toolLevel0", 3);
        ES3.Save("toolExp0", 25);
        SkillPage(2500);
        Assert.Equal("25/30", Get<Text>(Down + "fillBg/fillText").text);
        Assert.Equal("10/10", Get<Text>(Down + "jinxiu/peixunRemain/count").text);

        Assert.True(Host.Click(Down + "jinxiu"));
        Assert.Equal(500, ES3.Load("money", 0));
        Assert.Equal(9, ES3.Load("peixunCount", 10));
        Assert.Equal(30, ES3.Load("toolExp0", 0));
        Assert.Equal("140", Get<Text>(Down + "buffBg/upgrade/cur").text);
        Assert.Equal("160", Get<Text>(Down + "buffBg/upgrade/next").text);
        Assert.False(Active(Down + "jinxiu"));

        Assert.True(Host.Click(Down + "tupo")); // 5 minutes at level 3
        Assert.Equal(300, SkillRemainTimeManager.Instance.GetRemainTime(0), 1f);
        Assert.True(Active(Down + "tupoAd"));
        Host.Run(5f);
        Assert.True(Active("Canvas/Skill/bg/skillGrid/0/cd"));
        Assert.Equal("00:04:54", Get<Text>(Down + "tupoAd/time").text);
        Host.Run(297f, 0.5f);
        Assert.Equal(4, ES3.Load("toolLevel0", 1));
        Assert.Equal(2, ES3.Load("toolSkinLevel0", 1));
        Assert.Same(SkillManager.Instance.skillSprite2[0], Get<Image>("Canvas/Skill/bg/skillGrid/0/tool").sprite);
        Assert.Equal("等级4", Get<Text>("Canvas/Skill/bg/skillGrid/0/info/level").text);
        Assert.Equal("首席", Get<Text>("Canvas/Skill/bg/skillGrid/0/tag/Text").text);
        Assert.Equal(10, ES3.Load("peixunCount", 10)); // a charge came back after 300 s

        Assert.True(Host.Click(Down + "jinxiu")); // 500 coins are too few
        Assert.Contains("金币不够", Tips());
        Assert.Equal(30, ES3.Load("toolExp0", 0));
        Assert.Equal(10, ES3.Load("peixunCount", 10));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J8_a_cooldown_that_ends_while_the_game_is_closed_still_levels_up_and_unlocks_the_skin()
    {
        ES3.Save("toolLevel2", 3);
        ES3.Save("toolRemainTime2", 100);
        ES3.Save("toolRemainTime1", 1000);
        ES3.Save("peixunCount", 7);
        Hub();
        Host.Run(1f);
        Host.ApplicationQuit();
        Host.Reset();
        UnbiasedTime.Offset = System.TimeSpan.FromSeconds(700); // closed for 700 s

        Hub();
        Host.Run(1f);
        Assert.Empty(Host.Errors);
        Assert.Equal(4, ES3.Load("toolLevel2", 1));
        Assert.Equal(2, ES3.Load("toolSkinLevel2", 1));
        Assert.InRange(ES3.Load("toolRemainTime1", 0), 280, 300); // still running
        Assert.Equal(1, ES3.Load("toolLevel1", 1));
        Assert.Equal(9, ES3.Load("peixunCount", 10)); // two charges for 700 s
        Assert.Empty(Host.Errors);

        Host.ApplicationPause(true);
        UnbiasedTime.Offset += System.TimeSpan.FromSeconds(1000);
        Host.ApplicationPause(false);
        Host.Run(1f);
        Assert.Equal(2, ES3.Load("toolLevel1", 1));
        Assert.Equal(10, ES3.Load("peixunCount", 10)); // no more than ten
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J8_ads_skip_a_cooldown_and_refill_the_charges_only_when_one_is_ready()
    {
        ES3.Save("toolExp0", 5);
        SkillPage(5000);
        Assert.True(Host.Click(Down + "tupo")); // 1 minute at level 1
        Assert.True(Host.Click(Down + "tupoAd"));
        Assert.Contains("广告未准备好", Tips());
        Host.Run(5f);
        Assert.Equal(1, ES3.Load("toolLevel0", 1));

        Together.TGSDK.SetAdReady(true);
        Assert.True(Host.Click(Down + "tupoAd"));
        Host.Run(3f);
        Assert.Equal(2, ES3.Load("toolLevel0", 1));
        Assert.Equal(1, ES3.Load("totalAdCount", 0));

        ES3.Save("peixunCount", 0);
        SkillManager.Instance.UpdatePeixunUi();
        Assert.True(Host.Click(Down + "jinxiu"));
        Assert.Contains("培训次数不够", Tips());
        Assert.Equal(5000, ES3.Load("money", 0));
        Assert.True(Host.Click(Down + "jinxiuCountAd"));
        Host.Run(1f);
        Assert.Equal(10, ES3.Load("peixunCount", 0));
        Assert.False(Active(Down + "jinxiuCountAd"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J8_a_maxed_skill_shows_max_and_the_settled_skill_pops_show_each_skin()
    {
        ES3.Save("toolLevel0", 10);
        ES3.Save("toolExp0", 300);
        ES3.Save("toolSkinLevel0", 3);
        ES3.Save("toolUnlock1", true);
        ES3.Save("totalLevel", 8);
        Hub(b =>
        {
            LevelData data = b.Get<LevelData>("Managers"); // back from a level that trained two skills
            data.settleSkillIndex = new System.Collections.Generic.List<int> { 0, 1 };
            data.settleSkillCount = new System.Collections.Generic.List<int> { 1, 2 };
        });
        Host.Run(0.6f);
        Transform pops = GameObject.Find("Canvas/Main/skill/skillAddAnima").transform;
        Assert.Equal(2, pops.childCount);
        Assert.Same(SkillManager.Instance.skillSprite3[0], pops.GetChild(0).Find("image").GetComponent<Image>().sprite);
        Assert.Same(SkillManager.Instance.skillSprite1[1], pops.GetChild(1).Find("image").GetComponent<Image>().sprite);
        Assert.Equal("+2", pops.GetChild(1).Find("text").GetComponent<Text>().text);
        Host.Run(1.5f);
        Assert.Equal(0, pops.childCount);
        Assert.Null(LevelData.Instance.settleSkillIndex);

        Assert.True(Host.Click("Canvas/Main/skill"));
        Assert.Equal("max", Get<Text>(Down + "fillBg/fillText").text);
        Assert.True(Active(Down + "manjiBtn"));
        Assert.False(Active("Canvas/Skill/bg/skillGrid/0/upgradeTag"));
        Assert.Empty(Host.Errors);
    }
}
