/*
 * Tests of the tutorial guides, the settings panel and the hub's visitors, all run in the hub.
 * Each test seeds the save store through Hub, which loads the persistent objects, sets up a return
 * from a level, stubs out the two scenes the hub may leave for, and plays one second. The tests
 * then click buttons by path, tap the pointer and advance time with Host.Run and Host.Step. They
 * read back saved keys, which objects under the canvas are active, the guide spotlight's target
 * and the caption texts. A Host.Reset followed by another Hub call acts as a restart of the
 * program: the keys saved before it are read again.
 */
using System.Linq;
using MoreMountains.NiceVibrations;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The tutorial (J17), settings and sound (J18) and the hub's visitors (J19), in the hub
/// built from Scenes.Develop.</summary>
public class GuideSettingsVisitorTests : EngineTest
{
    /// <summary>
    /// The builder of the hub loaded last. The Develop scene's builder sets it on every load, so
    /// Place and Scene look up objects by path in the current hub, also after a later
    /// Host.LoadScene("Develop").
    /// </summary>
    static SceneBuilder hub;
    /// <summary>
    /// Hub reads this once and then sets it back to zero, so a value set before one Hub call
    /// applies to that load only. The training test sets it again before its second Hub.
    /// </summary>
    static int settle;   // a level's pay just brought back to the hub

    /// <summary>Saves the given keys, loads the persistent objects and the hub, and plays its
    /// first second.</summary>
    static SceneBuilder Hub(params (string key, object value)[] saves)
    {
        // The keys are written before the persistent objects load, so those objects find them at
        // start-up. Each value keeps its runtime type (int or bool), which the later ES3.Load
        // calls match through the type of their defaults.
        foreach (var (key, value) in saves) ES3.Save(key, value);
        Scenes.LoadPersistent();
        LevelData.Instance.returnMain = true;
        LevelData.Instance.settleMoney = settle;
        settle = 0;
        // Both scenes build nothing, so a step that leaves the hub for them ends in an empty
        // world. The story test checks only the name of the active scene after that.
        Host.Scenes["RubBack"] = Host.Scenes["GuideScene"] = () => { };
        // Registered as a lambda, so each later LoadScene("Develop") rebuilds the hub and
        // refreshes the hub field.
        Host.Scenes["Develop"] = () => hub = Scenes.BuildDevelop().Load();
        Host.LoadScene("Develop");
        Host.Run(1f);
        return hub;
    }

    static Transform Canvas => GameObject.Find("Canvas").transform;
    /// <summary>
    /// Uses activeInHierarchy, so an object whose own flag is on still counts as hidden when any of
    /// its parents is off.
    /// </summary>
    static bool Active(string path) => Canvas.Find(path).gameObject.activeInHierarchy;

    /// <summary>
    /// Guests are found by the tag "Guest". Target reads where each guest's path search is
    /// currently sent.
    /// </summary>
    static DevelopCustomer[] Guests() => GameObject.FindGameObjectsWithTag("Guest").Select(g => g.GetComponent<DevelopCustomer>()).ToArray();
    static Transform Target(DevelopCustomer c) => c.GetComponent<AIDestinationSetter>().target;
    /// <summary>
    /// The desk sits under Scene/qiantai. Every other named place sits under Visitors.
    /// </summary>
    static Transform Place(string name) => name == "qiantai" ? hub["Scene/qiantai"].transform : hub["Visitors/" + name].transform;

    [Fact]
    public void J19_visitors_use_the_unlocked_facilities_pay_at_the_desk_and_leave()
    {
        // Seeds: the story is over (guideStep 5), title 3, two pieces of equipment bought, and the
        // idle-income guide already done.
        Hub(("guideStep", 5), ("titleLevel", 3), ("equip0_0", true), ("equip1_1", true), ("OnlineGuide", true));
        // at start: two showering guests, then one for each open facility; the sitting bath and the
        // sauna are still locked
        var guests = Guests();
        // The eight destinations, sorted by name: two each at target0, target1 and target2, and
        // one each at icebox and rub.
        Assert.Equal(new[] { "icebox", "rub", "target0", "target0", "target1", "target1", "target2", "target2" },
            guests.Select(c => Target(c).name).OrderBy(n => n));
        Assert.DoesNotContain(guests, c => Target(c) == Place("zuoyu0"));
        // each wears one outfit and one hair style of those it has
        foreach (DevelopCustomer c in guests)
        {
            // Assert.Single with a predicate requires exactly one child to be active, not just at
            // least one.
            Assert.Single(c.transform.Find("youth/hair").Cast<Transform>(), t => t.gameObject.activeSelf);
            Assert.Single(c.transform.Find("youth/normal").Cast<Transform>(), t => t.gameObject.activeSelf);
        }
        // The first guest bound for target0. Its animator and its two renderers are kept so the
        // test can follow its changes of clothes.
        DevelopCustomer shower = guests.First(c => Target(c) == Place("target0"));
        Animator look = shower.transform.Find("youth/normal").GetComponentInChildren<Animator>();
        Renderer street = shower.transform.Find("youth/normal").GetComponentInChildren<SkinnedMeshRenderer>();
        Renderer towel = shower.transform.Find("youth/bath").GetComponentInChildren<SkinnedMeshRenderer>();

        Host.Run(3f);
        Assert.Equal("shower", look.state);
        Assert.True(towel.enabled && !street.enabled);   // changed in the changing room on the way
        Assert.True(shower.transform.Find("youth/linyu").GetComponent<ParticleSystem>().isPlaying);
        Host.Run(7f);
        Assert.Contains("cuozao", Place("person").GetComponent<Animator>().triggers);   // the attendant scrubbed the rub guest
        // After 10 s in all, the showering guest has turned toward the desk.
        Assert.Equal(Place("qiantai"), Target(shower));
        // The idle income before this guest pays, used to show that paying raised it.
        float before = ES3.Load("OnlineMoney", 0f);
        Host.Run(4f);
        // paid at the desk: the gains so far are settled into the idle income, then off to the exit
        Assert.Equal(Place("leave"), Target(shower));
        Assert.True(ES3.Load("OnlineMoney", 0f) > before);
        Assert.True(street.enabled && !towel.enabled);   // and back on the way out
        Host.Run(4f);
        // Compared with == rather than Assert.Null, because the test still holds the reference; a
        // destroyed object is expected to compare equal to null.
        Assert.True(shower == null);
        // the walkers on the road come and go
        Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Walker"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J19_no_visitors_during_the_story_and_the_scenery_walkers_desk_and_robot_run()
    {
        // Story step 3 is still running, so neither guests nor walkers may appear during the next
        // 5 s.
        Hub(("guideStep", 3), ("titleLevel", 3));
        Host.Run(5f);
        Assert.Empty(Guests());
        Assert.Empty(GameObject.FindGameObjectsWithTag("Walker"));

        // passers-by along the street between its two corners, the desk clerk's idle, the cleaning robot
        Vector3 low = hub["Street/leftDown"].transform.position, high = hub["Street/rightUp"].transform.position;
        // Snapshot of the Npc objects that exist now. The loop steps 0.1 s at a time, at most 50
        // times (5 s), until a new one appears. If none appears, first stays null and the next
        // line throws.
        GameObject[] seen = GameObject.FindGameObjectsWithTag("Npc");
        GameObject first = null;
        for (int i = 0; i < 50 && first == null; i++)
        {
            Host.Step(0.1f);
            first = GameObject.FindGameObjectsWithTag("Npc").Except(seen).FirstOrDefault();
        }
        Vector3 start = first.transform.position;
        Assert.InRange(start.x, low.x, high.x);
        // A passer-by starts on the z line of one of the two corners, with x anywhere between
        // them.
        Assert.True(start.z == low.z || start.z == high.z);
        Host.Run(1f);
        Assert.Equal(start.x, first.transform.position.x, 3);
        // Walks along z at a fixed x: 3 units in 1 s, checked to one decimal place.
        Assert.Equal(3f, Mathf.Abs(first.transform.position.z - start.z), 1);   // 3 units a second
        Host.Run(1.2f);
        // Gone 2.2 s after it was first seen.
        Assert.True(first == null);   // gone on arrival
        Assert.Contains(hub.Get<Animator>("Scene/qiantai/clerk").state, new[] { "1", "2", "3" });
        Vector3 robot = hub["Robot"].transform.position, lane0 = hub["RobotArea/0/p"].transform.position, lane2 = hub["RobotArea/2/q"].transform.position;
        // The robot stays inside the box spanned by lane 0's p and lane 2's q; this assumes p is
        // the lower corner on both axes.
        Assert.True(robot.x >= lane0.x && robot.x <= lane2.x && robot.z >= lane0.z && robot.z <= lane2.z);   // among its three lanes
        Host.Run(1f);
        Assert.NotEqual(robot, hub["Robot"].transform.position);
        robot = hub["Robot"].transform.position;
        // Once the robot is deactivated, its position stays the same over the next 2 s.
        hub["Robot"].SetActive(false);
        Host.Run(2f);
        Assert.Equal(robot, hub["Robot"].transform.position);
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// The music source: the first child of the AudioManager singleton.
    /// </summary>
    static AudioSource Bgm => AudioManager.Instance.transform.GetChild(0).GetComponent<AudioSource>();

    [Fact]
    public void J18_sound_and_haptics_turned_off_are_saved_and_obeyed_after_a_restart()
    {
        Hub(("guideStep", 5), ("buildPurchaseGuide", true));
        Assert.False(Bgm.mute);
        // MMVibrationManager.Count counts vibrations. Opening the settings adds exactly one while
        // haptics are on.
        int count = MMVibrationManager.Count;
        Assert.True(Host.Click("Canvas/Common/Setting"));
        Assert.Equal(count + 1, MMVibrationManager.Count);
        Assert.True(Active("Setting/bg/haptic/true"));
        Assert.True(Active("Setting/bg/audio/true"));
        // inPopCount counts open pop-ups: 1 while the settings are open, 0 again after closing
        // them.
        Assert.Equal(1, LevelData.Instance.inPopCount);

        Assert.True(Host.Click("Canvas/Setting/bg/HapticBtn"));
        Assert.False(ES3.Load("haptic", true));
        Assert.True(Active("Setting/bg/haptic/false"));
        Assert.True(Host.Click("Canvas/Setting/bg/AudioBtn"));
        Assert.False(ES3.Load("audio", true));
        Assert.True(Active("Setting/bg/audio/false"));
        Assert.True(Bgm.mute);
        // A sound played while audio is off comes back with volume 0.
        Assert.Equal(0f, AudioManager.Instance.PlayAudio("normalClick").GetComponent<AudioSource>().volume);
        Assert.Equal(count + 1, MMVibrationManager.Count);   // neither button vibrated once haptics were off

        // the links open the agreement and the privacy terms
        Assert.True(Host.Click("Canvas/Setting/bg/xieyi"));
        // Application.openedURL holds the last address opened, so each check applies to the click
        // just before it.
        Assert.Contains("ohayoo.cn/game_sdk/fe/dealNew", Application.openedURL);
        Assert.True(Host.Click("Canvas/Setting/bg/yinsi"));
        Assert.Contains("ohayoo.cn/game_sdk/fe/clauseNew", Application.openedURL);
        Assert.True(Host.Click("Canvas/Setting/bg/backBtn"));
        Assert.False(Active("Setting"));
        Assert.Equal(0, LevelData.Instance.inPopCount);

        // a new start of the program: music muted and no vibration from the start
        Host.Reset();
        Hub();
        Assert.True(Bgm.mute);
        Assert.True(Host.Click("Canvas/Common/Setting"));
        Assert.True(Active("Setting/bg/haptic/false"));
        Assert.Equal(0, MMVibrationManager.Count);
        Assert.True(Host.Click("Canvas/Setting/bg/HapticBtn"));   // on again: this press vibrates
        Assert.Equal(1, MMVibrationManager.Count);
        Assert.True(Host.Click("Canvas/Setting/bg/AudioBtn"));
        Assert.False(Bgm.mute);
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Clicks one button of the cheat panel the given number of times, then plays 0.2 s.
    /// </summary>
    static void Press(string button, int times = 1)
    {
        for (int i = 0; i < times; i++) Assert.True(Host.Click("Canvas/Setting/bg/cheat/" + button));
        Host.Run(0.2f);
    }

    [Fact]
    public void J18_tester_panel_opens_only_after_1_then_2_3_and_seven_4s()
    {
        Hub(("guideStep", 5), ("buildPurchaseGuide", true), ("money", 100));
        Assert.True(Host.Click("Canvas/Common/Setting"));
        // Only the exact sequence 1, 2, 3 and then seven 4s opens the panel. It must begin with 1,
        // must not repeat a 2, and is cancelled by closing the settings; the fourth attempt is the
        // first that follows every rule.
        Press("2"); Press("3"); Press("4", 7);   // the watch is not on before "1"
        Assert.False(Active("Setting/bg/cheat/Cheat"));
        Press("1"); Press("2", 2); Press("3"); Press("4", 7);   // one "2" too many
        Assert.False(Active("Setting/bg/cheat/Cheat"));
        Press("1"); Assert.True(Host.Click("Canvas/Setting/back"));   // closing stops the watch
        Assert.True(Host.Click("Canvas/Common/Setting"));
        Press("2"); Press("3"); Press("4", 7);
        Assert.False(Active("Setting/bg/cheat/Cheat"));

        Press("1"); Press("2"); Press("3"); Press("4", 7);
        Assert.True(Active("Setting/bg/cheat/Cheat"));
        Assert.True(Host.Click("Canvas/Setting/bg/cheat/Cheat/100W"));
        // The 100W button adds 1,000,000 to the 100 seeded coins, giving 1000100.
        Assert.Equal(1000100, ES3.Load("money", 0));
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// A press and a release of the left button on separate 0.1 s steps, so the down and the up
    /// land in different frames. The pointer does not move. Taps advance the story's dialogue.
    /// </summary>
    static void Tap()
    {
        Host.Mouse(0, true); Host.Step(0.1f);
        Host.Mouse(0, false); Host.Step(0.1f);
    }
    /// <summary>
    /// The guide component; its target is the mask the spotlight currently frames.
    /// </summary>
    static Guide Spot => Canvas.Find("Guide").GetComponent<Guide>();
    static string Caption => Canvas.Find("Guide/guideText").GetComponent<Text>().text;
    static string Mei => GameObject.Find("Plot").transform.Find("lihuiPop/Text").GetComponent<Text>().text;
    static bool MeiShown => GameObject.Find("Plot").transform.Find("lihuiPop").gameObject.activeSelf;
    /// <summary>
    /// Checks the object's own active flag through the hub builder, regardless of its parents.
    /// </summary>
    static bool Scene(string path) => hub[path].activeSelf;

    [Fact]
    public void J17_opening_story_from_a_fresh_save_through_the_guide_level_to_the_work_spotlight()
    {
        // A fresh save: the main pages are hidden, the boss camera is on and the guide is flagged
        // as type 1.
        Hub();   // no guideStep saved: the story starts
        Assert.False(Active("Common"));
        Assert.False(Active("Main"));
        Assert.False(Active("StartGame"));
        Assert.True(Scene("Cameras/bossGuide"));
        Assert.False(Scene("Scene/guke_new"));
        Assert.True(LevelData.Instance.inGuide);
        Assert.Equal(1, LevelData.Instance.guideSceneType);
        Assert.Empty(Guests());   // no visitors during the story

        Assert.False(Active("MainLine/main1"));   // the boss comes in first
        Host.Run(5f);
        Assert.Equal("我们老大要搓背, 搓好了重重有赏, 搓不好店给你砸了!", Canvas.Find("MainLine/main1/Text").GetComponent<Text>().text);
        Tap();
        Host.Run(0.5f);
        // The tap leads to GuideScene, which builds nothing here.
        Assert.Equal("GuideScene", Host.ActiveScene);

        // the guide level saves step 2 at its end and the hub opens again
        ES3.Save("guideStep", 2);
        Host.LoadScene("Develop");
        Host.Run(0.2f);
        Assert.Equal(3, ES3.Load("guideStep", 0));
        // The scene objects switch as the story plays: the first one checked is on at the start
        // and off after 6.5 s, while the other two are then on.
        Assert.True(Scene("升级后"));
        Host.Run(6.5f);   // the boss's order is typed, then the shop is smashed under the mask
        Assert.True(Scene("升级前"));
        Assert.False(Scene("升级后"));
        Assert.True(Scene("待开发"));
        Host.Run(2f);
        Assert.Equal("不要啊，哥哥咱们店被砸了。", Mei);
        Tap();
        // Each dialogue tap moves the saved step on: 3 to 4 here, and 5 after the last two taps.
        Assert.Equal(4, ES3.Load("guideStep", 0));
        Assert.False(MeiShown);
        Host.Run(3f);
        Tap();   // the gang leaves; the sister weeps
        Host.Run(5f);
        Assert.Equal("哥哥咱们店被拆了，员工也没了，呜呜呜......", Mei);
        Tap();
        Tap();
        Assert.False(MeiShown);
        Assert.Equal(5, ES3.Load("guideStep", 0));
        Assert.True(Active("Guide"));
        Assert.True(Active("MainLine/mainWork"));
        Assert.Same(Canvas.Find("Main/Start/mask"), Spot.target);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J17_build_guide_leads_through_the_first_purchase_once_and_then_to_work()
    {
        // 300 coins cover the first item's price of 200, which leaves 100 after the purchase.
        Hub(("guideStep", 5), ("money", 300));
        Host.Run(4f);
        Assert.Equal("哥哥，咱们店现在破破烂烂的都没人来了，赚了钱先装修下店铺吧!", Mei);
        Tap();
        Host.Run(1f);
        Assert.Same(Canvas.Find("Main/Build/mask"), Spot.target);
        Assert.Equal(Vector3.one, Canvas.Find("Main/Build/mask").localScale);   // zoomed in on it
        Assert.Equal("这里可以对店铺进行装修和改造", Caption);
        Assert.True(Active("Guide/GuideFinger"));

        Assert.True(Host.Click("Canvas/Main/Build"));
        Host.Run(1f);
        Assert.Same(Canvas.Find("Upgrade/bg/upgradeBtn/mask"), Spot.target);
        Assert.Equal("赚到钱就可以购买新的家具", Caption);
        // The purchase saves the item and ends the spotlight. buildPurchaseGuide is saved only
        // after the back button is pressed.
        Assert.True(Host.Click("Canvas/Upgrade/bg/upgradeBtn"));
        Assert.True(ES3.Load("equip0_0", false));
        Assert.Equal(100, ES3.Load("money", 0));
        Assert.False(Active("Guide"));
        Assert.True(Active("Upgrade/bg/backBtn/mask/finger"));
        Host.Run(1f);
        Assert.True(Host.Click("Canvas/Upgrade/bg/backBtn"));
        Assert.True(ES3.Load("buildPurchaseGuide", false));
        Assert.False(Active("Upgrade/bg/backBtn/mask/finger"));
        Assert.True(Canvas.Find("Main/Start/GuideFinger").gameObject.activeSelf);
        Host.Run(5f);
        Tap();
        Host.Run(1f);
        Assert.True(Active("StartGame"));   // on to the work page

        // once done it never comes again
        Host.Reset();
        // Because buildPurchaseGuide is already saved, even 900 coins bring no guide back.
        Hub(("money", 900));
        Host.Run(5f);
        Assert.False(MeiShown);
        Assert.False(Active("Guide"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J17_title_and_idle_income_guides_walk_through_their_pages_and_are_saved()
    {
        // Reaching total level 5 starts the title guide after about 6 s.
        Hub(("guideStep", 5), ("buildPurchaseGuide", true), ("totalLevel", 5));
        Host.Run(6f);
        Assert.Equal("哥哥，顾客们好评不断，现在可以去晋升了，晋升后可以解锁新的区域和技能!", Mei);
        Tap();
        Host.Run(1f);
        Assert.Same(Canvas.Find("Common/bg/title/Image/mask"), Spot.target);
        Assert.Equal("点击这里可以进入晋升界面", Caption);
        Assert.True(Host.Click("Canvas/Common/bg/title"));
        Host.Run(1f);
        Assert.Same(Canvas.Find("Title/bg/requireBg/mask"), Spot.target);
        Assert.Equal("好评度达到满值，并且满足晋升条件即可晋升", Caption);
        // OnlineGuideBtn is the overlay button that moves a guide past a step with no target
        // button. Here it saves titleGuide and hides itself.
        Assert.True(Host.Click("Canvas/OnlineGuideBtn"));
        Assert.True(ES3.Load("titleGuide", false));
        Assert.False(Active("Guide"));
        Assert.False(Active("OnlineGuideBtn"));
        Assert.True(Canvas.Find("Title/bg/upgrade/mask/GuideFinger").gameObject.activeSelf);   // under the promotion button
        Assert.True(Host.Click("Canvas/Title/back"));

        // promoted to title 2: the shower area opens, and with it the idle income
        ES3.Save("titleLevel", 2);
        // With title 2 saved, UnlockArea opens the shower area. Within 8 s the idle income is 1000
        // and its guide begins.
        AreaUnlockManager.Instance.UnlockArea();
        Host.Run(8f);
        Assert.Equal(1000f, ES3.Load("OnlineMoney", 0f));
        Assert.Equal("哥哥，咱们现在有淋浴区了!你忙的时候，店铺也能有收益了!", Mei);
        Tap();
        Host.Run(1f);
        Assert.Same(Canvas.Find("Main/OnlineEnter/mask"), Spot.target);
        Assert.Equal("恭喜晋升,现在小店可以自行营业产生收益了!", Caption);
        Assert.True(Host.Click("Canvas/Main/OnlineEnter"));
        Host.Run(1f);
        Assert.Same(Canvas.Find("OnlinePop/content/mask1"), Spot.target);
        Assert.Equal("这是店铺当前的营收效益,可以通过装修来提升", Caption);
        Assert.True(Host.Click("Canvas/OnlineGuideBtn"));
        Host.Run(1f);
        Assert.Same(Canvas.Find("OnlinePop/content/mask2"), Spot.target);
        // The idle-income guide has two pages, and OnlineGuide is saved only on the second press.
        Assert.False(ES3.Load("OnlineGuide", false));   // saved only on the last press
        Assert.True(Host.Click("Canvas/OnlineGuideBtn"));
        Assert.True(ES3.Load("OnlineGuide", false));
        Assert.False(Active("Guide"));
        Assert.False(Active("OnlineGuideBtn"));

        // a new start at the same level plays neither again
        Host.Reset();
        Hub();
        Host.Run(6f);
        Assert.False(MeiShown);
        Assert.False(Active("Guide"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J17_training_guide_gives_one_free_training_after_a_paid_level()
    {
        // A pay of 300 is brought back on this load only. Tool 0 is at level 3 with no experience.
        settle = 300;
        Hub(("guideStep", 5), ("buildPurchaseGuide", true), ("totalLevel", 8), ("toolUnlock0", true), ("toolLevel0", 3), ("toolExp0", 0));
        Host.Run(5f);
        Assert.Equal("哥哥，你现在可以去参加技能培训了，可以更快的提升技能哦", Mei);
        Tap();
        Host.Run(1f);
        Assert.Same(Canvas.Find("Main/skill/mask"), Spot.target);
        Assert.True(Host.Click("Canvas/Main/skill"));
        Host.Run(1f);
        Assert.Same(Canvas.Find("Skill/bg/downBg/normalBtnMask"), Spot.target);
        Assert.Equal("免费", Canvas.Find("Skill/bg/downBg/jinxiu/price").GetComponent<Text>().text);
        int money = ES3.Load("money", 0);
        // The free training leaves the coins unchanged, raises tool 0's experience from 0 to 5 and
        // saves the training count as 9. It is read with a default of 10, so a 9 can only come
        // from a save. Afterwards the price text reads 2000.
        Assert.True(Host.Click("Canvas/Skill/bg/downBg/jinxiu"));
        Assert.True(ES3.Load("peixunGuide", false));
        Assert.Equal(5, ES3.Load("toolExp0", 0));
        Assert.Equal(9, ES3.Load("peixunCount", 10));
        Assert.Equal(money, ES3.Load("money", 0));
        Assert.False(Active("Guide"));
        Assert.Equal("2000", Canvas.Find("Skill/bg/downBg/jinxiu/price").GetComponent<Text>().text);

        // the next paid level brings no guide
        Host.Reset();
        // peixunGuide is already saved, so a second paid return shows no guide.
        settle = 300;
        Hub();
        Host.Run(5f);
        Assert.False(MeiShown);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J17_build_guide_waits_for_the_first_price_is_skipped_once_owned_and_the_ad_item_guide_is_off()
    {
        // 150 coins are below the first price of 200, so the build guide waits and saves nothing.
        Hub(("guideStep", 5), ("money", 150));   // too few coins for the first item (200)
        // nothing open, no guide: the work finger taps on the start button, 2 s off then 4 s on
        GameObject finger = Canvas.Find("Main/Start/GuideFinger").gameObject;
        Host.Run(1.5f);
        Assert.True(finger.activeSelf);
        // The work finger's two frames alternate: exactly one of them is on.
        Assert.NotEqual(finger.transform.Find("finger1").gameObject.activeSelf, finger.transform.Find("finger2").gameObject.activeSelf);
        Host.Run(4.5f);
        Assert.False(finger.activeSelf);
        Assert.False(MeiShown);
        Assert.False(ES3.Load("buildPurchaseGuide", false));

        Host.Reset();
        // Owning the first item marks the build guide as done without showing it.
        Hub(("equip0_0", true), ("money", 5000));   // already owned: done without being shown
        Host.Run(5f);
        Assert.False(MeiShown);
        Assert.True(ES3.Load("buildPurchaseGuide", false));
        // the ad item's free-unlock guide (steps 2-5) is switched off: its step 1 starts nothing
        Assert.True(Host.Click("Canvas/Main/Build"));
        Host.Run(1f);
        // Selecting item 8 neither shows the ad guide button nor starts a guide.
        Assert.True(Host.Click("Canvas/Upgrade/bg/equipList/8/btn"));
        Assert.False(Active("Upgrade/bg/upgradeBtnAdGuide"));
        Assert.False(Active("Guide"));
        Assert.False(ES3.Load("buildAdGuide", false));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J17_skill_guide_at_level_seven_shows_the_skill_page_and_points_at_the_level_up()
    {
        // Total level 7 with tool 0 unlocked starts the skill guide after about 5 s.
        Hub(("guideStep", 5), ("buildPurchaseGuide", true), ("totalLevel", 7), ("toolUnlock0", true));
        Host.Run(5f);
        Assert.Equal("哥哥，你的技能熟练度已经满了，现在可以去提升了!", Mei);
        Tap();
        Host.Run(1f);
        Assert.Same(Canvas.Find("Main/skill/mask"), Spot.target);
        Assert.True(Host.Click("Canvas/Main/skill"));
        Host.Run(1f);
        Assert.Same(Canvas.Find("Skill/bg/downBg/toolBg/mask"), Spot.target);
        Assert.Equal("服务顾客即可提升对应技能的熟练度，达到满值即可升级，提升收入与好评", Caption);
        Assert.True(Host.Click("Canvas/OnlineGuideBtn"));
        Assert.False(Active("Guide"));
        Assert.True(Active("Skill/bg/downBg/GuideFinger"));
        // The overlay press ends the spotlight but does not save SkillGuide.
        Assert.False(ES3.Load("SkillGuide", false));   // saved once the level-up is sped up
        Assert.Empty(Host.Errors);
    }
}
