using System.Linq;
using UnityEngine;

/// <summary>
/// The older facility loop ("Facility", J33-J38): the board, the facilities' panels, the town
/// the walk-in guests and cars cross, and the cells and guests that Resources and
/// CustomerManager hand out. The game loads this scene by no name; the example calls it
/// "Facility".
/// </summary>
public static partial class Scenes
{
    /// <summary>The thirteen areas in EquipmentManager's order (0 shower ... 12 chess), and where
    /// each stands in the town.</summary>
    public static readonly string[] FacilityAreas = { "showerArea", "bathArea", "saunaArea", "rubArea", "showerFemaleArea", "bathFemaleArea",
        "saunaFemaleArea", "rubFemaleArea", "buffetArea", "sweatingArea", "spaArea", "cinemaArea", "chessArea" };
    static readonly Vector3[] AreaPositions = { new Vector3(10, 0, 15), new Vector3(15, 0, 20), new Vector3(20, 0, 15), new Vector3(20, 0, 25),
        new Vector3(-10, 0, 15), new Vector3(-15, 0, 20), new Vector3(-20, 0, 15), new Vector3(-20, 0, 25),
        new Vector3(-5, 0, 30), new Vector3(0, 0, 30), new Vector3(5, 0, 30), new Vector3(10, 0, 30), new Vector3(15, 0, 30) };

    /// <summary>The managers (DataReader wakes first; the town starts before the panels that read
    /// it), the UI and the pathfinding graph.</summary>
    public static readonly string FacilityUI = @"
Data: DataReader
Managers: MoneyManager, EnvironmentManager, BrandManager, EquipmentManager, ReceptionManager, ParkingManager, DressingManager, RemodelManager, MainUIManager, MouseDownManager, UIPenetrate
Guests: CustomerManager
Main Camera#MainCamera: Camera
EventSystem: EventSystem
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
-Canvas/Board: Image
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
" + Lines(Enumerable.Range(1, 4), i => $@"
Canvas/Board/bg/marketingPop/ad/type/a{i}: Button
Canvas/Board/bg/marketingPop/ad/type/a{i}/selected") + @"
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
Canvas/Equipment/content/upgradeValue/upgrade: Button, EventTrigger, Image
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

    /// <summary>The town: the street (walk-ins from the south, cars from the west), the door, a
    /// layout for each level the game reaches (the desks, 1 to 6 with a two-place queue each; the
    /// parking, levels 1 to 6 with six spots a level; the changing rooms, levels 1 to 21 with two
    /// cabins and four more a level), the thirteen areas (three units and a two-place
    /// queue each; one unit on, the others come with purchases), and the tap targets on layer 10
    /// that MouseDownManager opens a facility's panel by (one over each area, the desk, the
    /// parking and the two changing rooms).</summary>
    public static readonly string Town = @"
Environment/doorPos/d0
Environment/walkArea/walkBirth/w0
Environment/walkArea/walkLeave/w0
Environment/carArea/carBirth/c0
Environment/carArea/carLeave/c0
Environment/building/dressingFemaleCube
Environment/EquipmentTrigger/femaleDressingTrigger: BoxCollider
Environment/EquipmentTrigger/dressingTrigger: BoxCollider
Environment/EquipmentTrigger/parkingTrigger: BoxCollider
Environment/EquipmentTrigger/reception_0: BoxCollider
Environment/dressingArea/dressQueue
Environment/dressingArea/remainCount: TextMesh
Environment/dressingFemaleArea/remainCount: TextMesh
" + Lines(Enumerable.Range(0, 13), i => $@"
Environment/EquipmentTrigger/equipment/equipment_{i}: BoxCollider") + Lines(FacilityAreas, a => $@"
Environment/{a}/Wall
Environment/{a}/queue/q0
Environment/{a}/queue/q1" + Lines(Enumerable.Range(0, 3), u => Spot($"Environment/{a}/equipment/u{u}", u > 0))) + Lines(Enumerable.Range(0, 6), l => Lines(Enumerable.Range(0, l + 1), d =>
    Spot($"Environment/receptionArea/r{l}/desk{d}") + $@"
Environment/receptionArea/r{l}/desk{d}/queue/q0
Environment/receptionArea/r{l}/desk{d}/queue/q1")) + Lines(new[] { "dressingArea", "dressingFemaleArea" }, a => Lines(Enumerable.Range(0, 21), l => Lines(Enumerable.Range(0, 2 + 4 * l), c =>
    Spot($"Environment/{a}/equipment/lv{l}/cabin{c}")))) + Lines(Enumerable.Range(0, 6), l => Lines(Enumerable.Range(0, 6 * (l + 1)), p => $@"
Environment/parkingArea/lv{l}/parkingArea/p{p}/pos")) + "\n";

    /// <summary>A unit, desk or cabin (off: inactive until bought): where a guest stands and its
    /// progress fill.</summary>
    static string Spot(string path, bool off = false) => (off ? "\n-" + path : "") + $@"
{path}/pos
{path}/Fill/fill: SpriteRenderer";

    /// <summary>The cells and small assets that Resources.Load hands out, and the guests and car
    /// that CustomerManager sends.</summary>
    public const string FacilityAssets = @"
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
customer: Customer, AIPath, AIDestinationSetter
customer/incomePos
customerFemale: Customer, AIPath, AIDestinationSetter
customerFemale/incomePos
car: Car, AIPath, AIDestinationSetter
";

    /// <summary>Builds the facility scene with its inspector fields, its town laid out and the
    /// Resources cells registered; Load() puts it in the scene.</summary>
    public static SceneBuilder BuildFacility()
    {
        SceneBuilder assets = SceneBuilder.Build(FacilityAssets);
        foreach (string r in new[] { "incomeTip", "buildCell", "dataCell", "receptionCell", "remodelCell" })
            Host.Resources[r] = assets[r];
        SceneBuilder b = World.Build(FacilityUI + Town);
        var guests = b.Get<CustomerManager>("Guests");
        guests.customer = assets["customer"];
        guests.customerFemale = assets["customerFemale"];
        assets.Get<Customer>("customerFemale").isMan = false;
        guests.car = assets["car"];

        // Seen from above, the town's north up the screen.
        b["Main Camera"].transform.position = new Vector3(0, 80, 10);
        b["Main Camera"].transform.rotation = Quaternion.Euler(90, 0, 0);
        // The UI over the whole screen: the board's backdrop covers the town; the income button.
        b["Canvas"].transform.position = new Vector3(540, 960, 0);
        ((RectTransform)b["Canvas"].transform).sizeDelta = ((RectTransform)b["Canvas/Board"].transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        ((RectTransform)b["Canvas/Equipment/content/upgradeValue/upgrade"].transform).sizeDelta = new Vector2(300, 120);
        // The street: guests walk in from the south, cars park to the west, the rooms lie north.
        b["Environment/walkArea/walkBirth/w0"].transform.position = new Vector3(0, 0, -30);
        b["Environment/walkArea/walkLeave/w0"].transform.position = new Vector3(0, 0, -40);
        b["Environment/carArea/carBirth/c0"].transform.position = new Vector3(-60, 0, 0);
        b["Environment/carArea/carLeave/c0"].transform.position = new Vector3(-80, 0, 0);
        b["Environment/parkingArea"].transform.position = new Vector3(-20, 0, 0);
        b["Environment/receptionArea"].transform.position = new Vector3(0, 0, 5);
        b["Environment/dressingArea"].transform.position = new Vector3(5, 0, 10);
        b["Environment/dressingFemaleArea"].transform.position = new Vector3(-5, 0, 10);
        for (int i = 0; i < FacilityAreas.Length; i++)
        {
            b["Environment/" + FacilityAreas[i]].transform.position = AreaPositions[i];
            Target(b, "equipment/equipment_" + i, AreaPositions[i]);
        }
        Target(b, "reception_0", new Vector3(0, 0, 5));
        Target(b, "parkingTrigger", new Vector3(-20, 0, 0));
        Target(b, "dressingTrigger", new Vector3(5, 0, 10));
        Target(b, "femaleDressingTrigger", new Vector3(-5, 0, 10));
        return b;
    }

    /// <summary>A tap target of MouseDownManager: on layer 10, a 4 x 4 box over its place.</summary>
    static void Target(SceneBuilder b, string path, Vector3 at)
    {
        GameObject go = b["Environment/EquipmentTrigger/" + path];
        go.layer = 10;
        go.transform.position = at;
        go.GetComponent<BoxCollider>().size = new Vector3(4, 1, 4);
    }
}
