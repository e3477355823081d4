using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J27's own scene: New_AcuMgr starts it in Awake (its callback prints 123); each pin is
/// swiped at its point, through the pointer.</summary>
public class AcupunctureTests : EngineTest
{
    readonly StringWriter log = new StringWriter();

    public AcupunctureTests()
    {
        Console.SetOut(log);
        Debug.verbose = true;
        Scenes.Register();
        Host.LoadScene("Acupuncture");
        Host.Step();
    }

    public override void Dispose()
    {
        Debug.verbose = false;
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        base.Dispose();
    }

    /// <summary>A swipe to the right across the back: aimed at a point that lies to the right of
    /// the pin, off aim for one that lies ahead of it.</summary>
    static void Swipe()
    {
        Vector3 from = Player.ScreenPoint(GameObject.Find("PinScene_Body(Clone)/back"));
        Player.Stroke(from, from + new Vector3(300, 0, 0), 2 * Player.Frame);
    }

    [Fact]
    public void Acupuncture_a_pin_dropped_on_each_circle_counts_its_progress_then_the_callback_runs_once()
    {
        Transform body = GameObject.Find("PinScene_Body(Clone)").transform;
        New_AcuCircle[] circles = body.GetChild(0).GetComponentsInChildren<New_AcuCircle>();
        Image fill = GameObject.Find("PinUI(Clone)").transform.GetChild(0).GetChild(0).GetComponent<Image>();
        Assert.True(circles[0].transform.GetChild(0).gameObject.activeSelf);
        Assert.False(circles[1].transform.GetChild(0).gameObject.activeSelf);

        Swipe();
        Host.Run(0.9f);
        Assert.True(circles[0].isDone);
        Assert.Equal(1f / 3, fill.fillAmount, 3);
        Assert.True(circles[1].transform.GetChild(0).gameObject.activeSelf);
        // The pins left to throw: the front one stands a step ahead of the other.
        Assert.Equal(new[] { 1.3635f, 1.3685f }, UnityEngine.Object.FindObjectsOfType<New_Pin>().Where(p => p.transform.position.y > -0.69f)
            .Select(p => (float)Math.Round(p.transform.position.z, 4)).OrderBy(z => z));

        // Off aim: the pin falls by gravity into the back onto its point, well before its 0.7 s.
        Swipe();
        Host.Run(0.3f, Player.Frame);
        Assert.Equal(2f / 3, fill.fillAmount, 3);
        Assert.Contains("tongku", body.GetComponent<Animator>().triggers);
        Transform dropped = UnityEngine.Object.FindObjectsOfType<New_Pin>().Select(p => p.transform).Single(p => p.position.x < 0 && p.position.y < -0.69f);
        Vector3 off = dropped.position - circles[1].transform.position;
        Assert.InRange(new Vector2(off.x, off.z).magnitude, 0, 0.01f);
        Assert.InRange(off.y, -0.02f, 0);
        Host.Run(0.8f);

        Swipe();
        Host.Run(0.6f);
        Assert.Equal(1f, fill.fillAmount);
        Assert.DoesNotContain("123", log.ToString());
        Host.Run(1.1f);
        Assert.Null(GameObject.Find("PinUI(Clone)"));
        Assert.Single(log.ToString().Split('\n'), l => l.Trim() == "123");
        Assert.Empty(Host.Errors);
    }
}
