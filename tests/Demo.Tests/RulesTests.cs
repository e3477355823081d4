/*
 * Checks two pure rules with no scene loaded: how Conversion.StringUnit shortens numbers with a
 * unit, and how GameData advances its level, its repeating used level and its skin-progress bar.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>The game's number and progress rules that the jobs rest on.</summary>
public class RulesTests : EngineTest
{
    [Fact]
    public void StringUnit_shows_thousands_and_millions_with_their_unit()
    {
        Assert.Equal("999", Conversion.StringUnit(999));
        Assert.Equal("12.3k", 12345.StringUnit());
        Assert.Equal("1.23M", Conversion.StringUnit(1234567));
        // A value below one shows as 0.
        Assert.Equal("0", Conversion.StringUnit(0.5));
    }

    [Fact]
    public void GameData_level_cycles_every_30_and_skin_bar_fills_at_5()
    {
        var forms = new Dictionary<int, List<DevelopData>> { { 1, new List<DevelopData>() }, { 2, new List<DevelopData>() }, { 3, new List<DevelopData>() } };
        var data = new GameData(forms);
        // Thirty AddLevel calls on a fresh GameData reach level 31, while the used level wraps
        // back to 1.
        for (int i = 0; i < 30; i++) data.AddLevel();
        Assert.Equal(31, data.GetLevel());
        Assert.Equal(1, data.GetUseLevel());
        for (int i = 0; i < 4; i++) Assert.False(data.AddSkinPro());
        Assert.True(data.AddSkinPro());
        Assert.Equal(0, data.SkinPro);
    }
}
