/*
 * Plays the facility scene through the pointer and UI clicks, checking coins, ES3 keys and town
 * objects after each action. Tests seed ES3 values such as money, unlocks and levels before Open
 * so the scene starts with them, then tap town triggers or click board, panel and cell buttons.
 * The Money, Tips, TextAt and Cell helpers read the state back: coins from ES3, refused purchases
 * as tips on the Canvas. Guest tests advance simulated time with Host.Run and time their checks by
 * the seconds guests spend at desk, shower and pool.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The older facility loop (J33-J38): board, upgrades, reception, parking, changing
/// rooms, remodel and the walk-in guests.</summary>
public class FacilityTests : EngineTest
{
    /// <summary>The program's start on the facility scene, as the example's.</summary>
    static void Open()
    {
        // Registers the scenes and loads the persistent ones before Facility; the one Step then
        // runs the new scene's first frame so its objects are set up before any tap.
        Scenes.Register();
        Scenes.LoadPersistent();
        Host.LoadScene("Facility");
        Host.Step();
    }

    /// <summary>A tap on a facility in the town (a tap target of MouseDownManager).</summary>
    static void TapOn(string target) => Player.Tap(GameObject.Find("Environment/EquipmentTrigger/" + target));

    /// <summary>
    /// Coins are kept in ES3 under "money" as a double, read as 0 when unsaved, so a test that
    /// never calls SetMoney starts with none.
    /// </summary>
    static double Money => ES3.Load<double>("money", 0);
    static void SetMoney(double m) => ES3.Save<double>("money", m);
    static string TextAt(string path) => GameObject.Find(path).GetComponent<Text>().text;
    static Transform Cell(string content, int i) => GameObject.Find(content).transform.GetChild(i);
    /// <summary>
    /// Tips are the Canvas children whose names start with "tip"; each refused purchase in these
    /// tests adds one, which is how the refusals are counted.
    /// </summary>
    static int Tips => GameObject.Find("Canvas").transform.Cast<Transform>().Count(t => t.name.StartsWith("tip"));

    const string BuildLayout = "Canvas/Board/bg/buildPop/Scroll View/Viewport/Content/layout";

    [Fact]
    public void J33_board_unlocks_a_facility_for_coins_and_the_data_tab_counts_it()
    {
        SetMoney(20000);
        Open();
        // Host.Click returns whether the button took the click; at the top levels further down it
        // returns false.
        Assert.True(Host.Click("Canvas/Main/top/shuju"));
        Assert.True(GameObject.Find("Canvas/Board/bg/dataPop") != null);
        Assert.Equal("8/分钟", TextAt("Canvas/Board/bg/dataPop/content/customer/number"));
        Assert.Equal("0/2", TextAt("Canvas/Board/bg/dataPop/content/dressing/number"));
        Transform data = GameObject.Find("Canvas/Board/bg/dataPop/Scroll View/Viewport/Content").transform;
        // Only the first data row is shown, for facility 0, the only one open at the start.
        Assert.Equal(new[] { true, false }, new[] { data.GetChild(0).gameObject.activeSelf, data.GetChild(1).gameObject.activeSelf });

        Host.Click("Canvas/Board/bg/build");
        Transform cell = Cell(BuildLayout, 1);
        // The board lists the workbook's facilities by their names and prices.
        Assert.Equal(DataReader.Instance.equipmentName.Length, cell.parent.childCount);
        Assert.Equal("男泡澡池", cell.Find("bg/name").GetComponent<Text>().text);
        Assert.Equal(10000, DataReader.Instance.equipmentUnlockPrice[1]);
        // Unlocking facility 1 for 10000 from 20000 leaves 10000, stores equipmentUnlock1 and
        // shows finish; the unlock count is 2 because facility 0 is open from the start.
        Assert.True(Host.Click(cell.Find("bg/upgrade").GetComponent<Button>()));
        Assert.Equal(10000, Money);
        Assert.True(ES3.Load("equipmentUnlock1", false));
        Assert.True(cell.Find("bg/finish").gameObject.activeSelf);
        Assert.Equal(2, BrandManager.Instance.GetEquipmentUnlockCount());

        Host.Click("Canvas/Board/bg/data");
        Assert.True(data.GetChild(1).gameObject.activeSelf);
        Assert.Equal("男泡澡池", data.GetChild(1).Find("name").GetComponent<Text>().text);
        // Closing the board opens the new area in the town.
        Host.Click("Canvas/Board/bg/back");
        Assert.False(GameObject.Find("Canvas").transform.Find("Board").gameObject.activeSelf);
        Assert.True(GameObject.Find("Environment/bathArea/equipment/u0") != null);
        // The remaining 10000 coins are shown in thousands with one decimal.
        Assert.Equal("10.0k", GameObject.Find("Canvas/Main/money").GetComponent<Text>().text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J33_too_few_coins_leave_a_facility_locked_and_the_brand_level_rises_once_a_press()
    {
        // 9999 coins are short of facility 2's price, so the press is refused: no unlock key,
        // lock1 still shown, coins unchanged and one tip.
        SetMoney(9999);
        Open();
        Host.Click("Canvas/Main/top/shuju");
        Host.Click("Canvas/Board/bg/build");
        Transform cell = Cell(BuildLayout, 2);
        Host.Click(cell.Find("bg/upgrade").GetComponent<Button>());
        Assert.False(ES3.Load("equipmentUnlock2", false));
        Assert.True(cell.Find("bg/lock1").gameObject.activeSelf);
        Assert.Equal(9999, Money);
        Assert.Equal(1, Tips);

        // Marketing: level 1 costs 4, level 2 costs 8; each press pays the price then shown.
        Host.Click("Canvas/Main/top/yingxiao");
        Assert.Equal("4", TextAt("Canvas/Board/bg/marketingPop/grand/upgrade/price"));
        Host.Click("Canvas/Board/bg/marketingPop/grand/upgrade");
        Host.Click("Canvas/Board/bg/marketingPop/grand/upgrade");
        // Two presses from level 1 reach level 3 and cost 4 then 8, 12 in all; the rates in these
        // tests, 8 a minute at level 1, 9.6 at level 3 and 16 at level 11, rise by 0.8 a level.
        Assert.Equal(3, ES3.Load("brandLevel", 1));
        Assert.Equal(9999 - 4 - 8, Money);
        Assert.Equal("等级3/20", TextAt("Canvas/Board/bg/marketingPop/grand/progress/text"));
        Assert.Equal(9.6f, BrandManager.Instance.GetMarketCustomerSpeed(), 3);
        ES3.Save("brandLevel", 20); // at the top a press neither pays nor raises the level
        Host.Click("Canvas/Main/top/yingxiao");
        Assert.False(Host.Click("Canvas/Board/bg/marketingPop/grand/upgrade"));
        Assert.Equal(20, ES3.Load("brandLevel", 1));
        Assert.Equal("等级20/20", TextAt("Canvas/Board/bg/marketingPop/grand/progress/text"));
        // Choosing ad a2 marks it selected and clears the mark on a1.
        Host.Click("Canvas/Board/bg/marketingPop/ad/type/a2");
        Assert.True(GameObject.Find("Canvas/Board/bg/marketingPop/ad/type/a2/selected").activeSelf);
        Assert.False(GameObject.Find("Canvas/Board/bg/marketingPop/ad/type/a1").transform.Find("selected").gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J33_a_tap_on_a_facility_opens_its_panel_but_a_drag_or_a_tap_on_the_ui_does_not()
    {
        Open();
        Transform canvas = GameObject.Find("Canvas").transform;
        GameObject equipment = canvas.Find("Equipment").gameObject, reception = canvas.Find("Reception").gameObject;
        Vector3 shower = Player.ScreenPoint(GameObject.Find("Environment/EquipmentTrigger/equipment/equipment_0"));
        // A press at from and a release at to, each followed by its own Step, so the town sees the
        // down and the up on separate frames.
        void Tap(Vector3 from, Vector3 to)
        {
            Host.Pointer(from); Host.Mouse(0, true); Host.Step();
            Host.Pointer(to); Host.Mouse(0, false); Host.Step();
        }
        // Moved 10 px between press and release, the press counts as a drag and opens no panel;
        // the 2 px move further down still opens it, so the drag limit lies between the two.
        Tap(shower, shower + new Vector3(10, 0, 0));
        Assert.False(equipment.activeSelf);
        Host.Click("Canvas/Main/top/shuju");   // the board's backdrop over the town takes the tap
        Tap(shower, shower);
        Assert.False(equipment.activeSelf);
        Host.Click("Canvas/Board/bg/back");
        Tap(shower, shower + new Vector3(2, 0, 0));
        Assert.True(equipment.activeSelf);
        Assert.Equal("男淋浴头1", TextAt("Canvas/Equipment/content/name/name"));

        TapOn("reception_0");
        Assert.True(reception.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J34_holding_the_income_button_buys_levels_until_released_and_income_rises()
    {
        SetMoney(100);
        Open();
        TapOn("equipment/equipment_0");
        // Income before any purchase, the base for the ratio checked after the hold.
        double before = EquipmentManager.Instance.GetIncome(0);
        Assert.Equal("1", TextAt("Canvas/Equipment/content/upgradeValue/progress/level"));
        Assert.Equal("等级 25", TextAt("Canvas/Equipment/content/upgradeValue/targetLevel"));
        Player.Hold(GameObject.Find("Canvas/Equipment/content/upgradeValue/upgrade"), 0.4f);
        int level = ES3.Load("equipmentLevel0", 1);
        Assert.Equal(4, level);   // a purchase at 0, 0.15 s and 0.3 s
        // After release another second of play buys nothing more.
        Host.Run(1f);
        Assert.Equal(4, ES3.Load("equipmentLevel0", 1));
        // Prices 2 × 1.06^1, ^2, ^3.
        Assert.Equal(100 - 2 * (1.06 + 1.1236 + 1.191016), Money, 3);
        Assert.Equal("4", TextAt("Canvas/Equipment/content/upgradeValue/progress/level"));
        // Income scales with 2 + 0.2 × level: level 1 gives 2.2 and level 4 gives 2.8, so it rises
        // by 2.8 / 2.2.
        Assert.Equal(before * (2 + 0.2 * 4) / 2.2, EquipmentManager.Instance.GetIncome(0), 3);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J34_income_levels_are_bought_past_level_1500_up_to_the_last_milestone()
    {
        // 1e300 coins so that no price up to the last milestone is refused.
        SetMoney(1e300);
        Open();
        int top = DataReader.Instance.priceChangeLevel[0][^1]; // the shower's last milestone
        // Starting one level below the shower's last milestone, a 0.1 s hold buys the one level
        // left; the target text then shows that level and the bar is full.
        ES3.Save("equipmentLevel0", top - 1);
        TapOn("equipment/equipment_0");
        Player.Hold(GameObject.Find("Canvas/Equipment/content/upgradeValue/upgrade"), 0.1f);
        Assert.Equal(top, ES3.Load("equipmentLevel0", 1));
        Assert.Equal("等级 " + top, TextAt("Canvas/Equipment/content/upgradeValue/targetLevel"));
        Assert.Equal(1f, GameObject.Find("Canvas/Equipment/content/upgradeValue/progress/fill").GetComponent<Image>().fillAmount);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J34_units_and_service_time_cost_coins_and_a_held_button_without_coins_only_tips()
    {
        // Opening facility 1 gives last and next a second facility to reach; 1000 + 180 pays a
        // second shower unit and one service-time step, ending at 0 coins.
        ES3.Save("equipmentUnlock1", true);
        SetMoney(1000 + 180);
        Open();
        TapOn("equipment/equipment_0");
        double income = EquipmentManager.Instance.GetIncome(0);
        Host.Click("Canvas/Equipment/content/upgradeCount/upgrade");
        Assert.Equal(2, EquipmentManager.Instance.GetEquipmentCount(0));
        Assert.Equal("2", TextAt("Canvas/Equipment/content/upgradeCount/number"));
        Assert.True(GameObject.Find("Canvas/Equipment/content/upgradeCount/progress/u1/on") != null);
        // A second unit doubles the facility's income.
        Assert.Equal(2 * income, EquipmentManager.Instance.GetIncome(0), 3);
        Host.Click("Canvas/Equipment/content/upgradeTime/upgrade");
        // Each step cuts (1.98 − 0.33) / 16 = 0.103125 s from 1.98 s, giving 1.876875 s, shown as
        // 1.88s.
        Assert.Equal(1.98f - (1.98f - 0.33f) / 16, EquipmentManager.Instance.GetEquipmentTime(0), 4);
        Assert.Equal("1.88s", TextAt("Canvas/Equipment/content/upgradeTime/time"));
        Assert.Equal(0, Money, 3);

        // Nothing left: the next unit and a held income button only show tips.
        Host.Click("Canvas/Equipment/content/upgradeCount/upgrade");
        Player.Hold(GameObject.Find("Canvas/Equipment/content/upgradeValue/upgrade"), 0.2f);
        Assert.Equal(2, EquipmentManager.Instance.GetEquipmentCount(0));
        Assert.Equal(1, ES3.Load("equipmentLevel0", 1));
        // One tip for the refused unit and one for each purchase the 0.2 s hold tries, at 0 and
        // 0.15 s.
        Assert.Equal(3, Tips);
        // Last and next step through the open facilities only.
        Host.Click("Canvas/Equipment/content/change/next");
        Host.Click("Canvas/Equipment/content/change/next");
        Assert.Equal("男泡澡池1", TextAt("Canvas/Equipment/content/name/name"));
        Host.Click("Canvas/Equipment/content/change/last");
        Host.Click("Canvas/Equipment/content/change/last");
        Assert.Equal("男淋浴头1", TextAt("Canvas/Equipment/content/name/name"));
        // Closing the panel puts the second unit into the town.
        Host.Click("Canvas/Equipment/content/back");
        // Only the bought unit appears in the town: u1, the second unit, is there and u2 is not.
        Assert.True(GameObject.Find("Environment/showerArea/equipment/u1") != null);
        Assert.True(GameObject.Find("Environment/showerArea/equipment/u2") == null);
        Assert.Empty(Host.Errors);
    }

    const string ReceptionLayout = "Canvas/Reception/bg/Scroll View/Viewport/Content/layout";

    [Fact]
    public void J35_reception_unlocks_a_second_desk_and_levels_a_desk()
    {
        // 10000 for the second desk and 160 for desk 0's level 2 leave 50, under the 256 of level
        // 3.
        SetMoney(10000 + 160 + 50);
        Open();
        TapOn("reception_0");
        Transform desk0 = Cell(ReceptionLayout, 0), desk1 = Cell(ReceptionLayout, 1);
        Assert.Equal("5/分钟", desk0.Find("value").GetComponent<Text>().text);
        Assert.True(desk1.Find("lockBtn").gameObject.activeSelf);
        Host.Click(desk1.Find("lockBtn").GetComponent<Button>());
        Host.Click(desk0.Find("upgrade").GetComponent<Button>());
        Assert.True(ES3.Load("receptionUnlock1", false));
        Assert.Equal(2, ES3.Load("receptionLevel0", 1));
        Assert.Equal(50, Money, 3);
        // Level 2 multiplies desk 0's rate by 1.02: 5 a minute, that is 60 s / 12 s, becomes 5.1,
        // and the 12 s service becomes 12 / 1.02 ≈ 11.76 s.
        Assert.Equal("5.1/分钟", desk0.Find("value").GetComponent<Text>().text);
        Assert.True(desk1.Find("upgrade").gameObject.activeSelf);
        Assert.Equal(12f / 1.02f, ReceptionManager.Instance.GetReceptionTime(0), 3);
        // Too few coins for the next level (256) or the third desk.
        Host.Click(desk0.Find("upgrade").GetComponent<Button>());
        Host.Click(Cell(ReceptionLayout, 2).Find("lockBtn").GetComponent<Button>());
        Assert.Equal(2, ES3.Load("receptionLevel0", 1));
        Assert.False(ES3.Load("receptionUnlock2", false));
        Assert.Equal(2, Tips);
        // Closing switches the town to the two-desk layout, and after the third desk to the three-desk one.
        Host.Click("Canvas/Reception/bg/back");
        Assert.True(GameObject.Find("Environment/receptionArea/r1/desk1") != null);
        Assert.True(GameObject.Find("Environment/receptionArea/r0") == null);
        // Coins enough that the third desk is unlocked without a refusal.
        SetMoney(10000000);
        TapOn("reception_0");
        Host.Click(Cell(ReceptionLayout, 2).Find("lockBtn").GetComponent<Button>());
        Host.Click("Canvas/Reception/bg/back");
        Assert.True(GameObject.Find("Environment/receptionArea/r2/desk2/queue/q1") != null);
        Assert.True(GameObject.Find("Environment/receptionArea/r1") == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J36_parking_and_changing_rooms_grow_for_coins()
    {
        for (int i = 1; i < 5; i++) ES3.Save("equipmentUnlock" + i, true); // the women's changing room opens with the fifth area
        // Parking's two levels and the men's room level spend 12600 of this, leaving the 1000
        // checked after the men's room.
        SetMoney(1000 + 10000 + 1600 + 1000);
        Open();
        TapOn("parkingTrigger");
        Assert.EndsWith("/6", TextAt("Canvas/Parking/bg/upgrade/tag/percent")); // cars parked of the places
        Host.Click("Canvas/Parking/bg/upgrade/upgrade");
        // Each parking level adds six places: 6 at level 1, 12 at level 2, 18 at level 3.
        Assert.Equal(2, ParkingManager.Instance.GetParkingLevel());
        Assert.EndsWith("/12", TextAt("Canvas/Parking/bg/upgrade/tag/percent"));
        Assert.Equal("等级 2/6", TextAt("Canvas/Parking/bg/upgrade/bg/percent"));
        Host.Click("Canvas/Parking/bg/upgrade/upgrade");
        Assert.EndsWith("/18", TextAt("Canvas/Parking/bg/upgrade/tag/percent"));
        Host.Click("Canvas/Parking/bg/back");
        // The town's third parking layout holds 18 spots (those the cars hold included), no more.
        Transform spot = null; int index = 0;
        // Takes every free spot from the current count up to 18; the next request fails, and the
        // last spot given sits under lv2, the level-3 layout.
        for (int i = EnvironmentManager.Instance.GetUsedParking(); i < 18; i++) Assert.True(EnvironmentManager.Instance.UseParking(ref spot, ref index));
        Assert.False(EnvironmentManager.Instance.UseParking(ref spot, ref index));
        Assert.Equal("lv2", spot.parent.parent.name);

        TapOn("dressingTrigger");
        Assert.Equal("男更衣室", TextAt("Canvas/Dressing/bg/title"));
        Host.Click("Canvas/Dressing/bg/upgrade/upgrade");
        Assert.Equal(2, DressingManager.Instance.GetDressingLevel(true));
        Assert.Equal(1, DressingManager.Instance.GetDressingLevel(false));
        // The men's room at level 2 holds six cabins, none in use: cabin5 exists and remainCount
        // shows 6.
        Assert.Equal("0/6", TextAt("Canvas/Dressing/bg/upgrade/tag/percent"));
        Assert.Equal(1000, Money, 3);
        Host.Click("Canvas/Dressing/bg/back");
        Assert.True(GameObject.Find("Environment/dressingArea/equipment/lv1/cabin5") != null);
        Assert.Equal("6", GameObject.Find("Environment/dressingArea/remainCount").GetComponent<TextMesh>().text);

        // The women's room: level 1 costs 1600, more than is left.
        TapOn("femaleDressingTrigger");
        Assert.Equal("女更衣室", TextAt("Canvas/Dressing/bg/title"));
        Host.Click("Canvas/Dressing/bg/upgrade/upgrade");
        Assert.Equal(1, DressingManager.Instance.GetDressingLevel(false));
        Assert.Equal(1, Tips);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J36_the_parking_panel_counts_the_cars_parked_when_it_opens()
    {
        Open();
        // After 17 s two cars are parked; the panel, opened only now, shows that count.
        Host.Run(17f);
        int used = EnvironmentManager.Instance.GetUsedParking();
        Assert.Equal(2, used);
        TapOn("parkingTrigger");
        Assert.Equal(used + "/6", TextAt("Canvas/Parking/bg/upgrade/tag/percent"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J36_parking_stops_at_its_top_level()
    {
        SetMoney(3000 * 10000);
        Open();
        // Saved after Open, the level is read when the panel opens; from 5 one press reaches the
        // top level 6, after which the button takes no click.
        ES3.Save<int>("parkingLevel", 5);
        TapOn("parkingTrigger");
        Host.Click("Canvas/Parking/bg/upgrade/upgrade");
        Assert.Equal(6, ParkingManager.Instance.GetParkingLevel());
        Assert.True(GameObject.Find("Canvas/Parking/bg/upgrade/upgradeFinish") != null);
        Assert.False(Host.Click("Canvas/Parking/bg/upgrade/upgrade"));
        Assert.Empty(Host.Errors);
    }

    const string RemodelContent = "Canvas/Remodel/bg/Scroll View/Viewport/Content";

    [Fact]
    public void J37_remodels_are_bought_in_order_and_raise_income()
    {
        // 200 + 300 pays remodels 1 and 2 exactly; remodel 2 pressed first is refused because
        // remodels are bought in order.
        SetMoney(200 + 300);
        Open();
        Host.Click("Canvas/Main/top/gaizao");
        double income = EquipmentManager.Instance.GetIncome(0);
        Host.Click(Cell(RemodelContent, 2).Find("upgrade").GetComponent<Button>());
        Assert.False(ES3.Load("remodelUnlock2", false));
        Assert.Equal(1, Tips);
        Host.Click(Cell(RemodelContent, 1).Find("upgrade").GetComponent<Button>());
        Host.Click(Cell(RemodelContent, 2).Find("upgrade").GetComponent<Button>());
        Assert.True(Cell(RemodelContent, 2).Find("finish").gameObject.activeSelf);
        Assert.Equal(0, Money, 3);
        // With remodels 1 and 2 bought the total buff is 2500, and facility 0's income is
        // multiplied by that total.
        Assert.Equal(2500f, RemodelManager.Instance.GetTotalBuff());
        Assert.Equal(income * 2500, EquipmentManager.Instance.GetIncome(0), 3);
        // The fourth costs 400: too few coins.
        Host.Click(Cell(RemodelContent, 3).Find("upgrade").GetComponent<Button>());
        Assert.False(ES3.Load("remodelUnlock3", false));
        Assert.Equal(2, Tips);
        Host.Click("Canvas/Remodel/bg/back");
        // Closing destroys the remodel panel, unlike the board, which is only hidden.
        Assert.True(GameObject.Find("Canvas/Remodel") == null);
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Live guests and cars, found by their components; destroyed ones drop out of these arrays.
    /// </summary>
    static GameObject[] Guests => Object.FindObjectsOfType<Customer>().Select(c => c.gameObject).ToArray();
    static GameObject[] Cars => Object.FindObjectsOfType<Car>().Select(c => c.gameObject).ToArray();

    [Fact]
    public void J38_guests_walk_the_open_stations_pay_at_each_stop_and_leave()
    {
        ES3.Save("equipmentUnlock1", true);   // the shower and the pool are open
        Open();
        // The first walk-in appears within 0.5 s and is the only guest then.
        Host.Run(0.5f);
        GameObject walker = Guests.Single();
        Host.Run(23.5f);
        Assert.Equal(2.2, Money, 3);          // the first walk-in paid at the shower (12 s at the desk)
        Host.Run(5f);
        Assert.Equal(2.2 + 22, Money, 3);     // and at the pool
        Host.Run(11.5f);
        // The guest the first car dropped pays 20% more at each stop.
        Assert.Equal(24.2 + 1.2 * 24.2, Money, 3);
        Assert.True(walker == null);
        // 24.2 + 1.2 × 24.2 = 53.24 coins, shown as 53.
        Assert.Equal("53", GameObject.Find("Canvas/Main/money").GetComponent<Text>().text);
        Assert.InRange(EnvironmentManager.Instance.GetUsedParking(), 1, 2);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J38_a_guest_by_car_who_finds_the_desk_and_its_queue_full_drives_off()
    {
        Open();
        // The manager's own list, so the checks after more time see its current contents.
        var guests = CustomerManager.Instance.inReceptionCustomer;
        Host.Run(17f);
        // One at the desk and two in its queue; the second car's guest found no place, walked back
        // and the car drives off, its spot freed (the first and the third car are parked).
        Assert.Equal(2, EnvironmentManager.Instance.GetInWaitCount());
        Assert.Equal(3, guests.Count);
        Assert.All(guests, g => Assert.True(g != null));
        Assert.Equal(2, EnvironmentManager.Instance.GetUsedParking());
        Assert.Equal(3, Cars.Length);
        // The desk frees: the first in the queue takes it, the other keeps a queue place.
        Host.Run(1.5f);
        Assert.Equal(2, guests.Count);
        // After the desk frees, the list holds the guest now at the desk and one still in the
        // queue.
        Assert.Equal(1, guests.Count(g => g.inWait));
        Assert.Equal(0, Money);   // the desk itself is not paid
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J38_women_change_in_the_women_s_room_and_pay_at_the_women_s_shower()
    {
        for (int i = 1; i < 5; i++) ES3.Save("equipmentUnlock" + i, true); // with the fifth area half the walk-ins are women
        Open();
        Host.Run(18f);
        // By 18 s the first woman has come from the desk into the women's room with nothing paid;
        // 5 s later she has paid the women's shower's per-guest income.
        Assert.Equal(1, EnvironmentManager.Instance.GetUsedDressingFemale()); // the first woman, from the desk
        Assert.Equal("1", GameObject.Find("Environment/dressingFemaleArea/remainCount").GetComponent<TextMesh>().text);
        Assert.Equal(0, Money);
        Host.Run(5f);
        Assert.Equal(EquipmentManager.Instance.GetIncomePerCustomer(4), Money, 3); // 3400, paid at the women's shower
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J38_guests_come_faster_with_the_brand_level()
    {
        ES3.Save("brandLevel", 11);   // 16 a minute: one every 3.75 s instead of 7.5 s
        Open();
        Host.Run(8f);
        // At 3.75 s apart, three walk-ins fit in the 8 s.
        Assert.Equal(3 + 1, Guests.Length);   // three walk-ins and the first car's guest
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J38_a_guest_by_car_who_finds_the_shower_and_its_queue_full_changes_back_and_drives_off()
    {
        Open();
        Host.Run(0.5f);
        GameObject firstCar = Cars.Single();
        Host.Run(24.5f);
        Assert.Equal(2.2, Money, 3);
        // Other guests hold the one shower and both queue places when the first car's guest comes.
        Transform spot = null, place = null;
        float time = 0; double reward = 0; int index = 0;
        Assert.True(EnvironmentManager.Instance.UseShower(ref spot, ref time, ref reward, ref index));
        Assert.True(EnvironmentManager.Instance.UseShowerQueue(ref place) && EnvironmentManager.Instance.UseShowerQueue(ref place));
        Host.Run(7f);
        // The guest is in the changing room 7 s later, then finds the shower full, changes back
        // and leaves with nothing paid: the room empties, the first car is destroyed and no guest
        // is in the shower list.
        Assert.Equal(1, EnvironmentManager.Instance.GetUsedDressing());
        Host.Run(9.5f);
        Assert.Equal(2.2, Money, 3);
        Assert.Equal(0, EnvironmentManager.Instance.GetUsedDressing());
        Assert.True(firstCar == null);
        Assert.Empty(CustomerManager.Instance.inShowerCustomer);
        Assert.Empty(Host.Errors);
    }
}
