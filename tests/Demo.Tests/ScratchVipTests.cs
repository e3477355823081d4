/*
 * Drives the hub scene end to end through the Host harness. Each test seeds save keys with ES3,
 * then Hub loads the persistent objects and the Develop scene, and the test taps, clicks, drags
 * and advances time while it checks the UI tree, save values and money. Hub and Restart share the
 * static field built, which Car reads, so Car only works after a Hub call in the same test.
 * Restart quits, resets the host and moves UnbiasedTime.Offset before it loads the hub again, so
 * day-based rules such as the lottery draw see a later start. The path helpers look up the live
 * Canvas on every call, and OnlyPrize rewrites LevelData's prize tables in place to force one
 * scratch prize.
 */
using System;
using System.Linq;
using Together;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The hub's side attractions: scratch cards (J13), the lottery (J14), the VIP guest (J15)
/// and inspiration stars (J16); the hub from Scenes.Develop as the example builds it.</summary>
public class ScratchVipTests : EngineTest
{
    /// <summary>
    /// Set by the Develop loader that Hub registers, and replaced on every Hub call.
    /// </summary>
    static SceneBuilder built;
    static GameObject Car => built["maipiaoche"];

    /// <summary>Saves the keys (past the opening story), loads the persistent objects and the hub
    /// on its main view, and plays its first second.</summary>
    static void Hub(params (string key, object value)[] saves) => Hub(null, saves);

    /// <summary>
    /// Order matters here. The guide keys and the caller's saves reach ES3 before LoadPersistent.
    /// The before hook runs once LevelData exists but before the scene loads, so a test can set
    /// runtime fields such as settleMoney. GuideScene is registered as an empty loader, so a test
    /// can switch into it without building anything.
    /// </summary>
    static void Hub(Action before, params (string key, object value)[] saves)
    {
        ES3.Save("guideStep", 5);
        ES3.Save("buildPurchaseGuide", true);
        foreach (var (key, value) in saves) ES3.Save(key, value);
        Scenes.LoadPersistent();
        LevelData.Instance.returnMain = true;
        before?.Invoke();
        Host.Scenes["GuideScene"] = () => { };
        Host.Scenes["Develop"] = () => built = Scenes.BuildDevelop().Load();
        Host.LoadScene("Develop");
        // One simulated second lets the hub's start-up run before the test inspects it.
        Host.Run(1f);
    }

    /// <summary>Quits and starts again later by the given time.</summary>
    static void Restart(TimeSpan later, params (string key, object value)[] saves)
    {
        // ApplicationQuit comes before Reset, so the quit happens in the old session; the saves
        // outlive both, which is why the car flag survives a Restart.
        Host.ApplicationQuit();
        Host.Reset();
        // Offset is assigned, not added: two Restarts with TimeSpan.FromDays(1) both land one day
        // ahead, not two.
        UnbiasedTime.Offset = later;
        Hub(saves);
    }

    /// <summary>
    /// Looked up by name on every use, so it always follows the hub that is loaded now.
    /// </summary>
    static Transform Canvas => GameObject.Find("Canvas").transform;
    static Transform Pop => Canvas.Find("ScratchPop/content");
    static Transform Lottery => Pop.Find("lottery");
    static string Text(Transform t, string path) => t.Find(path).GetComponent<Text>().text;
    static bool Active(Transform t, string path) => t.Find(path).gameObject.activeInHierarchy;
    /// <summary>
    /// Callers assert the bool Host.Click returns; the story tests show it is false for a button
    /// that is not interactable.
    /// </summary>
    static bool Click(Transform t, string path) => Host.Click(t.Find(path).GetComponent<Button>());
    /// <summary>
    /// Read from the save rather than from the UI, with 0 when the key is missing.
    /// </summary>
    static int Money => ES3.Load("money", 0);
    /// <summary>
    /// Tips are the direct children of Canvas whose name starts with tip; each yields the text of
    /// its first Text child.
    /// </summary>
    static string[] Tips() => Canvas.Cast<Transform>().Where(t => t.name.StartsWith("tip")).Select(t => t.GetComponentInChildren<Text>().text).ToArray();
    /// <summary>
    /// The newest card is the last child of ticket, because each bought card appears there as a
    /// clone; an empty ticket makes Last throw.
    /// </summary>
    static Transform NewCard() => Pop.Find("ticket").Cast<Transform>().Last();
    static void TapCar() => Player.Tap(Car);
    /// <summary>Scratches the whole card once it has popped in: the pointer sweeps over it for two seconds.</summary>
    static void Scratch(Transform card)
    {
        // 0.6 s lets the pop-in animation finish, so the drag lands where the card finally sits.
        Host.Run(0.6f);
        // The drag targets the object that carries EraseProgress, the surface that is scratched
        // away.
        Player.Drag(card.GetComponentInChildren<EraseProgress>().gameObject, 2f);
    }

    /// <summary>Only the prize of this slot of the scratch table can be drawn.</summary>
    static void OnlyPrize(int slot)
    {
        var l = LevelData.Instance;
        // The loop runs over the first table's length and writes the second table at the same
        // indexes. For slot 4 every entry is 0 except entry 4, which is 1. LevelData.Instance
        // stays in place, so the tables stay changed for the rest of the test.
        for (int i = 0; i < l.scratchRewardRandom1.Length; i++)
            l.scratchRewardRandom1[i] = l.scratchRewardRandom2[i] = i == slot ? 1 : 0;
    }

    // ---------------- J13 scratch cards ----------------

    [Fact]
    public void J13_the_car_opens_the_pop_and_a_card_bought_with_coins_pays_its_prize_once_scratched()
    {
        // With title 3, the price and reward tables below are read at index 2, one below the
        // title.
        Hub(("scratchCar", true), ("titleLevel", 3), ("money", 5000), ("totalLevel", 10));
        var l = LevelData.Instance;
        Assert.True(Car.activeSelf);
        TapCar();
        Assert.True(Pop.gameObject.activeInHierarchy);
        TapCar();   // the tap lands on the open pop over the car
        // Still 1, so the second tap did not open a second pop over the first.
        Assert.Equal(1, l.inPopCount);
        // The headline prize is scratchRewardBase[3] doubled, the same factor of 2 that the drawn
        // prize gets.
        Assert.Equal("最高中奖" + Conversion.StringUnit(l.scratchRewardBase[3] * 2), Text(Pop, "scratch/scratchReward"));

        // the first open hands a guide card: scratched, its back pays 2000
        Transform guide = Pop.Find("ScratchGuide/content/one");
        Assert.True(Active(Pop, "ScratchGuide"));
        // With no ticketRemainPerson saved, the line counts 5 guests before a free card.
        Assert.Equal("接待5位客人后免费抽一次", Text(Pop, "scratch/personCount"));
        Scratch(guide);
        Assert.True(Click(guide, "back"));
        // 5000 saved plus the guide card's 2000.
        Assert.Equal(7000, Money);

        // a card for the table price of title 3; its prize shows and pays only past 80 % scratched
        OnlyPrize(0);
        Assert.Equal(Conversion.StringUnit(l.scratchPrice[2]), Text(Pop, "scratch/BuyOne/price"));
        Assert.True(Click(Pop, "scratch/BuyOne"));
        // The price is taken at purchase, before any scratching.
        Assert.Equal(7000 - l.scratchPrice[2], Money);
        Transform card = NewCard();
        // one(Clone) is the single-card prefab; the ad's set of five is five(Clone).
        Assert.Equal("one(Clone)", card.name);
        int prize = l.scratchRewardBase[0] * 2;
        Assert.Equal(Conversion.StringUnit(prize), Text(card, "ScratchCard/result/money/count"));
        GameObject face = card.GetComponentInChildren<EraseProgress>().gameObject;
        Host.Run(0.6f);
        var (min, size) = Player.ScreenRect(face);
        // A single stroke uncovers too little to show the back, while the full two-second drag
        // that follows uncovers enough.
        Player.Stroke(new Vector3(min.x, min.y + size.y / 2), new Vector3(min.x + size.x, min.y + size.y / 2), 0.5f);   // one stroke across the middle
        Assert.False(Active(card, "back"));
        Scratch(card);
        Assert.True(Click(card, "back"));
        // The balance ends at 7000 minus the price plus the prize, so the prize is paid exactly
        // once.
        Assert.Equal(7000 - l.scratchPrice[2] + prize, Money);
        // Pressing the back closes the ticket area.
        Assert.False(Active(Pop, "ticket"));

        Assert.True(Click(Pop, "backBtn"));
        Assert.False(Pop.gameObject.activeInHierarchy);
        // inPopCount falls back to 0 when the pop closes.
        Assert.Equal(0, l.inPopCount);
        // Every test ends by asserting that no error was logged during the run.
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J13_the_car_comes_after_a_paid_level_from_level_nine_on_and_stays()
    {
        // totalLevel 8 with no settle leaves the car hidden.
        Hub(("totalLevel", 8));
        Assert.False(Car.activeSelf);
        Restart(TimeSpan.Zero, ("totalLevel", 9));   // nothing earned: not yet
        Assert.False(Car.activeSelf);

        Host.ApplicationQuit();
        Host.Reset();
        // The quit and reset are done by hand rather than through Restart, so Hub's before hook
        // can set settleMoney once LevelData exists. A settle of 300 stands for the paid level,
        // and totalLevel 9 is still in the save from the previous start.
        Hub(() => LevelData.Instance.settleMoney = 300, ("money", 0));
        Transform car = Car.transform;
        // The car flag is saved as soon as the hub starts, which is what shows the car at the
        // plain restart below.
        Assert.True(ES3.Load("scratchCar", false));
        Assert.True(LevelData.Instance.returnMain);
        Host.Run(1.5f);   // dropped in; the hand hints at a tap
        Assert.True(car.Find("hand").gameObject.activeSelf);
        // The hint appears without the guide mask and without the scratch camera.
        Assert.False(Canvas.Find("guideMask").gameObject.activeSelf);
        Assert.False(GameObject.Find("Cameras").transform.Find("scratch").gameObject.activeSelf);
        TapCar();
        Assert.False(car.Find("hand").gameObject.activeSelf);
        Assert.True(Pop.gameObject.activeInHierarchy);

        // A restart with no settle still shows the car, because the saved flag now decides it.
        Restart(TimeSpan.Zero);
        Assert.True(Car.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J13_free_ticket_too_few_coins_and_each_kind_of_prize_pays_what_the_card_shows()
    {
        // scratchGuide skips the guide card. With no ticketRemainPerson saved, no guests are left
        // to serve.
        Hub(("scratchCar", true), ("scratchGuide", true), ("titleLevel", 3), ("totalLevel", 10), ("money", 100), ("tili", 40), ("peixunCount", 2), ("titleExp", 1));
        var l = LevelData.Instance;
        TapCar();
        // no guests left to serve: the free ticket
        Assert.Equal("免费抽取一次", Text(Pop, "scratch/personCount"));
        // The bought-card button is hidden while the free ticket is offered.
        Assert.False(Active(Pop, "scratch/BuyOne"));
        OnlyPrize(4);
        Assert.True(Click(Pop, "scratch/BuyFree"));
        // Using the free ticket sets the guest count back to 5.
        Assert.Equal(5, ES3.Load("ticketRemainPerson", 0));
        Assert.Equal("接待5位客人后免费抽一次", Text(Pop, "scratch/personCount"));
        Transform card = NewCard();
        Assert.Equal("6", Text(card, "ScratchCard/result/title/count"));   // 3 x (title 3 - 1)
        Scratch(card);
        Assert.True(Click(card, "back"));
        // titleExp 1 plus the card's 6 gives 7.
        Assert.Equal(7, ES3.Load("titleExp", 0));
        // The free card cost nothing.
        Assert.Equal(100, Money);

        // too few coins for a bought card: a tip, nothing spent, no card
        Assert.True(Click(Pop, "scratch/BuyOne"));
        Assert.Contains("金钱不足", Tips());
        Assert.Equal(100, Money);
        Assert.False(Active(Pop, "ticket"));

        // stamina: the value the card shows (a table of 20 here), training charges likewise
        ES3.Save("money", 10000);
        // Slot 7 is the stamina prize; with its base set to 20 the card shows 20 and tili goes
        // from 40 to 60.
        l.scratchRewardBase[7] = 20;
        OnlyPrize(7);
        Assert.True(Click(Pop, "scratch/BuyOne"));
        card = NewCard();
        Assert.Equal("20", Text(card, "ScratchCard/result/tili/count"));
        Scratch(card);
        Assert.True(Click(card, "back"));
        Assert.Equal(60, ES3.Load("tili", 0));
        OnlyPrize(9);
        Host.Step();
        Assert.True(Click(Pop, "scratch/BuyOne"));
        card = NewCard();
        Scratch(card);
        Assert.True(Click(card, "back"));
        // The training count gains the table value as it stands, without the x2 that coin prizes
        // get.
        Assert.Equal(2 + l.scratchRewardBase[9], ES3.Load("peixunCount", 0));
        // Only the two bought cards cost money; the free card and the refused purchase did not.
        Assert.Equal(10000 - 2 * l.scratchPrice[2], Money);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J13_five_cards_by_ad_come_one_after_another_and_the_claim_pays_the_totals()
    {
        // A guest count of 3 means no free card, and tili 10 is the base that the five stamina
        // prizes add to.
        Hub(("scratchCar", true), ("scratchGuide", true), ("ticketRemainPerson", 3), ("titleLevel", 3), ("totalLevel", 10), ("tili", 10));
        TapCar();
        // Every one of the five cards draws slot 7, stamina.
        OnlyPrize(7);
        Assert.True(Click(Pop, "scratch/BuyFive"));   // no ad ready
        // The tip is checked after one step rather than straight after the click.
        Host.Step();
        Assert.Contains("广告未准备好", Tips());
        Assert.False(Active(Pop, "ticket"));

        TGSDK.SetAdReady(true);
        Assert.True(Click(Pop, "scratch/BuyFive"));
        Host.Step();
        Transform five = NewCard();
        Assert.Equal("five(Clone)", five.name);
        Assert.False(Active(Pop, "ticket/claimFive"));
        // Cards show one at a time from index 4 down to 0, so card 0 is still hidden.
        Assert.False(five.Find("five/0/card").gameObject.activeSelf);
        // Card k fills reward slot 4 - k: card 4 fills slot 0 and card 0 fills slot 4.
        for (int k = 4; k >= 0; k--)
        {
            Transform card = five.Find("five/" + k + "/card");
            Assert.True(card.gameObject.activeSelf);
            if (k == 4)
            {   // the player presses the first card's back as soon as it shows, before the automatic press
                Host.Run(0.6f);
                var (min, size) = Player.ScreenRect(card.GetComponentInChildren<EraseProgress>().gameObject);
                // Rows one tenth of the card's height apart; the loop stops as soon as the back
                // appears, so the press comes at the earliest moment.
                for (float y = min.y; y < min.y + size.y && !Active(card.parent, "back"); y += size.y / 10)   // strokes across, row by row
                    Player.Stroke(new Vector3(min.x, y), new Vector3(min.x + size.x, y), 0.2f);
                Assert.True(Click(card.parent, "back"));
            }
            else Scratch(card);
            Host.Run(1.2f);   // its back is pressed, it flies to its reward slot, the next shows
            // Each stamina prize shows +30 here, so five cards give 150 and tili goes from 10 to
            // 160 at the claim.
            Assert.Equal("+30", Text(five, "bg/reward/" + (4 - k) + "/content/reward"));
            Assert.True(Active(five, "bg/reward/" + (4 - k) + "/content/tili"));
        }
        Assert.True(Click(Pop, "ticket/claimFive"));
        Assert.Equal(160, ES3.Load("tili", 0));
        Assert.False(Active(Pop, "ticket"));
        // The set of five counts as a single ad.
        Assert.Equal(1, ES3.Load("totalAdCount", 0));
        Assert.Empty(Host.Errors);
    }

    // ---------------- J14 lottery ----------------

    static readonly (string key, object value)[] LotterySave = { ("scratchCar", true), ("scratchGuide", true), ("titleLevel", 3), ("totalLevel", 10) };
    /// <summary>
    /// LotterySave comes first and the extras after it; Hub saves them in that order, so a later
    /// key overrides an earlier one.
    /// </summary>
    static (string, object)[] With(params (string, object)[] more) => LotterySave.Concat(more).ToArray();

    static void Pick(params int[] digits)
    {
        Transform bg = Pop.Find("SelectPop/content/bg");
        // Each digit clicks the select button of its own cell in the grid, and every click must be
        // accepted.
        foreach (int d in digits) Assert.True(Click(bg, "grid/" + d + "/select"));
    }

    [Fact]
    public void J14_five_digits_bought_and_raised_then_the_new_day_draw_pays_by_matches()
    {
        // curDay is saved as today, so this first start is the same day and the ticket stays
        // current.
        Hub(With(("money", 2000), ("curDay", UnbiasedTime.Instance.Now().DayOfYear)));
        var l = LevelData.Instance;
        int price = l.lotteryPrice[2];
        TapCar();
        // The last draw is shown as its digits joined by single spaces.
        Assert.Equal(string.Join(" ", ES3.Load<int[]>("lottery_lastNumber")), Text(Lottery, "lastNumber"));
        Assert.True(Click(Lottery, "selectBtn"));
        Assert.True(Active(Pop, "SelectPop"));
        Pick(1, 3, 5, 7, 9);
        // The pick is shown in order, with two spaces after each digit.
        Assert.Equal("1  3  5  7  9  ", Text(Pop, "SelectPop/content/bg/curNumber"));
        Assert.True(Click(Pop, "SelectPop/content/bg/ClaimBtn"));
        Assert.Equal(2000 - price, Money);
        Assert.False(Active(Pop, "SelectPop"));
        Assert.Equal(new[] { 1, 3, 5, 7, 9 }, ES3.Load<int[]>("lottery_curNumber"));
        Assert.Equal("今日号", ES3.Load("lottery_numberType", ""));
        Assert.False(Active(Lottery, "selectBtn"));
        // The jackpot shown is the price times the five-match rate at title 3, before any raise.
        Assert.Equal("本期大奖" + Conversion.StringUnit(price * LevelData.Instance.lotteryRate5[2]), Text(Lottery, "normalContent/lotteryReward"));

        // raise the stake: the price again, x2
        Assert.True(Click(Lottery, "addBtn"));
        // A raise costs the price again: 2000 - 2 * price.
        Assert.Equal(2000 - 2 * price, Money);
        Assert.Equal("x2", Text(Lottery, "rate/Text"));

        // the next day the draw is made at start and the ticket is judged against it
        Restart(TimeSpan.FromDays(1), LotterySave);
        Assert.Equal("昨日号", ES3.Load("lottery_numberType", ""));
        int[] draw = ES3.Load<int[]>("lottery_lastNumber");
        // Counts the picked digits that appear in the draw; a draw that holds 1, 5 and 9 gives 3.
        int matches = new[] { 1, 3, 5, 7, 9 }.Count(draw.Contains);
        TapCar();
        Assert.Equal(string.Join(" ", draw), Text(Lottery, "lastNumber"));
        Assert.Equal(matches >= 3, Active(Lottery, "winContent"));
        Assert.Equal(matches < 3, Active(Lottery, "failContent"));
        int[] rate = { 0, 0, 0, 0, 0, 0 };
        // The rate stays 0 below three matches; for 3, 4 or 5 matches it comes from index 2 of
        // lotteryRate3, lotteryRate4 or lotteryRate5.
        if (matches >= 3) rate[matches] = new[] { l.lotteryRate3, l.lotteryRate4, l.lotteryRate5 }[matches - 3][2];
        Assert.True(Click(Lottery, matches >= 3 ? "winBtn/ClaimBtn" : "failBtn/ClaimBtn"));
        // With price p and rate r, a win at stake x2 adds 2 * p * r to the 2000 - 2p left after
        // buying.
        Assert.Equal(2000 - 2 * price + price * rate[matches] * 2, Money);
        Assert.False(ES3.Load("lottery_hasNumber", true));
        // Claiming clears the ticket and sets the stake back to 1, which brings the select button
        // back.
        Assert.Equal(1, ES3.Load("lottery_numberLevel", 0));
        Assert.True(Active(Lottery, "selectBtn"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J14_short_picks_and_too_few_coins_are_refused_without_charge_and_the_stake_stops_at_ten()
    {
        Hub(With(("money", 250)));
        TapCar();
        Assert.True(Click(Lottery, "selectBtn"));
        // Only four digits are picked, so the claim is refused with a tip and nothing is charged.
        Pick(0, 2, 4, 6);
        Assert.True(Click(Pop, "SelectPop/content/bg/ClaimBtn"));
        Assert.Contains("需要选择5个数字", Tips());
        Assert.Equal(250, Money);
        // The fifth digit completes the pick; the price check then refuses it.
        Pick(8);
        Assert.True(Click(Pop, "SelectPop/content/bg/ClaimBtn"));   // 300 needed
        Assert.Contains("金钱不足", Tips());
        Assert.Equal(250, Money);
        // A refused purchase saves no ticket.
        Assert.False(ES3.Load("lottery_hasNumber", false));
        // A sixth digit is refused with a tip.
        Assert.True(Click(Pop, "SelectPop/content/bg/grid/9/select"));
        Assert.Contains("数字已经满了", Tips());
        Assert.True(Click(Pop, "SelectPop/content/bg/clearBtn"));
        Assert.Equal("", Text(Pop, "SelectPop/content/bg/curNumber"));

        // a raise to x10 puts the wait sign in place of the raise button
        ES3.Save("money", 1000);
        // The random button fills the pick by itself, so the claim succeeds with the larger
        // balance.
        Assert.True(Click(Pop, "SelectPop/content/bg/randomBtn"));
        Assert.True(Click(Pop, "SelectPop/content/bg/ClaimBtn"));
        // The stake is set to 9 straight in the save, so one raise reaches 10. The pop is closed
        // and opened again so the lottery panel is shown afresh.
        ES3.Save("lottery_numberLevel", 9);
        Assert.True(Click(Pop, "backBtn"));
        TapCar();
        Assert.True(Click(Lottery, "addBtn"));
        Assert.Equal("x10", Text(Lottery, "rate/Text"));
        Assert.False(Active(Lottery, "addBtn"));
        Assert.True(Active(Lottery, "waitBtn"));
        // 1000 minus 300 for the ticket minus 300 for the raise leaves 400.
        Assert.Equal(400, Money);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J14_three_four_and_five_matches_pay_their_rates_and_an_expired_win_pays_after_an_ad()
    {
        var now = UnbiasedTime.Instance.Now();
        // curDay is saved as yesterday, so this start counts as a new day.
        Hub(With(("money", 0), ("curDay", now.AddDays(-1).DayOfYear)));
        var l = LevelData.Instance;
        int price = l.lotteryPrice[2];
        int[] draw = ES3.Load<int[]>("lottery_lastNumber");
        // The digits 0 to 9 that are not in the draw, used to build tickets with an exact number
        // of matches.
        int[] misses = Enumerable.Range(0, 10).Except(draw).ToArray();
        int paid = 0;
        // For k = 3, 4 and 5 the saved ticket holds k drawn digits and 5 - k misses, at stake 2.
        // Each must show its prize level and a reward of price * rate * 2, and only the
        // three-match ticket offers the change button.
        foreach (var (k, rate, level) in new[] { (3, l.lotteryRate3[2], "三等奖"), (4, l.lotteryRate4[2], "二等奖"), (5, l.lotteryRate5[2], "一等奖") })
        {
            ES3.Save("lottery_hasNumber", true);
            ES3.Save("lottery_numberLevel", 2);
            ES3.Save("lottery_curNumber", draw.Take(k).Concat(misses.Take(5 - k)).ToArray());
            // The ticket is written before each tap, and the pop is closed after each claim, so
            // every open judges the new ticket.
            TapCar();
            Assert.Equal(level, Text(Lottery, "winContent/level"));
            Assert.Equal("+" + Conversion.StringUnit(price * rate * 2), Text(Lottery, "winContent/reward"));
            Assert.Equal(k == 3, Active(Lottery, "winBtn/ChangeBtn"));
            Assert.True(Click(Lottery, "winBtn/ClaimBtn"));
            Assert.Equal(paid += price * rate * 2, Money);
            Assert.True(Click(Pop, "backBtn"));
        }

        // one match: an ad swaps missed digits for drawn ones, to three matches or more
        ES3.Save("lottery_hasNumber", true);
        // Exactly one match: the first drawn digit plus four misses.
        ES3.Save("lottery_curNumber", draw.Take(1).Concat(misses.Take(4)).ToArray());
        TapCar();
        Assert.True(Active(Lottery, "failContent"));
        TGSDK.SetAdReady(true);
        Assert.True(Click(Lottery, "failBtn/ChangeBtn"));
        Host.Run(1f);
        // The change swaps missed digits for drawn ones, so between 3 and 5 of them now match.
        Assert.InRange(ES3.Load<int[]>("lottery_curNumber").Count(draw.Contains), 3, 5);
        Assert.True(Active(Lottery, "winContent"));
        Assert.True(Click(Pop, "backBtn"));

        // two days away: the ticket has expired; its first view changes the draw to four of its
        // digits, shows and judges it so; a win is paid only after an ad
        int[] mine = draw.Take(3).Concat(misses.Take(2)).ToArray();
        // Two days ahead, with the ticket at stake 1 and three drawn digits in it.
        Restart(TimeSpan.FromDays(2), With(("lottery_hasNumber", true), ("lottery_numberLevel", 1), ("lottery_curNumber", mine)));
        Assert.Equal("过期号", ES3.Load("lottery_numberType", ""));
        ES3.Save("lottery_lastNumber", draw);   // three of the ticket's digits in yesterday's draw
        TapCar();
        int[] changed = ES3.Load<int[]>("lottery_lastNumber");
        // Opening the pop rewrote the draw so that exactly four of the ticket's digits are in it.
        Assert.Equal(4, mine.Count(changed.Contains));
        Assert.Equal(string.Join(" ", changed), Text(Lottery, "lastNumber"));
        Assert.Equal("二等奖", Text(Lottery, "winContent/level"));
        Assert.True(Active(Lottery, "winContent/expired"));
        // An expired win hides the normal claim and offers its own button instead.
        Assert.False(Active(Lottery, "winBtn"));
        Assert.True(Click(Lottery, "expiredWinBtn/ClaimBtn"));
        Host.Step();
        // With no ad ready the expired win pays nothing yet.
        Assert.Equal(paid, Money);
        TGSDK.SetAdReady(true);
        Assert.True(Click(Lottery, "expiredWinBtn/ClaimBtn"));
        Host.Step();
        // At stake 1 the expired four-match win pays price * lotteryRate4[2], with no x2.
        Assert.Equal(paid + price * l.lotteryRate4[2], Money);
        Assert.False(ES3.Load("lottery_hasNumber", true));
        Assert.Empty(Host.Errors);
    }

    // ---------------- J15 VIP guest ----------------

    static Transform VipPop => Canvas.Find("VipPop");
    /// <summary>
    /// Found by name on every use; it is null once the guest object is gone.
    /// </summary>
    static GameObject Guest => GameObject.Find("vipMan(Clone)");

    [Fact]
    public void J15_a_vip_level_pops_the_guest_who_walks_in_and_the_ad_enters_the_guide_scene()
    {
        // Level 13 brings the man; the restarts below show level 14 with no guest and level 16
        // with the woman.
        Hub(("totalLevel", 13), ("titleLevel", 2));
        Assert.True(VipPop.gameObject.activeSelf);
        Assert.True(Active(VipPop, "contentMan"));
        Assert.False(Active(VipPop, "contentWoman"));
        Assert.Equal(2, LevelData.Instance.guideSceneType);
        // The level-13 flag is saved when the pop shows, which keeps it from showing again for
        // that level.
        Assert.True(ES3.Load("vipHasPop13", false));
        Assert.NotNull(Guest);
        Host.Run(3.5f);   // walks 3 units to his spot and waits there
        // After 3.5 s the guest stands between x 2.7 and 3, at his spot.
        Assert.InRange(Guest.transform.position.x, 2.7f, 3f);
        Assert.Equal("idle", Guest.GetComponentInChildren<Animator>().state);

        Assert.True(Click(VipPop, "contentMan/Claim"));   // no ad ready
        Host.Run(1f);
        Assert.Equal("Develop", Host.ActiveScene);
        // With no ad ready the claim leaves the hub in place and does not set inGuide.
        Assert.False(LevelData.Instance.inGuide);
        TGSDK.SetAdReady(true);
        Assert.True(Click(VipPop, "contentMan/Claim"));
        Host.Run(1f);
        // The ready ad switches into GuideScene, which Hub registered as an empty loader, and
        // keeps guideSceneType at 2.
        Assert.Equal("GuideScene", Host.ActiveScene);
        Assert.True(LevelData.Instance.inGuide);
        Assert.Equal(2, LevelData.Instance.guideSceneType);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void J15_back_sends_the_guest_away_and_only_every_third_level_once_has_a_guest()
    {
        Hub(("totalLevel", 13), ("titleLevel", 2));
        Host.Run(3.5f);
        Assert.True(Click(VipPop, "contentMan/back"));
        Assert.False(VipPop.gameObject.activeSelf);
        // Closing the pop also hides the hub's VIP entry.
        Assert.False(Canvas.Find("Main/VipEnter").gameObject.activeSelf);
        // The guest turns back to walking on his way out.
        Assert.Equal("walk", Guest.GetComponentInChildren<Animator>().state);
        Host.Run(3.5f);
        Assert.Null(Guest);   // gone at the way out

        // the same level again: no second guest; level 14: none; level 16: a woman, no walker
        Restart(TimeSpan.Zero);
        Assert.False(VipPop.gameObject.activeSelf);
        // Level 14 shows no pop.
        Restart(TimeSpan.Zero, ("totalLevel", 14));
        Assert.False(VipPop.gameObject.activeSelf);
        Restart(TimeSpan.Zero, ("totalLevel", 16));
        Assert.True(Active(VipPop, "contentWoman"));
        Assert.False(Active(VipPop, "contentMan"));
        // The woman sets guideSceneType 3 and brings no walking guest.
        Assert.Equal(3, LevelData.Instance.guideSceneType);
        Assert.Null(Guest);
        Assert.Empty(Host.Errors);
    }

    // ---------------- J16 inspiration stars ----------------

    [Fact]
    public void J16_the_inspiration_ad_gives_stars_by_title_that_fly_to_the_counter_then_cools_down()
    {
        // Title 3 gives titleLingganStar[2] stars, added to the 10 saved.
        Hub(("totalLevel", 8), ("titleLevel", 3), ("star", 10));
        int stars = LevelData.Instance.titleLingganStar[2];
        Assert.True(Host.Click("Canvas/Main/skill"));   // the skill page brings the stars' pop
        Transform panel = Canvas.Find("Skill/bg/linggan");
        // 0.6 s for the panel to pop in.
        Host.Run(0.6f);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("+" + stars, Text(panel, "count"));

        Assert.True(Click(panel, "adBtn"));   // no ad ready
        Host.Step();
        // With no ad ready nothing is given and the panel stays open.
        Assert.Equal(10, ES3.Load("star", 0));
        Assert.True(panel.gameObject.activeSelf);

        TGSDK.SetAdReady(true);
        Assert.True(Click(panel, "adBtn"));
        Host.Step();
        // The stars are saved at once; only the counter waits for the fly-in.
        Assert.Equal(10 + stars, ES3.Load("star", 0));
        Transform fly = GameObject.Find("CanvasFlyGold").transform;
        // One flying star for each star given.
        Assert.Equal(stars, fly.Cast<Transform>().Count(t => t.name == "flyStar(Clone)"));
        // The counter still shows the old 10 while the stars fly.
        Assert.Equal("10", Text(Canvas, "Common/bg/star/starText"));
        Host.Run(3f);
        // Once the stars land, the counter shows the new total through StringUnit, and the panel
        // has closed.
        Assert.Equal(Conversion.StringUnit(10 + stars), Text(Canvas, "Common/bg/star/starText"));
        Assert.False(panel.gameObject.activeSelf);
        Assert.False(LingganManager.Instance.isOpen);

        // five minutes of cooldown before the skill page brings it again
        Assert.True(Host.Click("Canvas/Skill/bg/back"));
        Assert.True(Host.Click("Canvas/Main/skill"));
        // Opened again within the cooldown, the skill page does not bring the panel.
        Assert.False(panel.gameObject.activeSelf);
        Assert.True(Host.Click("Canvas/Skill/bg/back"));
        // 300 seconds pass, the full cooldown, before the page is opened again.
        Host.Run(300f, 1f);
        Assert.True(Host.Click("Canvas/Main/skill"));
        Assert.True(panel.gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }
}
