using System.IO;
using UnityEngine;
using Xunit;

/// <summary>J1: the game's tables are loaded from the shipped workbooks at start.</summary>
public class DataTests : EngineTest
{
    [Fact]
    public void Start_loads_the_develop_level_title_and_facility_tables()
    {
        SceneBuilder b = World.Build(@"
            Global: Global
            LevelData: LevelData
            LevelDataInit: LevelDataInit
            DataReader: DataReader");
        Directory.SetCurrentDirectory(Path.GetTempPath());   // a built player: no project folder where it runs
        b.Load();

        // Utils.InitForm: three areas, rows grouped by area in sheet order, stopping at the note row.
        Assert.Equal(new[] { 1, 2, 3 }, Utils.devForm.Keys);
        Assert.All(Utils.devForm.Values, rows => Assert.Equal(10, rows.Count));
        Assert.Equal(3, Utils.devForm[1][0].cost.Length);
        Assert.False(string.IsNullOrEmpty(Utils.devForm[1][0].GetText()));
        Application.systemLanguage = SystemLanguage.English;   // the sheet's text on any other device too
        Assert.False(string.IsNullOrEmpty(Utils.devForm[1][0].GetText()));

        LevelData data = LevelData.Instance;
        Assert.Equal(9, data.titleName.Length);
        Assert.Equal(9, data.toolExperience.Count);
        Assert.Equal(6, data.allEquipPrice.Count);
        Assert.True(data.allEquipPrice[0][1] > data.allEquipPrice[0][0]);
        Assert.Equal(data.levelIndexArray.Length, data.bodyTypeArray.Count);

        DataReader reader = DataReader.Instance;
        Assert.Equal(reader.equipmentName.Length, reader.equipmentUnlockPrice.Length);
        Assert.Equal(reader.equipmentName.Length, reader.priceChangeLevel.Count);
        Assert.Empty(Host.Errors);
    }
}
