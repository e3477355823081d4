/*
 * Exercises idle income, offline income and stamina in the hub, making time pass through the
 * host's clock and the UnbiasedTime offset. Open saves a default save past the tutorial, merges in
 * the test's keys, builds Develop and returns the SceneBuilder, so tests can fetch objects by
 * path. Restart quits, resets the host and moves the clock before reopening on the same saved
 * keys. Rate gives the hourly rate of the two slots that Open always builds, and most assertions
 * compare saved keys against it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J9 idle and offline income, J10 stamina: the hub from Scenes.Develop, each test from
/// the host's start.</summary>
public class IncomeStaminaTests : EngineTest
{
    /// <summary>Opens the hub (Scenes.Develop) on a save past the tutorial (title 3, the income
    /// entry unlocked), with the given keys saved first, returning to the main view.</summary>
    static SceneBuilder Open(params (string key, object value)[] save)
    {
        // The defaults come first and the caller's keys after, in Concat order, so a caller can
        // override any default, for example guideStep 5 in the first idle test.
        foreach (var kv in new (string, object)[] { ("guideStep", 3), ("totalLevel", 10), ("titleLevel", 3), ("FemaleWork", true), ("OnlineGuide", true), ("equip0_0", true), ("equip0_1", true) }.Concat(save))
            ES3.Save(kv.Item1, kv.Item2);
        Scenes.LoadPersistent();
        // Both flags are set on LevelData after the persistent load creates it and before the hub
        // scene is built.
        LevelData.Instance.returnMain = true;
        LevelData.Instance.firstEnter = false;
        // b is captured by the loader delegate and assigned only when Host.LoadScene runs it.
        SceneBuilder b = null;
        Host.Scenes["RubBack"] = () => { };
        Host.Scenes["Develop"] = () => b = Scenes.BuildDevelop().Load();
        Host.LoadScene("Develop");
        // Only one step runs here, leaving the rest of the timing to each test.
        Host.Step();
        return b;
    }

    /// <summary>Quits, lets the given time pass and starts the hub again on the same save.</summary>
    static SceneBuilder Restart(TimeSpan away, params (string key, object value)[] save)
    {
        // Quit comes before Reset so the running scene sees the quit.
        Host.ApplicationQuit();
        Host.Reset();
        // The offset is set, not added: after a Restart of 1 h, a second Restart must pass 1 h + 5
        // h to mean five more hours away.
        UnbiasedTime.Offset = away;
        return Open(save);
    }

    /// <summary>The main view's start button opens the work page; its buttons wait out the camera move.</summary>
    static void WorkPage()
    {
        Assert.True(Host.Click("Canvas/Main/Start"));
        // 0.8 s outlasts the 0.7 s camera blend, during which the work page's Start cannot be
        // clicked.
        Host.Run(0.8f);
    }

    /// <summary>
    /// table[0] is area 0, and entries 0 and 1 match equip0_0 and equip0_1, both read from the live
    /// LevelData instance.
    /// </summary>
    static int Rate(Func<LevelData, System.Collections.Generic.List<int[]>> table) => table(LevelData.Instance)[0][0] + table(LevelData.Instance)[0][1];
    static string TextOf(SceneBuilder b, string path) => b.Get<Text>(path).text;
    /// <summary>
    /// Reads the saved key, which is 0 when absent.
    /// </summary>
    static int Money => ES3.Load("money", 0);

    [Fact]
    public void J9_idle_income_accrues_from_the_built_equipment_and_the_claim_pays_it()
    {
        // past the story the visitors come: the first pays at the desk after its shower
        SceneBuilder b = Open(("guideStep", 5), ("OnlineMoney", 1000f), ("OnlineExp", 10f), ("money", 50));
        // Both rates are per hour; the speed label shows the money rate followed by /h.
        int moneyRate = Rate(l => l.allEquipMoneyRate), expRate = Rate(l => l.allEquipExpRate);
        Assert.True(b["Canvas/Main/OnlineEnter"].activeSelf);
        Assert.Equal(Conversion.StringUnit(moneyRate) + "/h", TextOf(b, "Canvas/Main/OnlineEnter/bg/speed"));

        // Steps 0.1 s at a time until OnlineMoney moves off its saved 1000, giving up after 300
        // steps, or 30 s.
        for (int i = 0; i < 300 && ES3.Load("OnlineMoney", 0f) == 1000f; i++) Host.Step(0.1f);
        int ticks = ES3.Load("OnlineTime", 0);
        Assert.InRange(ticks, 2, 30);
        float accrued = ES3.Load("OnlineMoney", 0f) - 1000f;
        // OnlineTime counts accrual ticks, and the gain may lie one tick either side of rate /
        // 3600 x ticks. With a rate of 3600 and 5 ticks, that is 4 to 6 coins, give or take 0.01.
        Assert.InRange(accrued, moneyRate / 3600f * (ticks - 1) - 0.01f, moneyRate / 3600f * (ticks + 1) + 0.01f);

        Host.Click(b.Get<Button>("Canvas/Main/OnlineEnter"));
        Assert.True(b["Canvas/OnlinePop"].activeSelf);
        // The pending amounts are cast to int, so a pending 1003.7 pays 1003 to money.
        int pending = (int)ES3.Load("OnlineMoney", 0f), pendingExp = (int)ES3.Load("OnlineExp", 0f);
        Assert.Equal(Conversion.StringUnit(ES3.Load("OnlineMoney", 0f)), TextOf(b, "Canvas/OnlinePop/content/moneyReward"));
        Assert.Equal(Conversion.StringUnit(expRate) + "/小时", TextOf(b, "Canvas/OnlinePop/content/expRate"));
        Host.Click("Canvas/OnlinePop/content/Claim");
        Assert.Equal(50 + pending, Money);
        Assert.Equal(pendingExp, ES3.Load("titleExp", 0));
        // A default of -1 makes a missing key fail rather than pass as zero.
        Assert.Equal(0f, ES3.Load("OnlineMoney", -1f));
        Assert.Equal(0, ES3.Load("OnlineTime", -1));
        Assert.False(b["Canvas/OnlinePop"].activeSelf);
        Host.Run(3f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J9_idle_gains_stop_at_the_two_hour_cap_and_the_pop_shows_full()
    {
        // The cap is 120 minutes in seconds, 7200. Starting 2 short, 20 s of play would reach 7218
        // uncapped, yet OnlineTime is expected at 7200 or 7201.
        int max = 120 * 60;
        SceneBuilder b = Open(("OnlineTime", max - 2));
        Host.Run(20f);
        Assert.InRange(ES3.Load("OnlineTime", 0), max, max + 1); // pinned at the cap each tick
        Host.ApplicationPause(true); // settles into the saved total
        Host.ApplicationPause(false);
        // Money may rise only for the two seconds before the cap: at most rate / 3600 x 2, plus
        // 0.01 for float rounding.
        Assert.InRange(ES3.Load("OnlineMoney", 0f), 0f, Rate(l => l.allEquipMoneyRate) / 3600f * 2 + 0.01f);
        Host.Click(b.Get<Button>("Canvas/Main/OnlineEnter"));
        // full shows in place of the time left.
        Assert.True(b["Canvas/OnlinePop/content/full"].activeSelf);
        Assert.False(b["Canvas/OnlinePop/content/time"].activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J9_idle_double_claim_pays_twice_after_an_ad_and_nothing_without_one()
    {
        // 500 money and 20 exp are pending, so the double claim shows 1000 and, after an ad, pays
        // 1000 money and 40 exp.
        SceneBuilder b = Open(("OnlineMoney", 500f), ("OnlineExp", 20f), ("money", 0));
        Host.Click(b.Get<Button>("Canvas/Main/OnlineEnter"));
        Assert.Equal(Conversion.StringUnit(1000f), TextOf(b, "Canvas/OnlinePop/content/DoubleClaim/moneyReward"));
        Host.Click("Canvas/OnlinePop/content/DoubleClaim");
        Host.Step();
        Assert.Equal(0, Money); // no ad ready: only the tip
        // The tip is expected as the last Text in Canvas's hierarchy order.
        Assert.Equal("广告未准备好", GameObject.Find("Canvas").GetComponentsInChildren<Text>().Last().text);

        Together.TGSDK.SetAdReady(true);
        Host.Click("Canvas/OnlinePop/content/DoubleClaim");
        Host.Step();
        Assert.Equal(1000, Money);
        Assert.Equal(40, ES3.Load("titleExp", 0));
        Assert.Equal(0f, ES3.Load("OnlineMoney", -1f));
        Assert.False(b["Canvas/OnlinePop"].activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J9_offline_pop_pays_for_the_time_away_once_and_double_by_ad_pays_exactly_twice()
    {
        // This first Open only supplies the rates; a restart an hour later must show exactly one
        // hour's money rate and a time starting at one hour.
        Open(("money", 0));
        int moneyRate = Rate(l => l.allEquipMoneyRate), expRate = Rate(l => l.allEquipExpRate);
        SceneBuilder b = Restart(TimeSpan.FromHours(1));
        Host.Run(0.5f);
        Assert.True(b["Canvas/OfflinePop"].activeSelf);
        Assert.Equal(Conversion.StringUnit(moneyRate), TextOf(b, "Canvas/OfflinePop/content/moneyReward"));
        // StartsWith leaves the last digit of the seconds free, so a few frames of play do not
        // break the check.
        Assert.StartsWith("01:00:0", TextOf(b, "Canvas/OfflinePop/content/time"));
        Together.TGSDK.SetAdReady(true);
        Host.Click("Canvas/OfflinePop/content/DoubleClaim");
        Host.Step();
        // Doubling by ad pays twice the hour's rate, in money and in exp.
        Assert.Equal(moneyRate * 2, Money);
        Assert.Equal(expRate * 2, ES3.Load("titleExp", 0));
        Assert.False(b["Canvas/OfflinePop"].activeSelf);

        // Back pays the plain reward; more than 2 h counts as 2 h and shows "full".
        b = Restart(TimeSpan.FromHours(1) + TimeSpan.FromHours(5), ("money", 0));
        Host.Run(0.5f);
        Assert.True(b["Canvas/OfflinePop/content/full"].activeSelf);
        Host.Click("Canvas/OfflinePop/content/back");
        // Five hours beyond the previous 1 h offset count as the 2 h cap, so the plain reward is
        // moneyRate x 2, with money reset to 0 first.
        Assert.Equal(moneyRate * 2, Money);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J9_a_gold_flight_of_coins_not_a_multiple_of_twenty_ends_on_the_saved_total()
    {
        SceneBuilder b = Open(("money", 500));
        // 30 is not a multiple of 20; after 3 s the label must show the saved 500, so the flight
        // is expected to end on the save rather than on its own count.
        FlyGold.Instance.ShowGoldAnima(30);
        Host.Run(3f);
        Assert.Equal("500", TextOf(b, "Canvas/Common/bg/money/moneyText"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J9_offline_pop_needs_three_minutes_away_and_title_two_and_comes_on_resume_too()
    {
        Open();
        // 150 s away is under three minutes, and the next restart uses title 1, below two, so
        // neither shows the pop.
        SceneBuilder b = Restart(TimeSpan.FromSeconds(150));
        Host.Run(0.5f);
        Assert.False(b["Canvas/OfflinePop"].activeSelf);
        b = Restart(TimeSpan.FromHours(1), ("titleLevel", 1));
        Host.Run(0.5f);
        Assert.False(b["Canvas/OfflinePop"].activeSelf);

        b = Restart(TimeSpan.FromHours(2), ("titleLevel", 3), ("money", 0));
        // The pause comes straight after Restart, before any Run, and the clock moves 30 minutes
        // while paused. The claim is then expected to pay half the hourly rate, the amount for 30
        // minutes.
        Host.ApplicationPause(true);
        UnbiasedTime.Offset += TimeSpan.FromMinutes(30);
        Host.ApplicationPause(false);
        Host.Run(0.5f);
        Assert.True(b["Canvas/OfflinePop"].activeSelf);
        Host.Click("Canvas/OfflinePop/content/Claim");
        Assert.Equal(Rate(l => l.allEquipMoneyRate) / 2, Money);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J9_a_new_day_resets_the_daily_counts_and_the_same_day_keeps_them()
    {
        // curDay holds the day of the year; saving today's value keeps tiliAdCount and
        // todayRewardCount as saved.
        int today = UnbiasedTime.Instance.Now().DayOfYear;
        Open(("curDay", today), ("tiliAdCount", 1), ("todayRewardCount", 3));
        Assert.Equal(1, ES3.Load("tiliAdCount", 0));
        Assert.Equal(3, ES3.Load("todayRewardCount", 0));

        Restart(TimeSpan.FromDays(1));
        // A day later tiliAdCount refills to 5, todayRewardCount resets to 0, curDay takes the new
        // day, and lottery_lastNumber holds five distinct numbers.
        Assert.Equal(5, ES3.Load("tiliAdCount", 0));
        Assert.Equal(0, ES3.Load("todayRewardCount", -1));
        Assert.Equal(UnbiasedTime.Instance.Now().DayOfYear, ES3.Load("curDay", 0));
        Assert.Equal(5, ES3.Load<int[]>("lottery_lastNumber", null).Distinct().Count());

        // last played on December 28th, back on January 2nd: a new day, yesterday's ticket expired
        int year = DateTime.Now.Year;
        // The offset is the span from now to noon on January 2 of next year, so Now lands there.
        // December 28 is day 362, or 363 in a leap year, which is larger than 2, yet it still
        // counts as a new day.
        Restart(new DateTime(year + 1, 1, 2, 12, 0, 0) - DateTime.Now, ("curDay", new DateTime(year, 12, 28).DayOfYear), ("tiliAdCount", 1));
        Assert.Equal(5, ES3.Load("tiliAdCount", 0));
        Assert.Equal(2, ES3.Load("curDay", 0));
        Assert.Equal("过期号", ES3.Load("lottery_numberType", ""));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J10_stamina_is_spent_on_a_shift_and_refilled_by_ad_when_short()
    {
        // Full stamina at 60 of 60; a shift spends 5 and leaves 55.
        SceneBuilder b = Open(("tili", 60));
        Assert.Equal("60/60", TextOf(b, "Canvas/Common/bg/tili/fillText"));
        WorkPage();
        Host.Click("Canvas/StartGame/Start");
        Assert.Equal(55, ES3.Load("tili", 0));
        Host.Run(1f);
        Assert.Equal("RubBack", Host.ActiveScene);

        // TimeSpan.Zero restarts with no time passing; 3 stamina is under the 5 needed, so Start
        // opens tiliPop with two free refills left.
        b = Restart(TimeSpan.Zero, ("tili", 3), ("tiliAdCount", 2));
        WorkPage();
        Host.Click("Canvas/StartGame/Start");
        Assert.Equal(3, ES3.Load("tili", 0));
        Assert.True(b["Canvas/tiliPop"].activeSelf);
        Assert.Equal("今日免费次数:2", TextOf(b, "Canvas/tiliPop/content/remain"));
        Host.Click("Canvas/tiliPop/content/Pop1/claim"); // no ad ready
        Host.Step();
        Assert.Equal(3, ES3.Load("tili", 0));

        Together.TGSDK.SetAdReady(true);
        Host.Click("Canvas/tiliPop/content/Pop1/claim");
        Host.Step();
        // An ad refill adds 30, so 3 becomes 33 and one free refill is used.
        Assert.Equal(33, ES3.Load("tili", 0));
        Assert.Equal(1, ES3.Load("tiliAdCount", 0));
        Assert.False(b["Canvas/tiliPop"].activeSelf);
        Host.Run(3f);
        // After 3 s the header shows the new stamina against the cap of 60.
        Assert.Equal("33/60", TextOf(b, "Canvas/Common/bg/tili/fillText"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J10_last_free_refill_turns_the_pop_to_the_wait_page()
    {
        // One free refill is left, and curDay is today, so the daily reset does not restore the
        // count to 5.
        SceneBuilder b = Open(("tili", 10), ("tiliAdCount", 1), ("curDay", UnbiasedTime.Instance.Now().DayOfYear));
        // The pop-up count is recorded first to check that tiliPop leaves it unchanged.
        int pops = LevelData.Instance.inPopCount;
        Together.TGSDK.SetAdReady(true);
        Host.Click("Canvas/Common/bg/tili/tiliBtn");
        Host.Click("Canvas/tiliPop/content/Pop1/claim");
        Host.Step();
        // 10 + 30 = 40, and the free count drops to 0.
        Assert.Equal(40, ES3.Load("tili", 0));
        Assert.Equal(0, ES3.Load("tiliAdCount", -1));

        // With no free refills left, reopening shows Pop2 instead of Pop1.
        Host.Click("Canvas/Common/bg/tili/tiliBtn");
        Assert.False(b["Canvas/tiliPop/content/Pop1"].activeSelf);
        Assert.True(b["Canvas/tiliPop/content/Pop2"].activeSelf);
        Host.Run(1.1f);
        // Pop2 counts down the seconds left in the day; only the first five characters are
        // compared, so the last seconds may differ.
        Assert.Equal(TimeManager.Instance.FormatTime(TimeManager.Instance.GetDayRemainSeconds(), 3).Substring(0, 5), TextOf(b, "Canvas/tiliPop/content/Pop2/remain").Substring(0, 5));
        Host.Click("Canvas/tiliPop/content/Pop2/back");
        Assert.False(b["Canvas/tiliPop"].activeSelf);
        Assert.Equal(pops, LevelData.Instance.inPopCount);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J10_stamina_regenerates_one_a_minute_online_and_offline_up_to_sixty()
    {
        // Stamina regenerates one point a minute: 30 s in, the timer reads 00:00:3x, and after 70
        // s in all one point has come, so 50 becomes 51.
        SceneBuilder b = Open(("tili", 50));
        Host.Run(30f);
        Assert.Equal("00:00:3", TextOf(b, "Canvas/Common/bg/tili/timeBg/remainTime").Substring(0, 7));
        Host.Run(40f);
        Assert.Equal(51, ES3.Load("tili", 0));

        // 310 s away is five whole minutes, so 51 + 5 = 56.
        Restart(TimeSpan.FromSeconds(310));
        Host.Run(0.5f);
        Assert.Equal(56, ES3.Load("tili", 0));
        // One more hour is far past the 4 points left to the cap, so stamina stops at 60 and the
        // timer shows zero.
        b = Restart(TimeSpan.FromSeconds(310) + TimeSpan.FromHours(1));
        Host.Run(1.5f);
        Assert.Equal(60, ES3.Load("tili", 0));
        Assert.Equal("00:00:00", TextOf(b, "Canvas/Common/bg/tili/timeBg/remainTime"));
        Assert.Empty(Host.Errors);
    }
}
