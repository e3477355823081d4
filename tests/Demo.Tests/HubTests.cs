/*
 * Drives the hub scene through the test host: each test saves keys, builds the Develop scene, runs
 * frames, then clicks Canvas paths and reads back texts, active flags and saved values. Hub is the
 * shared entry that every test calls first. It saves keys before LoadPersistent and sets
 * returnMain before the scene loads, so the hub sees both as it builds. The helpers resolve Canvas
 * paths, collect tip texts in order, and pick a model child from the new or old equipment arrays
 * by area and slot. Every test ends by asserting that the host logged no errors.
 */
using System.Linq;
using Together;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The hub ("Develop"): open it (J3), build and renovate (J4), unlock by ads (J5), start
/// a work shift (J6); built from Scenes.Develop as the example does.</summary>
public class HubTests : EngineTest
{
    /// <summary>Saves the given keys (past the opening story), loads the persistent objects and the
    /// hub, and plays its first frames; main = arrive on the main view (LevelData.returnMain).</summary>
    static void Hub(bool main, params (string key, object value)[] saves)
    {
        // These two keys are saved before the caller's keys, and a later ES3.Save on the same key
        // replaces the earlier value, so a test can still override them through saves.
        ES3.Save("guideStep", 5);
        ES3.Save("buildPurchaseGuide", true);
        foreach (var (key, value) in saves) ES3.Save(key, value);
        // LevelData.Instance is used on the next line, so the persistent objects are loaded first.
        Scenes.LoadPersistent();
        LevelData.Instance.returnMain = main;
        // RubBack is registered as an empty scene, so starting a shift can switch to it without
        // building a level; the tests only check the active scene's name.
        Host.Scenes["RubBack"] = () => { };
        // The scene is built inside the loader delegate, at the moment Host.LoadScene runs it.
        Host.Scenes["Develop"] = () => Scenes.BuildDevelop().Load();
        Host.LoadScene("Develop");
        Host.Run(1f);
    }

    /// <summary>
    /// Paths are relative to Canvas, and Transform.Find returns null for a wrong path, so a typo
    /// shows up as a NullReferenceException rather than a failed assertion.
    /// </summary>
    static string Text(string path) => GameObject.Find("Canvas").transform.Find(path).GetComponent<Text>().text;
    static bool Active(string path) => GameObject.Find("Canvas").transform.Find(path).gameObject.activeInHierarchy;
    /// <summary>
    /// Takes every direct Canvas child whose name starts with tip, in hierarchy order, and returns
    /// the first Text under each, so a test can check the sequence of tips shown.
    /// </summary>
    static string[] Tips() => GameObject.Find("Canvas").transform.Cast<Transform>()
        .Where(t => t.name.StartsWith("tip")).Select(t => t.GetComponentInChildren<Text>().text).ToArray();
    /// <summary>
    /// isNew picks the renovated model array over the original one, area indexes that array and
    /// slot is the child index, so Model(true, 3, 2) matches the save key equip3_2.
    /// </summary>
    static Transform Model(bool isNew, int area, int slot) =>
        (isNew ? DevelopManager.Instance.newEquip : DevelopManager.Instance.oldEquip)[area].GetChild(slot);

    [Fact]
    public void J3_hub_opens_with_saved_models_texts_loading_bar_and_the_work_page()
    {
        // Keys of the form equip<area>_<slot> mark a slot as renovated; Hub does not save them
        // itself, so they are written here first.
        ES3.Save("equip0_0", true);
        ES3.Save("equip3_2", true);
        Hub(false, ("money", 150), ("totalLevel", 3), ("titleLevel", 1));

        // A saved slot shows its new model and hides the old one, while the unsaved slot 0_1 keeps
        // the old model.
        Assert.True(Model(true, 0, 0).gameObject.activeSelf);
        Assert.False(Model(false, 0, 0).gameObject.activeSelf);
        Assert.True(Model(true, 3, 2).gameObject.activeSelf);
        Assert.False(Model(true, 0, 1).gameObject.activeSelf);
        Assert.True(Model(false, 0, 1).gameObject.activeSelf);
        // Each default is the opposite of the expected value, so a missing key fails the check
        // instead of passing by chance.
        Assert.True(ES3.Load("exist0_7", false));
        Assert.False(ES3.Load("exist0_8", true));
        Assert.Equal("150", Text("Common/bg/money/moneyText"));
        // totalLevel 3 is shown zero-padded to three digits.
        Assert.Equal("003", Text("StartGame/level/Text"));
        Assert.Equal(LevelData.Instance.titleName[0], Text("Common/bg/title/name"));
        Assert.Equal("Lv.1", Text("Common/bg/title/level"));
        // equip0_0 and equip3_2 together give 0.02 + 0.03, which is shown as +5% and held as 1.05,
        // compared to three decimals.
        Assert.Equal("+5%", Text("Common/bg/buff/buffText"));
        Assert.Equal(1.05f, LevelData.Instance.totalBuildBuff, 3);
        Assert.Equal(LevelData.Instance.levelRequire[0], GameObject.Find("Require/Text").GetComponent<TextMesh>().text);
        // the work page is open; the loading bar filled and faded out
        Assert.True(Active("StartGame"));
        Assert.False(Active("Main"));
        // The open work page counts as one pop-up, and firstEnter is false once the hub has
        // opened.
        Assert.Equal(1, LevelData.Instance.inPopCount);
        Assert.False(LevelData.Instance.firstEnter);
        Host.Run(0.5f);
        Assert.Equal(1f, GameObject.Find("Managers").GetComponent<LoadManager>().loadGo.transform.Find("bg/fill").GetComponent<Image>().fillAmount);
        Assert.False(GameObject.Find("Managers").GetComponent<LoadManager>().loadGo.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J3_returnMain_stays_on_the_main_view_and_locked_entries_only_tip()
    {
        // Money of 50 is below the first item's price of 200, so the build entry is locked;
        // returnMain opens on the main view with no pop-up counted.
        Hub(true, ("money", 50), ("totalLevel", 3));
        Assert.True(Active("Main"));
        Assert.False(Active("StartGame"));
        Assert.Equal(0, LevelData.Instance.inPopCount);
        // first item unbought and unaffordable: build and skills show their locked stand-ins
        Assert.False(Active("Main/Build"));
        // Each click on a locked entry adds a tip, so three clicks give three tips in click order:
        // build and skills share one text, and the title has another.
        Assert.True(Host.Click("Canvas/Main/BuildUnlock"));
        Assert.True(Host.Click("Canvas/Main/SkillUnlock"));
        Assert.True(Host.Click("Canvas/Common/bg/title"));
        Assert.Equal(new[] { "暂未开放", "暂未开放", "暂未解锁" }, Tips());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J4_renovate_and_unlock_spend_the_table_price_save_and_raise_the_buff()
    {
        // With 1100 coins and slot 0_0 built, renovating 0_1 for 300 leaves 800, and scrubbing
        // slot 3_2 for 675 then leaves 125.
        Hub(true, ("money", 1100), ("equip0_0", true));
        Assert.True(Host.Click("Canvas/Main/Build"));   // cheapest affordable: front desk slot 1 (300)
        // The Upgrade panel gets 0.2 s to open before its texts are read.
        Host.Run(0.2f);
        Assert.True(Active("Upgrade"));
        Assert.Equal("300", Text("Upgrade/bg/upgradeBtn/price"));
        Assert.Equal("翻新", Text("Upgrade/bg/upgradeBtn/Text"));
        Assert.True(Host.Click("Canvas/Upgrade/bg/upgradeBtn"));
        Assert.Equal(800, ES3.Load("money", 0));
        Assert.True(ES3.Load("equip0_1", false));
        Assert.True(Model(true, 0, 1).gameObject.activeSelf);
        Assert.False(Model(false, 0, 1).gameObject.activeSelf);
        Assert.Equal("800", Text("Common/bg/money/moneyText"));

        // another area by its tab, a slot by its button: scrub area slot 2 (675)
        Assert.True(Host.Click("Canvas/Upgrade/bg/equipArea/cuobei"));
        Assert.True(Host.Click("Canvas/Upgrade/bg/equipList/2/btn"));
        // equipName shows the old name of the selected slot, area 3 slot 2.
        Assert.Equal(LevelData.Instance.allEquipNameOld[3][2], Text("Upgrade/bg/equipName"));
        Assert.True(Host.Click("Canvas/Upgrade/bg/upgradeBtn"));
        Assert.Equal(125, ES3.Load("money", 0));
        Assert.True(ES3.Load("equip3_2", false));
        // The buff text is read only after 3 s of play, so it is not expected to change at the
        // moment of purchase.
        Host.Run(3f);
        Assert.Equal("+7%", Text("Common/bg/buff/buffText"));   // 0.02 + 0.02 + 0.03

        // too few coins: the button cannot be pressed and nothing is spent
        Assert.True(Host.Click("Canvas/Upgrade/bg/equipList/3/btn"));
        Assert.False(Host.Click("Canvas/Upgrade/bg/upgradeBtn"));
        Assert.Equal(125, ES3.Load("money", 0));
        // tagDisUpgrade marks slot 3 in the list as unaffordable.
        Assert.True(Active("Upgrade/bg/equipList/3/tagDisUpgrade"));

        Host.Run(1f);
        Assert.True(Host.Click("Canvas/Upgrade/bg/backBtn"));
        Assert.True(Active("Main"));
        Assert.Equal(0, LevelData.Instance.inPopCount);   // the tab switch did not leave a pop-up open
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J4_work_page_build_cell_leads_to_the_cheapest_item_or_tips_too_few_coins()
    {
        // 250 coins against the cheapest item's 200: buying it leaves 50, and the next item,
        // priced 300, is then out of reach.
        Hub(false, ("money", 250));
        Assert.Equal("200", Text("StartGame/buildCell/Text"));
        Assert.True(Host.Click("Canvas/StartGame/buildCell"));
        Host.Run(0.2f);
        Assert.False(Active("StartGame"));
        Assert.True(Active("Upgrade"));
        Assert.Equal(LevelData.Instance.allEquipNameOld[0][0], Text("Upgrade/bg/equipName"));
        Assert.Equal(1, LevelData.Instance.inPopCount);   // the work page's count went with it
        Assert.True(Host.Click("Canvas/Upgrade/bg/upgradeBtn"));
        Assert.Equal(50, ES3.Load("money", 0));
        Host.Run(1f);
        Assert.True(Host.Click("Canvas/Upgrade/bg/backBtn"));
        // Back leaves no pop-up counted, so the work page does not come back with it; the test
        // reopens the page from the main view's Start.
        Assert.Equal(0, LevelData.Instance.inPopCount);

        // back on the work page: the next item (300) is out of reach
        Host.Run(1f);
        Assert.True(Host.Click("Canvas/Main/Start"));
        Assert.Equal("300", Text("StartGame/buildCell/Text"));
        Assert.True(Host.Click("Canvas/StartGame/buildCell"));
        // The tip for too few coins appears, and the work page stays open.
        Assert.Contains("老铁，钱不够啊！", Tips());
        Assert.True(Active("StartGame"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J5_each_watched_ad_counts_toward_the_item_until_it_unlocks()
    {
        // No money is saved: slot 0_8 unlocks only by ads, three of them.
        Hub(true, ("equip0_0", true));
        Assert.True(Host.Click("Canvas/Main/Build"));
        Assert.True(Host.Click("Canvas/Upgrade/bg/equipList/8/btn"));   // 3 ads
        // For an item unlocked by ads, the coin button hides and ad version A's button shows a
        // count starting at 0/3.
        Assert.False(Active("Upgrade/bg/upgradeBtn"));
        Assert.Equal("0/3", Text("Upgrade/bg/upgradeBtnAdVersionA/count"));

        Assert.True(Host.Click("Canvas/Upgrade/bg/upgradeBtnAdVersionA"));   // no ad ready
        Assert.Contains("广告未准备好", Tips());
        Host.Run(0.2f);
        // A refused attempt leaves the per-item ad count at 0.
        Assert.Equal(0, ES3.Load("equipAdCount0_8", 0));

        // From here every ad request is served, and each click adds one to equipAdCount0_8, traced
        // as 1, 2, 3.
        TGSDK.SetAdReady(true);
        for (int i = 1; i <= 3; i++)
        {
            Assert.True(Host.Click("Canvas/Upgrade/bg/upgradeBtnAdVersionA"));
            Host.Run(0.2f);
            Assert.Equal(i, ES3.Load("equipAdCount0_8", 0));
        }
        Assert.Equal("3/3", Text("Upgrade/bg/upgradeBtnAdVersionA/count"));
        // The third ad unlocks the item: equip0_8 is saved, its new model shows, upgradeFinish
        // appears, and totalAdCount counts all three ads.
        Assert.True(ES3.Load("equip0_8", false));
        Assert.True(Model(true, 0, 8).gameObject.activeSelf);
        Assert.True(Active("Upgrade/bg/upgradeFinish"));
        Assert.Equal(3, ES3.Load("totalAdCount", 0));
        Host.Run(3f);
        Assert.Equal("+10%", Text("Common/bg/buff/buffText"));   // 0.02 + 0.08
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J5_shop_B_unlocks_once_the_total_of_watched_ads_reaches_the_item()
    {
        // With ShopAB set to B, the item reads the game-wide totalAdCount: with 4 saved, the 5-ad
        // item 0_9 shows 4/5 and refuses to unlock.
        Hub(true, ("equip0_0", true), ("ShopAB", "B"), ("totalAdCount", 4));
        Assert.True(Host.Click("Canvas/Main/Build"));
        Assert.True(Host.Click("Canvas/Upgrade/bg/equipList/9/btn"));   // 5 ads
        Assert.Equal("4/5", Text("Upgrade/bg/upgradeBtnAd/count"));
        Assert.True(Host.Click("Canvas/Upgrade/bg/upgradeBtnAd"));
        Assert.Contains("累积广告次数不足", Tips());
        Assert.False(ES3.Load("equip0_9", false));

        // an ad watched anywhere in the game adds to the total
        TGSDK.SetAdReady(true);
        // ShowAd is called directly, outside the hub's buttons, with empty callbacks, so only the
        // total is expected to change.
        TGManager.Instance.ShowAd(() => { }, () => { });
        Host.Run(0.2f);
        // Clicking the list entry again refreshes its count text to 5/5.
        Assert.True(Host.Click("Canvas/Upgrade/bg/equipList/9/btn"));
        Assert.Equal("5/5", Text("Upgrade/bg/upgradeBtnAd/count"));
        Assert.True(Host.Click("Canvas/Upgrade/bg/upgradeBtnAd"));
        Assert.True(ES3.Load("equip0_9", false));
        Assert.True(Model(true, 0, 9).gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J6_start_spends_five_stamina_and_loads_the_level_scene()
    {
        // tili is the saved stamina; a shift costs 5, so 12 becomes 7.
        Hub(false, ("tili", 12));
        Assert.True(Active("StartGame"));
        Assert.True(Host.Click("Canvas/StartGame/Start"));
        Assert.Equal(7, ES3.Load("tili", 0));
        Assert.Equal("Develop", Host.ActiveScene);   // the mask fades first
        Host.Run(0.5f);
        // After 0.5 s the host is in RubBack: the persistent Global object and LevelData remain,
        // while the hub's Canvas is gone.
        Assert.Equal("RubBack", Host.ActiveScene);
        Assert.True(GameObject.Find("Global") != null);
        Assert.True(LevelData.Instance != null);
        Assert.True(GameObject.Find("Canvas") == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J6_start_is_locked_during_the_camera_move_and_refused_without_stamina()
    {
        // Arriving on the main view, Start opens the work page; with 4 stamina, under the 5 a
        // shift needs, the later press is refused.
        Hub(true, ("tili", 4));
        Assert.True(Host.Click("Canvas/Main/Start"));
        Assert.False(Host.Click("Canvas/StartGame/Start"));   // 0.7 s camera blend
        Host.Run(0.8f);
        Assert.True(Host.Click("Canvas/StartGame/Start"));
        // A refusal spends no stamina; a tip and tiliPop show instead, and the scene is still
        // Develop a second later.
        Assert.Equal(4, ES3.Load("tili", 0));
        Assert.Contains("体力不足", Tips());
        Assert.True(Active("tiliPop"));
        Host.Run(1f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Empty(Host.Errors);
    }
}
