using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The engine stand-in's life cycle, coroutines, tweens, store and scene switch, as
/// the game's scripts use them.</summary>
public class EngineTests : EngineTest
{
    [Fact]
    public void TipPop_tip_rises_then_is_destroyed_at_the_end_of_its_tween()
    {
        // The tip prefab is built here with a child carrying a Text, then registered under "tip"
        // so TipPop can instantiate it once the Canvas scene is loaded.
        GameObject tip = Host.Prefab("tip");
        Host.Prefab("text").transform.SetParent(tip.transform, false);
        tip.transform.GetChild(0).gameObject.AddComponent<Text>();
        Host.Resources["tip"] = tip;
        SceneBuilder.Build("Canvas: Canvas").Load();

        TipPop.GenerateTip("hello", 1f);
        Transform shown = GameObject.Find("Canvas").transform.GetChild(0);
        Assert.Equal("hello", shown.GetComponentInChildren<Text>().text);
        Host.Run(0.5f);
        // Halfway through the 1 s tween the tip's local y is between 1 and 99, so it has moved up
        // but not jumped far.
        Assert.InRange(shown.localPosition.y, 1f, 99f);
        Host.Run(0.6f);
        // A destroyed object still exists as a C# reference, and Unity's overloaded == reports it
        // as null, so the check uses == rather than Assert.Null.
        Assert.True(shown == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FingerAnima_blinks_by_its_named_coroutine_and_hides_after_its_fade()
    {
        SceneBuilder b = SceneBuilder.Build(@"
            -Canvas/finger: FingerAnima
            Canvas/finger/finger1: Image
            Canvas/finger/finger2: Image").Load();
        GameObject finger = b["Canvas/finger"], f1 = b["Canvas/finger/finger1"], f2 = b["Canvas/finger/finger2"];

        // Activation starts the blink: finger1 shows fully transparent, and by 0.5 s the frames
        // have swapped and finger1 has faded in to full alpha.
        finger.SetActive(true);
        Assert.True(f1.activeSelf);
        Assert.False(f2.activeSelf);
        Assert.Equal(0f, f1.GetComponent<Image>().color.a, 2);
        Host.Run(0.5f);
        Assert.False(f1.activeSelf);
        Assert.True(f2.activeSelf);
        Assert.Equal(1f, f1.GetComponent<Image>().color.a, 2);

        finger.GetComponent<FingerAnima>().HideFinger();
        Host.Run(0.6f);
        Assert.False(finger.activeSelf);
        // The state at this moment is recorded so that a later flip would show a blink still
        // running on the inactive object.
        bool shown = f1.activeSelf;
        Host.Run(1f);
        Assert.Equal(shown, f1.activeSelf); // the blink stopped with its object
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Global_and_its_saved_progress_outlive_a_scene_switch_and_a_restart()
    {
        SceneBuilder b = World.Build(@"
            Global: Global
            Canvas: Canvas").Load();
        Global global = b.Get<Global>("Global");
        global.data.AddLevel();
        global.data.Save();
        ES3.Save("money", 250.0);

        SceneManager.LoadScene("MainScene");
        Host.Step();
        Assert.Equal("MainScene", Host.ActiveScene);
        Assert.Null(GameObject.Find("Canvas"));
        // Global.ins still refers to the same instance and that instance is not destroyed, so
        // Global is kept while the Canvas is gone.
        Assert.True(Global.ins == global && global != null);

        // Host.Reset acts as a restart: only what data.Save and ES3 stored reaches the new Global,
        // so it reads back the level AddLevel raised and the 250 coins.
        Host.Reset();
        World.Build("Global: Global").Load();
        Assert.Equal(2, Global.ins.data.GetLevel());
        Assert.Equal(250, ES3.Load("money", 0));
        Assert.Empty(Host.Errors);
    }
}
