/*
 * Drives the in-session idle-reward panel and the offline-earnings popup by reading and writing
 * ES3 save keys, with reward rates taken from OnlineRunManager. Awake publishes the singleton, and
 * Start then runs Init, which caches the UI references and wires the buttons before CheckEnter or
 * UpdateUi touch them. Online rewards build up under the OnlineMoney, OnlineExp and OnlineTime
 * keys, and claiming them pays out and then zeroes those keys. Offline rewards are worked out once
 * when the popup opens, from the offline seconds, and are captured by that popup's claim handlers.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class OnlineManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts can reach it from their Start, after every Awake has run.
    /// </summary>
    private static OnlineManager instance;
    public static OnlineManager Instance
    {
        get
        {
            return instance;
        }
    }


    private Transform onlineEnter;
    private Transform onlineEnterUnlock;
    private Image enterFill;
    private Text enterReward;
    private Text enterRate;

    private Transform onlinePop;
    private Text popTitle;
    private Button popBackBtn;
    private Text popMoneyRate;
    private Text popExpRate;
    private Text popTime;
    private Text popMoneyReward;
    private Text popExpReward;
    private Text popTip;
    private GameObject full;
    private Button doubleClaimBtn;
    private Button claimBtn;

    private Text doubleMoneyReward;
    private Text doubleExpReward;

    public Transform qiantaiPos;
    public Transform flyGold;
    public Transform flyExp;
    public Transform flyGoldWithText;
    public Transform flyExpWithText;
    public Transform flySkillExp;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        Init();
        // Settlement runs after Init, so any UI refresh it triggers finds the cached references
        // already assigned.
        OnlineRunManager.Instance.SettleMoney(false);
    }
    
    void Init()
    {
        // The lookups throw if a named child is missing, so these child names must match the scene
        // hierarchy exactly.
        Transform main=GameObject.Find("Canvas").transform.Find("Main");
        onlineEnter = main.Find("OnlineEnter");
        onlineEnterUnlock = main.Find("OnlineEnterUnlock");
        enterFill = onlineEnter.Find("bg").Find("fill").GetComponent<Image>();
        enterRate = onlineEnter.Find("bg").Find("speed").GetComponent<Text>();
        enterReward = onlineEnter.Find("bg").Find("reward").GetComponent<Text>();

        onlinePop = GameObject.Find("Canvas").transform.Find("OnlinePop");

        Transform content = onlinePop.Find("content");
        popTitle= content.Find("title").GetComponent<Text>();
        popBackBtn = content.Find("back").GetComponent<Button>();
        popMoneyRate = content.Find("moneyRate").GetComponent<Text>();
        popExpRate = content.Find("expRate").GetComponent<Text>();
        popTime = content.Find("time").GetComponent<Text>();
        popMoneyReward = content.Find("moneyReward").GetComponent<Text>();
        popExpReward = content.Find("expReward").GetComponent<Text>();
        popTip = content.Find("tip").GetComponent<Text>();
        doubleClaimBtn = content.Find("DoubleClaim").GetComponent<Button>();
        claimBtn = content.Find("Claim").GetComponent<Button>();
        full = content.Find("full").gameObject;

        doubleMoneyReward= content.Find("DoubleClaim").Find("moneyReward").GetComponent<Text>();
        doubleExpReward = content.Find("DoubleClaim").Find("expReward").GetComponent<Text>();

        // Runs only after every field above is assigned, because the unlocked branch calls
        // UpdateUi, which writes to the popup texts.
        CheckEnter();

        //开启
        onlineEnter.GetComponentInChildren<Button>(true).onClick.RemoveAllListeners();
        onlineEnter.GetComponentInChildren<Button>(true).onClick.AddListener(() => {
            OpenOnlinePop(); DevelopManager.Instance.ButtonHaptic(); Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
        });

        //关闭
        popBackBtn.onClick.RemoveAllListeners();
        popBackBtn.onClick.AddListener(() => {
            CloseOnlinePop(); DevelopManager.Instance.ButtonHaptic(); Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
        });

        //领取
        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(() => {
            DevelopManager.Instance.ButtonHaptic(); Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
            // The stored totals are floats and are truncated here, so a stored 1234.9 pays 1234.
            int money = (int)ES3.Load("OnlineMoney",0f);
            int exp = (int)ES3.Load("OnlineExp", 0f);
            MoneyManager2.Instance.GetMoney(money);
            ES3.Save("titleExp", ES3.Load("titleExp", 0)+exp);
            FlyGold.Instance.ShowOnlineAnima(money,exp);
            // The keys are zeroed only after the payout and the fly animation have used the
            // amounts read above.
            ES3.Save("OnlineMoney", 0f);
            ES3.Save("OnlineExp", 0f);
            CloseOnlinePop();
            ES3.Save("OnlineTime",0);
            TitleManager.Instance.UpdateTitleProgress();
            DevelopManager.Instance.CheckPoint();
            // Refreshes the panel so it shows the zeroed totals and the full flag worked out from
            // the reset OnlineTime.
            UpdateUi();
        });

        //双倍领取
        doubleClaimBtn.onClick.RemoveAllListeners();
        doubleClaimBtn.onClick.AddListener(() => {
            DevelopManager.Instance.ButtonHaptic(); Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
            // The payout sits in the second callback, and the first callback is empty.
            TGManager.Instance.ShowAd(() => {
               
            }, () => {
                 // Each total is truncated to an int before doubling, so a stored 10.6 pays 20.
                 int money = (int)ES3.Load("OnlineMoney", 0f)*2;
                int exp = (int)ES3.Load("OnlineExp", 0f)*2;
                MoneyManager2.Instance.GetMoney(money);
                ES3.Save("titleExp", ES3.Load("titleExp", 0) + exp);
                FlyGold.Instance.ShowOnlineAnima(money,exp);
                ES3.Save("OnlineMoney", 0f);
                ES3.Save("OnlineExp", 0f);
                CloseOnlinePop();
                ES3.Save("OnlineTime",0);
                TitleManager.Instance.UpdateTitleProgress();
                DevelopManager.Instance.CheckPoint();
                UpdateUi();
            });
            
        });
    }

    //开启放置页面
    public void OpenOnlinePop()
    {
        onlinePop.gameObject.SetActive(true);
        //动画
        onlinePop.Find("content").localScale = Vector3.one;
        // From() tweens from scale 0 up to the current scale, so resetting localScale to one first
        // makes the popup always finish at full size with the OutBack overshoot.
        onlinePop.Find("content").DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
        GuideManager.Instance.ShowOnlineGuideStep2();
    }

    //关闭放置页面
    public void CloseOnlinePop()
    {
        onlinePop.gameObject.SetActive(false);
    }

    private Transform offlinePop;
    //开启离线收益页面
    public void OpenOfflinePop()
    {
        // Until the online guide is done, the flag is set and the method returns, so the offline
        // popup stays suppressed while the flag stays set.
        if (!ES3.Load("OnlineGuide", false))
        {
            OnlineRunManager.Instance.inOfflinePop = true;
            return;
        }
        if (OnlineRunManager.Instance.inOfflinePop)
            return;
        // The flag is set before the level and time checks, so a call that exits on those checks
        // still marks the popup as handled.
        OnlineRunManager.Instance.inOfflinePop = true;
        if (ES3.Load("titleLevel", 1) < 2)
            return;
        int offlineTime = TimeManager.Instance.GetOfflineSeconds();
        // Absences shorter than three minutes give no popup.
        if (offlineTime < 180)
            return;


        //开启隐藏
        Invoke("DelayHide", 0.04f);
        LevelData.Instance.returnMain = true;

        offlinePop = GameObject.Find("Canvas").transform.Find("OfflinePop");
        Transform content = offlinePop.Find("content");

        // These references are looked up again on each opening as locals, and the handlers below
        // capture them along with the reward values.
        Button offBackBtn = content.Find("back").GetComponent<Button>();
        Text offMoneyRate = content.Find("moneyRate").GetComponent<Text>();
        Text offExpRate = content.Find("expRate").GetComponent<Text>();
        Text offTime = content.Find("time").GetComponent<Text>();
        Text offMoneyReward = content.Find("moneyReward").GetComponent<Text>();
        Text offExpReward = content.Find("expReward").GetComponent<Text>();
        Button doubleClaimBtn = content.Find("DoubleClaim").GetComponent<Button>();
        Button claimBtn = content.Find("Claim").GetComponent<Button>();
        GameObject full = content.Find("full").gameObject;
        Text doubleMoneyReward = content.Find("DoubleClaim").Find("moneyReward").GetComponent<Text>();
        Text doubleExpReward = content.Find("DoubleClaim").Find("expReward").GetComponent<Text>();

        offlinePop.gameObject.SetActive(true);
        //动画
        content.transform.localScale = Vector3.one;
        content.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);

        offBackBtn.onClick.RemoveAllListeners();
        // Closing the popup is routed through the standard claim, so backing out still pays the
        // single reward.
        offBackBtn.onClick.AddListener(() => 
        {
            claimBtn.onClick.Invoke();
            DevelopManager.Instance.ShowHighlighter();
        });

        int moneyRate = OnlineRunManager.Instance.GetTotalMoneyRate();
        int expRate = OnlineRunManager.Instance.GetTotalExpRate();
        offMoneyRate.text = Conversion.StringUnit(moneyRate) + "/小时";
        offExpRate.text = Conversion.StringUnit(expRate) + "/小时";
        // Offline time is capped at 7200 seconds, which is two hours, and the full marker replaces
        // the time text.
        if (offlineTime >= 7200)
        {
            offlineTime = 7200;
            full.SetActive(true);
            offTime.gameObject.SetActive(false);
        }
        else
        {
            full.SetActive(false);
            offTime.gameObject.SetActive(true);
        }
        offTime.text = TimeManager.Instance.FormatTime(offlineTime,3);
        // The rates are per hour, so seconds are divided by 3600. For example, a rate of 3600 with
        // 1800 seconds gives 1800 money, and the multiply by 1f keeps the arithmetic in float
        // until the final truncation.
        int moneyReward = (int)((moneyRate * 1f * offlineTime / 60f / 60f));
        offMoneyReward.text = Conversion.StringUnit(moneyReward);
        int expReward = (int)(expRate * 1f * offlineTime / 60f / 60f);
        offExpReward.text = Conversion.StringUnit(expReward);
        doubleMoneyReward.text = Conversion.StringUnit(moneyReward * 2);
        doubleExpReward.text = Conversion.StringUnit(expReward * 2);

        //标准领取
        claimBtn.onClick.RemoveAllListeners();
        // The lambda captures moneyReward and expReward as worked out above, and this claim writes
        // no offline key itself.
        claimBtn.onClick.AddListener(() => {
            DevelopManager.Instance.ButtonHaptic(); Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
            MoneyManager2.Instance.GetMoney(moneyReward);
            ES3.Save("titleExp", ES3.Load("titleExp", 0) + expReward);
            FlyGold.Instance.ShowOnlineAnima(moneyReward, expReward);
            offlinePop.gameObject.SetActive(false);
            TitleManager.Instance.UpdateTitleProgress();
            DevelopManager.Instance.CheckPoint();

            DevelopManager.Instance.ShowHighlighter();
        });

        //翻倍领取
        doubleClaimBtn.onClick.RemoveAllListeners();
        doubleClaimBtn.onClick.AddListener(() => {
            DevelopManager.Instance.ButtonHaptic(); Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
            TGManager.Instance.ShowAd(() => {
                
            }, () => {
                // Doubling happens on the already-truncated ints, so the granted amounts match the
                // doubled texts set above.
                MoneyManager2.Instance.GetMoney(moneyReward*2);
                ES3.Save("titleExp", ES3.Load("titleExp", 0) + expReward * 2);
                FlyGold.Instance.ShowOnlineAnima(moneyReward*2, expReward*2);
                offlinePop.gameObject.SetActive(false);
                TitleManager.Instance.UpdateTitleProgress();
                DevelopManager.Instance.CheckPoint();
                DevelopManager.Instance.ShowHighlighter();
            });
            
        });


    }

    /// <summary>
    /// Called by name through Invoke, so renaming it silently breaks the delayed call.
    /// </summary>
    void DelayHide()
    {
        DevelopManager.Instance.HideHighlighter();
    }
    /// <summary>
    /// 检查是否解锁
    /// </summary>
    void CheckEnter()
    {
        // A title level of 3 or more unlocks the entrance and starts the run loop. Below that,
        // both entrance objects stay hidden.
        if (ES3.Load("titleLevel",1) >= 3)
        {
            onlineEnter.gameObject.SetActive(true);
            onlineEnterUnlock.gameObject.SetActive(false);    
            UpdateUi();
            OnlineRunManager.Instance.StartRun();
        }
        else
        {
            onlineEnter.gameObject.SetActive(false);
            onlineEnterUnlock.gameObject.SetActive(false);    
        }
    }

    /// <summary>
    /// 展示入口首次引导
    /// </summary>
    public void ShowEnterGuide()
    {
        // Runs only until the OnlineGuide key is set true, and it does not set that key itself.
        if (ES3.Load("OnlineGuide", false))
            return;
        // Seeds the stored totals with fixed starter amounts, overwriting any earlier values, so
        // the first claim during the guide pays something.
        ES3.Save("OnlineMoney", 1000f);
        ES3.Save("OnlineExp", 10f);
        onlineEnterUnlock.gameObject.SetActive(false);
        onlineEnter.gameObject.SetActive(true);
        // Pops the entrance in from zero scale to its current scale.
        onlineEnter.DOScale(0, 0.5f).From();
        OnlineRunManager.Instance.StartRun();
        GuideManager.Instance.ShowOnlineGuideStep1();
        UpdateUi();
    }

    /// <summary>
    /// 更新UI
    /// </summary>
    public void UpdateUi()
    {
        // Both the entrance and the popup read the same saved keys, so one call keeps them
        // consistent.
        enterRate.text = Conversion.StringUnit(OnlineRunManager.Instance.GetTotalMoneyRate()) + "/h";
        enterReward.text =  Conversion.StringUnit(ES3.Load("OnlineMoney", 0f));
        //放置页面
        popMoneyRate.text = Conversion.StringUnit(OnlineRunManager.Instance.GetTotalMoneyRate()) + "/小时";
        popExpRate.text = Conversion.StringUnit(OnlineRunManager.Instance.GetTotalExpRate()) + "/小时";
        // Reuses the entrance text and so depends on the line above having run first.
        popMoneyReward.text = enterReward.text;
        popExpReward.text =Conversion.StringUnit( ES3.Load("OnlineExp", 0f));
        doubleMoneyReward.text = Conversion.StringUnit(ES3.Load("OnlineMoney", 0f)*2);
        doubleExpReward.text = Conversion.StringUnit(ES3.Load("OnlineExp", 0f) * 2);

        

        //时间
        if (ES3.Load("OnlineTime", 0) >= OnlineRunManager.Instance.maxOnlineTime)
        {
            full.SetActive(true);
            popTime.gameObject.SetActive(false);
        }
        else
        {
            full.SetActive(false);
            popTime.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 更新时间
    /// </summary>
    public void UpdateTime()
    {
        // Only the time label is refreshed here, and the full and visibility switching is left to
        // UpdateUi.
        popTime.text = TimeManager.Instance.FormatTime(ES3.Load("OnlineTime", 0),3);
    }

    /// <summary>
    /// 首次进度条填满
    /// </summary>
    public void FillAnima()
    {
        // Resetting to zero first makes the bar always sweep the full range linearly over 0.95
        // seconds, even if it was partly filled.
        enterFill.fillAmount = 0;
        enterFill.DOFillAmount(1, 0.95f).SetEase(Ease.Linear).OnComplete(( ) => {
        });
    }
}
