using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of the game's start, on the engine stand-in: the data folder, the Config asset,
/// the persistent managers and the hub ("Develop") scene, then the frame loop and the player's
/// taps on the buttons given by their paths.
///   dotnet run --project example -- [--data DIR] [--seconds N] [--set key=number ...] ["Canvas/.../button" ...]
/// (--set saves a whole number under an ES3 key before the start, e.g. money=5000 or guideStep=5.)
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
        Directory.CreateDirectory(Application.persistentDataPath);
        Application.systemLanguage = SystemLanguage.Chinese;

        for (string set; (set = Option("--set", null)) != null;)
            ES3.Save(set.Split('=')[0], int.Parse(set.Split('=')[1]));

        Host.Reset();
        Host.Scenes["Develop"] = () => Scenes.BuildDevelop().Load();
        Scenes.LoadPersistent();
        Host.LoadScene("Develop");
        Console.WriteLine($"data folder {Application.persistentDataPath}; scene {Host.ActiveScene}");
        Run(seconds);
        Print("started");

        foreach (string path in list)
        {
            bool pressed = Host.Click(path);
            Run(seconds);
            Print(pressed ? "pressed " + path : "not pressable " + path);
        }
        Host.ApplicationQuit();
        return Host.Errors.Count == 0 ? 0 : 1;
    }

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

    /// <summary>The hub's texts: coins, level, title, buff, stamina, and the tips shown.</summary>
    static void Print(string what)
    {
        string Text(string path) => GameObject.Find("Canvas")?.transform.Find(path)?.GetComponent<Text>()?.text ?? "-";
        Console.WriteLine($"{what}: coins {Text("Common/bg/money/moneyText")}, level {Text("StartGame/level/Text")}, " +
            $"title {Text("Common/bg/title/name")} {Text("Common/bg/title/level")}, buff {Text("Common/bg/buff/buffText")}, " +
            $"stamina {ES3.Load("tili", 60)}, scene {Host.ActiveScene}");
        foreach (Exception e in Host.Errors) Console.WriteLine("  error: " + e);
        Host.Errors.Clear();
    }
}
