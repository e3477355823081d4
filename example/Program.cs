using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of the game's start, on the engine stand-in: the data folder, the Config asset,
/// the persistent managers and the first scene (the hub, "Develop", unless --scene names another
/// of example/Scenes.cs), then the frame loop and the player's steps:
///   dotnet run --project example -- [--data DIR] [--seconds N] [--scene NAME] [--ads] [--seed N] [--set key=value ...] [--prefs key=text ...] [STEP ...]
/// A step is a button's hierarchy path ("Canvas/Main/Build"), pressed as a tap on it, or
/// tap:PATH, hold:PATH or drag:PATH: the pointer over that object on screen, pressed one frame,
/// pressed for --seconds, or sweeping back and forth across it for --seconds, then released;
/// move:A>B, the pointer pressed over A, moved in a straight line to B over --seconds, released
/// (A and B each a path, its centre on screen, or "x,y" in screen pixels); pause:SECONDS, the app
/// left (OnApplicationPause(true)), the clock moved on by SECONDS, and the app back. A name in a
/// path may end in [n]: the n-th (from 0) of the active objects of that name the path reaches.
/// --set saves a value under an ES3 key before the start: true or false as a yes/no value, a whole
/// number as a number, anything else as text (money=5000, guideStep=5, ShopAB=B). --ads makes an
/// ad ready each time one is asked for, played to its end with its reward. --seed N seeds the
/// random numbers the game draws, so a run repeats. --prefs key=text saves a
/// PlayerPrefs text first (the story map's save, New_Save, as GameData's JSON).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var list = args.ToList();
        string Option(string name, string fallback)
        {
            int i = list.IndexOf(name);
            if (i < 0 || i + 1 >= list.Count) return fallback;
            string value = list[i + 1];
            list.RemoveRange(i, 2);
            return value;
        }
        Application.persistentDataPath = Path.GetFullPath(Option("--data", Path.Combine(AppContext.BaseDirectory, "save")));
        float seconds = float.Parse(Option("--seconds", "3"), System.Globalization.CultureInfo.InvariantCulture);
        string first = Option("--scene", "Develop");
        bool ads = list.Remove("--ads");
        string seed = Option("--seed", null);
        Directory.CreateDirectory(Application.persistentDataPath);
        Application.systemLanguage = SystemLanguage.Chinese;

        for (string set; (set = Option("--set", null)) != null;)
        {
            string key = set.Substring(0, set.IndexOf('=')), value = set.Substring(set.IndexOf('=') + 1);
            if (bool.TryParse(value, out bool yes)) ES3.Save(key, yes);
            else if (int.TryParse(value, out int number)) ES3.Save(key, number);
            else ES3.Save(key, value);
        }
        for (string set; (set = Option("--prefs", null)) != null;)
            PlayerPrefs.SetString(set.Substring(0, set.IndexOf('=')), set.Substring(set.IndexOf('=') + 1));

        Host.Reset();
        Host.Ticked += Collect;
        if (ads) Together.TGSDK.SetAdReady(true);
        if (seed != null) UnityEngine.Random.InitState(int.Parse(seed));
        Scenes.Register();
        Scenes.LoadPersistent();
        Host.LoadScene(first);
        Console.WriteLine($"data folder {Application.persistentDataPath}; scene {Host.ActiveScene}");
        Run(seconds);
        Print("started");

        foreach (string step in list)
        {
            string how = new[] { "tap", "hold", "drag", "move", "pause" }.FirstOrDefault(h => step.StartsWith(h + ":")) ?? "";
            string path = how.Length > 0 ? step.Substring(how.Length + 1) : step;
            Vector3?[] at = how == "move" ? path.Split('>').Select(Point).ToArray() : new Vector3?[0];
            GameObject go = Player.Find(path);
            bool done = true;
            if (how == "tap" && go != null) Player.Tap(go);
            else if (how == "hold" && go != null) Player.Hold(go, seconds);
            else if (how == "drag" && go != null) Player.Drag(go, seconds);
            else if (how == "move" && at.Length == 2 && at.All(p => p != null)) Player.Stroke(at[0].Value, at[1].Value, seconds);
            else if (how == "pause")
            {
                Host.ApplicationPause(true);
                UnbiasedTime.Offset += TimeSpan.FromSeconds(double.Parse(path, System.Globalization.CultureInfo.InvariantCulture));
                Host.ApplicationPause(false);
            }
            else done = how.Length == 0 && Host.Click(go?.GetComponent<Button>());
            Run(seconds);
            Print(done ? (how.Length > 0 ? how : "pressed") + " " + path : ((how == "move" ? at.Contains(null) : go == null) ? "not found or hidden " : "not pressable ") + step);
        }
        Host.ApplicationQuit();
        return errors + Host.Errors.Count == 0 ? 0 : 1;
    }

    /// <summary>A step's point on screen: "x,y" in pixels, else the centre of the object at the path.</summary>
    static Vector3? Point(string where)
    {
        string[] xy = where.Split(',');
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        if (xy.Length == 2 && float.TryParse(xy[0], System.Globalization.NumberStyles.Float, inv, out float x)
            && float.TryParse(xy[1], System.Globalization.NumberStyles.Float, inv, out float y)) return new Vector3(x, y, 0);
        GameObject go = Player.Find(where);
        return go != null ? Player.ScreenPoint(go) : (Vector3?)null;
    }

    static readonly HashSet<GameObject> tipsSeen = new HashSet<GameObject>();
    static readonly List<string> tips = new List<string>();

    /// <summary>Plays frames, telling each scene switch.</summary>
    static void Run(float seconds)
    {
        for (float t = 0; t < seconds - 1e-4f; t += 0.1f)
        {
            string scene = Host.ActiveScene;
            Host.Step(0.1f);
            if (Host.ActiveScene != scene) Console.WriteLine($"scene switch: {scene} -> {Host.ActiveScene}");
        }
    }

    /// <summary>Keeps each tip and comfort pop (ComfortManager's praise, doubt or fail) that
    /// shows, frame by frame (a step's own frames too).</summary>
    static void Collect()
    {
        Transform canvas = GameObject.Find("Canvas")?.transform;
        for (int i = 0; canvas != null && i < canvas.childCount; i++)
            if (canvas.GetChild(i).name == "tip(Clone)" && tipsSeen.Add(canvas.GetChild(i).gameObject))
                tips.Add("tip: " + canvas.GetChild(i).GetComponentInChildren<Text>().text);
            else if (canvas.GetChild(i).name.StartsWith("comfort_") && tipsSeen.Add(canvas.GetChild(i).gameObject))
                tips.Add("comfort pop: " + canvas.GetChild(i).name.Replace("(Clone)", ""));
    }

    /// <summary>What changed for the player: the hub's coins, level, title, buff and stamina, the
    /// story map's (with what its UI shows and the open talk's line), a level's (the treatment, the
    /// upsell bar, the bill or the level-complete screen), the hub's offline pop, the facility's (the
    /// open facilities' income levels), the women's bath's at work (its bricks and cart), the
    /// acupuncture's, the tips and comfort pops shown since the last step and the hub's story lines shown now.</summary>
    static void Print(string what)
    {
        string Text(string path) => GameObject.Find("Canvas")?.transform.Find(path)?.GetComponent<Text>()?.text ?? "-";
        Console.WriteLine(Text("Common/bg/money/moneyText") == "-" ? $"{what}: scene {Host.ActiveScene}"
            : $"{what}: coins {Text("Common/bg/money/moneyText")}, level {Text("StartGame/level/Text")}, " +
            $"title {Text("Common/bg/title/name")} {Text("Common/bg/title/level")}, buff {Text("Common/bg/buff/buffText")}, " +
            $"stamina {ES3.Load("tili", 60)}, scene {Host.ActiveScene}");
        if (GameObject.Find("CompleteUI(Clone)")?.transform is Transform done) Console.WriteLine($"  level complete: {done.Find("day").GetComponent<Text>().text}, " +
            $"reward {done.Find("info/t").GetComponent<Text>().text}, skin bar {done.Find("ratio").GetComponent<Text>().text}; coins {Global.ins.data.GetCoins()}, level {Global.ins.data.GetLevel()}");
        else if (GameObject.Find("Canvas/Settle") != null) Console.WriteLine($"  bill: coins {Text("Settle/bg/Mask/CheckList/down/Normal/Reward")}");
        else if (GameObject.Find("Canvas/NewSell") != null) Console.WriteLine($"  upsell bar: {Text("NewSell/sellBtn/count")}");
        else if (MainManager.Instance != null && MainManager.Instance is MainManager main && Field(main, "curPlayTypeList") is List<int> plays
            && LevelData.toolQueue.ElementAtOrDefault(((bool)Field(main, "finishVip") ? main.vipIndex : plays.ElementAtOrDefault((int)Field(main, "totalPlayIndex"))) - 1) is string play)
            Console.WriteLine($"  playing: {play} (Body/{main.bodyScene.ElementAtOrDefault(main.bodyType - 1)?.name}/{Scenes.NodeOf[play]})");
        if (GameObject.Find("Canvas/OfflinePop") != null) Console.WriteLine($"  offline pop: away {Text("OfflinePop/content/time")}, coins {Text("OfflinePop/content/moneyReward")}");
        if (MSMgr.ins != null)
        {
            Transform map = MSMgr.ins.ui.transform;
            string shown = !map.gameObject.activeSelf ? "map hidden (an area's start plays)"
                : "shows " + string.Join(" ", new[] { "play", "event", "buy", "ev" }.Where(p => map.Find(p).gameObject.activeSelf))
                + (map.Find("talk").gameObject.activeSelf ? ", line " + map.Find("talk/t").GetComponent<Text>().text : "");
            Console.WriteLine($"  story map: coins {Global.ins.data.GetCoins()}, level {Global.ins.data.GetLevel()}, " +
                $"day {Global.ins.data.GetUseLevel()}, area {Global.ins.data.CurAreaIndex} event {Global.ins.data.CurEventIndex}; {shown}");
            Text talk = GameObject.Find("TalkUI(Clone)/text")?.GetComponent<Text>();
            if (talk != null) Console.WriteLine("  talk: " + talk.text);
        }
        if (MoneyManager.Instance != null) Console.WriteLine($"  facility: money {ES3.Load<double>("money", 0):0.##}, income levels saved " +
            string.Join(" ", Enumerable.Range(0, Scenes.FacilityAreas.Length).Where(i => ES3.Load("equipmentUnlock" + i, false)).Select(i => ES3.Load("equipmentLevel" + i, 1))) + ", open panel " +
            (new[] { "Board", "Equipment", "Reception", "Parking", "Dressing", "Remodel" }.FirstOrDefault(p => GameObject.Find("Canvas/" + p) != null) ?? "none") +
            $", guests {UnityEngine.Object.FindObjectsOfType<Customer>().Count(c => c.isMan)} men {UnityEngine.Object.FindObjectsOfType<Customer>().Count(c => !c.isMan)} women, cars parked {EnvironmentManager.Instance.GetUsedParking()}");
        if (UnityEngine.Object.FindObjectOfType<FemaleBath>() != null && ES3.Load("FemaleWork", false))
            Console.WriteLine($"  women's bath: bricks {ES3.Load("brickCount", 0)}, cart {(GameObject.Find("女澡堂/car") != null ? "shown" : "hidden")}");
        New_AcuCircle[] points = UnityEngine.Object.FindObjectsOfType<New_AcuCircle>();
        if (points.Length > 0) Console.WriteLine($"  acupuncture: points done {points.Count(p => p.isDone)}/{points.Length}");
        foreach (string tip in tips) Console.WriteLine("  " + tip);
        tips.Clear();
        foreach (string shown in new[] { "Canvas/MainLine", "Plot/lihuiPop" })
            foreach (Text line in GameObject.Find(shown)?.GetComponentsInChildren<Text>() ?? new Text[0]) Console.WriteLine("  story: " + line.text);
        foreach (Exception e in Host.Errors) Console.WriteLine("  error: " + e);
        errors += Host.Errors.Count;
        Host.Errors.Clear();
    }

    static int errors;

    /// <summary>A private field of MainManager: the treatment it plays is its own to tell.</summary>
    static object Field(MainManager main, string name) =>
        typeof(MainManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main);
}
