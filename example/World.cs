using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The host's part that the engine would do from its asset files: the Config asset filled from
/// the data workbooks, and scenes built with their LevelData holding it.
/// </summary>
public static class World
{
    /// <summary>The Config asset: each workbook of Assets/Config as its bytes.</summary>
    public static Config Config()
    {
        byte[] Read(string name) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Assets", "Config", name + ".xlsx"));
        return new Config
        {
            DevelopData = Read("DevelopData"),
            LevelData = Read("LevelData"),
            LevelData_GJN = Read("LevelData_GJN"),
            TitleData = Read("TitleData"),
            DanmuData = Read("DanmuData"),
            ScratchData = Read("ScratchData"),
        };
    }

    /// <summary>Builds a scene from its list (see SceneBuilder) with the Config set on each
    /// LevelData before it wakes; Load() puts it into the scene.</summary>
    public static SceneBuilder Build(string spec)
    {
        SceneBuilder b = SceneBuilder.Build(spec);
        foreach (GameObject root in b.Roots)
            foreach (LevelData data in root.GetComponentsInChildren<LevelData>(true))
                data.Config = Config();
        return b;
    }
}
