/*
 * Tests of the hub's title promotion, area unlocks and skill training and breakthrough. Each test
 * seeds ES3 saves, builds the Develop scene through Hub, and then drives it with clicks, taps,
 * drags and simulated time, asserting on UI texts, saved keys and manager state. Saves must be
 * written before Hub, because the scene reads them as it loads. Host.Reset inside a test drops the
 * scene but keeps the saves, which is how the reload cases are checked. Every test ends by
 * asserting that Host.Errors is empty.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J7 titles and area unlocks, J8 skills: the hub's managers that run them, in the hub
/// from Scenes.Develop.</summary>
public class TitleSkillTests : EngineTest
{
    /// <summary>The hub from Scenes.Develop, the player past the opening story (guideStep 3) and
    /// back on the main view as from a level; more = what a test sets before the hub loads.</summary>
    static SceneBuilder Hub(System.Action<SceneBuilder> more = null)
    {
        // Load falls back to 0 when no guideStep is saved, so a test that saved its own guideStep
        // keeps it; only an unset one is raised to 3.
        if (ES3.Load("guideStep", 0) == 0) ES3.Save("guideStep", 3);
        Scenes.LoadPersistent();
        LevelData.Instance.returnMain = true;
        SceneBuilder b = null;
        // The factory runs when LoadScene is called, so `more` sees the built scene before it
        // loads, and b is captured for the return value; callers index into that builder.
        Host.Scenes["Develop"] = () => { b = Scenes.BuildDevelop(); more?.Invoke(b); b.Load(); };
        Host.LoadScene("Develop");
        return b;
    }

    /// <summary>The texts of the tips shown now.</summary>
    static string[] Tips() => GameObject.Find("Canvas").transform.Cast<Transform>().Where(t => t.name.StartsWith("tip"))
        .Select(t => t.GetComponentInChildren<Text>().text).ToArray();
    /// <summary>
    /// Unlike Active, this throws when the path is not found, because GetComponent is then called
    /// on null.
    /// </summary>
    static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();
    /// <summary>
    /// GameObject.Find only returns active objects, so this tests both that the object exists and
    /// that it is active.
    /// </summary>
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
        // The player is ready, but nothing has been promoted yet, so the area is still locked;
        // titlePoint is the marker that a promotion is available.
        Assert.False(areas.CheckUnlock("淋浴区"));
        Assert.True(Active("Canvas/Common/bg/title/Image/titlePoint"));
        Assert.Equal("搓澡学徒", Get<Text>("Canvas/Common/bg/title/name").text);

        Assert.True(Host.Click("Canvas/Common/bg/title"));
        Assert.Equal("搓澡学徒", Get<Text>("Canvas/Title/bg/curTitle").text);
        Assert.Equal("搓澡工", Get<Text>("Canvas/Title/bg/nextTitle").text);
        Assert.Equal("淋浴区", Get<Text>("Canvas/Title/bg/grid/areaBg/areaName").text);
        Assert.Equal("挤痘", Get<Text>("Canvas/Title/bg/grid/imageBg/skillName").text);
        Assert.Equal("搓背等级达到", Get<Text>("Canvas/Title/bg/requireBg/cell1/content").text);
        // Each requirement cell shows its "true" child when it is met and its "false" child when
        // it is not; the unmet case is read in the next test.
        Assert.Equal("2/2", Get<Text>("Canvas/Title/bg/requireBg/cell1/true/target").text);
        Assert.Equal("1/1", Get<Text>("Canvas/Title/bg/requireBg/cell2/true/target").text);
        Assert.False(Active("Canvas/Title/bg/requireBg/cell3"));

        // Promotion raises titleLevel from 1 to 2 and saves toolUnlock1, which unlocks the next
        // skill named in the pop.
        Assert.True(Host.Click("Canvas/Title/bg/upgrade"));
        Assert.Equal(2, ES3.Load("titleLevel", 1));
        Assert.True(ES3.Load("toolUnlock1", false));
        Assert.Equal("Lv.2", Get<Text>("Canvas/Common/bg/title/level").text);
        Assert.Equal("挤痘技能", Get<Text>("Canvas/Title/upgradePop/name").text);
        Assert.True(Host.Click("Canvas/Title/upgradePop/claim"));
        Assert.False(Active("Canvas/Title"));
        Assert.True(Active("Canvas/StartGame")); // the first promotion goes back to work
        // The area only reports as unlocked after this wait, and by then its lock object unlock0
        // is gone.
        Host.Run(3f);
        Assert.True(areas.CheckUnlock("淋浴区"));
        Assert.False(Active("Areas/unlock0"));
        // titleExp is not reset by promotion: the 10 earned stays and is shown against title 2's
        // threshold of 25.
        Assert.Equal("10/25", Get<Text>("Canvas/Common/bg/title/progress/fillBg/fillText").text);

        Assert.Empty(Host.Errors);
        // From here the same saves are loaded into a fresh scene, so the area must stay unlocked
        // from ES3 alone.
        Host.Reset();
        ES3.Save("titleExp", 25); // title 2's exp full: its pop shows, and its enter opens the title panel
        Hub();
        Host.Run(1.2f);
        Assert.True(AreaUnlockManager.Instance.CheckUnlock("淋浴区"));
        Assert.True(Active("Areas/new0") && Active("Areas/linyuPs") && !Active("Areas/unlock0"));
        Assert.False(AreaUnlockManager.Instance.CheckUnlock("泡澡区"));
        Assert.Equal("Lv.2", Get<Text>("Canvas/Common/bg/title/level").text);
        Assert.False(Active("Canvas/Title"));
        // The pop appeared because the saved exp of 25 reaches title 2's threshold; its enter
        // button closes it and opens the title panel.
        Assert.True(Host.Click("Canvas/TitleExpPop/content/enter"));
        Assert.False(Active("Canvas/TitleExpPop"));
        Assert.Equal("搓澡工", Get<Text>("Canvas/Title/bg/curTitle").text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J7_title_is_refused_while_a_requirement_is_short_and_stops_at_the_top()
    {
        ReadyForTitle2();
        ES3.Save("equip0_0", false); // nothing built yet
        // With 3 of title 1's 10 exp, the bar reads "3/10" and fills 3 / 10 = 0.3 (checked to
        // three decimals).
        ES3.Save("titleExp", 3);
        Hub();
        Host.Run(1f);
        Assert.Equal("3/10", Get<Text>("Canvas/Common/bg/title/progress/fillBg/fillText").text);
        Assert.Equal(0.3f, Get<Image>("Canvas/Common/bg/title/progress/fillBg/fill").fillAmount, 3);
        Assert.False(Active("Canvas/Common/bg/title/Image"));
        Assert.False(Active("Canvas/Common/bg/title/Image/titlePoint"));

        TitleManager.Instance.OpenTitle();
        Assert.Equal("0/1", Get<Text>("Canvas/Title/bg/requireBg/cell2/false/target").text);
        // While exp is short, the panel offers upgradeNot instead of upgrade, and the tip points
        // to the missing exp.
        Assert.True(Host.Click("Canvas/Title/bg/upgradeNot"));
        Assert.Contains("好评不足，干活可以获得好评", Tips());
        Assert.True(Host.Click("Canvas/Title/bg/backBtn"));
        Assert.False(Active("Canvas/Title"));
        // Opening and closing the panel must leave inPopCount back at 0.
        Assert.Equal(0, LevelData.Instance.inPopCount);

        ES3.Save("titleExp", 10);
        // The UI does not follow ES3 by itself, so the progress is refreshed before the panel
        // reopens. Exp is now full but nothing is built, so upgrade is offered and then refused
        // with a tip, and titleLevel stays 1.
        TitleManager.Instance.UpdateTitleProgress();
        TitleManager.Instance.OpenTitle();
        Assert.True(Host.Click("Canvas/Title/bg/upgrade"));
        Assert.Contains("条件不满足", Tips());
        Assert.Equal(1, ES3.Load("titleLevel", 1));

        Assert.Empty(Host.Errors);
        Host.Reset();
        ES3.Save("FemaleWork", true); // the women's bath is open
        // Title 9 with 400 exp is the top: the bar shows MAX, the next title shows "???", and
        // there is neither an upgrade button nor an area cell.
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
        void Tap(string area) => Player.Tap(GameObject.Find("Areas/" + area));

        Tap("nicun");
        // Exactly one tip: the locked area names the level that opens it.
        Assert.Equal(new[] { "Lv.4 解锁区域" }, Tips());
        Tap("linyu"); // unlocked at title 2: no tip
        // Still a single tip: the unlocked area added none.
        Assert.Single(Tips());
        Vector3 nicun = Player.ScreenPoint(GameObject.Find("Areas/nicun"));
        Player.Stroke(nicun, nicun + new Vector3(50, 0, 0), 0.2f); // a drag, not a tap
        // The drag starting on the locked area is not taken as a tap, so no second tip appears.
        Assert.Single(Tips());
        Tap("cuozao");
        Assert.True(Active("Canvas/StartGame"));
        // A tap on an open area leaves the main view for StartGame.
        Assert.False(Active("Canvas/Main"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J7_money_pops_rise_from_title_2_and_over_the_bath_from_title_3()
    {
        ES3.Save("titleLevel", 1);
        // Money/pos holds two spawn spots: child 0 for pops from title 2 and child 1 for pops over
        // the bath from title 3; at title 1 neither gets one in 8 s.
        Transform pos = Hub()["Money/pos"].transform;
        Host.Run(8f);
        Assert.Equal(0, pos.GetChild(0).childCount);
        Assert.Empty(Host.Errors);

        Host.Reset();
        ES3.Save("titleLevel", 2);
        pos = Hub()["Money/pos"].transform;
        Host.Run(7.5f); // the first pop comes 4 to 7 s after the start
        Assert.Equal(1, pos.GetChild(0).childCount);
        Assert.Equal(0, pos.GetChild(1).childCount);
        GameObject pop = pos.GetChild(0).GetChild(0).gameObject;
        Host.Run(2f); // it rises and fades for 2 s, then is gone
        // Unity's overloaded == makes a destroyed object equal null, so this detects that the pop
        // was destroyed.
        Assert.True(pop == null);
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
        // The click is asserted, so a test never goes on with the skill page closed.
        Assert.True(Host.Click("Canvas/Main/skill"));
    }
    /// <summary>
    /// Path prefix of the controls in the skill page's lower panel.
    /// </summary>
    const string Down = "Canvas/Skill/bg/downBg/";

    [Fact]
    public void J8_training_spends_coins_and_a_charge_and_a_breakthrough_cooldown_raises_the_level_and_unlocks_the_skin()
    {
        ES3.Save("toolLevel0", 3);
        ES3.Save("toolExp0", 25);
        // Skill 0 is at level 3 with 25 of 30 exp, and training has all 10 charges.
        SkillPage(2500);
        Assert.Equal("25/30", Get<Text>(Down + "fillBg/fillText").text);
        Assert.Equal("10/10", Get<Text>(Down + "jinxiu/peixunRemain/count").text);

        Assert.True(Host.Click(Down + "jinxiu"));
        // One training costs 2500 − 500 = 2000 coins and one charge, and adds 5 exp, which reaches
        // the cap of 30. Training is then hidden in favour of the breakthrough.
        Assert.Equal(500, ES3.Load("money", 0));
        Assert.Equal(9, ES3.Load("peixunCount", 10));
        Assert.Equal(30, ES3.Load("toolExp0", 0));
        Assert.Equal("140", Get<Text>(Down + "buffBg/upgrade/cur").text);
        Assert.Equal("160", Get<Text>(Down + "buffBg/upgrade/next").text);
        Assert.False(Active(Down + "jinxiu"));

        Assert.True(Host.Click(Down + "tupo")); // 5 minutes at level 3
        // The breakthrough cooldown starts at 300 s (tolerance 1 s), and the ad button to skip it
        // appears.
        Assert.Equal(300, SkillRemainTimeManager.Instance.GetRemainTime(0), 1f);
        Assert.True(Active(Down + "tupoAd"));
        Host.Run(5f);
        Assert.True(Active("Canvas/Skill/bg/skillGrid/0/cd"));
        Assert.Equal("00:04:54", Get<Text>(Down + "tupoAd/time").text);
        // 5 + 297 = 302 s after the click, past the 300 s cooldown: level 4, skin level 2 with
        // skillSprite2, and new texts in the grid.
        Host.Run(297f, 0.5f);
        Assert.Equal(4, ES3.Load("toolLevel0", 1));
        Assert.Equal(2, ES3.Load("toolSkinLevel0", 1));
        Assert.Same(SkillManager.Instance.skillSprite2[0], Get<Image>("Canvas/Skill/bg/skillGrid/0/tool").sprite);
        Assert.Equal("等级4", Get<Text>("Canvas/Skill/bg/skillGrid/0/info/level").text);
        Assert.Equal("首席", Get<Text>("Canvas/Skill/bg/skillGrid/0/tag/Text").text);
        Assert.Equal(10, ES3.Load("peixunCount", 10)); // a charge came back after 300 s

        // The coins left are below the 2000 needed, so exp and charges stay as they were.
        Assert.True(Host.Click(Down + "jinxiu")); // 500 coins are too few
        Assert.Contains("金币不够", Tips());
        Assert.Equal(30, ES3.Load("toolExp0", 0));
        Assert.Equal(10, ES3.Load("peixunCount", 10));
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Offline time is simulated by quitting, resetting and moving UnbiasedTime.Offset forward
    /// before the next load.
    /// </summary>
    [Fact]
    public void J8_a_cooldown_that_ends_while_the_game_is_closed_still_levels_up_and_unlocks_the_skin()
    {
        ES3.Save("toolLevel2", 3);
        // Skill 2 has 100 s left and skill 1 has 1000 s left. After 700 s closed, skill 2 is done
        // and skill 1 has about 1000 − 700 = 300 s left; the range allows for the run time.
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
        // With one charge per 300 s, 700 s gives floor(700 / 300) = 2 charges: 7 → 9.
        Assert.Equal(9, ES3.Load("peixunCount", 10)); // two charges for 700 s
        Assert.Empty(Host.Errors);

        Host.ApplicationPause(true);
        // A pause of 1000 s ends skill 1's remaining ~300 s. The charges would be 9 + 3 but are
        // capped at 10.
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
        // With no ad ready, the skip is refused with a tip, and after 5 s of the 60 s cooldown the
        // level is still 1.
        Assert.True(Host.Click(Down + "tupo")); // 1 minute at level 1
        Assert.True(Host.Click(Down + "tupoAd"));
        Assert.Contains("广告未准备好", Tips());
        Host.Run(5f);
        Assert.Equal(1, ES3.Load("toolLevel0", 1));

        Together.TGSDK.SetAdReady(true);
        Assert.True(Host.Click(Down + "tupoAd"));
        Host.Run(3f);
        // Once the ad is ready, watching it ends the cooldown at once and counts one ad in
        // totalAdCount.
        Assert.Equal(2, ES3.Load("toolLevel0", 1));
        Assert.Equal(1, ES3.Load("totalAdCount", 0));

        ES3.Save("peixunCount", 0);
        // The UI is refreshed after the charges are zeroed directly in ES3. Training is then
        // refused without spending money, and the count ad refills the charges to 10 and hides
        // itself.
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
        ES3.Save("peixunGuide", true); // training open
        ES3.Save("money", 2000);
        ES3.Save("totalLevel", 8);
        Hub(b =>
        {
            LevelData data = LevelData.Instance; // back from a level that trained two skills
            // The two lists are parallel: skill 0 gained 1 and skill 1 gained 2 in the level just
            // played.
            data.settleSkillIndex = new System.Collections.Generic.List<int> { 0, 1 };
            data.settleSkillCount = new System.Collections.Generic.List<int> { 1, 2 };
        });
        Host.Run(0.6f);
        Transform pops = GameObject.Find("Canvas/Main/skill/skillAddAnima").transform;
        Assert.Equal(2, pops.childCount);
        // Each pop's sprite follows its skill's saved skin level: skin 3 for skill 0, and the
        // default skin 1 for skill 1.
        Assert.Same(SkillManager.Instance.skillSprite3[0], pops.GetChild(0).Find("image").GetComponent<Image>().sprite);
        Assert.Same(SkillManager.Instance.skillSprite1[1], pops.GetChild(1).Find("image").GetComponent<Image>().sprite);
        Assert.Equal("+2", pops.GetChild(1).Find("text").GetComponent<Text>().text);
        Host.Run(1.5f);
        Assert.Equal(0, pops.childCount);
        // The settle list is cleared once the pops are shown, so they do not repeat.
        Assert.Null(LevelData.Instance.settleSkillIndex);

        Assert.True(Host.Click("Canvas/Main/skill"));
        // A skill at level 10 shows "max" and the manjiBtn, and has no upgrade tag.
        Assert.Equal("max", Get<Text>(Down + "fillBg/fillText").text);
        Assert.True(Active(Down + "manjiBtn"));
        Assert.False(Active("Canvas/Skill/bg/skillGrid/0/upgradeTag"));
        Assert.True(Host.Click("Canvas/Skill/bg/skillGrid/1/selectedBtn")); // skill 1 shows training
        Assert.True(Host.Click("Canvas/Skill/bg/skillGrid/0/selectedBtn")); // back on the maxed one
        // The click's result is not asserted; only its lack of effect is: no exp for skill 1 and
        // no coins spent.
        Host.Click(Down + "jinxiu");
        Assert.Equal(0, ES3.Load("toolExp1", 0)); // skill 1 is not trained from here
        Assert.Equal(2000, ES3.Load("money", 0));
        Assert.Empty(Host.Errors);
    }
}
