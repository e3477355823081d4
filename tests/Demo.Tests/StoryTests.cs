using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The story map ("MainScene": J39) and the level-complete screen (J40).</summary>
public class StoryTests : EngineTest
{
    // The map: child 0 holds the area roots, children 1-3 the areas' ten slots, each slot its
    // variants V0-V3 (with the inner objects the event animations switch).
    static string MapSpec()
    {
        var s = new StringBuilder("Scene: Animator, New_AniEvent\nScene/Actors/A1\nScene/Actors/A2\nScene/Actors/A3\n");
        for (int a = 1; a <= 3; a++) for (int i = 1; i <= 10; i++) for (int v = 0; v < 4; v++) for (int c = 0; c < 3; c++) for (int g = 0; g < 2; g++)
            s.Append($"Scene/Area{a}/S{i}/V{v}/C{c}/G{g}: Animator\n");
        return s + "Scene/Players/P1: Animator\nScene/Players/P2: Animator\nScene/Players/P3: Animator\nScene/Players/Customer: Animator";
    }

    const string MainUISpec = @"
        UI: RectTransform, New_MainUI
        UI/area: Text
        UI/coin: Text
        UI/talk/t: Text
        UI/pro: Image
        UI/slider: Text
        UI/play: RectTransform, Image, Button
        UI/event: RectTransform, Image, Button
        UI/playHand: RectTransform, Hand
        UI/playHand/img: Image
        UI/eventHand: RectTransform, Hand
        UI/eventHand/img: Image
        UI/buy/close: Button
        UI/buy/b0: Button
        UI/buy/b0/t: Text
        UI/buy/b0/img: Image
        UI/buy/b0/pay
        UI/buy/b0/free
        UI/buy/b1: Button
        UI/buy/b1/t: Text
        UI/buy/b1/img: Image
        UI/buy/b1/pay
        UI/buy/b1/free
        UI/buy/b2: Button
        UI/buy/b2/t: Text
        UI/buy/b2/img: Image
        UI/buy/b2/pay
        UI/buy/b2/free
        UI/buy/ad: Button
        UI/buy/ad/t: Text
        UI/ev/close: Button
        UI/ev/text: Text
        UI/ev/left: Button
        UI/ev/left/t: Text
        UI/ev/right: Button
        UI/ev/right/t: Text
        UI/addCoin: Button
        UI/addCoin/t: Text";

    const string CompleteSpec = @"
        CUI: RectTransform, Canvas, New_CompleteUI
        CUI/coin: Text
        CUI/day: Text
        CUI/ratio: Text
        CUI/mask: Image
        CUI/title: Text, New_Text
        CUI/GetCoin/ads: CanvasGroup, Button
        CUI/GetCoin/ads/t: Text
        CUI/GetCoin/no: CanvasGroup, Button
        CUI/info: CanvasGroup
        CUI/info/t: Text
        CUI/noAds: CanvasGroup, Button
        CUI/GetSkin/gift: CanvasGroup, Button
        CUI/GetSkin/skip: CanvasGroup, Button
        CUI/skinPos
        CUI/giftBox
        CUI/skins
        CUI/coinAni: Animator
        CUI/p0
        CUI/p1";

    const string MainSceneSpec = @"
        Creator: InstanceCreator
        LevelData: LevelData
        Main Camera#MainCamera: Camera, MobileTouchCamera, Animator, New_CameraAni
        MSMgr: MSMgr";

    // ---- the host's part: prefabs in Resources and the scenes' objects ----

    static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);

    /// <summary>Sets inspector fields "field=path; list=path|path" to the objects (or their
    /// component of the field's type) built at those paths.</summary>
    static void Wire(object target, SceneBuilder b, string pairs)
    {
        foreach (string pair in pairs.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            string[] kv = pair.Split('=');
            FieldInfo f = target.GetType().GetField(kv[0].Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object Of(Type t, string p) => t == typeof(GameObject) ? b[p.Trim()] : (object)b[p.Trim()].GetComponent(t);
            if (f.FieldType.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(f.FieldType);
                foreach (string p in kv[1].Split('|')) list.Add(Of(f.FieldType.GetGenericArguments()[0], p));
                f.SetValue(target, list);
            }
            else f.SetValue(target, Of(f.FieldType, kv[1]));
        }
    }

    static void Clips(Animator a, params (string name, float length)[] clips) =>
        a.runtimeAnimatorController.animationClips = clips.Select(c => new AnimationClip { name = c.name, length = c.length }).ToArray();

    static void Hide(SceneBuilder b, params string[] paths) { foreach (string p in paths) b[p].SetActive(false); }

    /// <summary>The prefabs the story loads by name, and the scenes it switches between.</summary>
    static void Register()
    {
        // A fresh program: the game's static caches are empty.
        Utils.prefabsDic.Clear();
        Utils.spriteDic.Clear();
        InstanceCreator.IsHaveUsed = false;
        GameObject global = Host.Prefab("Global");
        global.AddComponent<Global>();

        SceneBuilder map = SceneBuilder.Build(MapSpec());
        Clips(map.Get<Animator>("Scene"), ("AreaStartAni_1", 3f), ("AreaStartAni_2", 2f), ("PlayBtnAni", 1f),
            ("Area_1_Index_1_Before", 1f), ("Area_1_Index_1_After", 1f));
        Wire(map.Get<New_AniEvent>("Scene"), map, "BtnAni_Customer=Scene/Players/Customer; Area1_StartAni_Player=Scene/Players/P1; area2_Player=Scene/Players/P2; area3_Player=Scene/Players/P3");
        Host.Resources["New_MainScene"] = map["Scene"];

        SceneBuilder ui = SceneBuilder.Build(MainUISpec);
        Wire(ui.Get<New_MainUI>("UI"), ui, @"areaText=UI/area; coinText=UI/coin; TextGroup=UI/talk; proValue=UI/pro; sliderText=UI/slider;
            playBtn=UI/play; eventBtn=UI/event; closeBtn=UI/buy/close; butBtnGroup=UI/buy; buyBtn=UI/buy/b0|UI/buy/b1|UI/buy/b2;
            buyBtnText=UI/buy/b0/t|UI/buy/b1/t|UI/buy/b2/t; buyBtnImg=UI/buy/b0/img|UI/buy/b1/img|UI/buy/b2/img;
            eventBtnGroup=UI/ev; eventCloseBtn=UI/ev/close; eventText=UI/ev/text; eventLeftBtn=UI/ev/left; eventLeftBtn_Text=UI/ev/left/t;
            eventRigthBtn=UI/ev/right; eventRightBtn_Text=UI/ev/right/t; AddCoinADS_Btn=UI/buy/ad; AddCoinADS_Btn_Text=UI/buy/ad/t;
            buyGroupList=UI/buy/b0/pay|UI/buy/b1/pay|UI/buy/b2/pay; freeGroupList=UI/buy/b0/free|UI/buy/b1/free|UI/buy/b2/free");
        Wire(ui.Get<Hand>("UI/playHand"), ui, "trans=UI/play");
        Wire(ui.Get<Hand>("UI/eventHand"), ui, "trans=UI/event");
        ui.Get<Hand>("UI/eventHand").isEvent = true;
        Hide(ui, "UI/talk", "UI/buy", "UI/ev", "UI/ev/right", "UI/playHand/img", "UI/eventHand/img");
        Host.Resources["MainUI"] = ui["UI"];

        SceneBuilder talk = SceneBuilder.Build("Talk: RectTransform, TalkControl\nTalk/text: Text\nTalk/hand: Image");
        Wire(talk.Get<TalkControl>("Talk"), talk, "text=Talk/text; hand=Talk/hand");
        Host.Resources["TalkUI"] = talk["Talk"];

        SceneBuilder done = SceneBuilder.Build(CompleteSpec);
        Wire(done.Get<New_CompleteUI>("CUI"), done, @"coinText=CUI/coin; dayText=CUI/day; GiftBoxRatio=CUI/ratio; proMask=CUI/mask;
            InfoText2=CUI/info/t; Coin_ADSBtnText=CUI/GetCoin/ads/t; Coin_ADSBtn=CUI/GetCoin/ads; Coin_NOADSBtn=CUI/GetCoin/no;
            Gift_ADSBtn=CUI/GetSkin/gift; SkipGiftBtn=CUI/GetSkin/skip; Coin_NoADS_Btn=CUI/noAds; GetCoinGroup=CUI/GetCoin; GetSkin=CUI/GetSkin;
            infoGrop=CUI/info; coin_adsbtn=CUI/GetCoin/ads; coin_noadsbtn=CUI/GetCoin/no; gift_adsbtn=CUI/GetSkin/gift;
            gift_noadsbtn=CUI/GetSkin/skip; coin_noADS_Btn=CUI/noAds; skinPos=CUI/skinPos; giftBox=CUI/giftBox; skinGroup=CUI/skins;
            coinAniGroup=CUI/coinAni; partiList=CUI/p0|CUI/p1");
        Set(done.Get<New_Text>("CUI/title"), "TID", "TID_11");
        Clips(done.Get<Animator>("CUI/coinAni"), ("Complete_CoinAni", 1f));
        Hide(done, "CUI/GetCoin", "CUI/info", "CUI/noAds", "CUI/GetSkin", "CUI/coinAni", "CUI/p0", "CUI/p1");
        Host.Resources["CompleteUI"] = done["CUI"];

        Host.Scenes["MainScene"] = () =>
        {
            SceneBuilder b = World.Build(MainSceneSpec);
            b.Get<InstanceCreator>("Creator").instances = new[] { global };
            Clips(b.Get<Animator>("Main Camera"), ("Area1_StartCamera", 1f));
            b.Load();
        };
        Host.Scenes["RubBack"] = () =>
        {
            SceneBuilder b = SceneBuilder.Build("Creator: InstanceCreator\nMain Camera#MainCamera: Camera");
            b.Get<InstanceCreator>("Creator").instances = new[] { global };
            b.Load();
        };
    }

    /// <summary>A saved game (PlayerPrefs "New_Save") made through GameData itself.</summary>
    static void SaveGame(int level, int coins, Action<GameData> edit = null)
    {
        Utils.InitForm();
        var d = new GameData(Utils.devForm) { firstIn = 1 };
        for (int i = 1; i < level; i++) d.AddLevel();
        d.AddCoins(coins);
        edit?.Invoke(d);
        d.Save();
    }

    static void Open(string scene)
    {
        Register();
        Host.LoadScene(scene);
        Host.Step();
    }

    static GameData Data => Global.ins.data;
    static GameObject UI(string path) => MSMgr.ins.ui.transform.Find(path).gameObject;
    static string Txt(string path) => UI(path).GetComponent<Text>().text;
    static GameObject Slot(int area, int slot, int variant) => MSMgr.ins.GetSceneSlot(area, slot, variant).gameObject;
    static New_AniEvent AniEvent => MSMgr.ins.scene.GetComponent<New_AniEvent>();

    /// <summary>A tap: the button goes down for a frame, then up for a moment.</summary>
    static void Tap() { Host.Mouse(0, true); Host.Step(); Host.Mouse(0, false); Host.Run(0.2f); }

    // ---- J39 ----

    [Fact]
    public void J39_buying_an_event_spends_coins_shows_its_variant_moves_on_and_is_kept()
    {
        SaveGame(3, 1000);
        Open("MainScene");
        Host.Run(1.5f);
        Assert.Equal(-1, Data.GetEventStatus(1, 1));
        Assert.True(UI("event").activeSelf);
        Assert.Equal("Sprite/BuyImg", UI("event").GetComponent<Image>().sprite.name);

        Assert.True(Host.Click("UI(Clone)/event"));
        Host.Run(0.3f);
        Assert.True(UI("buy").activeSelf);
        Assert.Equal(new[] { "100", "150", "200" }, new[] { "b0", "b1", "b2" }.Select(b => Txt("buy/" + b + "/t")));
        Assert.True(Host.Click("UI(Clone)/buy/b1"));
        Assert.Equal(850, Data.GetCoins());
        Assert.Equal(2, Data.GetEventStatus(1, 1));
        Host.Run(3f);

        Assert.True(Slot(1, 1, 2).activeSelf);
        Assert.False(Slot(1, 1, 1).activeSelf);
        Assert.Equal(2, Data.CurEventIndex);
        Assert.Equal(-1, Data.GetEventStatus(1, 2));
        Assert.Equal("850", Txt("coin"));
        Assert.Equal("1/10", Txt("slider"));
        Assert.True(UI("play").activeSelf && UI("event").activeSelf);

        // The progress is in the save: a restart restores the bought variant.
        Host.Reset();
        Open("MainScene");
        Assert.Equal(850, Data.GetCoins());
        Assert.Equal(2, Data.CurEventIndex);
        Assert.True(Slot(1, 1, 2).activeSelf);

        Assert.True(Host.Click("UI(Clone)/play"));
        Host.Step();
        Assert.Equal("RubBack", Host.ActiveScene);
        Assert.Equal(3, LevelData.Instance.playLevel);
        Assert.True(LevelData.Instance.changeSettle);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J39_too_few_coins_disables_an_option_until_the_coins_are_there()
    {
        SaveGame(3, 120, d => { d.NextEvent(); d.NextEvent(); }); // area 1 slot 3: a single event for 200
        Open("MainScene");
        Host.Run(1.5f);
        Assert.Equal("Sprite/EventImg", UI("event").GetComponent<Image>().sprite.name);
        Assert.False(UI("buy/b1/pay").activeSelf);
        Assert.True(UI("buy/b1/free").activeSelf);

        Host.Click("UI(Clone)/event");
        Host.Run(0.3f);
        Assert.Equal("水管漏水了，花钱请师傅来修吧！", Txt("ev/text"));
        Assert.False(UI("ev/left").GetComponent<Button>().interactable);
        Assert.True(UI("ev/right").activeSelf);
        Assert.Equal("+200", Txt("ev/right/t"));
        Assert.False(Host.Click("UI(Clone)/ev/left"));
        Assert.True(Host.Click("UI(Clone)/ev/close"));

        Data.AddCoins(200);
        Host.Click("UI(Clone)/event");
        Host.Run(0.3f);
        Assert.False(UI("ev/right").activeSelf);
        Assert.True(Host.Click("UI(Clone)/ev/left"));
        Host.Run(2f);
        Assert.Equal(120, Data.GetCoins());
        Assert.Equal(1, Data.GetEventStatus(1, 3));
        Assert.True(Slot(1, 3, 2).activeSelf);
        Assert.Equal(4, Data.CurEventIndex);

        // A three-option purchase (250, 300, 350): the dear ones stay off until the coins come.
        Data.AddCoins(130);
        Host.Click("UI(Clone)/event");
        Host.Run(0.3f);
        Assert.Equal(new[] { true, false, false }, new[] { "b0", "b1", "b2" }.Select(b => UI("buy/" + b).GetComponent<Button>().interactable));
        Assert.True(UI("buy/ad").activeSelf);
        Host.Click("UI(Clone)/buy/close");
        Data.AddCoins(1000);
        Host.Click("UI(Clone)/event");
        Host.Run(0.3f);
        Assert.All(new[] { "b0", "b1", "b2" }, b => Assert.True(UI("buy/" + b).GetComponent<Button>().interactable));
        Assert.False(UI("buy/ad").activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J39_the_last_event_of_an_area_plays_the_next_areas_start_and_its_talk()
    {
        SaveGame(5, 1000, d =>
        {
            for (int i = 1; i <= 9; i++) d.SetEventStatus(1, i, 1);
            for (int i = 1; i <= 9; i++) d.NextEvent();
        });
        Open("MainScene");
        Host.Run(1f);
        Assert.True(Slot(1, 3, 2).activeSelf); // restored: event slots after their event
        Assert.True(Slot(1, 9, 1).activeSelf);
        Host.Click("UI(Clone)/event");
        Host.Run(0.3f);
        Host.Click("UI(Clone)/buy/b2");
        Host.Run(1.5f);

        Assert.Equal(350, Data.GetCoins());
        Assert.Equal((2, 1), (Data.CurAreaIndex, Data.CurEventIndex));
        Assert.Contains("AreaStartAni_2", MSMgr.ins.scene.GetComponent<Animator>().triggers);
        Assert.False(MSMgr.ins.ui.gameObject.activeSelf);
        // The clip's events, as the animator sends them.
        AniEvent.Area2_StartAni_Start();
        AniEvent.Area2_StartAni_Camera();
        AniEvent.Area2_StartAni_End();
        Tap();
        Assert.Equal("扩建了VIP休息区，给顾客提供更好的服务", GameObject.Find("Talk(Clone)/text").GetComponent<Text>().text);
        Tap();
        Host.Run(1f);
        Assert.Null(GameObject.Find("Talk(Clone)"));
        Assert.True(MSMgr.ins.ui.gameObject.activeSelf);
        Assert.True(MSMgr.ins.scene.Find("Actors/A2").gameObject.activeSelf);
        Assert.False(MSMgr.ins.scene.Find("Players/P2").gameObject.activeSelf);
        Assert.Equal("2", Txt("area"));
        Assert.Equal("0/10", Txt("slider"));
        Assert.Equal(-1, Data.GetEventStatus(2, 1));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J39_first_launch_plays_the_intro_talk_then_level_1_plays_RubBack()
    {
        Open("MainScene");
        Assert.Equal(1, Data.GetLevel());
        Assert.Contains("AreaStartAni_1", MSMgr.ins.scene.GetComponent<Animator>().triggers);
        Assert.False(MSMgr.ins.ui.gameObject.activeSelf);

        AniEvent.Area1_StartCamera();
        Assert.True(Camera.main.GetComponent<Animator>().enabled);
        AniEvent.Area1_StartAni_ToTalk();
        Host.Run(0.3f);
        Text line = GameObject.Find("Talk(Clone)/text").GetComponent<Text>();
        Assert.InRange(line.text.Length, 2, 5); // typed a character every 0.1 s
        Assert.True(GameObject.Find("Talk(Clone)/hand").activeSelf);
        Tap();
        Assert.Equal("看起来就是这里了，爷爷留给我的洗浴中心...", line.text);
        Tap(); Tap(); Tap();
        Assert.Null(GameObject.Find("Talk(Clone)"));
        Assert.Contains("AreaStartAni_1_2", MSMgr.ins.scene.GetComponent<Animator>().triggers);

        // The clip ends before its full length has passed.
        AniEvent.Area1_StartAni_End();
        Host.Step();
        Assert.True(MSMgr.ins.ui.gameObject.activeSelf);
        Assert.True(MSMgr.ins.scene.Find("Actors/A1").gameObject.activeSelf);
        Assert.True(UI("play").activeSelf);
        Assert.False(UI("event").activeSelf);
        Assert.True(UI("playHand/img").activeSelf);
        Assert.Equal("这里虽然很破旧，但也有客人，我们来开始接客吧", Txt("talk/t"));
        Assert.Equal(1, GameData.Load().firstIn);
        Host.Run(0.5f);
        Assert.False(Camera.main.GetComponent<Animator>().enabled); // the camera clip is over

        Host.Click("UI(Clone)/play");
        Assert.Contains("PlayBtnAni", MSMgr.ins.scene.GetComponent<Animator>().triggers);
        Host.Run(1.2f);
        Assert.Equal("RubBack", Host.ActiveScene);
        Assert.Equal(1, LevelData.Instance.playLevel);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J39_level_2_talks_first_then_the_first_purchase_opens_the_play_button()
    {
        SaveGame(2, 100, d => d.SetEventStatus(1, 1, -1));
        Open("MainScene");
        Assert.False(UI("play").activeSelf);
        Assert.False(GameObject.Find("Talk(Clone)").transform.Find("hand").gameObject.activeSelf);
        Tap();
        Assert.Equal("赚到了第一笔钱，先来改造下装修吧！", GameObject.Find("Talk(Clone)/text").GetComponent<Text>().text);
        Tap();
        Host.Run(1f);
        Assert.True(UI("event").activeSelf);
        Assert.True(UI("eventHand/img").activeSelf);
        Assert.False(UI("playHand/img").activeSelf);

        Host.Click("UI(Clone)/event");
        Host.Run(0.3f);
        Assert.True(Host.Click("UI(Clone)/buy/b0"));
        Host.Run(3f);
        Assert.Equal(0, Data.GetCoins());
        Assert.True(UI("play").activeSelf);
        Assert.False(UI("event").activeSelf);
        Assert.True(UI("playHand/img").activeSelf);
        Assert.Equal("装修还需要更多的钱，我们继续接客赚钱吧", Txt("talk/t"));
        Assert.Empty(Host.Errors);
    }

    // ---- J40 ----

    static New_CompleteUI Complete()
    {
        // As MainManager does once the level's last body is done.
        New_CompleteUI ui = Utils.LoadPrefabs("CompleteUI").GetComponent<New_CompleteUI>();
        ui.Init();
        return ui;
    }

    [Fact]
    public void J40_level_complete_pays_raises_the_level_fills_the_bar_and_returns_to_the_map()
    {
        SaveGame(1, 0);
        Open("RubBack");
        New_CompleteUI done = Complete();
        Transform t = done.transform;
        Assert.Equal(100, Data.GetCoins());
        Assert.Equal(2, Data.GetLevel());
        Assert.Equal("第1天", t.Find("day").GetComponent<Text>().text);
        Assert.Equal("100", t.Find("info/t").GetComponent<Text>().text);
        Host.Run(3f);
        Assert.Equal("完 成", t.Find("title").GetComponent<Text>().text);
        Assert.Equal("20%", t.Find("ratio").GetComponent<Text>().text);
        Assert.Equal(0.2f, t.Find("mask").GetComponent<Image>().fillAmount, 3);
        Assert.True(t.Find("p1").gameObject.activeSelf);
        Assert.True(t.Find("noAds").gameObject.activeSelf);
        Assert.False(t.Find("GetSkin").gameObject.activeSelf);

        Assert.True(Host.Click("CUI(Clone)/noAds"));
        Host.Run(1.7f);
        Assert.Equal("MainScene", Host.ActiveScene);
        Assert.Equal(2, GameData.Load().GetLevel());
        Assert.Equal(100, GameData.Load().GetCoins());
        Assert.Equal(2, Global.ins.data.GetLevel());
        Assert.NotNull(MSMgr.ins.ui);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J40_a_full_skin_bar_grants_the_next_skin_and_all_skins_keep_it_full()
    {
        SaveGame(6, 0, d => { for (int i = 0; i < 4; i++) d.AddSkinPro(); });
        Open("RubBack");
        Transform t = Complete().transform;
        Assert.Equal(125, Data.GetCoins());
        Assert.Equal(0, Data.SkinPro);
        Assert.Equal(2, Data.GetSkinStatus(0));
        Host.Run(2f);
        Assert.Equal("100%", t.Find("ratio").GetComponent<Text>().text);
        Assert.True(t.Find("GetSkin").gameObject.activeSelf);
        Host.Run(2f);
        Assert.True(Host.Click("CUI(Clone)/GetSkin/skip"));
        Assert.True(t.Find("GetCoin/no").gameObject.activeSelf);
        Assert.Equal(2, GameData.Load().GetSkinStatus(0));

        // Every skin owned: the bar stays full and the level's coins are paid as before.
        Host.Reset();
        SaveGame(7, 0, d => { for (int i = 0; i < 8; i++) d.SetSkinStatus(i, 3); });
        Open("RubBack");
        t = Complete().transform;
        Assert.Equal("100%", t.Find("ratio").GetComponent<Text>().text);
        Assert.Equal(0, Data.SkinPro);
        Assert.Equal(130, Data.GetCoins());
        Assert.Equal(8, Data.GetLevel());
        Assert.Empty(Host.Errors);
    }
}
