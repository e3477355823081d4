/*
 * Runs a scratch-card minigame and a five-digit lottery inside one popup, and keeps their state in
 * values stored under string keys through ES3. Start resolves the scene objects once by path.
 * ShowCar decides whether the vendor car appears and plays a one-time unlock sequence the first
 * time a qualifying player reaches it. OpenScratchPop rewires every button and refreshes both the
 * card counter and the lottery panel. Card plays draw rewards from weighted tables in LevelData,
 * reveal them once more than 80 percent is scratched, and pay out on a button press. Each lottery
 * handler saves state first and then calls UpdateLottery, which rebuilds the whole panel from the
 * saved values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Scene singleton that other scripts reach through Instance. All UI references are resolved in
/// Init, except the three buy buttons, which are looked up again on each OpenScratchPop.
/// </summary>
public class ScratchManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake without a check, so if a second ScratchManager exists, the last one to
    /// wake replaces the first.
    /// </summary>
    private static ScratchManager instance;
    public static ScratchManager Instance { get { return instance; } }

    private Transform totalPop;         //图案总弹窗
    private GameObject guideMask;       //引导遮罩
    /// <summary>
    /// Public so it can be set in the inspector. EnterScratchArea turns it on, and ShowUnlockGuide
    /// turns it off 0.8 s later.
    /// </summary>
    public GameObject scratchCamera;    //刮卡相机
    private Transform scratchCar;       //刮奖车
    /// <summary>
    /// Prefab that ScratchOne instantiates under ticketParent. It needs a "ScratchCard" child
    /// holding a result group with thank, money, title, tili and skill children, plus a "back"
    /// button.
    /// </summary>
    public Transform oneTicket;         //单张刮奖卡
    /// <summary>
    /// Prefab that ScratchFive instantiates. It needs five card children under "five" and five
    /// reward slots under "bg/reward".
    /// </summary>
    public Transform fiveTicket;        //多张刮奖卡
    private Transform ticketParent;     //刮奖卡父物体
    private Transform scratchGuidePop;  //刮奖引导弹窗
    private Transform lotteryTrans;     //彩票物体
    private Text lottery_lastNumber;    //上期号
    private Button lottery_guideEnterBtn; //新手教学入口按钮
    private Transform lottery_normalContent; //通常内容
    private Transform lottery_winContent;   //中奖内容
    private Transform lottery_failContent;  //不中奖内容
    /// <summary>
    /// Holds the "line" child of curNumberBg. SetNumberBg walks its children and switches each one
    /// to one of four visual states.
    /// </summary>
    private Transform lottery_numberBg;     //数字底板
    private Transform lottery_curNumber;    //当前数字
    private Transform lottery_winBtn;       //中奖按钮
    private Transform lottery_failBtn;      //不中奖
    private Transform lottery_expiredWinBtn;//过期号按钮
    private Button lottery_selectBtn;       //选择按钮
    private Button lottery_addBtn;          //加注按钮
    private Transform lottery_waitBtn;      //等待按钮
    private Transform lottery_rate;          //加注倍率
    private Transform lottery_selectPop;        //选号弹窗
    private Transform lottery_guidePop;     //新手教学弹窗
    /// <summary>
    /// These three buttons are assigned in OpenScratchPop rather than Init, so they are null until
    /// the popup has been opened once.
    /// </summary>
    private Button buyOneBtn;               //购买一张按钮
    private Button buyFreeBtn;              //免费抽取按钮
    private Button buyFiveBtn;              //购买五张按钮


    private void Awake()
    {
        // Set in Awake so the instance exists before any Start that reads it, for objects that are
        // active when the scene loads.
        instance = this;

    }

    // Start is called before the first frame update
    void Start()
    {
        // Lookup waits until Start. GameObject.Find used in Init only returns active objects, so
        // "Canvas" and "maipiaoche" must be active at that point.
        Init();
    }

    /// <summary>
    /// 字段赋值
    /// </summary>
    private void Init()
    {
        // Transform.Find, used for every lookup below, also reaches inactive children, so the
        // popups can start hidden. A missing path yields null and fails at the first use.
        Transform canvas = GameObject.Find("Canvas").transform;
        totalPop = canvas.Find("ScratchPop");
        guideMask = canvas.Find("guideMask").gameObject;
        scratchCar = GameObject.Find("maipiaoche").transform;
        // The ticket parent, guide popup, lottery panel and selection popup all sit under
        // ScratchPop/content, so they are shown only when totalPop is active.
        ticketParent = totalPop.Find("content").Find("ticket");
        scratchGuidePop = totalPop.Find("content").Find("ScratchGuide");
        lotteryTrans = totalPop.Find("content").Find("lottery");
        lottery_lastNumber = lotteryTrans.Find("lastNumber").GetComponent<Text>();
        lottery_guideEnterBtn = lotteryTrans.Find("guide").GetComponent<Button>();
        lottery_normalContent = lotteryTrans.Find("normalContent");
        lottery_winContent = lotteryTrans.Find("winContent");
        lottery_failContent = lotteryTrans.Find("failContent");
        lottery_numberBg = lotteryTrans.Find("curNumberBg").Find("line");
        lottery_curNumber = lotteryTrans.Find("curNumber");
        lottery_winBtn = lotteryTrans.Find("winBtn");
        lottery_failBtn = lotteryTrans.Find("failBtn");
        lottery_expiredWinBtn = lotteryTrans.Find("expiredWinBtn");
        lottery_selectBtn = lotteryTrans.Find("selectBtn").GetComponent<Button>();
        lottery_addBtn = lotteryTrans.Find("addBtn").GetComponent<Button>();
        lottery_waitBtn = lotteryTrans.Find("waitBtn");
        lottery_rate = lotteryTrans.Find("rate");
        lottery_selectPop = totalPop.Find("content").Find("SelectPop");
        lottery_guidePop = totalPop.Find("content").Find("lotteryGuide");
    }

    /// <summary>
    /// 显示刮奖车
    /// </summary>
    public void ShowCar()
    {
        // The car is hidden first and shown again only when the saved flag is set. Otherwise it
        // stays hidden unless the unlock path below runs.
        scratchCar.gameObject.SetActive(false);
        if (ES3.Load<bool>("scratchCar", false))
        {
            scratchCar.gameObject.SetActive(true);
        }
        else
        {
            // Unlock needs totalLevel of at least 9 and a positive settleMoney. For example, with
            // totalLevel 9 and settleMoney 0 the method returns without saving anything, so the
            // same check runs again on the next call.
            if (ES3.Load<int>("totalLevel", 1) >= 9)
            {
                //已经通关当前专题
                if (LevelData.Instance.settleMoney <= 0)
                {
                    return;
                }
                else
                {
                    // The returnMain flag on LevelData is raised before the unlock sequence
                    // starts.
                    LevelData.Instance.returnMain = true;
                    EnterScratchArea();
                }
            }
        }
    }

    /// <summary>
    /// 进入刮奖区域，切换镜头并显示解锁引导
    /// </summary>
    private void EnterScratchArea()
    {
        // Invoke looks up the method by its string name, so renaming ShowUnlockGuide would
        // silently stop the sequence after the camera switch.
        guideMask.SetActive(true);
        scratchCamera.SetActive(true);
        Invoke("ShowUnlockGuide", 0.8f);
    }

    /// <summary>
    /// 显示解锁引导
    /// </summary>
    private void ShowUnlockGuide()
    {
        scratchCamera.SetActive(false);
        // The coroutine is started by string name because OpenScratchPop stops it with
        // StopCoroutine("GuideAnima"). That call only stops coroutines that were started by name.
        StartCoroutine("GuideAnima");
    }


    /// <summary>
    /// 显示刮奖车引导动画
    /// </summary>
    /// <returns></returns>
    private IEnumerator GuideAnima()
    {
        // The flag is saved before any animation runs. If the sequence is interrupted, ShowCar
        // still shows the car directly next time.
        ES3.Save("scratchCar", true);
        scratchCar.gameObject.SetActive(true);
        scratchCar.Find("fx").gameObject.SetActive(true);
        // From() makes the car start 30 units above its placed position and drop into place over
        // 1.5 s with an InBack ease. The build particle effect spawns where it lands.
        scratchCar.DOMove(scratchCar.position + Vector3.up * 30f, 1.5f).SetEase(Ease.InBack).From().OnComplete(() =>
        {
            PsManager.Instance.GeneratePs(scratchCar.position, "buildPs");
        });
        // The wait matches the 1.5 s drop, so the mask is removed only after the car has landed.
        yield return new WaitForSeconds(1.5f);

        guideMask.SetActive(false);

        Transform hand = scratchCar.Find("hand");
        Vector3 initPos = scratchCar.Find("initPos").position;
        Vector3 targetPos = scratchCar.Find("targetPos").position;
        hand.gameObject.SetActive(true);

        // Each 2 s cycle resets the hand to full opacity at initPos, moves it to targetPos in 1 s,
        // and fades it out from 0.9 s to 1.4 s. The loop never ends by itself; only the
        // StopCoroutine in OpenScratchPop ends it.
        while (true)
        {
            //手动点击
            hand.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            hand.position = initPos;
            hand.DOMove(targetPos, 1);
            hand.GetComponent<SpriteRenderer>().DOFade(0, 0.5f).SetDelay(0.9f);
            yield return new WaitForSeconds(2f);
        }
    }

    /// <summary>
    /// 打开刮奖弹窗
    /// </summary>
    public void OpenScratchPop()
    {
        // Returns at once after the first visit, because EnterScratchGuide saves its flag before
        // doing anything else.
        EnterScratchGuide();
        LevelData.Instance.inPop = true;
        // The popup flag and counter are raised here and lowered only by this popup's back button.
        LevelData.Instance.inPopCount++;

        // Stops the hand loop and hides the hand. The car itself stays visible.
        StopCoroutine("GuideAnima");
        scratchCar.Find("hand").gameObject.SetActive(false);
        totalPop.gameObject.SetActive(true);
        Transform content = totalPop.Find("content");
        Button backBtn = content.Find("backBtn").GetComponent<Button>();
        buyOneBtn = content.Find("scratch").Find("BuyOne").GetComponent<Button>();
        buyFreeBtn = content.Find("scratch").Find("BuyFree").GetComponent<Button>();
        buyFiveBtn = content.Find("scratch").Find("BuyFive").GetComponent<Button>();
        // The top-prize label is scratchRewardBase[3] times (titleLevel − 1). At title level 1 it
        // shows 0; with a base of 500 at level 3 it shows 1000.
        content.Find("scratch").Find("scratchReward").GetComponent<Text>().text = "最高中奖" + Conversion.StringUnit(LevelData.Instance.scratchRewardBase[3] * (ES3.Load<int>("titleLevel", 1) - 1));
        content.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);

        // RemoveAllListeners clears only listeners added in code, not ones set in the inspector.
        // Clearing before adding keeps repeated opens from stacking extra handlers on the same
        // button.
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            totalPop.gameObject.SetActive(false);
            LevelData.Instance.inPop = false;
            LevelData.Instance.inPopCount--;
        });

        buyFreeBtn.onClick.RemoveAllListeners();
        // The free play costs nothing. It resets the waiting counter to 5, and UpdateRemainPerson
        // then swaps the free button back to the paid one.
        buyFreeBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            ScratchOne();
            ES3.Save("ticketRemainPerson", 5);
            UpdateRemainPerson();
        });

        int[] scratchPrices = LevelData.Instance.scratchPrice;
        // The price is indexed by titleLevel − 1, so the table needs one entry per title level.
        // The closure keeps this value until the popup is opened again.
        int onePrice = scratchPrices[ES3.Load<int>("titleLevel", 1) - 1];



        buyOneBtn.transform.Find("price").GetComponent<Text>().text = Conversion.StringUnit(onePrice);
        buyOneBtn.onClick.RemoveAllListeners();
        buyOneBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            // A card is dealt only when UseMoney reports success; otherwise the player sees only a
            // tip.
            if (MoneyManager2.Instance.UseMoney(onePrice))
            {
                ScratchOne();
            }
            else
            {
                TipPop.GenerateTip("金钱不足", 0.5f);
            }
        });

        buyFiveBtn.onClick.RemoveAllListeners();
        buyFiveBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            // The five-card play starts only from the second callback passed to ShowAd; the first
            // callback does nothing.
            TGManager.Instance.ShowAd(() => { }, () =>
            {
                ScratchFive();
            });
        });


        // Both refreshes run after the listeners are in place, so the shown state matches what the
        // buttons will do.
        UpdateRemainPerson();
        UpdateLottery();
    }

    /// <summary>
    /// 更新剩余人数
    /// </summary>
    private void UpdateRemainPerson()
    {
        Transform content = totalPop.Find("content");
        // The free play is offered when the stored count is 0 or less, including when no count was
        // ever saved. Within this class the count is only ever set to 5. For example, a stored 3
        // shows the "serve 3 guests" text with the paid button visible.
        int remain = ES3.Load<int>("ticketRemainPerson", 0);
        bool free = remain <= 0;
        if (free)
        {
            content.Find("scratch").Find("personCount").GetComponent<Text>().text = "免费抽取一次";
        }
        else
        {
            content.Find("scratch").Find("personCount").GetComponent<Text>().text = "接待" + remain + "位客人后免费抽一次";
        }
        content.Find("scratch").Find("BuyOne").gameObject.SetActive(!free);
        content.Find("scratch").Find("BuyFree").gameObject.SetActive(free);

    }



    /// <summary>
    /// 进入刮奖引导
    /// </summary>
    private void EnterScratchGuide()
    {
        // This runs once per save. The flag is stored before the guide is shown, so leaving midway
        // does not replay it.
        if (ES3.Load("scratchGuide", false))
        {
            return;
        }
        ES3.Save("scratchGuide", true);

        // The counter starts at 5, so the first visit after the guide shows the paid button
        // instead of a free play.
        ES3.Save("ticketRemainPerson", 5);

        scratchGuidePop.gameObject.SetActive(true);
        Transform content = scratchGuidePop.Find("content");
        content.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
        ScratchCardManager scratchCardManager = content.GetComponentInChildren<ScratchCardManager>();

        Button backBtn = content.Find("one").Find("back").GetComponent<Button>();
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            scratchGuidePop.gameObject.SetActive(false);
            // Closing the guide card always pays a fixed 2000, whatever was on the card.
            MoneyManager2.Instance.GetMoney(2000);
            FlyGold.Instance.ShowOnlineAnima(2000, 0);
        });

        // The pop is still hidden here (OpenScratchPop shows it next), so the search includes inactive children.
        StartCoroutine(CheckProgress(content.Find("one").GetComponentInChildren<EraseProgress>(true), () =>
        {
            // The back button appears only after more than 80 percent of the card is scratched.
            // The camera's coin effect is shown for 2 s at the same time.
            backBtn.gameObject.SetActive(true);
            backBtn.transform.Find("Text").GetComponent<Text>().DOFade(0, 0.5f).From();
            Camera.main.transform.Find("coin").gameObject.SetActive(true);
            StartCoroutine(Delay(2f, () =>
            {
                Camera.main.transform.Find("coin").gameObject.SetActive(false);
            }));
        }));
    }

    /// <summary>
    /// 刮一张
    /// </summary>
    void ScratchOne()
    {
        // The parent container is shown for the card and hidden again by the card's back button
        // after the card object is destroyed.
        ticketParent.gameObject.SetActive(true);
        Transform one = Instantiate(oneTicket, ticketParent).transform;
        one.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
        ScratchCardManager scratchCardManager = one.Find("ScratchCard").GetComponent<ScratchCardManager>();

        Button backBtn = one.Find("back").GetComponent<Button>();

        Transform thank = one.Find("ScratchCard").Find("result").Find("thank");
        Transform moneyTrans = one.Find("ScratchCard").Find("result").Find("money");
        Transform title = one.Find("ScratchCard").Find("result").Find("title");
        Transform tili = one.Find("ScratchCard").Find("result").Find("tili");
        Transform skill = one.Find("ScratchCard").Find("result").Find("skill");
        // All five result views and the back button start hidden. Exactly one result view is
        // turned on by the branch that matches the drawn key.
        thank.gameObject.SetActive(false);
        moneyTrans.gameObject.SetActive(false);
        title.gameObject.SetActive(false);
        tili.gameObject.SetActive(false);
        skill.gameObject.SetActive(false);
        backBtn.gameObject.SetActive(false);

        // The reward is drawn when the card is dealt, so the result under the scratch layer is
        // fixed before the player scratches.
        KeyValuePair<string, int> money = GetMoneyValue();
        // This key carries no reward. The back button only removes the card.
        if (money.Key == "谢谢惠顾")
        {
            thank.gameObject.SetActive(true);
            backBtn.onClick.RemoveAllListeners();
            backBtn.onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                Destroy(one.gameObject);
                ticketParent.gameObject.SetActive(false);
            });
        }
        else if (money.Key == "金钱")
        {
            moneyTrans.gameObject.SetActive(true);
            moneyTrans.Find("count").GetComponent<Text>().text = Conversion.StringUnit(money.Value);
            backBtn.onClick.RemoveAllListeners();
            backBtn.onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                // Money is credited only when the back button is pressed, so a card destroyed some
                // other way pays nothing.
                MoneyManager2.Instance.GetMoney(money.Value);
                FlyGold.Instance.ShowOnlineAnima(money.Value, 0);
                Destroy(one.gameObject);
                ticketParent.gameObject.SetActive(false);
            });
        }
        else if (money.Key == "好评")
        {
            title.gameObject.SetActive(true);
            title.Find("count").GetComponent<Text>().text = money.Value.ToString();
            backBtn.onClick.RemoveAllListeners();
            backBtn.onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                // Title experience is added to the stored total, starting from 0 if nothing was
                // saved.
                ES3.Save("titleExp", ES3.Load<int>("titleExp", 0) + money.Value);
                FlyGold.Instance.ShowOnlineAnima(0, money.Value);
                Destroy(one.gameObject);
                ticketParent.gameObject.SetActive(false);
            });
        }
        else if (money.Key == "体力")
        {
            tili.gameObject.SetActive(true);
            tili.Find("count").GetComponent<Text>().text = money.Value.ToString();
            backBtn.onClick.RemoveAllListeners();
            backBtn.onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                // Adds the value shown on the card to the stored count (default 60).
                ES3.Save("tili", ES3.Load<int>("tili", 60) + money.Value);
                TiliManager.Instance.UpdateUi();
                FlyGold.Instance.ShowTiliAnima();
                Destroy(one.gameObject);
                ticketParent.gameObject.SetActive(false);
            });
        }
        else if (money.Key == "技能点")
        {
            skill.gameObject.SetActive(true);
            skill.Find("count").GetComponent<Text>().text = money.Value.ToString();
            backBtn.onClick.RemoveAllListeners();
            backBtn.onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                // The skill value is added to peixunCount, which defaults to 10 when nothing was
                // saved.
                ES3.Save("peixunCount", ES3.Load<int>("peixunCount", 10) + money.Value);
                SkillManager.Instance.UpdatePeixunUi();
                Destroy(one.gameObject);
                ticketParent.gameObject.SetActive(false);
            });
        }


        // The card was just instantiated and is active, so the default search for EraseProgress
        // finds it without including inactive objects.
        StartCoroutine(CheckProgress(one.GetComponentInChildren<EraseProgress>(), () =>
        {
            backBtn.gameObject.SetActive(true);
            backBtn.transform.Find("Text").GetComponent<Text>().DOFade(0, 0.5f).From();
            Camera.main.transform.Find("coin").gameObject.SetActive(true);
            StartCoroutine(Delay(2f, () =>
            {
                Camera.main.transform.Find("coin").gameObject.SetActive(false);
            }));
        }));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so a time scale of 0 holds the action indefinitely. A null
    /// action is skipped.
    /// </summary>
    private IEnumerator Delay(float time, Action action)
    {
        yield return new WaitForSeconds(time);
        action?.Invoke();
    }

    /// <summary>
    /// Polls the erased share once per frame and continues only when it is strictly above 0.8.
    /// There is no timeout; the coroutine waits as long as the card stays unscratched.
    /// </summary>
    private IEnumerator CheckProgress(EraseProgress progress, Action action)
    {
        while (true)
        {
            if (progress.GetProgress() > 0.8f)
            {
                break;
            }
            yield return null;
        }
        action?.Invoke();
    }

    /// <summary>
    /// 刮五张
    /// </summary>
    void ScratchFive()
    {
        // Cards are revealed one at a time from child 4 down to child 0. Pressing a card's back
        // button, or the automatic press 0.5 s after reveal, flies that card into the next reward
        // slot and enables the card below it. Rewards are summed along the way and paid together
        // by the claim button.
        ticketParent.gameObject.SetActive(true);
        Transform five = Instantiate(fiveTicket, ticketParent).transform;
        five.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
        ScratchCardManager[] cards = new ScratchCardManager[5];
        for (int i = 0; i < cards.Length; i++)
        {
            // Each card child must hold a ScratchCardManager, and its parent transform is treated
            // as the card's root in the loop below.
            cards[i] = five.Find("five").GetChild(i).GetComponentInChildren<ScratchCardManager>();
        }

        // These totals are captured by the lambdas below and added to as each card lands, so the
        // claim handler sees the final sums.
        int totalMoney = 0;
        int totalTitle = 0;
        int totalTili = 0;
        int totalSkill = 0;

        // The claim button lives under ticketParent, not the instantiated prefab, so it survives
        // Destroy(five). That is why it is hidden here and again after claiming.
        Button claimBtn = ticketParent.Find("claimFive").GetComponent<Button>();
        claimBtn.gameObject.SetActive(false);

        Transform rewardParent = five.Find("bg").Find("reward");

        Action endAction = () =>
        {
            claimBtn.gameObject.SetActive(true);
            claimBtn.GetComponentInChildren<Text>().DOFade(0, 0.5f).From();
            claimBtn.onClick.RemoveAllListeners();
            claimBtn.onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                // Each reward kind is written only when its total is positive. A round of no-prize
                // cards just closes the view.
                if (totalMoney > 0)
                {
                    MoneyManager2.Instance.GetMoney(totalMoney);
                }
                if (totalTitle > 0)
                {
                    ES3.Save("titleExp", ES3.Load<int>("titleExp", 0) + totalTitle);
                }
                if (totalMoney > 0 || totalTitle > 0)
                {
                    FlyGold.Instance.ShowOnlineAnima(totalMoney, totalTitle);
                }
                if (totalTili > 0)
                {
                    ES3.Save("tili", ES3.Load<int>("tili", 60) + totalTili);
                    TiliManager.Instance.UpdateUi();
                    FlyGold.Instance.ShowTiliAnima();
                }
                if (totalSkill > 0)
                {
                    ES3.Save("peixunCount", ES3.Load<int>("peixunCount", 10) + totalSkill);
                    SkillManager.Instance.UpdatePeixunUi();
                }

                Destroy(five.gameObject);
                ticketParent.gameObject.SetActive(false);
                claimBtn.gameObject.SetActive(false);
            });
        };

        // Five independent draws, so the same reward can repeat across cards.
        KeyValuePair<string, int>[] moneyArr = SetMoneyValue();


        for (int i = 0; i < cards.Length; i++)
        {
            int index = i;
            Transform one = cards[i].transform.parent;
            // Only card 4 starts visible. Each lower card is enabled when the card above it
            // finishes flying.
            if (i != 4)
            {
                cards[i].gameObject.SetActive(false);
            }
            Button backBtn = one.Find("back").GetComponent<Button>();

            backBtn.gameObject.SetActive(false);

            Transform thank = one.Find("result").Find("thank");
            Transform money = one.Find("result").Find("money");
            Transform title = one.Find("result").Find("title");
            Transform tili = one.Find("result").Find("tili");
            Transform skill = one.Find("result").Find("skill");
            thank.gameObject.SetActive(false);
            money.gameObject.SetActive(false);
            title.gameObject.SetActive(false);
            tili.gameObject.SetActive(false);
            skill.gameObject.SetActive(false);
            // Card i shows moneyArr[4 − i]. When its button is pressed, index drops to i − 1, and
            // moneyArr[3 − index] reads the same entry. For example, card 4 shows entry 0 and, on
            // its press, index 3 reads entry 0.
            KeyValuePair<string, int> cardMoney = moneyArr[4 - i];

            // Runs when the visible card passes 80 percent. It shows that card's back button,
            // schedules an automatic press 0.5 s later, and shows the coin effect for 2 s.
            Action endProgress = () =>
            {
                backBtn.gameObject.SetActive(true);
                backBtn.transform.Find("Text").GetComponent<Text>().DOFade(0, 0.5f).From();
                StartCoroutine(Delay(0.5f, () =>
                {
                    //按下对应按钮
                    // Skipped when the player pressed it first (the press hides it).
                    if (backBtn.gameObject.activeSelf) backBtn.onClick.Invoke();
                }));
                Camera.main.transform.Find("coin").gameObject.SetActive(true);
                StartCoroutine(Delay(2f, () =>
                {
                    Camera.main.transform.Find("coin").gameObject.SetActive(false);
                }));
            };

            // Binds the card's press handler. It is called only from the result branches below, so
            // the handler exists only for cards whose key matched one of them.
            Action showMoney = () =>
            {
                backBtn.onClick.RemoveAllListeners();
                backBtn.onClick.AddListener(() =>
                {
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                    // index is shared by this handler and its fly-complete callback. After the
                    // decrement it names the next card to reveal, or −1 after card 0.
                    one = cards[index].transform.parent;
                    index--;
                    backBtn.gameObject.SetActive(false);

                    KeyValuePair<string, int> tempMoney = moneyArr[3 - index];

                    // index reaches −1 on the fifth press. The last card still flies to reward
                    // slot 4; no card is left to show after it.
                    if (index >= -1)
                    {
                        // The slot number is 3 − index after the decrement. Card 4 lands in slot
                        // 0, and card 0 lands in slot 4.
                        Transform targetTrans = rewardParent.GetChild(3 - index);
                        if (tempMoney.Key == "金钱")
                        {
                            totalMoney += tempMoney.Value;
                            targetTrans.Find("content").Find("money").gameObject.SetActive(true);
                        }
                        else if (tempMoney.Key == "好评")
                        {
                            totalTitle += tempMoney.Value;
                            targetTrans.Find("content").Find("title").gameObject.SetActive(true);
                        }
                        else if (tempMoney.Key == "体力")
                        {
                            totalTili += tempMoney.Value;
                            targetTrans.Find("content").Find("tili").gameObject.SetActive(true);
                        }
                        else if (tempMoney.Key == "技能点")
                        {
                            totalSkill += tempMoney.Value;
                            targetTrans.Find("content").Find("skill").gameObject.SetActive(true);
                        }
                        else
                        {
                            // A no-prize card uses the money icon in its slot, and the text set on
                            // landing marks it as empty.
                            targetTrans.Find("content").Find("money").gameObject.SetActive(true);
                        }

                        one.DOMove(targetTrans.position, 0.5f).OnComplete(() =>
                        {
                            targetTrans.Find("content").gameObject.SetActive(true);
                            targetTrans.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);

                            // A value of 0 or less shows a single glyph instead of an amount. At
                            // title level 1 the first seven reward types are scaled by 0, so those
                            // cards show it too.
                            if (tempMoney.Value <= 0)
                            {
                                targetTrans.Find("content").Find("reward").GetComponent<Text>().text = "谢";
                            }
                            else
                            {
                                targetTrans.Find("content").Find("reward").GetComponent<Text>().text = "+" + Conversion.StringUnit(tempMoney.Value);
                            }

                            // After the last card, no card remains to reveal, so the callback
                            // stops once the slot is filled.
                            if (index < 0) return;
                            cards[index].gameObject.SetActive(true);
                            // The next card's scratch check starts only after it is enabled. Its
                            // endProgress is the one captured for that card's own loop pass, so it
                            // drives that card's button.
                            StartCoroutine(CheckProgress(cards[index].GetComponentInChildren<EraseProgress>(), () =>
                            {
                                endProgress?.Invoke();
                            }));
                        }).SetEase(Ease.InBack);
                        one.DOScale(0, 0.5f).SetEase(Ease.InBack);
                    }
                    // On the fifth press the claim button is set up at once, without waiting for
                    // the last card's 0.5 s flight.
                    if (index == -1)
                    {
                        endAction?.Invoke();
                    }
                });

            };

            if (cardMoney.Key == "谢谢惠顾")
            {
                thank.gameObject.SetActive(true);
                showMoney();
            }
            else if (cardMoney.Key == "金钱")
            {
                money.gameObject.SetActive(true);
                money.Find("count").GetComponent<Text>().text = Conversion.StringUnit(cardMoney.Value);
                showMoney();
            }
            else if (cardMoney.Key == "好评")
            {
                title.gameObject.SetActive(true);
                title.Find("count").GetComponent<Text>().text = cardMoney.Value.ToString();
                showMoney();
            }
            else if (cardMoney.Key == "体力")
            {
                tili.gameObject.SetActive(true);
                tili.Find("count").GetComponent<Text>().text = cardMoney.Value.ToString();
                showMoney();
            }
            else if (cardMoney.Key == "技能点")
            {
                skill.gameObject.SetActive(true);
                skill.Find("count").GetComponent<Text>().text = cardMoney.Value.ToString();
                showMoney();
            }

            // Only card 4 is checked from the start. Every other card's check is started from the
            // previous card's landing callback.
            if (i == 4)
            {
                StartCoroutine(CheckProgress(one.GetComponentInChildren<EraseProgress>(), () =>
                {
                    endProgress?.Invoke();
                }));
            }
        }

    }

    /// <summary>
    /// 配置金钱值（抽五张）
    /// </summary>
    /// <returns></returns>
    private KeyValuePair<string, int>[] SetMoneyValue()
    {
        // Five independent calls to GetMoneyValue, with no limits on repeats or totals.
        KeyValuePair<string, int>[] arr = new KeyValuePair<string, int>[5];
        for (int i = 0; i < 5; i++)
        {
            arr[i] = GetMoneyValue();
        }
        return arr;
    }

    /// <summary>
    /// 获得获奖类型及数值
    /// </summary>
    /// <returns></returns>
    private KeyValuePair<string, int> GetMoneyValue()
    {
        // Weighted random pick over 11 entries. type and baseValue need at least 11 entries, and
        // weight tables longer than 11 would overrun the fixed-size running-sum arrays.
        string[] type = LevelData.Instance.scratchRewardType;
        int[] baseValue = LevelData.Instance.scratchRewardBase;
        int[] weights1 = LevelData.Instance.scratchRewardRandom1;
        int[] weights2 = LevelData.Instance.scratchRewardRandom2;

        //计算总权值
        int totalMax1 = 0;
        // Both tables are summed every call, even though only one is used below.
        int totalMax2 = 0;

        foreach (var item in weights1)
        {
            totalMax1 += item;
        }
        foreach (var item in weights2)
        {
            totalMax2 += item;
        }

        //累计数组
        int[] runningSums1 = new int[11];
        // Running sums turn the weights into ranges. For example, weights starting 40, 25 give
        // sums 40 and 65, so tickets 1 to 40 pick entry 0 and 41 to 65 pick entry 1. An entry with
        // weight 0 gets an empty range and can never be picked.
        runningSums1[0] = weights1[0];
        for (int i = 1; i < weights1.Length; i++)
        {
            runningSums1[i] = runningSums1[i - 1] + weights1[i];
        }
        int[] runningSums2 = new int[11];
        runningSums2[0] = weights2[0];
        for (int i = 1; i < weights2.Length; i++)
        {
            runningSums2[i] = runningSums2[i - 1] + weights2[i];
        }

        int currentLevel = ES3.Load<int>("titleLevel", 1);

        int totalMax = 0;
        int[] runningSums;
        // Title levels 1 and 2 use the first weight table; level 3 and above use the second.
        if (currentLevel <= 2)
        {
            totalMax = totalMax1;
            runningSums = runningSums1;
        }
        else
        {
            totalMax = totalMax2;
            runningSums = runningSums2;
        }

        // Random.Range with integers excludes its maximum, so the ticket runs from 1 to totalMax
        // inclusive.
        int ticket = UnityEngine.Random.Range(1, totalMax + 1);
        if (ticket <= runningSums[0])
        {
            // The first seven entries scale their base by titleLevel − 1, so base 100 at level 4
            // gives 300 and any base gives 0 at level 1. Entries 7 to 10 return their base
            // unchanged.
            return new KeyValuePair<string, int>(type[0], baseValue[0] * (currentLevel - 1));
        }
        else if (ticket <= runningSums[1])
        {
            return new KeyValuePair<string, int>(type[1], baseValue[1] * (currentLevel - 1));
        }
        else if (ticket <= runningSums[2])
        {
            return new KeyValuePair<string, int>(type[2], baseValue[2] * (currentLevel - 1));
        }
        else if (ticket <= runningSums[3])
        {
            return new KeyValuePair<string, int>(type[3], baseValue[3] * (currentLevel - 1));
        }
        else if (ticket <= runningSums[4])
        {
            return new KeyValuePair<string, int>(type[4], baseValue[4] * (currentLevel - 1));
        }
        else if (ticket <= runningSums[5])
        {
            return new KeyValuePair<string, int>(type[5], baseValue[5] * (currentLevel - 1));
        }
        else if (ticket <= runningSums[6])
        {
            return new KeyValuePair<string, int>(type[6], baseValue[6] * (currentLevel - 1));
        }
        else if (ticket <= runningSums[7])
        {
            return new KeyValuePair<string, int>(type[7], baseValue[7]);
        }
        else if (ticket <= runningSums[8])
        {
            return new KeyValuePair<string, int>(type[8], baseValue[8]);
        }
        else if (ticket <= runningSums[9])
        {
            return new KeyValuePair<string, int>(type[9], baseValue[9]);
        }
        else
        {
            // The last entry is also the fallback for any ticket beyond runningSums[9].
            return new KeyValuePair<string, int>(type[10], baseValue[10]);
        }
    }

    #region 彩票系统
    /// <summary>
    /// 更新彩票
    /// </summary>
    private void UpdateLottery()
    {

        // The default argument is evaluated on every call, but it is used only when no draw is
        // stored. Saving it straight away fixes that draw for later calls and for OpenSelectPop.
        int[] lastNumber = ES3.Load("lottery_lastNumber", GenerateLotteryNumber());
        ES3.Save("lottery_lastNumber", lastNumber);
        bool hasNumber = ES3.Load("lottery_hasNumber", false);
        // Stake multiplier, starting at 1, raised by the add button up to 10, and applied to every
        // prize below.
        int numberLevel = ES3.Load("lottery_numberLevel", 1);
        int[] curNumberArr = null;
        if (hasNumber)
        {
            curNumberArr = ES3.Load<int[]>("lottery_curNumber");
        }
        // The branches below handle three type strings. OpenSelectPop saves only the first, which
        // is also the default.
        string numberType = ES3.Load("lottery_numberType", "今日号");

        lottery_lastNumber.text = lastNumber[0] + " " + lastNumber[1] + " " + lastNumber[2] + " " + lastNumber[3] + " " + lastNumber[4];
        lottery_guideEnterBtn.onClick.RemoveAllListeners();
        lottery_guideEnterBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            OpenLotteryGuide();
        });

        // Every element is first reset to the no-ticket state, and the branches below turn on what
        // applies. Handlers therefore only save state and call this method again.
        lottery_normalContent.gameObject.SetActive(true);
        lottery_winContent.gameObject.SetActive(false);
        lottery_failContent.gameObject.SetActive(false);

        // State 1 is the waiting look for all five number slots.
        SetNumberBg(new int[5] { 1, 1, 1, 1, 1});
        lottery_curNumber.gameObject.SetActive(false);
        lottery_winBtn.gameObject.SetActive(false);
        lottery_failBtn.gameObject.SetActive(false);
        lottery_expiredWinBtn.gameObject.SetActive(false);
        lottery_selectBtn.gameObject.SetActive(true);
        lottery_addBtn.gameObject.SetActive(false);
        lottery_waitBtn.gameObject.SetActive(false);
        lottery_rate.gameObject.SetActive(false);
        lottery_selectPop.gameObject.SetActive(false);

        // Read once here. It stays at the locked level while a stake is locked.
        int price = GetLotteryPrice();

        if (hasNumber)
        {
            lottery_selectBtn.gameObject.SetActive(false);
            lottery_curNumber.gameObject.SetActive(true);
            // Indexing up to 4 assumes the saved ticket holds at least five numbers, which
            // OpenSelectPop ensures before saving.
            lottery_curNumber.GetComponent<Text>().text = curNumberArr[0] + "  " + curNumberArr[1] + "  " + curNumberArr[2] + "  " + curNumberArr[3] + "  " + curNumberArr[4] + "  ";

            if (numberType == "今日号")
            {
                // Reads numberLevel from the enclosing method, so the add handler's increment is
                // seen here. For example, a press at level 9 makes it 10, which hides the add
                // button and shows the wait button.
                Action updateRate = () =>
                {
                    if (numberLevel > 1)
                    {
                        lottery_rate.gameObject.SetActive(true);
                        lottery_rate.Find("Text").GetComponent<Text>().text = "x" + numberLevel;
                    }
                    if (numberLevel >= 10)
                    {
                        lottery_addBtn.gameObject.SetActive(false);
                        lottery_waitBtn.gameObject.SetActive(true);
                    }
                };

                SetNumberBg(new int[5] { 2, 2, 2, 2, 2 });

                lottery_addBtn.transform.Find("price").GetComponent<Text>().text = Conversion.StringUnit(price);
                // The jackpot label uses the price and the level-5 rate only, without the current
                // multiplier.
                lottery_normalContent.Find("lotteryReward").GetComponent<Text>().text = "本期大奖" + Conversion.StringUnit(price * LevelData.Instance.lotteryRate5[ES3.Load<int>("titleLevel", 1) - 1]);
                lottery_addBtn.gameObject.SetActive(true);
                lottery_addBtn.onClick.RemoveAllListeners();
                lottery_addBtn.onClick.AddListener(() =>
                {
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                    // A raise charges the current price and locks the price flag; the first raise
                    // also locks the title level. Later price reads then stay at the level the
                    // stake started from.
                    if (MoneyManager2.Instance.UseMoney(price))
                    {
                        if (!ES3.Load<bool>("lottery_lockPrice", false))
                            ES3.Save("lottery_lockLevel", ES3.Load<int>("titleLevel", 1));
                        ES3.Save("lottery_lockPrice", true);
                        numberLevel += 1;
                        ES3.Save("lottery_numberLevel", numberLevel);
                        updateRate();
                    }
                    else
                    {
                        TipPop.GenerateTip("金钱不足", 0.5f);
                    }
                });


                updateRate();
            }
            else if(numberType == "昨日号" || numberType == "过期号")
            {
                lottery_normalContent.gameObject.SetActive(false);

                List<int> targetNumber = new List<int>(lastNumber);
                bool guoqi = ES3.Load<bool>("setGuoqi", false);
                // The one-time change for the expired type runs at most once per save, because
                // setGuoqi is never cleared here. It replaces one of the player's digits with a
                // digit not among them and stores the result as the last draw, which the
                // comparison below and the shown draw then use.
                if(numberType == "过期号" && !guoqi)
                {
                    //随机更新一个号码
                    ES3.Save("setGuoqi", true);
                    // With five distinct player digits, as both the pad and the random button
                    // produce, removing them leaves five candidates for the replacement. The other
                    // four player digits stay in the new draw, so on this path the comparison
                    // below finds 4 matches.
                    List<int> normalNumber = new List<int>
                    {
                        0, 1, 2, 3, 4, 5, 6, 7, 8, 9
                    };
                    int randomIndex = UnityEngine.Random.Range(0, 5);

                    List<int> oldList = new List<int>(curNumberArr);

                    for (int i = 0; i < curNumberArr.Length; i++)
                    {
                        normalNumber.Remove(oldList[i]);
                    }

                    for (int i = 0; i < curNumberArr.Length; i++)
                    {
                        if (i == randomIndex)
                        {
                            int randomIndex2 = UnityEngine.Random.Range(0, normalNumber.Count);
                            oldList[i] = normalNumber[randomIndex2];
                            normalNumber.Remove(randomIndex2);
                        }
                    }

                    ES3.Save("lottery_lastNumber", oldList.ToArray());
                    targetNumber = oldList;
                    lottery_lastNumber.text = string.Join(" ", oldList);
                }

                //设置开奖数字
                int[] targetNumberBg = new int[5];
                // Matching ignores position: a player digit counts if it appears anywhere in the
                // draw. For a draw of 3 1 4 5 9 and a ticket of 1 2 3 4 8, winCount is 3,
                // targetPosList holds positions 1 and 4, and targetNumberList keeps 5 and 9.
                int winCount = 0;
                
                List<int> targetPosList = new List<int>();
                List<int> targetNumberList = new List<int>(targetNumber);

                for (int i = 0; i < curNumberArr.Length; i++)
                {
                    if (targetNumber.Contains(curNumberArr[i]))
                    {
                        targetNumberBg[i] = 3;
                        winCount++;
                        targetNumberList.Remove(curNumberArr[i]);
                    }
                    else
                    {
                        targetPosList.Add(i);
                        targetNumberBg[i] = 4;
                    }
                }


                // Matched slots use state 3 and missed slots use state 4.
                SetNumberBg(targetNumberBg);

                lottery_rate.gameObject.SetActive(true);
                lottery_rate.Find("Text").GetComponent<Text>().text = "x" + numberLevel;

                lottery_selectBtn.gameObject.SetActive(false);
                int endReward = 0;
                // Three or more matches win, and prizes grow with the match count. The price may
                // come from the locked level, but the rate tables are indexed by the current title
                // level.
                if (winCount >= 3)
                {
                    lottery_winContent.gameObject.SetActive(true);
                    lottery_winBtn.gameObject.SetActive(true);

                    Text level = lottery_winContent.Find("level").GetComponent<Text>();
                    Text reward = lottery_winContent.Find("reward").GetComponent<Text>();
                    if (winCount == 3)
                    {
                        level.text = "三等奖";
                        // Third-prize example: a price of 100, a rate of 10 and a multiplier of 2
                        // give 2000.
                        endReward = GetLotteryPrice() * LevelData.Instance.lotteryRate3[ES3.Load<int>("titleLevel", 1) - 1] * numberLevel;
                        reward.text = "+" + Conversion.StringUnit(endReward);
                    }
                    else if (winCount == 4)
                    {
                        level.text = "二等奖";
                        endReward = GetLotteryPrice() * LevelData.Instance.lotteryRate4[ES3.Load<int>("titleLevel", 1) - 1] * numberLevel;
                        reward.text = "+" + Conversion.StringUnit(endReward);
                    }
                    else if (winCount == 5)
                    {
                        level.text = "一等奖";
                        endReward = GetLotteryPrice() * LevelData.Instance.lotteryRate5[ES3.Load<int>("titleLevel", 1) - 1] * numberLevel;
                        reward.text = "+" + Conversion.StringUnit(endReward);
                    }
                    Button claimBtn = lottery_winBtn.Find("ClaimBtn").GetComponent<Button>();
                    Button changeBtn = lottery_winBtn.Find("ChangeBtn").GetComponent<Button>();
                    // The change button appears only at exactly 3 matches, because this branch
                    // already requires at least 3.
                    changeBtn.gameObject.SetActive(winCount <= 3);
                    claimBtn.onClick.RemoveAllListeners();
                    claimBtn.onClick.AddListener(() =>
                    {
                        DevelopManager.Instance.ButtonHaptic();
                        Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                        MoneyManager2.Instance.GetMoney(endReward);
                        FlyGold.Instance.ShowOnlineAnima(endReward, 0);
                        // Claiming credits the prize and clears the stake: the price lock is
                        // released, the ticket is dropped and the multiplier returns to 1. The
                        // stored draw is kept.
                        ES3.Save("lottery_lockPrice", false);
                        ES3.Save("lottery_hasNumber", false);
                        ES3.Save("lottery_numberLevel", 1);
                        UpdateLottery();
                    });
                    changeBtn.onClick.RemoveAllListeners();
                    changeBtn.onClick.AddListener(() =>
                    {
                        if (winCount == 3)
                        {
                            DevelopManager.Instance.ButtonHaptic();
                            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                            //刷新
                            TGManager.Instance.ShowAd(() => { }, () =>
                            {
                                // Both buttons are disabled during the short change animation, so
                                // the reroll cannot be triggered twice.
                                claimBtn.interactable = false;
                                changeBtn.interactable = false;
                                StartCoroutine(ChangeAnima(() =>
                                {
                                    claimBtn.interactable = true;
                                    changeBtn.interactable = true;
                                    // Range(0, 100) gives 0 to 99. In 95 of 100 cases the first
                                    // missed position gets an unmatched draw digit, raising 3
                                    // matches to 4. Otherwise two positions are filled, giving 5.
                                    // With the example above, position 1 would get 5.
                                    if (UnityEngine.Random.Range(0, 100) < 95)
                                    {
                                        //刷一个
                                        curNumberArr[targetPosList[0]] = targetNumberList[0];
                                    }
                                    else
                                    {
                                        //刷两个
                                        curNumberArr[targetPosList[0]] = targetNumberList[0];
                                        curNumberArr[targetPosList[1]] = targetNumberList[1];
                                    }
                                    ES3.Save("lottery_curNumber", curNumberArr);
                                    UpdateLottery();
                                }));
                            });
                        }
                        else
                        {
                            TipPop.GenerateTip("不可修改", 0.5f);
                        }
                    });

                    // The expired type still shows the winning amount, but it replaces the normal
                    // buttons. Claiming requires the ad callback and then runs the back handler,
                    // which clears the stake.
                    if (numberType == "过期号")
                    {
                        lottery_winContent.Find("expired").gameObject.SetActive(true);
                        lottery_winBtn.gameObject.SetActive(false);
                        lottery_expiredWinBtn.gameObject.SetActive(true);
                        Button expiredClaimBtn = lottery_expiredWinBtn.Find("ClaimBtn").GetComponent<Button>();
                        Button expiredBackBtn = lottery_expiredWinBtn.Find("backBtn").GetComponent<Button>();
                        expiredClaimBtn.onClick.RemoveAllListeners();
                        expiredClaimBtn.onClick.AddListener(() =>
                        {
                            DevelopManager.Instance.ButtonHaptic();
                            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                            TGManager.Instance.ShowAd(() => { }, () =>
                            {
                                MoneyManager2.Instance.GetMoney(endReward);
                                FlyGold.Instance.ShowOnlineAnima(endReward, 0);
                                expiredBackBtn.onClick.Invoke();
                            });
                        });
                        expiredBackBtn.onClick.RemoveAllListeners();
                        expiredBackBtn.onClick.AddListener(() =>
                        {
                            DevelopManager.Instance.ButtonHaptic();
                            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                            // Pressing back without claiming clears the stake in the same way but
                            // pays nothing.
                            ES3.Save("lottery_lockPrice", false);
                            ES3.Save("lottery_hasNumber", false);
                            ES3.Save("lottery_numberLevel", 1);
                            UpdateLottery();
                        });
                    }
                }
                else
                {
                    // Fewer than 3 matches: the claim button only clears the stake, and the change
                    // button offers an ad-gated reroll.
                    lottery_failContent.gameObject.SetActive(true);
                    lottery_failBtn.gameObject.SetActive(true);
                    Button claimBtn = lottery_failBtn.Find("ClaimBtn").GetComponent<Button>();
                    Button changeBtn = lottery_failBtn.Find("ChangeBtn").GetComponent<Button>();
                    claimBtn.onClick.RemoveAllListeners();
                    claimBtn.onClick.AddListener(() =>
                    {
                        DevelopManager.Instance.ButtonHaptic();
                        Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                        ES3.Save("lottery_lockPrice", false);
                        ES3.Save("lottery_hasNumber", false);
                        ES3.Save("lottery_numberLevel", 1);
                        UpdateLottery();
                    });
                    changeBtn.onClick.RemoveAllListeners();
                    changeBtn.onClick.AddListener(() =>
                    {
                        DevelopManager.Instance.ButtonHaptic();
                        Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                        //刷新
                        TGManager.Instance.ShowAd(() => { }, () =>
                        {
                            claimBtn.interactable = false;
                            changeBtn.interactable = false;
                            StartCoroutine(ChangeAnima(() =>
                            {
                                claimBtn.interactable = true;
                                changeBtn.interactable = true;
                                // A roll of 0 to 79 fills missed positions up to 3 matches, 80 to
                                // 97 fills up to 4, and 98 to 99 fills up to 5. For example, with
                                // winCount 1, the 80 percent case fills two positions.
                                // targetPosList and targetNumberList each hold 5 − winCount
                                // entries when the draw digits are distinct.
                                int random = UnityEngine.Random.Range(0, 100);
                                if (random < 80)
                                {
                                    //刷新指定数量
                                    for (int i = 0; i < 3 - winCount; i++)
                                    {
                                        curNumberArr[targetPosList[i]] = targetNumberList[i];
                                    }
                                }
                                else if (random < 98)
                                {
                                    //刷新指定数量
                                    for (int i = 0; i < 4 - winCount; i++)
                                    {
                                        curNumberArr[targetPosList[i]] = targetNumberList[i];
                                    }
                                }
                                else
                                {
                                    //刷新指定数量
                                    for (int i = 0; i < 5 - winCount; i++)
                                    {
                                        curNumberArr[targetPosList[i]] = targetNumberList[i];
                                    }
                                }

                                ES3.Save("lottery_curNumber", curNumberArr);
                                UpdateLottery();

                            }));
                        });
                    });
                }
            }
        }
        else
        {
            // With no ticket, only the select button is active, and it opens the number picker.
            lottery_selectBtn.onClick.RemoveAllListeners();
            lottery_selectBtn.onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                OpenSelectPop();
            });
        }


    }

    /// <summary>
    /// 换号动画
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    private IEnumerator ChangeAnima(Action action)
    {
        // One frame and then 0.5 s pass before the action runs. Callers disable their buttons for
        // that span.
        yield return null;
        yield return new WaitForSeconds(0.5f);
        action?.Invoke();
    }
    

    /// <summary>
    /// 获得对应彩票价格
    /// </summary>
    /// <returns></returns>
    private int GetLotteryPrice()
    {
        // Once a raise locks the price, it is read from lottery_lockLevel instead of the current
        // title. For example, a lock at level 2 keeps lotteryPrice[1] even after the title reaches
        // 4, until a claim or back press releases the lock.
        int[] lotteryPrice = LevelData.Instance.lotteryPrice;
        bool lockPrice = ES3.Load<bool>("lottery_lockPrice", false);
        int lockLevel = ES3.Load<int>("lottery_lockLevel", 1);
        int currentLevel = ES3.Load<int>("titleLevel", 1);
        if (lockPrice)
        {
            return lotteryPrice[lockLevel - 1];
        }
        else
        {
            return lotteryPrice[currentLevel - 1];
        }
    }

    /// <summary>
    /// 设置彩票底板颜色
    /// </summary>
    /// <param name="type">1：等待开奖；2：组合中号码，加注界面；3：选中；4：漏选</param>
    private void SetNumberBg(int[] type)
    {
        // The array needs an entry for every child. Each child shows the one view matching its
        // code, and a code outside 1 to 4 hides all four views.
        for (int i = 0; i < lottery_numberBg.childCount; i++)
        {
            Transform child = lottery_numberBg.GetChild(i);
            child.Find("line").gameObject.SetActive(type[i] == 1);
            child.Find("no").gameObject.SetActive(type[i] == 4);
            child.Find("yes").gameObject.SetActive(type[i] == 3);
            child.Find("normal").gameObject.SetActive(type[i] == 2);
        }
    }

    /// <summary>
    /// 打开彩票新手教学弹窗
    /// </summary>
    private void OpenLotteryGuide()
    {
        lottery_guidePop.gameObject.SetActive(true);
        Transform content = lottery_guidePop.Find("content");
        content.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
        Button backBtn = content.Find("back").GetComponent<Button>();
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            lottery_guidePop.gameObject.SetActive(false);
        });

        // The label uses the level-5 rate for the current title level, the same factor as the
        // jackpot label.
        content.Find("5").GetComponent<Text>().text = "猜中5个数字，获得" + LevelData.Instance.lotteryRate5[ES3.Load<int>("titleLevel", 1) - 1] + "倍奖励!";
    }

    /// <summary>
    /// 打开选择号码选项
    /// </summary>
    private void OpenSelectPop()
    {
        // The selected digits live in a local list captured by the pad, clear, random and claim
        // handlers. The lambdas capture the variable itself, so replacing the list in the random
        // handler is seen by all of them.
        lottery_selectPop.gameObject.SetActive(true);
        Transform content = lottery_selectPop.Find("content").Find("bg");
        Text lastNumber = content.Find("lastNumber").GetComponent<Text>();
        Button clearBtn = content.Find("clearBtn").GetComponent<Button>();
        Button randomBtn = content.Find("randomBtn").GetComponent<Button>();
        Transform grid = content.Find("grid");
        Text curNumber = content.Find("curNumber").GetComponent<Text>();
        Button claimBtn = content.Find("ClaimBtn").GetComponent<Button>();
        Button backBtn = content.Find("backBtn").GetComponent<Button>();

        
        content.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);

        List<int> numberList = new List<int>();

        Action clearGrid = () =>
        {
            for (int i = 0; i < grid.childCount; i++)
            {
                Transform pad = grid.GetChild(i);
                pad.Find("select").gameObject.SetActive(true);
                pad.Find("clear").gameObject.SetActive(false);
                // Each pad's digit is its child index, so the grid's child order defines the
                // digits 0 to 9.
                pad.Find("select").Find("Text").GetComponent<Text>().text = i.ToString();
                pad.Find("clear").Find("Text").GetComponent<Text>().text = i.ToString();

                Button select = pad.Find("select").GetComponent<Button>();
                Button clear = pad.Find("clear").GetComponent<Button>();
                select.onClick.RemoveAllListeners();
                clear.onClick.RemoveAllListeners();
                int index = i;
                select.onClick.AddListener(() =>
                {
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                    // The cap of five is checked before anything else. A pad already picked is
                    // hidden, so the same digit cannot be added twice.
                    if (numberList.Count >= 5)
                    {
                        TipPop.GenerateTip("数字已经满了", 0.5f);
                        return;
                    }
                    clear.gameObject.SetActive(true);
                    select.gameObject.SetActive(false);
                    numberList.Add(index);
                    string numbersText = "";
                    for (int k = 0; k < numberList.Count; k++)
                    {
                        numbersText += numberList[k] + "  ";
                    }
                    curNumber.text = numbersText;
                });
                clear.onClick.AddListener(() =>
                {
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

                    clear.gameObject.SetActive(false);
                    select.gameObject.SetActive(true);
                    numberList.Remove(index);
                    string numbersText = "";
                    for (int k = 0; k < numberList.Count; k++)
                    {
                        numbersText += numberList[k] + "  ";
                    }
                    curNumber.text = numbersText;
                });
            }
        };
        // Uses the same stored draw as UpdateLottery. The default is generated only when nothing
        // is stored.
        int[] lastNumberArr = ES3.Load("lottery_lastNumber", GenerateLotteryNumber());
        lastNumber.text = lastNumberArr[0] + "  " + lastNumberArr[1] + "  " + lastNumberArr[2] + "  " + lastNumberArr[3] + "  " + lastNumberArr[4];
        clearBtn.onClick.RemoveAllListeners();
        clearBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            numberList.Clear();
            curNumber.text = "";
            clearGrid();
        });
        // Invoking the clear button at once is what builds the pads and attaches their listeners.
        // Without it, the grid would keep the previous opening's state.
        clearBtn.onClick.Invoke();
        randomBtn.onClick.RemoveAllListeners();
        randomBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            numberList.Clear();
            // Builds a fresh list of five distinct digits and marks exactly those pads. The pad
            // listeners from clearGrid keep working on the new list.
            List<int> drawn = new List<int>(GenerateLotteryNumber());
            numberList = new List<int>(drawn);
            for (int i = 0; i < grid.childCount; i++)
            {
                Transform pad = grid.GetChild(i);
                bool picked = drawn.Contains(i);
                pad.Find("select").gameObject.SetActive(!picked);
                pad.Find("clear").gameObject.SetActive(picked);
            }
            curNumber.text = drawn[0] + "  " + drawn[1] + "  " + drawn[2] + "  " + drawn[3] + "  " + drawn[4];
        });

        // The price is read once when the popup opens and is used by the label and the charge
        // below.
        int price = GetLotteryPrice();

        claimBtn.transform.Find("price").GetComponent<Text>().text = Conversion.StringUnit(price);
        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            // The count is checked before charging, so an incomplete pick costs nothing.
            if (numberList.Count < 5)
            {
                TipPop.GenerateTip("需要选择5个数字", 0.5f);
                return;
            }
            if (MoneyManager2.Instance.UseMoney(price))
            {
                if (numberList.Count >= 5)
                {
                    // Saving the ticket with the first type string puts it in the raise state. The
                    // back handler then closes the popup, and UpdateLottery redraws the panel.
                    ES3.Save("lottery_hasNumber", true);
                    ES3.Save("lottery_curNumber", numberList.ToArray());
                    ES3.Save("lottery_numberType", "今日号");

                    backBtn.onClick.Invoke();

                    UpdateLottery();
                }
                else
                {
                    TipPop.GenerateTip("需要选择5个数字", 0.5f);
                }    
            }
            else
            {
                TipPop.GenerateTip("金钱不足", 0.5f);
            }
            
        });

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() => 
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);

            lottery_selectPop.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// 生成彩票数字
    /// </summary>
    /// <returns>彩票数字</returns>
    public int[] GenerateLotteryNumber()
    {
        // Draws five digits from 0 to 9 without replacement, so all five differ and their order is
        // random. For example, if 7 is drawn first, the next draw picks from the remaining nine.
        int totalCount = 5;
        int[] newLottery = new int[totalCount];
        //创建数字列表
        List<int> chips = new List<int>
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 9
        };

        for (int i = 0; i < totalCount; i++)
        {
            //随机生成数字
            int digit = chips[UnityEngine.Random.Range(0, chips.Count)];
            newLottery[i] = digit;

            //移除已生成的数字
            chips.Remove(digit);
        }

        return newLottery;
    }

    #endregion
}
