/*
 * Plays the story map scene and the level-complete screen through the Host harness, starting from
 * saves that GameData itself builds. SaveGame writes the save, Open registers the scenes and loads
 * the persistent objects before the scene, and the helpers read live state through Global.ins.data
 * and MSMgr.ins. The tests check coins, event statuses, scene slots, animator triggers and UI
 * text, while Host.Reset followed by Open stands for a restart that must restore progress from the
 * save. PlayDay1 chains the map's play button into the RubBack level and hands back the
 * level-complete screen for the J40 tests.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The story map ("MainScene": J39) and the level-complete screen (J40).</summary>
public class StoryTests : EngineTest
{
    /// <summary>A saved game (PlayerPrefs "New_Save") made through GameData itself.</summary>
    static void SaveGame(int level, int coins, Action<GameData> edit = null)
    {
        // InitForm fills Utils.devForm, which the new GameData is built from, so it runs first.
        Utils.InitForm();
        // firstIn 1 means the intro has been played; the first-launch test saves nothing and sees
        // the map play the intro and then save 1.
        var d = new GameData(Utils.devForm) { firstIn = 1 };
        // A fresh GameData is at level 1, so level - 1 calls reach the level asked for;
        // SaveGame(31, ...) calls AddLevel 30 times.
        for (int i = 1; i < level; i++) d.AddLevel();
        d.AddCoins(coins);
        // The edit runs before Save, so its changes are stored too.
        edit?.Invoke(d);
        d.Save();
    }

    /// <summary>The program's start, as the example's: its persistent objects, then the scene.</summary>
    static void Open(string scene)
    {
        Scenes.Register();
        Scenes.LoadPersistent();
        Host.LoadScene(scene);
        // One step lets the scene's start-up run.
        Host.Step();
    }

    /// <summary>
    /// The live GameData; GameData.Load() reads the save instead, and the tests use both to check
    /// that a change has reached the save.
    /// </summary>
    static GameData Data => Global.ins.data;
    /// <summary>
    /// Paths are relative to MSMgr.ins.ui, while Host.Click paths start at MainUI(Clone) from the
    /// scene root.
    /// </summary>
    static GameObject UI(string path) => MSMgr.ins.ui.transform.Find(path).gameObject;
    static string Txt(string path) => UI(path).GetComponent<Text>().text;
    /// <summary>
    /// Variants are numbered from 1 here; buying b1 stores status 2 and shows variant 2.
    /// </summary>
    static GameObject Slot(int area, int slot, int variant) => MSMgr.ins.GetSceneSlot(area, slot, variant).gameObject;

    /// <summary>A tap: the button goes down for a frame, then up for a moment.</summary>
    static void Tap() { Host.Mouse(0, true); Host.Step(); Host.Mouse(0, false); Host.Run(0.2f); }

    // ---- J39 ----

    [Fact]
    public void J39_buying_an_event_spends_coins_shows_its_variant_moves_on_and_is_kept()
    {
        // Level 3 with 1000 coins, and area 1's event 1 not yet bought.
        SaveGame(3, 1000);
        Open("MainScene");
        Host.Run(1.5f);
        // -1 marks an event that has not been bought.
        Assert.Equal(-1, Data.GetEventStatus(1, 1));
        Assert.True(UI("event").activeSelf);
        Assert.Equal("Sprite/BuyImg", UI("event").GetComponent<Image>().sprite.name);

        Assert.True(Host.Click("MainUI(Clone)/event"));
        Host.Run(0.3f);
        Assert.True(UI("buy").activeSelf);
        Assert.Equal(new[] { "100", "150", "200" }, new[] { "b0", "b1", "b2" }.Select(b => Txt("buy/" + b + "/t")));
        // All three options are affordable with 1000 coins, so no ad option is offered.
        Assert.All(new[] { "b0", "b1", "b2" }, b => Assert.True(UI("buy/" + b).GetComponent<Button>().interactable));
        Assert.False(UI("buy/ad").activeSelf);
        Assert.True(Host.Click("MainUI(Clone)/buy/b1"));
        // b1 costs 150: 1000 - 150 = 850.
        Assert.Equal(850, Data.GetCoins());
        Assert.Equal(2, Data.GetEventStatus(1, 1));
        // Three seconds for the purchase to play out before the scene is checked.
        Host.Run(3f);

        Assert.True(Slot(1, 1, 2).activeSelf);
        Assert.False(Slot(1, 1, 1).activeSelf);
        Assert.Equal(2, Data.CurEventIndex);
        Assert.Equal(-1, Data.GetEventStatus(1, 2));
        Assert.Equal("850", Txt("coin"));
        // After one purchase the area's progress reads 1/10.
        Assert.Equal("1/10", Txt("slider"));
        Assert.True(UI("play").activeSelf && UI("event").activeSelf);

        // The progress is in the save: a restart restores the bought variant.
        Host.Reset();
        Open("MainScene");
        Assert.Equal(850, Data.GetCoins());
        Assert.Equal(2, Data.CurEventIndex);
        Assert.True(Slot(1, 1, 2).activeSelf);

        Assert.True(Host.Click("MainUI(Clone)/play"));
        Host.Step();
        Assert.Equal("RubBack", Host.ActiveScene);
        Assert.Equal(3, LevelData.Instance.playLevel);
        // Play opens RubBack at the saved level, with changeSettle set.
        Assert.True(LevelData.Instance.changeSettle);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J39_too_few_coins_disables_an_option_until_the_ads_coins_are_there()
    {
        SaveGame(3, 120, d => { d.NextEvent(); d.NextEvent(); }); // area 1 slot 3: a single event for 200
        Open("MainScene");
        Host.Run(1.5f);
        // A single event uses EventImg, while a purchase with options shows BuyImg.
        Assert.Equal("Sprite/EventImg", UI("event").GetComponent<Image>().sprite.name);
        Assert.False(UI("buy/b1/pay").activeSelf);
        Assert.True(UI("buy/b1/free").activeSelf);

        Host.Click("MainUI(Clone)/event");
        Host.Run(0.3f);
        Assert.Equal("水管漏水了，花钱请师傅来修吧！", Txt("ev/text"));
        // 120 coins cannot pay the 200, so the option is disabled and the click on it returns
        // false.
        Assert.False(UI("ev/left").GetComponent<Button>().interactable);
        Assert.True(UI("ev/right").activeSelf);
        Assert.Equal("+200", Txt("ev/right/t"));
        Assert.False(Host.Click("MainUI(Clone)/ev/left"));

        // No ad ready: the tip, the coins unchanged; an ad gives the 200 its button shows.
        Assert.True(Host.Click("MainUI(Clone)/ev/right"));
        Assert.Contains(GameObject.Find("Canvas").GetComponentsInChildren<Text>(), x => x.text == "广告未准备好");
        Assert.Equal(120, Data.GetCoins());
        Together.TGSDK.SetAdReady(true);
        Assert.True(Host.Click("MainUI(Clone)/ev/right"));
        Host.Run(0.5f);
        // 120 + 200 = 320, already in the save.
        Assert.Equal(320, GameData.Load().GetCoins());
        Assert.Equal("320", Txt("coin"));
        // The ad option is gone after one use.
        Assert.False(UI("ev/right").activeSelf);
        Assert.True(Host.Click("MainUI(Clone)/ev/left"));
        Host.Run(2f);
        // Paying the 200 brings 320 back to 120.
        Assert.Equal(120, Data.GetCoins());
        Assert.Equal(1, Data.GetEventStatus(1, 3));
        Assert.True(Slot(1, 3, 2).activeSelf);
        // The index moves past event 3 to event 4.
        Assert.Equal(4, Data.CurEventIndex);

        // A three-option purchase (250, 300, 350): the dear ones stay off until the ad's coins come.
        Host.Click("MainUI(Clone)/event");
        Host.Run(0.3f);
        Assert.Equal("+200", Txt("buy/ad/t"));
        Assert.True(Host.Click("MainUI(Clone)/buy/ad"));
        Host.Run(0.5f);
        // 120 + 200 = 320 coins covers 250 and 300 but not 350.
        Assert.Equal(new[] { true, true, false }, new[] { "b0", "b1", "b2" }.Select(b => UI("buy/" + b).GetComponent<Button>().interactable));
        Assert.True(UI("buy/ad").activeSelf);
        Assert.Equal("+200", Txt("buy/ad/t"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J39_the_last_event_of_an_area_plays_the_next_areas_start_and_its_talk()
    {
        // Events 1 to 9 of area 1 are bought and the index moved past them, so event 10 is next.
        SaveGame(5, 1000, d =>
        {
            for (int i = 1; i <= 9; i++) d.SetEventStatus(1, i, 1);
            for (int i = 1; i <= 9; i++) d.NextEvent();
        });
        Open("MainScene");
        Host.Run(1f);
        Assert.True(Slot(1, 3, 2).activeSelf); // restored: event slots after their event
        Assert.True(Slot(1, 9, 1).activeSelf);
        Host.Click("MainUI(Clone)/event");
        Host.Run(0.3f);
        Host.Click("MainUI(Clone)/buy/b2");
        Host.Run(1.5f);

        // b2 costs 650 here: 1000 - 650 = 350.
        Assert.Equal(350, Data.GetCoins());
        // The area's last purchase moves on to area 2, event 1.
        Assert.Equal((2, 1), (Data.CurAreaIndex, Data.CurEventIndex));
        Assert.Contains("AreaStartAni_2", MSMgr.ins.scene.GetComponent<Animator>().triggers);
        // The map's UI is hidden while the area-start clip plays.
        Assert.False(MSMgr.ins.ui.gameObject.activeSelf);
        // The clip's events walk area 2's player in, fly the camera over and open the talk.
        Host.Run(2f);
        // The camera ends at this exact spot after its fly-over.
        Assert.Equal(new Vector3(45.7f, 78.7f, 52.6f), Camera.main.transform.position);
        Tap();
        Assert.Equal("扩建了VIP休息区，给顾客提供更好的服务", GameObject.Find("TalkUI(Clone)/text").GetComponent<Text>().text);
        Tap();
        Host.Run(1f);
        Assert.Null(GameObject.Find("TalkUI(Clone)"));
        Assert.True(MSMgr.ins.ui.gameObject.activeSelf);
        Assert.True(MSMgr.ins.scene.Find("Actors/A2").gameObject.activeSelf);
        // After the talk, area 2's actor is shown and the walking player is hidden.
        Assert.False(MSMgr.ins.scene.Find("Players/P2").gameObject.activeSelf);
        Assert.Equal("2", Txt("area"));
        // Progress starts again at 0/10 in the new area.
        Assert.Equal("0/10", Txt("slider"));
        Assert.Equal(-1, Data.GetEventStatus(2, 1));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J39_first_launch_plays_the_intro_talk_then_level_1_plays_RubBack()
    {
        // No save exists, so the data starts fresh at level 1.
        Open("MainScene");
        Assert.Equal(1, Data.GetLevel());
        Assert.Contains("AreaStartAni_1", MSMgr.ins.scene.GetComponent<Animator>().triggers);
        // The map's UI is hidden during the intro.
        Assert.False(MSMgr.ins.ui.gameObject.activeSelf);

        // The intro clip's first event flies the camera; at 2.5 s the player stops to talk.
        Assert.True(Camera.main.GetComponent<Animator>().enabled);
        Host.Run(2.8f);
        Text line = GameObject.Find("TalkUI(Clone)/text").GetComponent<Text>();
        Assert.InRange(line.text.Length, 2, 5); // typed a character every 0.1 s
        Assert.True(GameObject.Find("TalkUI(Clone)/hand").activeSelf);
        // The first tap completes the line that is still being typed.
        Tap();
        Assert.Equal("看起来就是这里了，爷爷留给我的洗浴中心...", line.text);
        // The remaining taps end the talk and start the intro's second clip.
        Tap(); Tap(); Tap();
        Assert.Null(GameObject.Find("TalkUI(Clone)"));
        Assert.Contains("AreaStartAni_1_2", MSMgr.ins.scene.GetComponent<Animator>().triggers);

        // The intro's second clip ends (its last event, before its full length has passed).
        Host.Run(1.6f);
        Assert.True(MSMgr.ins.ui.gameObject.activeSelf);
        Assert.True(MSMgr.ins.scene.Find("Actors/A1").gameObject.activeSelf);
        Assert.True(UI("play").activeSelf);
        Assert.False(UI("event").activeSelf);
        Assert.True(UI("playHand/img").activeSelf);
        Assert.Equal("这里虽然很破旧，但也有客人，我们来开始接客吧", Txt("talk/t"));
        // firstIn 1 is saved once the intro is over.
        Assert.Equal(1, GameData.Load().firstIn);
        Host.Run(0.5f);
        Assert.False(Camera.main.GetComponent<Animator>().enabled); // the camera clip is over

        Host.Click("MainUI(Clone)/play");
        // Play fires its button animation, and RubBack follows 1.2 s later.
        Assert.Contains("PlayBtnAni", MSMgr.ins.scene.GetComponent<Animator>().triggers);
        Host.Run(1.2f);
        Assert.Equal("RubBack", Host.ActiveScene);
        Assert.Equal(1, LevelData.Instance.playLevel);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J39_level_2_talks_first_then_the_first_purchase_opens_the_play_button()
    {
        // Level 2 with 100 coins, and event 1 marked unbought.
        SaveGame(2, 100, d => d.SetEventStatus(1, 1, -1));
        Open("MainScene");
        // The talk comes before the play button shows.
        Assert.False(UI("play").activeSelf);
        Assert.False(GameObject.Find("TalkUI(Clone)").transform.Find("hand").gameObject.activeSelf);
        Tap();
        Assert.Equal("赚到了第一笔钱，先来改造下装修吧！", GameObject.Find("TalkUI(Clone)/text").GetComponent<Text>().text);
        Tap();
        Host.Run(1f);
        Assert.True(UI("event").activeSelf);
        Assert.True(UI("eventHand/img").activeSelf);
        Assert.False(UI("playHand/img").activeSelf);

        Host.Click("MainUI(Clone)/event");
        Host.Run(0.3f);
        Assert.True(Host.Click("MainUI(Clone)/buy/b0"));
        Host.Run(3f);
        // b0 costs 100 here, leaving 0.
        Assert.Equal(0, Data.GetCoins());
        Assert.True(UI("play").activeSelf);
        Assert.False(UI("event").activeSelf);
        Assert.True(UI("playHand/img").activeSelf);
        Assert.Equal("装修还需要更多的钱，我们继续接客赚钱吧", Txt("talk/t"));
        Assert.Empty(Host.Errors);
    }

    // ---- J40 ----

    /// <summary>The story map's play pressed, then day 1's scrub in "RubBack" played by the finger
    /// as the player does (the brush over the back, the ball over its mud, row after row) until
    /// the level's end opens the level-complete screen in place of the bill.</summary>
    static Transform PlayDay1()
    {
        Open("MainScene");
        Host.Run(1.5f);
        Assert.True(Host.Click("MainUI(Clone)/play"));
        Host.Run(1.2f);
        Assert.Equal("RubBack", Host.ActiveScene);
        Assert.Equal(1, LevelData.Instance.playLevel);
        Host.Run(1f);
        Shift.Rows(9, 5f);
        Host.Run(1.2f);
        Shift.Rows(9, 5f);
        // Waits at most thirty steps of 0.1 s and stops as soon as the complete screen exists; the
        // Find below fails the test if it never appeared.
        for (int i = 0; i < 30 && GameObject.Find("CompleteUI(Clone)") == null; i++) Host.Step(0.1f);
        // The level-complete screen takes the place of the bill, which stays hidden.
        Assert.False(Shift.Shown("Canvas/Settle"));
        return GameObject.Find("CompleteUI(Clone)").transform;
    }

    [Fact]
    public void J40_level_complete_pays_raises_the_level_fills_the_bar_and_returns_to_the_map()
    {
        // Level 1 with no coins and an empty skin bar.
        SaveGame(1, 0);
        Transform t = PlayDay1();
        // The level's 100 coins and the level raise are in place as soon as the screen opens.
        Assert.Equal(100, Data.GetCoins());
        Assert.Equal(2, Data.GetLevel());
        Assert.Equal("第1天", t.Find("day").GetComponent<Text>().text);
        Assert.Equal("100", t.Find("info/t").GetComponent<Text>().text);
        Host.Run(3f);
        Assert.Equal("完 成", t.Find("title").GetComponent<Text>().text);
        // One level takes the skin bar from 0 to 1 of 5, shown as 20% and as a fill of 0.2.
        Assert.Equal("20%", t.Find("ratio").GetComponent<Text>().text);
        Assert.Equal(0.2f, t.Find("mask").GetComponent<Image>().fillAmount, 3);
        Assert.True(t.Find("p1").gameObject.activeSelf);
        Assert.True(t.Find("noAds").gameObject.activeSelf);
        Assert.False(t.Find("GetSkin").gameObject.activeSelf);

        // noAds leads back to the map with the level and coins already saved.
        Assert.True(Host.Click("CompleteUI(Clone)/noAds"));
        Host.Run(1.7f);
        Assert.Equal("MainScene", Host.ActiveScene);
        Assert.Equal(2, GameData.Load().GetLevel());
        Assert.Equal(100, GameData.Load().GetCoins());
        Assert.Equal(2, Global.ins.data.GetLevel());
        Assert.NotNull(MSMgr.ins.ui);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J40_a_full_skin_bar_gives_the_skin_by_its_ad_not_by_skip_and_the_coin_ad_pays_three_times()
    {
        // Level 31 plays day 1 again (the days repeat every 30 levels) and pays 100 + 5 a level.
        SaveGame(31, 0, d => { for (int i = 0; i < 4; i++) d.AddSkinPro(); });
        Transform t = PlayDay1();
        Assert.Equal(250, Data.GetCoins());
        Assert.Equal(0, Data.SkinPro);
        Host.Run(2f);
        Assert.Equal("100%", t.Find("ratio").GetComponent<Text>().text);
        Assert.True(t.Find("GetSkin").gameObject.activeSelf);
        Host.Run(2f);
        Assert.True(Host.Click("CompleteUI(Clone)/GetSkin/skip"));
        Assert.True(t.Find("GetCoin/no").gameObject.activeSelf);
        // Skip leaves skin 0 at status 1 and goes on to the coin buttons.
        Assert.Equal(1, GameData.Load().GetSkinStatus(0));

        // The coin ad: none ready gives the tip; a ready one pays three times the level's coins.
        Assert.True(Host.Click("CompleteUI(Clone)/GetCoin/ads"));
        Assert.Contains(GameObject.Find("Canvas").GetComponentsInChildren<Text>(), x => x.text == "广告未准备好");
        Assert.Equal(250, Data.GetCoins());
        // Three times the level's 250.
        Assert.Equal("750", t.Find("GetCoin/ads/t").GetComponent<Text>().text);
        Together.TGSDK.SetAdReady(true);
        Assert.True(Host.Click("CompleteUI(Clone)/GetCoin/ads"));
        Host.Run(1.7f);
        Assert.Equal("MainScene", Host.ActiveScene);
        // The total becomes 750, so the ad adds 500 on top of the 250 already paid.
        Assert.Equal(750, GameData.Load().GetCoins());

        // The gift by ad gives the skin, then the coin buttons.
        Host.Reset();
        SaveGame(31, 0, d => { for (int i = 0; i < 4; i++) d.AddSkinPro(); });
        t = PlayDay1();
        Host.Run(4f);
        Together.TGSDK.SetAdReady(true);
        Assert.True(Host.Click("CompleteUI(Clone)/GetSkin/gift"));
        Host.Step();
        // The gift by ad stores skin 0 at status 2.
        Assert.Equal(2, GameData.Load().GetSkinStatus(0));
        Assert.True(t.Find("GetCoin/no").gameObject.activeSelf);

        // Every skin owned: the bar stays full, the level's coins are paid and the coin buttons lead back.
        Host.Reset();
        // Skins 0 to 7 are all set to status 3, so no skin is left to give.
        SaveGame(31, 0, d => { for (int i = 0; i < 8; i++) d.SetSkinStatus(i, 3); });
        t = PlayDay1();
        Assert.Equal(250, Data.GetCoins());
        // The level still rises from 31 to 32.
        Assert.Equal(32, Data.GetLevel());
        Host.Run(4f);
        Assert.Equal("100%", t.Find("ratio").GetComponent<Text>().text);
        Assert.True(Host.Click("CompleteUI(Clone)/GetCoin/no"));
        Host.Run(1.7f);
        Assert.Equal("MainScene", Host.ActiveScene);
        Assert.Empty(Host.Errors);
    }
}
