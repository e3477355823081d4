/*
 * Tests of the hub scene that seed saved values through ES3, shift the unbiased clock, load the
 * scene and step the host clock, then check canvas texts, active objects and saved counts. Open
 * seeds the save, registers the scenes and loads Develop; Away stamps an offline moment and moves
 * the clock forward by a given number of seconds. The J11 tests follow the mud countdown, the
 * price and multiplier shown, the claim gated on an ad being ready, the switch to CarScene and the
 * return to the hub. The J12 tests cover the bath worker bought by ad, bricks built in order and
 * kept across a reload, the brick cart, and time turned into bricks.
 */
using System;
using System.Linq;
using Together;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J11 the mud sale and the truck ("CarScene"), J12 the women's bath, in the hub
/// (Scenes.Develop) with DevelopManager running.</summary>
public class MudFemaleBathTests : EngineTest
{
    /// <summary>
    /// The building's full brick count: the cases expect 200 saved plus the cart's fifty to reach
    /// it, and a worker brick landing at 201 to leave the cart 49.
    /// </summary>
    const int Bricks = Scenes.BathBricks;

    /// <summary>Launches the hub on the save set so far (past the tutorial, this day seen), on the
    /// main view; the truck scene is the example's.</summary>
    static SceneBuilder Open()
    {
        // Saved before LoadPersistent so the loaded state already sees the tutorial passed and
        // today's day marked as seen.
        ES3.Save("guideStep", 3);
        ES3.Save("curDay", UnbiasedTime.Instance.Now().DayOfYear);
        Scenes.LoadPersistent();
        LevelData.Instance.returnMain = true;
        Scenes.Register();
        SceneBuilder b = null;
        // The builder is captured by the scene factory and stays null until LoadScene runs it, so
        // Open only returns it after the load; RubBack is registered empty so a shift started from
        // the hub switches scene without building the level.
        Host.Scenes["Develop"] = () => b = Scenes.BuildDevelop().Load();
        Host.Scenes["RubBack"] = () => { };
        Host.LoadScene("Develop");
        // Half a second lets the hub's start routines run before any assertion.
        Host.Run(0.5f);
        return b;
    }

    static void Away(int seconds)
    {
        // The timestamp is saved before the offset is set, so the hub measures exactly `seconds`
        // of time away; reversing the two lines would record the shifted time and see no absence.
        ES3.Save("offlineTime", UnbiasedTime.Instance.Now().ToBinary().ToString());
        UnbiasedTime.Offset = TimeSpan.FromSeconds(seconds);
    }

    static Transform Canvas(string path) => GameObject.Find("Canvas").transform.Find(path);
    static string Text(string path) => Canvas(path).GetComponent<Text>().text;
    static bool Active(string path) => Canvas(path).gameObject.activeInHierarchy;
    /// <summary>
    /// Single throws unless exactly one of the three car states is active, so every call also
    /// checks that the states never overlap.
    /// </summary>
    static string CarState() => new[] { "inTime", "inReady", "inFull" }.Single(s => Active("Main/Car/" + s));
    static string[] Tips() => GameObject.Find("Canvas").transform.Cast<Transform>()
        .Where(t => t.name.StartsWith("tip")).Select(t => t.GetComponentInChildren<Text>().text).ToArray();
    /// <summary>
    /// A built brick is an active child under nvzaotang, so this count is the building's progress
    /// as shown, not as saved.
    /// </summary>
    static int BuiltBricks() => GameObject.Find("女澡堂").transform.Find("nvzaotang").Cast<Transform>().Count(t => t.gameObject.activeSelf);

    // ---- J11 ----

    [Fact]
    public void Mud_sold_by_ad_when_the_countdown_ends_then_the_truck_leaves_and_the_hub_returns()
    {
        ES3.Save("mudCount", 6000);
        ES3.Save("titleLevel", 2);
        ES3.Save("money", 100);
        ES3.Save("carGuide", true);
        // Three seconds left on the countdown, so the four-second run below lets it end.
        ES3.Save("mudSaleTime", 3);
        Open();
        Assert.True(Active("Main/Car"));
        Assert.Equal("inTime", CarState());
        Assert.StartsWith("00:00:0", Text("Main/Car/Text"));

        Host.Run(4f);
        Assert.Equal("已就绪", Text("Main/Car/Text"));
        Assert.Equal("inFull", CarState()); // 5000 g or more
        Assert.Equal(0, ES3.Load("mudSaleTime", -1));

        Assert.True(Host.Click("Canvas/Main/Car"));
        Assert.True(Active("mudSale/sale2") && !Active("mudSale/sale1") && !Active("mudSale/sale2/guideClaim"));
        // The title 2 price: 1280 × 1.5 = 1920 per kg.
        Assert.Equal("1920元/kg", Text("mudSale/sale2/content2/value")); // 1280 × 1.5 at title 2
        Assert.Equal("3倍", Text("mudSale/sale2/content3/value"));
        // 6000 g is 6 kg, so 6 × 1920 × 3 = 34560.
        int reward = 6 * 1920 * 3;
        Assert.Equal(reward.StringUnit(), Text("mudSale/sale2/claim/money"));
        Assert.Equal(1, LevelData.Instance.inPopCount);

        TGSDK.SetAdReady(true);
        Assert.True(Host.Click("Canvas/mudSale/sale2/claim"));
        Host.Step();
        Assert.Equal(100 + reward, ES3.Load("money", 0));
        Assert.Equal(0, ES3.Load("mudCount", -1));
        // The countdown restarts at two hours (7200 s), less what the frame already ran.
        Assert.InRange(ES3.Load("mudSaleTime", 0), 7190, 7200);
        Assert.Equal(reward, LevelData.Instance.mudMoney);
        Assert.Equal(0, LevelData.Instance.inPopCount);
        Assert.Equal("CarScene", Host.ActiveScene);

        // The mud falls into the truck: the truck shakes, then leaves.
        Host.Run(0.5f);
        // The truck is found as the parent of the mud's holder.
        Transform mud = GameObject.Find("MudParent").transform, truck = mud.parent;
        Assert.Equal(3, mud.GetComponentsInChildren<CarMud>().Length);
        Assert.DoesNotContain("doudong", truck.Find("car").GetComponent<Animator>().triggers);
        Host.Run(1.5f);
        Assert.Contains("doudong", truck.Find("car").GetComponent<Animator>().triggers);
        Assert.Empty(mud.GetComponentsInChildren<CarMud>());
        Host.Run(4f);
        Assert.Equal(new Vector3(50, 0, 0), truck.Find("car").position);
        Host.Run(1.5f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Equal("inTime", CarState()); // the next two hours run on
        Assert.InRange(MudSaleRemainTime.Instance.GetRemainTime(), 7180, 7199);
        Assert.Equal(0, LevelData.Instance.mudMoney); // the hub's FlyGold flew the sale to the counter
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Mud_countdown_is_shortened_by_the_time_away_and_before_its_end_shows_only_the_fill()
    {
        ES3.Save("mudCount", 2500);
        ES3.Save("carGuide", true);
        ES3.Save("mudSaleTime", 3600);
        // 3000 s away from a 3600 s countdown leaves 600 s; the range allows for the frames Open
        // runs.
        Away(3000);
        Open();
        Assert.False(MudSaleRemainTime.Instance.mudTimeFinish);
        Assert.InRange(MudSaleRemainTime.Instance.GetRemainTime(), 595, 600);
        Assert.StartsWith("00:09:", Text("mudSale/sale1/remainTime"));

        Assert.True(Host.Click("Canvas/Main/Car"));
        Assert.True(Active("mudSale/sale1") && !Active("mudSale/sale2"));
        Assert.Equal(0.25f, Canvas("mudSale/sale1/fillBg/fill").GetComponent<Image>().fillAmount, 3);
        Assert.True(Host.Click("Canvas/mudSale/sale1/back"));
        Assert.False(Active("mudSale"));
        Assert.Equal(0, LevelData.Instance.inPopCount);
        Assert.Equal(2500, ES3.Load("mudCount", 0));
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// 4000 s away passes the 3600 s countdown in every case; at title 1 the price is 1280 per kg
    /// and at title 3 it is 2880, and the multiplier grows with the grams: 2500 g gives 2.5 × 1280
    /// × 1 = 3200, 5000 g gives 5 × 2880 × 3 = 43200, and 12000 g gives 12 × 2880 × 5 = 172800.
    /// </summary>
    [Theory]
    [InlineData(2500, 1, "inReady", "1倍", 2.5 * 1280)]
    [InlineData(5000, 3, "inFull", "3倍", 5 * 2880 * 3)]
    [InlineData(12000, 3, "inFull", "5倍", 12 * 2880 * 5)]
    public void Mud_ready_after_a_long_time_away_pays_by_amount_and_title_but_only_through_a_ready_ad(int grams, int title, string car, string times, double reward)
    {
        ES3.Save("mudCount", grams);
        ES3.Save("titleLevel", title);
        ES3.Save("carGuide", true);
        ES3.Save("mudSaleTime", 3600);
        Away(4000);
        Open();
        Assert.True(MudSaleRemainTime.Instance.mudTimeFinish);
        Assert.Equal(car, CarState());

        Host.Click("Canvas/Main/Car");
        Assert.Equal(times, Text("mudSale/sale2/content3/value"));
        Assert.Equal(((int)reward).StringUnit(), Text("mudSale/sale2/reward/money"));
        // With no ad ready the claim only raises the tip: mud and money stay unchanged and the
        // truck scene is not loaded.
        Host.Click("Canvas/mudSale/sale2/claim"); // no ad ready
        Host.Step();
        Assert.Equal(new[] { "广告未准备好" }, Tips());
        Assert.Equal(grams, ES3.Load("mudCount", 0));
        Assert.Equal(0, ES3.Load("money", 0));
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Mud_car_guide_at_level_nine_shows_the_car_and_gives_the_first_sale_free()
    {
        // Level nine with a zero countdown makes the hub set carGuide and show the car as ready.
        ES3.Save("totalLevel", 9);
        ES3.Save("mudCount", 3000);
        ES3.Save("mudSaleTime", 0);
        Open();
        Assert.True(ES3.Load("carGuide", false));
        Assert.True(Active("Main/Car") && Active("Guide/carGuide"));
        Assert.Equal("已就绪", Text("Main/Car/Text"));

        Assert.True(Host.Click("Canvas/Main/Car"));
        Assert.False(Active("Guide"));
        Assert.True(Active("mudSale/sale2/guideClaim"));
        Assert.True(Host.Click("Canvas/mudSale/sale2/guideClaim"));
        // The guided claim pays with no ad and no multiplier: 3 kg × 1280 = 3840.
        Assert.Equal(3 * 1280, ES3.Load("money", 0));
        Assert.Equal(0, ES3.Load("mudCount", -1));
        Host.Step();
        Assert.Equal("CarScene", Host.ActiveScene);
        // 7.5 s is the truck sequence timed in the first test: 0.5 + 1.5 + 4 + 1.5.
        Host.Run(7.5f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.False(Active("Guide/carGuide"));
        Assert.True(Active("Main/Car"));
        Assert.Empty(Host.Errors);
    }

    // ---- J12 ----

    [Fact]
    public void Bath_worker_unlocked_by_ad_carries_bricks_that_are_built_in_order_and_kept()
    {
        ES3.Save("titleLevel", 3);
        SceneBuilder b = Open(); // DevelopManager.Start shows the bath's entry from title 3 until the worker is bought
        Assert.True(Host.Click("Canvas/Main/FemaleBathEnter/enter"));
        Assert.True(b["Cameras/female"].activeSelf && Active("guideMask"));
        Host.Run(1f);
        Assert.False(b["Cameras/female"].activeSelf);
        Assert.True(b["女澡堂/board/hand"].activeSelf);

        Player.Tap(b["女澡堂/board"]);
        Assert.False(b["女澡堂/board/hand"].activeSelf);
        Assert.True(Active("FemaleBathPop"));
        Host.Click("Canvas/FemaleBathPop/bg/claim"); // no ad ready
        Host.Step();
        Assert.False(ES3.Load("FemaleWork", false));
        Assert.True(Active("FemaleBathPop"));

        TGSDK.SetAdReady(true);
        Host.Click("Canvas/FemaleBathPop/bg/claim");
        Host.Step();
        Assert.True(ES3.Load("FemaleWork", false));
        Assert.False(Active("FemaleBathPop") || Active("Main/FemaleBathEnter"));
        GameObject worker = b["女澡堂/worker/person"];
        Assert.True(worker.activeSelf);
        Assert.Equal(new Vector3(5, 0, 0), worker.transform.position);

        // The first trip takes 43 s; each later one takes the 41 s run below, and each brick is
        // saved as it lands.
        Host.Run(43f); // the spin, 16 s to the pile, 24 s back, the throw
        Assert.Equal(1, ES3.Load("brickCount", 0));
        Assert.True(b["女澡堂/nvzaotang/b0"].activeSelf);
        Assert.False(b["女澡堂/nvzaotang/b1"].activeSelf);
        Host.Run(41f);
        Assert.Equal(2, ES3.Load("brickCount", 0));
        Assert.Equal(2, BuiltBricks());
        Assert.Empty(Host.Errors);

        // Reset and a fresh Open reload everything from the save, so the bricks, the worker and
        // the bought state must all come back from ES3.
        Host.Reset();
        b = Open();
        Assert.Equal(2, BuiltBricks());
        Assert.True(b["女澡堂/nvzaotang/b1"].activeSelf);
        Assert.True(b["女澡堂/worker/person"].activeSelf);
        Player.Tap(b["女澡堂/board"]); // bought: the board opens nothing
        Assert.False(Active("FemaleBathPop"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Bath_cart_shows_once_the_camera_stays_at_the_bath_and_its_ad_brings_fifty_bricks()
    {
        ES3.Save("FemaleWork", true);
        ES3.Save("brickCount", 200);
        SceneBuilder b = Open();
        GameObject car = b["女澡堂/car"];
        Host.Run(3f);
        Assert.False(car.activeSelf);

        // Dragging from the world point near the bath to the screen centre brings the bath into
        // view; the cart only appears after the camera stays there.
        Player.Stroke(Camera.main.WorldToScreenPoint(new Vector3(8, -4, 0)), new Vector3(540, 960), 0.5f);   // the view dragged to the bath
        Host.Run(2.5f);
        Assert.True(ES3.Load("BrickCarGuide", false));
        Assert.True(car.activeSelf);
        Host.Run(2.5f);
        Assert.True(b["女澡堂/car/hand"].activeSelf);

        Player.Tap(car);
        Assert.False(b["女澡堂/car/hand"].activeSelf);
        Assert.True(Active("FemaleBathCarPop"));
        Host.Click("Canvas/FemaleBathCarPop/bg/claim"); // no ad ready
        Host.Step();
        Assert.Equal(200, ES3.Load("brickCount", 0));

        TGSDK.SetAdReady(true);
        Host.Click("Canvas/FemaleBathCarPop/bg/claim");
        Host.Step();
        Assert.Equal(Bricks, ES3.Load("brickCount", 0)); // kept at once
        Assert.False(Active("FemaleBathCarPop"));
        Assert.Equal(200, BuiltBricks());
        // Sixteen seconds lets the claimed bricks be built one by one.
        Host.Run(16f);
        Assert.Equal(Bricks, BuiltBricks());
        Assert.False(car.activeSelf || b["女澡堂/tuiche"].activeSelf); // the bath is built: no more cart
        Host.Run(45f);
        Assert.Equal(Bricks, ES3.Load("brickCount", 0)); // and no more trips
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(200, 41.5f, Bricks)]  // the worker's brick has landed (201): the cart brings only the 49 left
    [InlineData(100, 20f, 150)]       // the worker carries brick 100
    [InlineData(100, 40.25f, 150)]    // the worker's brick 100 is in the air
    public void Bath_cart_claimed_during_a_trip_builds_the_saved_bricks_in_order(int bricks, float at, int saved)
    {
        ES3.Save("FemaleWork", true);
        ES3.Save("BrickCarGuide", true);
        ES3.Save("brickCount", bricks);
        SceneBuilder b = Open();
        Host.Run(at);
        Player.Tap(b["女澡堂/car"]);
        TGSDK.SetAdReady(true);
        Host.Click("Canvas/FemaleBathCarPop/bg/claim");
        Host.Run(16f);
        Assert.Equal(saved, ES3.Load("brickCount", 0));
        Assert.Equal(saved, BuiltBricks());
        Assert.All(Enumerable.Range(0, saved), i => Assert.True(b["女澡堂/nvzaotang/b" + i].activeSelf)); // no gap
        // After the claim the worker holds no brick, so the brick it was carrying is not counted
        // twice on top of the saved total.
        Assert.Equal(0, b["女澡堂/worker/person/mixamorig:Hips/brickPos"].transform.childCount);
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Each 5 minutes away makes one brick: 4020 s is 13 × 300 s with 120 s left over, so 3 + 13 =
    /// 16, and the roughly 200 s shift pushes the 120 s past 300 for a 17th. 18000 s is capped at
    /// 7200 s, which is 24 bricks with nothing left over, so 3 + 24 = 27 both before and after.
    /// </summary>
    [Theory]
    [InlineData(3, 4020, 16, 17)]    // 13 bricks of 5 min, 2 min kept toward the next
    [InlineData(3, 18000, 27, 27)]   // at most 2 h count
    [InlineData(245, 18000, Bricks, Bricks)]  // never more than the building holds
    public void Bath_time_away_and_time_at_work_become_bricks(int bricks, int away, int built, int builtAfterShift)
    {
        ES3.Save("brickCount", bricks);
        Away(away);
        Open();
        Assert.Equal(built, BuiltBricks());

        Assert.True(Host.Click("Canvas/Main/Start")); // a shift: the hub's start button counts the bath's time
        Host.Run(0.8f);
        Assert.True(Host.Click("Canvas/StartGame/Start"));
        Host.Run(1f);
        Assert.Equal("RubBack", Host.ActiveScene);
        // About 199 s spent in the level; this time is counted toward the bath when the hub loads
        // again.
        Host.Run(199f, 1f);
        // The hub is loaded directly, not through the level's own exit, so it recounts the bath's
        // time from what was saved when the shift started.
        SceneManager.LoadScene("Develop");
        Host.Run(1f);
        Assert.Equal("Develop", Host.ActiveScene);
        Assert.Equal(builtAfterShift, BuiltBricks());
        Assert.Empty(Host.Errors);
    }
}
