/*
 * Builds and runs the end-of-level reward screens, turning the tools played in a level into coins,
 * stars, title experience and mud, and saving them through ES3. Awake takes the tool names from
 * LevelData.toolQueue, and Start prices each tool from its saved level and experience, so both
 * must run before any Show method. ShowSettleNew tallies one normal row plus any VIP rows and
 * grants the base rewards as soon as it opens; its buttons only add an optional second share.
 * ShowSettleGuide is a single-tool variant that multiplies everything by 5 after ShowX5Anima
 * finishes. ShowSettle1, ShowSettle2 and ShowSettle3 form a separate chain of coin, mud and unlock
 * panels, where each claim moves to the next panel only when mudPlayCount is positive or
 * CheckUnlockEnough finds an affordable item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SettleManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Instance returns null before that and points to the last SettleManager to
    /// wake if there are several.
    /// </summary>
    private static SettleManager instance;

    public static SettleManager Instance
    {
        get { return instance; }
    }

    public GameObject settleNew;
    public GameObject settle1;
    public GameObject settle2;
    public GameObject settle3;
    /// <summary>
    /// Copied from MainManager in Start; it stays 0 when MainManager is absent, and then
    /// ShowSettle1's claim always goes straight to EnterDevelop.
    /// </summary>
    private int mudPlayCount;
    public Ease ease;
    /// <summary>
    /// Each position pairs with cellPrice at the same position and with the ES3 keys "toolLevel{i}"
    /// and "toolExp{i}".
    /// </summary>
    [HideInInspector] public string[] cellName;
    [HideInInspector] public float[] cellPrice;
    /// <summary>
    /// Kept as a field and reset by each Show method; the button lambdas read it through this, so
    /// in the guide flow they see the value after the x5 multiply.
    /// </summary>
    private int totalTitleExp;
    /// <summary>
    /// Filled by CheckUnlockEnough from LevelData each time it runs.
    /// </summary>
    private List<int[]> allEquipAdCount;

    private void Awake()
    {
        // Only the array reference from LevelData.toolQueue is stored, so cellName and toolQueue
        // are the same array.
        instance = this;
        cellName = LevelData.toolQueue;
    }

    private void Start()
    {
        // MainManager may be missing, for example when this scene runs by itself; mudPlayCount
        // then keeps its default of 0.
        if (MainManager.Instance != null)
        {
            mudPlayCount = MainManager.Instance.mudPlayCount;
        }

        var jinjieBuff = LevelData.Instance.toolJinjieBuff;
        var jinxiuBuff = LevelData.Instance.toolJinxiuBuff;
        var baseReward = LevelData.Instance.toolBaseReward;
        cellPrice = new float[cellName.Length];
        for (var i = 0; i < cellPrice.Length; i++)
        {
            var index = i;
            // Levels are 1-based, so the default of 1 reads the first column of both buff tables;
            // a saved level of 0 would index -1 and throw.
            var toolLevel = ES3.Load("toolLevel" + index, 1);
            var toolExp = ES3.Load("toolExp" + index, 0);
            // Price is base reward times (level buff for this level + per-exp buff times exp), both
            // read at toolLevel - 1. For example, with base 100, level buff 1.2, exp buff 0.05 and
            // exp 4, the price is 100 * (1.2 + 0.2) = 140.
            cellPrice[i] = baseReward[index] * (jinjieBuff[index][toolLevel - 1] + jinxiuBuff[index][toolLevel - 1] * toolExp);
        }
    }

    public void ShowSettleNew(bool hasVip, List<int> playCountArr, int vipIndex)
    {
        // One is taken from the saved counter on every call, with no lower bound, so it can drop
        // below zero.
        ES3.Save("ticketRemainPerson", ES3.Load("ticketRemainPerson", 0) - 1);

        LevelData.Instance.inPopCount = 0;
        // PlayAudio returns the object that plays the sound, and it is destroyed after 5 seconds.
        Destroy(AudioManager.Instance.PlayAudio("levelFinish"), 5);
        MainManager.Instance.ShowSlider("null");
        MainManager.Instance.ShowStepTag("null");
        LevelData.Instance.SetLevelIndex();
        ES3.Save("totalLevel", ES3.Load("totalLevel", 1) + 1);


        settleNew.SetActive(true);

        var bg = settleNew.transform.Find("bg");
        var mask = bg.Find("Mask");
        var shadow = mask.Find("shadow");

        var list = mask.Find("CheckList");
        var grid = list.Find("grid").Find("normal");
        var gridVip = list.Find("grid").Find("vip").Find("normal");
        var checkListDown = list.Find("down");

        var vipCell = list.Find("grid").Find("vip").Find("cell");


        var buffRewardText = checkListDown.Find("Buff").Find("Reward").GetComponent<Text>();
        var buffText = checkListDown.Find("Buff").Find("Buff").GetComponent<Text>();

        var claimRewardText = checkListDown.Find("Normal").Find("Reward").GetComponent<Text>();
        var claimMudText = checkListDown.Find("Mud").Find("mud").GetComponent<Text>();
        var claimStarText = checkListDown.Find("Normal").Find("star").GetComponent<Text>();


        var doubleClaimBtn = checkListDown.Find("DoubleClaim").GetComponent<Button>();
        var doubleRewardText = checkListDown.Find("DoubleClaim").Find("Reward").GetComponent<Text>();

        var claimBtn = checkListDown.Find("Claim").GetComponent<Button>();

        var mudGo = checkListDown.Find("Mud").gameObject;
        var doubleStarText = checkListDown.Find("DoubleClaim").Find("star").GetComponent<Text>();


        // These two lists stay parallel, with one entry per tool shown; every count is 1.
        LevelData.Instance.settleSkillCount = new List<int>();
        LevelData.Instance.settleSkillIndex = new List<int>();

        var totalReward = 0f;
        var totalMud = 0;
        totalTitleExp = 0;
        var cellCount = 0;
        var starCount = 0;

        // Runs exactly once: playCountArr[0] is the normal row, and an empty list throws here.
        // Entries are 1-based tool numbers, so a value of 3 selects index 2.
        for (var i = 0; i < 1; i++)
        {
            var index = playCountArr[i] - 1;
            var trans = grid.GetChild(cellCount);
            cellCount++;
            trans.Find("name").GetComponent<Text>().text = cellName[index];
            var price = cellPrice[index];
            totalReward += price;
            var toolExp = ES3.Load("toolExp" + index, 0);
            trans.Find("price").GetComponent<Text>().text = Conversion.StringUnit((int)price);
            starCount += 1;
            // Experience rises by 1 per settlement, but cellPrice was computed in Start from the
            // old value, so the new experience only affects the price after Start runs again.
            ES3.Save("toolExp" + index, toolExp + 1);
            LevelData.Instance.settleSkillIndex.Add(index);
            LevelData.Instance.settleSkillCount.Add(1);

            // Only tool index 0 yields mud: 80 to 99, because the int overload of Random.Range
            // excludes the upper bound.
            if (index == 0)
            {
                totalMud += Random.Range(80, 100);
            }

            // Title experience equals the tool's level, so a level 3 tool shows "+3" and adds 3.
            var level = ES3.Load("toolLevel" + index, 1);
            trans.Find("exp").GetComponent<Text>().text = "+" + level;
            totalTitleExp += level;
        }

        // Entries after the first fill the VIP rows in order: entry i goes to VIP child i-1, and
        // NewCellManager.GetRate(i) sets its multiplier.
        for (var i = 1; i < playCountArr.Count; i++)
        {
            var index = playCountArr[i] - 1;
            var trans = gridVip.GetChild(i - 1);
            cellCount++;
            var rate = NewCellManager.Instance.GetRate(i);
            trans.Find("name").GetComponent<Text>().text = cellName[index];
            // For example, a tool priced 140 with rate 2 adds 280 to the total.
            var price = cellPrice[index] * rate;
            totalReward += price;
            var toolExp = ES3.Load("toolExp" + index, 0);
            trans.Find("price").GetComponent<Text>().text = Conversion.StringUnit((int)price);
            starCount += 1;
            ES3.Save("toolExp" + index, toolExp + 1);
            LevelData.Instance.settleSkillIndex.Add(index);
            LevelData.Instance.settleSkillCount.Add(1);

            if (index == 0)
            {
                totalMud += Random.Range(80, 100);
            }

            var level = ES3.Load("toolLevel" + index, 1);
            trans.Find("exp").GetComponent<Text>().text = "+" + level;
            totalTitleExp += level;

            trans.Find("rate").Find("rate").GetComponent<Text>().text = $"收益x{rate}";
        }


        // The buff row shows the raw total, and the claim rows include totalBuildBuff. With a buff
        // of 1.25 the label reads "+25%", and a total of 280 claims 350.
        buffRewardText.text = Conversion.StringUnit((int)(totalReward));
        var totalBuildBuff = LevelData.Instance.totalBuildBuff;
        buffText.text = "+" + (int)((LevelData.Instance.totalBuildBuff - 1) * 100) +
                        "%";
        claimRewardText.text = Conversion.StringUnit((int)(totalReward * totalBuildBuff));
        claimMudText.text = $"{totalMud}g";
        claimStarText.text = "+" + totalTitleExp;
        doubleStarText.text = "+" + totalTitleExp * 2;

        // Title experience, money, stars and mud are all granted here when the screen opens; the
        // claim button grants nothing more.
        ES3.Save("titleExp", ES3.Load("titleExp", 0) + totalTitleExp);

        doubleRewardText.text = Conversion.StringUnit((int)(totalReward * 2 * totalBuildBuff));
        MoneyManager2.Instance.GetMoney((int)(totalReward * totalBuildBuff));

        MoneyManager2.Instance.GetStar(starCount);
        LevelData.Instance.settleMoney = (int)(totalReward * totalBuildBuff);
        LevelData.Instance.settleStar = starCount;
        LevelData.Instance.settleTitle = totalTitleExp;

        // Mud is persisted now and is never doubled by the double-claim button.
        ES3.Save("mudCount", ES3.Load("mudCount", 0) + totalMud);

        if (totalMud > 0)
        {
            mudGo.SetActive(true);
        }
        else
        {
            mudGo.SetActive(false);
        }

        // Listeners are cleared first because the same buttons are reused each time the screen
        // opens, and AddListener alone would stack old handlers with stale totals.
        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(delegate
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
            
            // EnterDevelop runs right after ShowFullAd returns and does not wait for its
            // callbacks; only StartCd is deferred to the second callback.
            if (FullAdTime.Instance.CouldShow())
            {
                TGManager.Instance.ShowFullAd(() => { },()=>
                {
                    FullAdTime.Instance.StartCd();
                });
            }
            
            MainManager.Instance.EnterDevelop();

            SetReturnMain();
        });


        doubleClaimBtn.onClick.RemoveAllListeners();
        doubleClaimBtn.onClick.AddListener(delegate
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
            // The second callback grants one more share of money, stars and title experience,
            // which makes the double total shown in doubleRewardText; scene change and
            // SetReturnMain also wait for this callback.
            TGManager.Instance.ShowAd(() => { }, () =>
            {
                MoneyManager2.Instance.GetMoney((int)(totalReward * totalBuildBuff));
                LevelData.Instance.settleMoney += (int)(totalReward * totalBuildBuff);
                LevelData.Instance.settleStar += starCount;
                LevelData.Instance.settleTitle += totalTitleExp;
                MoneyManager2.Instance.GetStar(starCount);
                ES3.Save("titleExp", ES3.Load("titleExp", 0) + totalTitleExp);
                MainManager.Instance.EnterDevelop();

                SetReturnMain();
            });
        });

        // 841 is the full list height (561 + 280), with all four VIP rows. With only the normal
        // row, the VIP section (108, holding the first VIP row) is removed, and each other unused
        // row removes 42.5. For example, with cellCount 1 or 2 the height is 841 - 3 * 42.5, less
        // 108 for 1: 605.5.
        var listHeight = 561f + 280f;
        // With only the normal row, the whole VIP container is hidden, including its header cell.
        if (cellCount == 1)
        {
            listHeight -= 108;

            var parent = vipCell.parent;
            parent.gameObject.SetActive(false);
        }

        // Hides the unused VIP rows from the end. For cellCount 3, lastOne is 2, so children 3 and
        // 2 are hidden and children 0 and 1 stay for the two VIP entries; cellCount 1 hides all
        // four, and 5 hides none.
        for (var i = 1; i <= 4; i++)
        {
            var lastOne = 5 - cellCount;
            if (i <= lastOne)
            {
                var child = gridVip.GetChild(4 - i);
                child.gameObject.SetActive(false);
            }
        }

        // Max(cellCount, 2) makes counts 1 and 2 remove the same three rows, since the 108 already
        // covers the first VIP row when the container is hidden.
        listHeight -= (5 - Mathf.Max(cellCount, 2)) * 42.5f;

        var targetHigh = new Vector2(596, listHeight);
        list.GetComponent<RectTransform>().sizeDelta = targetHigh;

        // The shadow keeps its width, and its height scales by the same ratio as the list; at
        // 605.5 that is about 0.72 of its original height.
        var targetHighMask = new Vector2(shadow.GetComponent<RectTransform>().sizeDelta.x,
            shadow.GetComponent<RectTransform>().sizeDelta.y * (listHeight / 841));
        shadow.GetComponent<RectTransform>().sizeDelta = targetHighMask;

        // Both panels slide in From() an offset of (listHeight - 29) below, keeping their relative
        // position.
        var target = Vector3.up * (29 - listHeight);
        list.DOLocalMove(list.localPosition - target, 1).From().SetEase(ease);
        shadow.DOLocalMove(shadow.localPosition - target, 1).From().SetEase(ease);
        // The shadow fades in from alpha 0 during the same second that it slides.
        shadow.GetComponent<Image>().DOFade(0, 1).From().SetEase(ease);

        // The flag is written once, on the first settlement, and never cleared here.
        if (!ES3.Load("firstSettle", false))
        {
            ES3.Save("firstSettle", true);
        }

        // A one-time grant of 150 coins on the first settlement that finds the flag unset.
        if (!ES3.Load<bool>("initMoney", false))
        {
            ES3.Save("initMoney", true);

            MoneyManager2.Instance.GetMoney(150);
        }
    }

    /// <summary>
    /// Guide version with only tool 0 in the normal row. Unlike ShowSettleNew, it does not change
    /// the ticket, level or totalLevel counters, grant stars, or set settleStar.
    /// </summary>
    public void ShowSettleGuide()
    {
        LevelData.Instance.inPopCount = 0;

        Destroy(AudioManager.Instance.PlayAudio("levelFinish"), 5);

        settleNew.SetActive(true);

        var bg = settleNew.transform.Find("bg");
        var mask = bg.Find("Mask");
        var shadow = mask.Find("shadow");

        var list = mask.Find("CheckList");
        var grid = list.Find("grid").Find("normal");
        var checkListDown = list.Find("down");

        var vipCell = list.Find("grid").Find("vip").Find("cell");


        var buffRewardText = checkListDown.Find("Buff").Find("Reward").GetComponent<Text>();
        var buffText = checkListDown.Find("Buff").Find("Buff").GetComponent<Text>();

        var claimRewardText = checkListDown.Find("Normal").Find("Reward").GetComponent<Text>();
        var claimMudText = checkListDown.Find("Mud").Find("mud").GetComponent<Text>();
        var claimStarText = checkListDown.Find("Normal").Find("star").GetComponent<Text>();


        var doubleClaimBtn = checkListDown.Find("DoubleClaim").GetComponent<Button>();
        var doubleRewardText = checkListDown.Find("DoubleClaim").Find("Reward").GetComponent<Text>();

        var claimBtn = checkListDown.Find("Claim").GetComponent<Button>();

        var mudGo = checkListDown.Find("Mud").gameObject;
        var doubleStarText = checkListDown.Find("DoubleClaim").Find("star").GetComponent<Text>();


        LevelData.Instance.settleSkillCount = new List<int>();
        LevelData.Instance.settleSkillIndex = new List<int>();

        var totalReward = 0f;
        var totalMud = 0;
        totalTitleExp = 0;

        // Always tool 0, which also means the mud roll below always happens.
        var trans = grid.GetChild(0);
        trans.Find("name").GetComponent<Text>().text = cellName[0];
        var price = cellPrice[0];
        totalReward += price;
        var toolExp = ES3.Load("toolExp" + 0, 0);
        trans.Find("price").GetComponent<Text>().text = Conversion.StringUnit((int)price);
        ES3.Save("toolExp" + 0, toolExp + 1);
        LevelData.Instance.settleSkillCount.Add(1);
        
        
        LevelData.Instance.settleSkillIndex.Add(0);


        totalMud += Random.Range(80, 100);

        var level = ES3.Load("toolLevel" + 0, 1);
        trans.Find("exp").GetComponent<Text>().text = "+" + level;
        totalTitleExp += level;

        // These labels first show the plain values; the ShowX5Anima callback replaces them with
        // the values multiplied by 5.
        buffRewardText.text = Conversion.StringUnit((int)(totalReward));
        var totalBuildBuff = LevelData.Instance.totalBuildBuff;
        buffText.text = "+" + (int)((LevelData.Instance.totalBuildBuff - 1) * 100) +
                        "%";
        claimRewardText.text = Conversion.StringUnit((int)(totalReward * totalBuildBuff));
        claimMudText.text = $"{totalMud}g";
        claimStarText.text = "+" + totalTitleExp;
        doubleStarText.text = "+" + totalTitleExp * 2;

        doubleRewardText.text = Conversion.StringUnit((int)(totalReward * 2 * totalBuildBuff));

        if (totalMud > 0)
        {
            mudGo.SetActive(true);
        }
        else
        {
            mudGo.SetActive(false);
        }


        // All rewards here are multiplied by 5 and granted only inside this callback, which runs
        // about 1 second later; the claim buttons stay off until then.
        claimBtn.interactable = doubleClaimBtn.interactable = false;
        StartCoroutine(ShowX5Anima(() =>
        {
            claimBtn.interactable = doubleClaimBtn.interactable = true;
            // For example, a price of 100 with buff 1.2 first shows 120 and then claims 600; mud
            // of 85 becomes 425.
            totalReward *= 5;
            totalMud *= 5;
            totalTitleExp *= 5;
            claimRewardText.text = Conversion.StringUnit((int)(totalReward * totalBuildBuff));
            claimMudText.text = $"{totalMud}g";
            claimStarText.text = "+" + totalTitleExp;
            doubleStarText.text = "+" + totalTitleExp * 2;
            ES3.Save("titleExp", ES3.Load("titleExp", 0) + totalTitleExp);
            doubleRewardText.text = Conversion.StringUnit((int)(totalReward * 2 * totalBuildBuff));
            MoneyManager2.Instance.GetMoney((int)(totalReward * totalBuildBuff));
            LevelData.Instance.settleMoney = (int)(totalReward * totalBuildBuff);
            LevelData.Instance.settleTitle = totalTitleExp;
            ES3.Save("mudCount", ES3.Load("mudCount", 0) + totalMud);
            var transList = new List<Transform>()
            {
                claimRewardText.transform, claimMudText.transform, claimStarText.transform,
                doubleStarText.transform, doubleRewardText.transform
            };
            
            foreach (var item in transList)
            {
                item.DOShakeScale(0.5f, 1f, 10, 90);
            }
        }));

        // Claiming fades the Canvas "Mask" image in from alpha 0 over 0.5 s and loads the
        // "Develop" scene when the fade completes, instead of calling EnterDevelop.
        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(delegate
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            var mask = GameObject.Find("Canvas").transform.Find("Mask").GetComponent<Image>();
            mask.gameObject.SetActive(true);
            mask.DOFade(0, 0.5f).From().OnComplete(() => { SceneManager.LoadScene("Develop"); });

            LevelData.Instance.inGuide = false;

            SetReturnMain();
        });


        doubleClaimBtn.onClick.RemoveAllListeners();
        doubleClaimBtn.onClick.AddListener(delegate
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
            // The second share here adds money and title experience only; mud and stars are not
            // repeated.
            TGManager.Instance.ShowAd(() => { }, () =>
            {
                MoneyManager2.Instance.GetMoney((int)(totalReward * totalBuildBuff));
                LevelData.Instance.settleMoney += (int)(totalReward * totalBuildBuff);
                LevelData.Instance.settleTitle += totalTitleExp;
                ES3.Save("titleExp", ES3.Load("titleExp", 0) + totalTitleExp);

                var mask = GameObject.Find("Canvas").transform.Find("Mask").GetComponent<Image>();
                mask.gameObject.SetActive(true);
                mask.DOFade(0, 0.5f).From().OnComplete(() => { SceneManager.LoadScene("Develop"); });

                LevelData.Instance.inGuide = false;

                SetReturnMain();
            });
        });


        // The layout is fixed for one normal row: 841 - 108 - 3 * 42.5 = 605.5, the same height as
        // ShowSettleNew with cellCount 1. Only the VIP container is hidden, and its rows are left
        // as they are.
        var listHeight = 561f + 280f;
        listHeight -= 108;
        var parent = vipCell.parent;
        parent.gameObject.SetActive(false);
        listHeight -= (4 - 1) * 42.5f;

        var targetHigh = new Vector2(596, listHeight);
        list.GetComponent<RectTransform>().sizeDelta = targetHigh;

        var targetHighMask = new Vector2(shadow.GetComponent<RectTransform>().sizeDelta.x,
            shadow.GetComponent<RectTransform>().sizeDelta.y * (listHeight / 841));
        shadow.GetComponent<RectTransform>().sizeDelta = targetHighMask;

        var target = Vector3.up * (29 - listHeight);
        list.DOLocalMove(list.localPosition - target, 1).From().SetEase(ease);
        shadow.DOLocalMove(shadow.localPosition - target, 1).From().SetEase(ease);
        shadow.GetComponent<Image>().DOFade(0, 1).From().SetEase(ease);
    }
    
    /// <summary>
    /// Waits 0.5 s, shows the x5 badge shrinking from 2.5 to normal size over 0.5 s, then hides
    /// x5Mask and invokes the callback. The badge stays visible afterwards.
    /// </summary>
    IEnumerator ShowX5Anima(UnityAction action)
    {
        yield return new WaitForSeconds(0.5f);
        var bg = settleNew.transform.Find("bg");
        var x5 = bg.Find("x5");
        var x5Mask = bg.Find("x5Mask");
        x5Mask.gameObject.SetActive(true);
        x5.gameObject.SetActive(true);
        x5.localScale = Vector3.one * 2.5f;
        
        x5.DOScale(Vector3.one, 0.5f).SetEase(Ease.InBack);
        yield return new WaitForSeconds(0.5f);
        x5Mask.gameObject.SetActive(false);
        action.Invoke();
    }

    /// <summary>
    /// Separate settlement chain: it adds one to the saved "Level" and staggers the entrances. The
    /// double button becomes usable after 1.5 + 1 = 2.5 s, and the claim button after its label
    /// finishes fading in at 3 + 1 = 4 s.
    /// </summary>
    public void ShowSettle1()
    {
        MainManager.Instance.ShowSlider("null");
        MainManager.Instance.ShowStepTag("null");
        ES3.Save("Level", ES3.Load("Level", 1) + 1);
        settle1.SetActive(true);

        var title = settle1.transform.Find("title");
        var box = settle1.transform.Find("box");
        var mask = settle1.transform.Find("mask");
        var card = mask.Find("card");
        var claimReward = card.Find("reward").GetComponent<Text>();
        var doubleClaimBtn = settle1.transform.Find("DoubleClaim").GetComponent<Button>();
        var doubleClaimReward = doubleClaimBtn.transform.Find("reward").GetComponent<Text>();
        var claimBtn = settle1.transform.Find("Button").GetComponent<Button>();

        title.DOLocalMove(title.localPosition + Vector3.up * 350, 0.8f).From().SetEase(Ease.OutBounce);
        box.DOScale(0, 0.8f).From().SetDelay(0.5f);
        card.DOLocalMove(card.localPosition + Vector3.down * 270, 1).From().SetDelay(1);
        doubleClaimBtn.interactable = false;
        doubleClaimBtn.transform.DOScale(0, 1).From().SetDelay(1.5f).OnComplete(() =>
        {
            StartCoroutine(ScaleAnima(doubleClaimBtn.transform));
            doubleClaimBtn.interactable = true;
        });
        claimBtn.interactable = false;
        claimBtn.GetComponentInChildren<Text>().DOFade(0, 1).From().SetDelay(3).OnComplete(() =>
        {
            claimBtn.interactable = true;
        });


        // Coin reward of 80 to 99; the double button shows twice this amount.
        var rewardMoney = Random.Range(80, 100);
        claimReward.text = rewardMoney.ToString();
        doubleClaimReward.text = (rewardMoney * 2).ToString();

        doubleClaimBtn.onClick.RemoveAllListeners();
        // The double button only shows a tip and plays feedback; it grants nothing.
        doubleClaimBtn.onClick.AddListener(delegate
        {
            TipPop.GenerateTip("没有广告", 0.5f);
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
        });
        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(delegate
        {
            // Only the single amount is granted. Whether the next panel opens depends on
            // mudPlayCount being positive.
            MoneyManager2.Instance.GetMoney(rewardMoney);
            if (mudPlayCount > 0)
            {
                ShowSettle2();

                settle1.SetActive(false);
            }
            else
            {
                MainManager.Instance.EnterDevelop();
            }

            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
        });
    }

    /// <summary>
    /// Pulses forever: it shrinks by a factor of 1.1 and then grows back, each step over 0.5 s.
    /// Each step reads the current localScale, so it relies on the previous tween having finished.
    /// Every call starts another coroutine that runs until this component stops it.
    /// </summary>
    private IEnumerator ScaleAnima(Transform trans)
    {
        yield return new WaitForSeconds(0.1f);
        while (true)
        {
            trans.DOScale(trans.localScale / 1.1f, 0.5f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(0.5f);
            trans.DOScale(trans.localScale * 1.1f, 0.5f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Mud panel: one roll of 10 to 19 is multiplied by mudPlayCount, so a roll of 15 with 3 plays
    /// shows and grants 45g.
    /// </summary>
    private void ShowSettle2()
    {
        settle2.SetActive(true);
        var title = settle2.transform.Find("title");
        var box = settle2.transform.Find("box");
        var mask = settle2.transform.Find("mask");
        var card = mask.Find("card");
        var claimBtn = settle2.transform.Find("claim").GetComponent<Button>();
        var tip = settle2.transform.Find("tip").GetComponent<Text>();
        var claimReward = card.Find("reward").GetComponent<Text>();

        box.DOScale(0, 0.8f).From();
        card.DOLocalMove(card.localPosition + Vector3.down * 270, 1).From().SetDelay(0.5f);
        claimBtn.interactable = false;

        var mudCount = Random.Range(10, 20);


        claimBtn.transform.DOScale(0, 1).From().SetDelay(1f).OnComplete(() =>
        {
            StartCoroutine(ScaleAnima(claimBtn.transform));
            claimBtn.interactable = true;
        });
        tip.DOFade(0, 1).From().SetDelay(2.5f);

        claimReward.text = mudCount * mudPlayCount + "g";

        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(delegate
        {
            // Mud is saved only when claimed, and then CheckUnlockEnough decides whether the
            // unlock panel follows.
            ES3.Save("mudCount", ES3.Load("mudCount", 0) + mudCount * mudPlayCount);
            if (CheckUnlockEnough())
            {
                ShowSettle3();

                settle2.SetActive(false);
            }
            else
            {
                MainManager.Instance.EnterDevelop();
            }

            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
        });
    }

    /// <summary>
    /// Unlock panel: the "new" label rocks 10 degrees and back in an endless loop.
    /// LevelData.unlockNew is set as soon as the panel opens, before any claim.
    /// </summary>
    private void ShowSettle3()
    {
        settle3.SetActive(true);
        var title = settle3.transform.Find("title");
        var box = settle3.transform.Find("box");
        var mask = settle3.transform.Find("mask");
        var card = mask.Find("card");
        var claimBtn = settle3.transform.Find("claim").GetComponent<Button>();
        var newText = card.Find("new");

        box.DOScale(0, 0.8f).From();
        // SetLoops(-1, Yoyo) repeats the 0.2 s rotation forever, reversing on every other pass.
        newText.DOLocalRotate(newText.transform.localEulerAngles + new Vector3(0, 0, 10), 0.2f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);

        card.DOLocalMove(card.localPosition + Vector3.down * 270, 1).From().SetDelay(0.5f);

        claimBtn.interactable = false;
        claimBtn.transform.DOScale(0, 1).From().SetDelay(1f).OnComplete(() =>
        {
            StartCoroutine(ScaleAnima(claimBtn.transform));
            claimBtn.interactable = true;
        });

        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(delegate
        {
            MainManager.Instance.EnterDevelop();

            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
        });


        LevelData.Instance.unlockNew = true;
    }

    /// <summary>
    /// Scans every area and item for ones that are still locked, have an ad count of 0 or less, and
    /// cost no more than the saved money. It returns whether any exist and records the cheapest in
    /// unlockNewArea and unlockNewIndex. Because the comparison is strict, ties keep the first
    /// match in area-then-index order.
    /// </summary>
    private bool CheckUnlockEnough()
    {
        allEquipAdCount = LevelData.Instance.allEquipAdCount;
        var canUnlock = false;
        float lessPrice = 9999999;


        var money = ES3.Load("money", 0);
        var priceArr = LevelData.Instance.allEquipPrice;
        for (var i = 0; i < priceArr.Count; i++)
        {
            var eachArea = priceArr[i];
            for (var j = 0; j < eachArea.Length; j++)
            {
                var isUnlock = ES3.Load("equip" + i + "_" + j, false);

                if (!isUnlock && allEquipAdCount[i][j] <= 0)
                {
                    var price = eachArea[j];

                    // For example, with 500 money and eligible prices 300, 200 and 200, the first
                    // 200 is recorded.
                    if (money >= price)
                    {
                        if (price < lessPrice)
                        {
                            lessPrice = price;

                            LevelData.Instance.unlockNewArea = i;
                            LevelData.Instance.unlockNewIndex = j;
                        }

                        canUnlock = true;
                    }
                }
            }
        }

        return canUnlock;
    }

    /// <summary>
    /// Every claim path in ShowSettleNew and ShowSettleGuide clears this LevelData flag as its last
    /// step.
    /// </summary>
    private void SetReturnMain() => LevelData.Instance.returnMain = false;
}
