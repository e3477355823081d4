using System.Linq;
using System.Text;
using Pathfinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The older facility loop (J33-J38): board, upgrades, reception, parking, changing
/// rooms, remodel and the walk-in guests.</summary>
public class FacilityTests : EngineTest
{
    static readonly string[] Areas = { "showerArea", "bathArea", "saunaArea", "rubArea", "showerFemaleArea", "bathFemaleArea",
        "saunaFemaleArea", "rubFemaleArea", "buffetArea", "sweatingArea", "spaArea", "cinemaArea", "chessArea" };

    const string Ui = @"
Main Camera#MainCamera: Camera
Canvas: Canvas
Canvas/Main/money#money: Text
Canvas/Main/top/renwu: Button
Canvas/Main/top/shuju: Button
Canvas/Main/top/yingxiao: Button
Canvas/Main/top/gaizao: Button
Canvas/Main/top/rewardAd: Button
Canvas/Main/top/addCustomer: Button
Canvas/Main/top/finishQuick: Button
Canvas/Main/down/double: Button
Canvas/Main/down/offline: Button
Canvas/Main/down/doubleBuff: Button
Canvas/Main/down/vip: Button
Canvas/Main/down/setting: Button
-Canvas/Board
Canvas/Board/bg/build: Button
Canvas/Board/bg/marketing: Button
Canvas/Board/bg/data: Button
Canvas/Board/bg/back: Button
Canvas/Board/bg/buildPop/Scroll View/Viewport/Content/layout
-Canvas/Board/bg/marketingPop
Canvas/Board/bg/marketingPop/grand/state/number: Text
Canvas/Board/bg/marketingPop/grand/upgrade: Button
Canvas/Board/bg/marketingPop/grand/upgrade/price: Text
Canvas/Board/bg/marketingPop/grand/progress/fill: Image
Canvas/Board/bg/marketingPop/grand/progress/text: Text
Canvas/Board/bg/marketingPop/ad/type/a1: Button
Canvas/Board/bg/marketingPop/ad/type/a1/selected
Canvas/Board/bg/marketingPop/ad/type/a2: Button
Canvas/Board/bg/marketingPop/ad/type/a2/selected
Canvas/Board/bg/marketingPop/ad/type/a3: Button
Canvas/Board/bg/marketingPop/ad/type/a3/selected
Canvas/Board/bg/marketingPop/ad/type/a4: Button
Canvas/Board/bg/marketingPop/ad/type/a4/selected
Canvas/Board/bg/marketingPop/ad/progress/fill: Image
Canvas/Board/bg/marketingPop/ad/progress/remainTime: Text
Canvas/Board/bg/marketingPop/ad/progress/buff: Text
Canvas/Board/bg/marketingPop/ad/upgrade: Button
Canvas/Board/bg/marketingPop/ad/upgrade/price: Text
-Canvas/Board/bg/dataPop
Canvas/Board/bg/dataPop/Scroll View/Viewport/Content
Canvas/Board/bg/dataPop/total/Text: Text
Canvas/Board/bg/dataPop/content/customer/number: Text
Canvas/Board/bg/dataPop/content/rongliang/number: Text
Canvas/Board/bg/dataPop/content/queue/number: Text
Canvas/Board/bg/dataPop/content/dressing/number: Text
-Canvas/Equipment
Canvas/Equipment/content/back: Button
Canvas/Equipment/content/name/name: Text
Canvas/Equipment/content/name/content: Text
Canvas/Equipment/content/income/income: Text
Canvas/Equipment/content/upgradeValue/targetLevel: Text
Canvas/Equipment/content/upgradeValue/targetMultiple/Text: Text
Canvas/Equipment/content/upgradeValue/progress/level: Text
Canvas/Equipment/content/upgradeValue/progress/multiple/Text: Text
Canvas/Equipment/content/upgradeValue/progress/fill: Image
Canvas/Equipment/content/upgradeValue/upgrade: Button, EventTrigger
Canvas/Equipment/content/upgradeValue/upgrade/price: Text
Canvas/Equipment/content/upgradeCount/number: Text
Canvas/Equipment/content/upgradeCount/progress/u0/on
Canvas/Equipment/content/upgradeCount/progress/u1/on
Canvas/Equipment/content/upgradeCount/progress/u2/on
Canvas/Equipment/content/upgradeCount/levelLimit
Canvas/Equipment/content/upgradeCount/upgrade: Button
Canvas/Equipment/content/upgradeCount/upgrade/price: Text
Canvas/Equipment/content/upgradeTime/time: Text
Canvas/Equipment/content/upgradeTime/upgrade: Button
Canvas/Equipment/content/upgradeTime/upgrade/price: Text
Canvas/Equipment/content/change/last: Button
Canvas/Equipment/content/change/next: Button
-Canvas/Reception
Canvas/Reception/bg/back: Button
Canvas/Reception/bg/Scroll View/Viewport/Content/layout
-Canvas/Parking
Canvas/Parking/bg/back: Button
Canvas/Parking/bg/upgrade/tag/percent: Text
Canvas/Parking/bg/upgrade/bg/percent: Text
Canvas/Parking/bg/upgrade/bg/fill: Image
Canvas/Parking/bg/upgrade/upgrade: Button
Canvas/Parking/bg/upgrade/upgrade/price: Text
-Canvas/Parking/bg/upgrade/upgradeFinish
Canvas/Parking/bg/ad/upgrade: Button
Canvas/Parking/bg/ad/bg/fill: Image
Canvas/Parking/bg/ad/bg/percent: Text
-Canvas/Dressing
Canvas/Dressing/bg/back: Button
Canvas/Dressing/bg/title: Text
Canvas/Dressing/bg/upgrade/tag/percent: Text
Canvas/Dressing/bg/upgrade/bg/percent: Text
Canvas/Dressing/bg/upgrade/bg/fill: Image
Canvas/Dressing/bg/upgrade/upgrade: Button
Canvas/Dressing/bg/upgrade/upgrade/price: Text
Canvas/Dressing/bg/upgrade/upgradeFinish
-Canvas/Remodel
Canvas/Remodel/bg/back: Button
Canvas/Remodel/bg/Scroll View/Viewport/Content
Astar: AstarPath
";

    // The cells and small assets that Resources.Load hands out.
    const string Assets = @"
tip/text: Text
incomeTip: TextMesh
buildCell/bg/name: Text
buildCell/bg/upgrade: Button
buildCell/bg/upgrade/price: Text
buildCell/bg/lock1
buildCell/bg/lock2
buildCell/bg/finish
dataCell/name: Text
dataCell/value/Text: Text
dataCell/rongliang/Text: Text
dataCell/level/level: Text
dataCell/tag1
dataCell/tag2
receptionCell/tag/percent: Text
receptionCell/value: Text
receptionCell/upgrade: Button
receptionCell/upgrade/price: Text
receptionCell/lockBtn: Button
receptionCell/lockBtn/price: Text
receptionCell/content
receptionCell/lockContent
remodelCell/tag/buff: Text
remodelCell/title: Text
remodelCell/content: Text
remodelCell/upgrade: Button
remodelCell/upgrade/price: Text
remodelCell/finish
customer#guest: Customer, AIPath, AIDestinationSetter
customer/incomePos
customerFemale#guest: Customer, AIPath, AIDestinationSetter
customerFemale/incomePos
car#car: Car, AIPath, AIDestinationSetter
";

    /// <summary>The town: every area with three units and a two-place queue, one desk (two in
    /// the second layout) with a two-place queue, two changing cabins, two parking spots.</summary>
    static string Environment()
    {
        var s = new StringBuilder("Environment\nEnvironment/doorPos/d0\nEnvironment/walkArea/walkBirth/w0\nEnvironment/walkArea/walkLeave/w0\n"
            + "Environment/carArea/carBirth/c0\nEnvironment/carArea/carLeave/c0\nEnvironment/building/dressingFemaleCube\n"
            + "Environment/EquipmentTrigger/femaleDressingTrigger\nEnvironment/EquipmentTrigger/reception_0: BoxCollider\n"
            + "Environment/dressingArea/dressQueue\nEnvironment/dressingArea/remainCount: TextMesh\nEnvironment/dressingFemaleArea/remainCount: TextMesh\n");
        void Spot(string p) => s.Append($"{p}/pos\n{p}/Fill/fill: SpriteRenderer\n");
        // The scene holds each area's first unit on and the others off; buying units turns them on.
        for (int i = 0; i < 3; i++) s.Append($"Environment/EquipmentTrigger/equipment/equipment_{i}: BoxCollider\n");
        foreach (string a in Areas)
        {
            s.Append($"Environment/{a}/Wall\nEnvironment/{a}/queue/q0\nEnvironment/{a}/queue/q1\n");
            for (int u = 0; u < 3; u++) { if (u > 0) s.Append($"-Environment/{a}/equipment/u{u}\n"); Spot($"Environment/{a}/equipment/u{u}"); }
        }
        for (int l = 0; l < 2; l++)
            for (int d = 0; d <= l; d++)
            {
                Spot($"Environment/receptionArea/r{l}/desk{d}");
                s.Append($"Environment/receptionArea/r{l}/desk{d}/queue/q0\nEnvironment/receptionArea/r{l}/desk{d}/queue/q1\n");
            }
        foreach (string a in new[] { "dressingArea", "dressingFemaleArea" })
            for (int l = 0; l < 2; l++)
                for (int c = 0; c < 2 + 4 * l; c++) Spot($"Environment/{a}/equipment/lv{l}/cabin{c}");
        for (int l = 0; l < 2; l++)
            for (int p = 0; p < 2; p++) s.Append($"Environment/parkingArea/lv{l}/parkingArea/p{p}/pos\n");
        return s.ToString();
    }

    /// <summary>The facility scene as the game holds it: DataReader wakes first, the environment
    /// starts before the panels that read it, guests come only with <paramref name="guests"/>.</summary>
    static SceneBuilder Scene(bool excel = false, bool guests = false)
    {
        SceneBuilder assets = SceneBuilder.Build(Assets);
        foreach (string r in new[] { "tip", "incomeTip", "buildCell", "dataCell", "receptionCell", "remodelCell" })
            Host.Resources[r] = assets[r];
        string managers = "Data: DataReader\nManagers: MoneyManager, EnvironmentManager, BrandManager, EquipmentManager, ReceptionManager, "
            + "ParkingManager, DressingManager, RemodelManager, MainUIManager, MouseDownManager, UIPenetrate\n" + (guests ? "Guests: CustomerManager\n" : "");
        SceneBuilder b = World.Build(managers + Ui + Environment());
        b.Get<DataReader>("Data").UseExcel = excel;
        b["Main Camera"].transform.position = new Vector3(0, 0, -10);
        foreach (GameObject go in new[] { b["Environment/EquipmentTrigger/equipment/equipment_0"], b["Environment/EquipmentTrigger/reception_0"] })
        {
            go.layer = 10;
            go.transform.position = new Vector3(50, 0, 0);
        }
        // The street: guests walk in from the south, cars park to the west, the rooms lie north.
        b["Environment/walkArea/walkBirth/w0"].transform.position = new Vector3(0, 0, -30);
        b["Environment/walkArea/walkLeave/w0"].transform.position = new Vector3(0, 0, -40);
        b["Environment/carArea/carBirth/c0"].transform.position = new Vector3(-60, 0, 0);
        b["Environment/carArea/carLeave/c0"].transform.position = new Vector3(-80, 0, 0);
        b["Environment/parkingArea"].transform.position = new Vector3(-20, 0, 0);
        b["Environment/receptionArea"].transform.position = new Vector3(0, 0, 5);
        b["Environment/dressingArea"].transform.position = new Vector3(5, 0, 10);
        b["Environment/showerArea"].transform.position = new Vector3(10, 0, 15);
        b["Environment/bathArea"].transform.position = new Vector3(15, 0, 20);
        if (guests)
        {
            var g = b.Get<CustomerManager>("Guests");
            g.customer = assets["customer"];
            g.customerFemale = assets["customerFemale"];
            g.car = assets["car"];
        }
        b.Load();
        Host.Step();
        return b;
    }

    static double Money => ES3.Load<double>("money", 0);
    static void SetMoney(double m) => ES3.Save<double>("money", m);
    static string TextAt(string path) => GameObject.Find(path).GetComponent<Text>().text;
    static Transform Cell(string content, int i) => GameObject.Find(content).transform.GetChild(i);
    static int Tips => GameObject.Find("Canvas").transform.Cast<Transform>().Count(t => t.name.StartsWith("tip"));

    const string BuildLayout = "Canvas/Board/bg/buildPop/Scroll View/Viewport/Content/layout";

    [Fact]
    public void J33_board_unlocks_a_facility_for_coins_and_the_data_tab_counts_it()
    {
        Scene();
        SetMoney(20000);
        Assert.True(Host.Click("Canvas/Main/top/shuju"));
        Assert.True(GameObject.Find("Canvas/Board/bg/dataPop") != null);
        Assert.Equal("8/分钟", TextAt("Canvas/Board/bg/dataPop/content/customer/number"));
        Assert.Equal("0/2", TextAt("Canvas/Board/bg/dataPop/content/dressing/number"));
        Transform data = GameObject.Find("Canvas/Board/bg/dataPop/Scroll View/Viewport/Content").transform;
        Assert.Equal(new[] { true, false }, new[] { data.GetChild(0).gameObject.activeSelf, data.GetChild(1).gameObject.activeSelf });

        Host.Click("Canvas/Board/bg/build");
        Transform cell = Cell(BuildLayout, 1);
        Assert.Equal("男泡澡池", cell.Find("bg/name").GetComponent<Text>().text);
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
        Assert.Equal("10.0k", GameObject.Find("Canvas/Main/money").GetComponent<Text>().text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J33_too_few_coins_leave_a_facility_locked_and_the_brand_level_rises_once_a_press()
    {
        Scene();
        SetMoney(9999);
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
        Assert.Equal(3, ES3.Load("brandLevel", 1));
        Assert.Equal(9999 - 4 - 8, Money);
        Assert.Equal("等级3/20", TextAt("Canvas/Board/bg/marketingPop/grand/progress/text"));
        Assert.Equal(9.6f, BrandManager.Instance.GetMarketCustomerSpeed(), 3);
        Host.Click("Canvas/Board/bg/marketingPop/ad/type/a2");
        Assert.True(GameObject.Find("Canvas/Board/bg/marketingPop/ad/type/a2/selected").activeSelf);
        Assert.False(GameObject.Find("Canvas/Board/bg/marketingPop/ad/type/a1").transform.Find("selected").gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J33_with_the_workbook_on_the_board_shows_its_names_and_prices()
    {
        Scene(excel: true);
        DataReader reader = DataReader.Instance;
        Transform layout = GameObject.Find("Canvas").transform.Find("Board/bg/buildPop/Scroll View/Viewport/Content/layout");
        Assert.Equal(reader.equipmentName.Length, layout.childCount);
        Assert.Equal(reader.equipmentName[1], layout.GetChild(1).Find("bg/name").GetComponent<Text>().text);
        SetMoney(reader.equipmentUnlockPrice[1]);
        Host.Click("Canvas/Main/top/shuju");
        Host.Click("Canvas/Board/bg/build");
        Host.Click(layout.GetChild(1).Find("bg/upgrade").GetComponent<Button>());
        Assert.True(ES3.Load("equipmentUnlock1", false));
        Assert.Equal(0, Money);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J33_a_tap_on_a_facility_opens_its_panel_but_a_drag_or_a_tap_on_the_ui_does_not()
    {
        SceneBuilder b = Scene();
        var centre = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        void Tap(Vector3 from, Vector3 to)
        {
            Host.Pointer(from); Host.Mouse(0, true); Host.Step();
            Host.Pointer(to); Host.Mouse(0, false); Host.Step();
        }
        GameObject equipment = b["Canvas/Equipment"], reception = b["Canvas/Reception"];
        b["Environment/EquipmentTrigger/equipment/equipment_0"].transform.position = new Vector3(0, 0, 10);
        Tap(centre, centre + new Vector3(10, 0, 0));
        Assert.False(equipment.activeSelf);
        EventSystem.pointerOver.Add(b["Canvas/Main/top/renwu"]);
        Tap(centre, centre);
        Assert.False(equipment.activeSelf);
        EventSystem.pointerOver.Clear();
        Tap(centre, centre + new Vector3(2, 0, 0));
        Assert.True(equipment.activeSelf);
        Assert.Equal("男淋浴头1", TextAt("Canvas/Equipment/content/name/name"));

        b["Environment/EquipmentTrigger/equipment/equipment_0"].transform.position = new Vector3(50, 0, 0);
        b["Environment/EquipmentTrigger/reception_0"].transform.position = new Vector3(0, 0, 10);
        Tap(centre, centre);
        Assert.True(reception.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J34_holding_the_income_button_buys_levels_until_released_and_income_rises()
    {
        Scene();
        EquipmentManager.Instance.OpenEquipment(0);
        double before = EquipmentManager.Instance.GetIncome(0);
        Assert.Equal("1", TextAt("Canvas/Equipment/content/upgradeValue/progress/level"));
        Assert.Equal("等级 25", TextAt("Canvas/Equipment/content/upgradeValue/targetLevel"));
        SetMoney(100);
        var hold = GameObject.Find("Canvas/Equipment/content/upgradeValue/upgrade").GetComponent<EventTrigger>();
        hold.Send(EventTriggerType.PointerDown);
        Host.Run(0.4f);
        hold.Send(EventTriggerType.PointerUp);
        int level = ES3.Load("equipmentLevel0", 1);
        Assert.Equal(4, level);   // a purchase at 0, 0.15 s and 0.3 s
        Host.Run(1f);
        Assert.Equal(4, ES3.Load("equipmentLevel0", 1));
        // Prices 2 × 1.06^1, ^2, ^3.
        Assert.Equal(100 - 2 * (1.06 + 1.1236 + 1.191016), Money, 3);
        Assert.Equal("4", TextAt("Canvas/Equipment/content/upgradeValue/progress/level"));
        Assert.Equal(before * (2 + 0.2 * 4) / 2.2, EquipmentManager.Instance.GetIncome(0), 3);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J34_units_and_service_time_cost_coins_and_a_held_button_without_coins_only_tips()
    {
        ES3.Save("equipmentUnlock1", true);
        Scene();
        EquipmentManager.Instance.OpenEquipment(0);
        SetMoney(1000 + 180);
        double income = EquipmentManager.Instance.GetIncome(0);
        Host.Click("Canvas/Equipment/content/upgradeCount/upgrade");
        Assert.Equal(2, EquipmentManager.Instance.GetEquipmentCount(0));
        Assert.Equal("2", TextAt("Canvas/Equipment/content/upgradeCount/number"));
        Assert.True(GameObject.Find("Canvas/Equipment/content/upgradeCount/progress/u1/on") != null);
        Assert.Equal(2 * income, EquipmentManager.Instance.GetIncome(0), 3);
        Host.Click("Canvas/Equipment/content/upgradeTime/upgrade");
        Assert.Equal(1.98f - (1.98f - 0.33f) / 16, EquipmentManager.Instance.GetEquipmentTime(0), 4);
        Assert.Equal("1.88s", TextAt("Canvas/Equipment/content/upgradeTime/time"));
        Assert.Equal(0, Money, 3);

        // Nothing left: the next unit and a held income button only show tips.
        Host.Click("Canvas/Equipment/content/upgradeCount/upgrade");
        var hold = GameObject.Find("Canvas/Equipment/content/upgradeValue/upgrade").GetComponent<EventTrigger>();
        hold.Send(EventTriggerType.PointerDown);
        Host.Run(0.2f);
        hold.Send(EventTriggerType.PointerUp);
        Assert.Equal(2, EquipmentManager.Instance.GetEquipmentCount(0));
        Assert.Equal(1, ES3.Load("equipmentLevel0", 1));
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
        Assert.True(GameObject.Find("Environment/showerArea/equipment/u1") != null);
        Assert.True(GameObject.Find("Environment/showerArea/equipment/u2") == null);
        Assert.Empty(Host.Errors);
    }

    const string ReceptionLayout = "Canvas/Reception/bg/Scroll View/Viewport/Content/layout";

    [Fact]
    public void J35_reception_unlocks_a_second_desk_and_levels_a_desk()
    {
        Scene();
        ReceptionManager.Instance.OpenReception();
        Transform desk0 = Cell(ReceptionLayout, 0), desk1 = Cell(ReceptionLayout, 1);
        Assert.Equal("5/分钟", desk0.Find("value").GetComponent<Text>().text);
        Assert.True(desk1.Find("lockBtn").gameObject.activeSelf);
        SetMoney(10000 + 160 + 50);
        Host.Click(desk1.Find("lockBtn").GetComponent<Button>());
        Host.Click(desk0.Find("upgrade").GetComponent<Button>());
        Assert.True(ES3.Load("receptionUnlock1", false));
        Assert.Equal(2, ES3.Load("receptionLevel0", 1));
        Assert.Equal(50, Money, 3);
        Assert.Equal("5.1/分钟", desk0.Find("value").GetComponent<Text>().text);
        Assert.True(desk1.Find("upgrade").gameObject.activeSelf);
        Assert.Equal(12f / 1.02f, ReceptionManager.Instance.GetReceptionTime(0), 3);
        // Too few coins for the next level (256) or the third desk.
        Host.Click(desk0.Find("upgrade").GetComponent<Button>());
        Host.Click(Cell(ReceptionLayout, 2).Find("lockBtn").GetComponent<Button>());
        Assert.Equal(2, ES3.Load("receptionLevel0", 1));
        Assert.False(ES3.Load("receptionUnlock2", false));
        Assert.Equal(2, Tips);
        // Closing switches the town to the two-desk layout.
        Host.Click("Canvas/Reception/bg/back");
        Assert.True(GameObject.Find("Environment/receptionArea/r1/desk1") != null);
        Assert.True(GameObject.Find("Environment/receptionArea/r0") == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J36_parking_and_changing_rooms_grow_for_coins()
    {
        SceneBuilder b = Scene();
        SetMoney(1000 + 1600 + 1000);
        ParkingManager.Instance.OpenParking();
        Assert.Equal("0/6", TextAt("Canvas/Parking/bg/upgrade/tag/percent"));
        Host.Click("Canvas/Parking/bg/upgrade/upgrade");
        Assert.Equal(2, ParkingManager.Instance.GetParkingLevel());
        Assert.Equal("0/12", TextAt("Canvas/Parking/bg/upgrade/tag/percent"));
        Assert.Equal("等级 2/6", TextAt("Canvas/Parking/bg/upgrade/bg/percent"));
        Host.Click("Canvas/Parking/bg/back");
        Assert.True(GameObject.Find("Environment/parkingArea/lv1/parkingArea/p0") != null);

        DressingManager.Instance.OpenDressing(false);
        Assert.Equal("男更衣室", TextAt("Canvas/Dressing/bg/title"));
        Host.Click("Canvas/Dressing/bg/upgrade/upgrade");
        Assert.Equal(2, DressingManager.Instance.GetDressingLevel(true));
        Assert.Equal(1, DressingManager.Instance.GetDressingLevel(false));
        Assert.Equal("0/6", TextAt("Canvas/Dressing/bg/upgrade/tag/percent"));
        Assert.Equal(1000, Money, 3);
        Host.Click("Canvas/Dressing/bg/back");
        Assert.True(GameObject.Find("Environment/dressingArea/equipment/lv1/cabin5") != null);
        Assert.Equal("6", b.Get<TextMesh>("Environment/dressingArea/remainCount").text);

        // The women's room: level 1 costs 1600, more than is left.
        DressingManager.Instance.OpenDressing(true);
        Assert.Equal("女更衣室", TextAt("Canvas/Dressing/bg/title"));
        Host.Click("Canvas/Dressing/bg/upgrade/upgrade");
        Assert.Equal(1, DressingManager.Instance.GetDressingLevel(false));
        Assert.Equal(1, Tips);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J36_parking_stops_at_its_top_level()
    {
        Scene();
        ES3.Save<int>("parkingLevel", 5);
        SetMoney(3000 * 10000);
        ParkingManager.Instance.OpenParking();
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
        Scene();
        Host.Click("Canvas/Main/top/gaizao");
        double income = EquipmentManager.Instance.GetIncome(0);
        SetMoney(200 + 300);
        Host.Click(Cell(RemodelContent, 2).Find("upgrade").GetComponent<Button>());
        Assert.False(ES3.Load("remodelUnlock2", false));
        Assert.Equal(1, Tips);
        Host.Click(Cell(RemodelContent, 1).Find("upgrade").GetComponent<Button>());
        Host.Click(Cell(RemodelContent, 2).Find("upgrade").GetComponent<Button>());
        Assert.True(Cell(RemodelContent, 2).Find("finish").gameObject.activeSelf);
        Assert.Equal(0, Money, 3);
        Assert.Equal(2500f, RemodelManager.Instance.GetTotalBuff());
        Assert.Equal(income * 2500, EquipmentManager.Instance.GetIncome(0), 3);
        // The fourth costs 400: too few coins.
        Host.Click(Cell(RemodelContent, 3).Find("upgrade").GetComponent<Button>());
        Assert.False(ES3.Load("remodelUnlock3", false));
        Assert.Equal(2, Tips);
        Host.Click("Canvas/Remodel/bg/back");
        Assert.True(GameObject.Find("Canvas/Remodel") == null);
        Assert.Empty(Host.Errors);
    }

    static GameObject[] Guests => GameObject.FindGameObjectsWithTag("guest");
    static GameObject[] Cars => GameObject.FindGameObjectsWithTag("car");

    [Fact]
    public void J38_guests_walk_the_open_stations_pay_at_each_stop_and_leave()
    {
        ES3.Save("equipmentUnlock1", true);   // the shower and the pool are open
        Scene(guests: true);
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
        Assert.Equal("53", GameObject.Find("Canvas/Main/money").GetComponent<Text>().text);
        Assert.InRange(EnvironmentManager.Instance.GetUsedParking(), 1, 2);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J38_a_guest_by_car_who_finds_the_desk_and_its_queue_full_drives_off()
    {
        Scene(guests: true);
        var guests = CustomerManager.Instance.inReceptionCustomer;
        Host.Run(17f);
        // One at the desk and two in its queue; the second car's guest found no place, walked back
        // and the car left, freeing its spot.
        Assert.Equal(2, EnvironmentManager.Instance.GetInWaitCount());
        Assert.Equal(3, guests.Count);
        Assert.All(guests, g => Assert.True(g != null));
        Assert.Equal(1, EnvironmentManager.Instance.GetUsedParking());
        Assert.Equal(2, Cars.Length);
        // The desk frees: the first in the queue takes it, the other keeps a queue place.
        Host.Run(1.5f);
        Assert.Equal(2, guests.Count);
        Assert.Equal(1, guests.Count(g => g.inWait));
        Assert.Equal(0, Money);   // the desk itself is not paid
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J38_guests_come_faster_with_the_brand_level()
    {
        ES3.Save("brandLevel", 11);   // 16 a minute: one every 3.75 s instead of 7.5 s
        Scene(guests: true);
        Host.Run(8f);
        Assert.Equal(3 + 1, Guests.Length);   // three walk-ins and the first car's guest
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J38_a_guest_by_car_who_finds_the_shower_and_its_queue_full_changes_back_and_drives_off()
    {
        Scene(guests: true);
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
        Assert.Equal(1, EnvironmentManager.Instance.GetUsedDressing());
        Host.Run(9.5f);
        Assert.Equal(2.2, Money, 3);
        Assert.Equal(0, EnvironmentManager.Instance.GetUsedDressing());
        Assert.True(firstCar == null);
        Assert.Empty(CustomerManager.Instance.inShowerCustomer);
        Assert.Empty(Host.Errors);
    }
}
