using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The engine stand-in's life cycle, as the game's scripts use it.</summary>
public class EngineTests : EngineTest
{
    [Fact]
    public void TipPop_tip_rises_then_is_destroyed_at_the_end_of_its_tween()
    {
        GameObject tip = Host.Prefab("tip");
        Host.Prefab("text").transform.SetParent(tip.transform, false);
        tip.transform.GetChild(0).gameObject.AddComponent<Text>();
        Host.Resources["tip"] = tip;
        SceneBuilder.Build("Canvas: Canvas").Load();

        TipPop.GenerateTip("hello", 1f);
        Transform shown = GameObject.Find("Canvas").transform.GetChild(0);
        Assert.Equal("hello", shown.GetComponentInChildren<Text>().text);
        Host.Run(0.5f);
        Assert.InRange(shown.localPosition.y, 1f, 99f);
        Host.Run(0.6f);
        Assert.True(shown == null);
        Assert.Empty(Host.Errors);
    }
}
