/*
 * Runs the level-complete screen. Init grants the level's coin reward and advances skin progress.
 * It then increments the level, saves and wires the buttons. Ani animates the gift-box progress
 * bar and then fades in either the skin panel or one of two coin panels. Every coin button ends in
 * NoAdsBtnFunc, which counts the coin label up and loads MainScene after the coin animation. The
 * ad buttons add their extra rewards only in TGManager's second callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

public class New_CompleteUI : MonoBehaviour
{
    [SerializeField] private Text coinText;
    [SerializeField] private Text dayText;
    [SerializeField] private Text GiftBoxRatio;
    [SerializeField] private Image proMask;
    [SerializeField] private Text InfoText2;
    [SerializeField] private Text Coin_ADSBtnText;
    [SerializeField] private Button Coin_ADSBtn;
    [SerializeField] private Button Coin_NOADSBtn;
    [SerializeField] private Button Gift_ADSBtn;
    [SerializeField] private Button SkipGiftBtn;
    [SerializeField] private Button Coin_NoADS_Btn;

    [SerializeField] private GameObject GetCoinGroup;
    [SerializeField] private GameObject GetSkin;
    [SerializeField] private CanvasGroup infoGrop;
    [SerializeField] private CanvasGroup coin_adsbtn;
    [SerializeField] private CanvasGroup coin_noadsbtn;
    [SerializeField] private CanvasGroup gift_adsbtn;
    [SerializeField] private CanvasGroup gift_noadsbtn;
    [SerializeField] private CanvasGroup coin_noADS_Btn;
    [SerializeField] private Transform skinPos;
    [SerializeField] private GameObject giftBox;
    [SerializeField] private GameObject skinGroup;
    [SerializeField] private Animator coinAniGroup;
    [SerializeField] private List<GameObject> partiList;

    public void Init()
    {
        GetComponent<Canvas>().worldCamera = Camera.main;
        GetComponent<Canvas>().planeDistance = 0.05f;

        // Shows the balance from before the reward added below, so the count-up later starts from
        // this figure.
        coinText.text = Utils.FormatNum(Global.ins.data.GetCoins());
        
        int getCoin = Utils.LevelRewardCoin(Global.ins.data.GetLevel());
        Global.ins.data.AddCoins(getCoin);
        InfoText2.text = getCoin.ToString();
        // Shows triple the reward because the ad path adds 2× on top of the 1× already granted
        // here. A reward of 50 shows 150.
        Coin_ADSBtnText.text = Utils.FormatNum(getCoin * 3);

        // Stays at the maximum when every skin is owned, so Ani shows a full bar.
        int lastPro = GameData.skinMaxPro;
        bool getNewSkin = false;

        if (!Global.ins.data.CheckGetAllSkin())
        {
            lastPro = Global.ins.data.SkinPro;
            // The old progress is read first so the bar animates from it. AddSkinPro reports
            // whether a new skin was earned.
            getNewSkin = Global.ins.data.AddSkinPro();
            // Ani runs synchronously only up to its first yield, so its level checks after the
            // loop see the level that AddLevel below has already incremented.
            StartCoroutine(Ani(lastPro, getNewSkin));
        }
        else
        {
            GiftBoxRatio.text = "100%";
            proMask.fillAmount = 1;
            StartCoroutine(Ani(lastPro, getNewSkin));
        }

        // Uses the level before AddLevel, so the day text names the level just completed.
        dayText.text = Utils.LoadText("TID_1").Replace("@", Global.ins.data.GetLevel().ToString());

        Global.ins.data.AddLevel();
        Global.ins.data.Save();

        Coin_ADSBtn.onClick.AddListener(() => {
            TGManager.Instance.ShowAd(() => { }, () =>
            {
                Global.ins.data.AddCoins(getCoin * 2);
                Global.ins.data.Save();
                // 2× here plus 1× in Init makes the 3× passed on. NoAdsBtnFunc then counts from
                // the balance before any reward.
                NoAdsBtnFunc(getCoin * 3);
            });
        });

        Coin_NOADSBtn.onClick.AddListener(() => {
            NoAdsBtnFunc(getCoin);
        });

        Gift_ADSBtn.onClick.AddListener(() =>
        {
            TGManager.Instance.ShowAd(() => { }, () =>
            {
                Global.ins.data.CheckGetSkin(out int skinType);
                Global.ins.data.Save();
                // Reuses the skip handler to swap the skin panel for the coin panel.
                SkipGiftBtn.onClick.Invoke();
            });
        });

        // Shows the coin panel at full alpha without the fade Ani uses.
        SkipGiftBtn.onClick.AddListener(() =>
        {
            GetSkin.SetActive(false);
            GetCoinGroup.SetActive(true);
            infoGrop.gameObject.SetActive(true);
            infoGrop.alpha = 1;
            coin_adsbtn.alpha = 1;
            coin_noadsbtn.alpha = 1;
            coin_adsbtn.gameObject.SetActive(true);
            coin_noadsbtn.gameObject.SetActive(true);
        });

        Coin_NoADS_Btn.onClick.AddListener(() => {
            NoAdsBtnFunc(getCoin);
        });

        for(int i = 0; i < partiList.Count; i++)
        {
            int partiIndex = i;
            // Particle i turns on after i·0.5 s, so the third one appears at 1.0 s.
            Utils.DelayDo(i * 0.5f, () =>
            {
                partiList[partiIndex].SetActive(true);
            });
        }
    }

    private IEnumerator Ani(int lastSkinPro, bool getNewSkin)
    {
        // Progress as a percentage. For example, 3 out of a maximum of 10 gives 30.
        float ratio = lastSkinPro / (float)GameData.skinMaxPro * 100;
        GiftBoxRatio.text = ((int)ratio) + "%";
        proMask.fillAmount = ratio / 100;
        // The target is 100 when a new skin was earned or progress was already full. Otherwise it
        // is the updated SkinPro.
        float targetValue = getNewSkin || lastSkinPro == GameData.skinMaxPro ? 100 : Global.ins.data.SkinPro / (float)GameData.skinMaxPro * 100;
        float shownValue = ratio;
        float time = 0;

        while(time < 1)
        {
            time += Time.deltaTime;
            // Each frame adds (target - start)·deltaTime, so the loop of about 1 s covers roughly
            // the whole gap. The values are set exactly after the loop.
            shownValue += (targetValue - ratio) * Time.deltaTime;
            GiftBoxRatio.text = ((int)shownValue) + "%";
            proMask.fillAmount = shownValue / 100;
            yield return new WaitForEndOfFrame();
        }

        GiftBoxRatio.text = ((int)targetValue) + "%";
        proMask.fillAmount = targetValue / 100;

        // This level is already incremented, so the check is true after finishing level 2.
        if(Global.ins.data.GetLevel() == 3)
        {
            AppraterScript.ShowRaterPopup();
        }

        // The skin panel appears when a skin was earned. Otherwise the coin panel with its ad
        // option appears above level 4, and below that only the info and a single no-ads button.
        if (getNewSkin)
        {
            GetSkin.SetActive(true);
            // yield return on StartCoroutine waits for each fade, so the groups appear one after
            // another.
            yield return StartCoroutine(AppearGroup(gift_adsbtn));
            yield return StartCoroutine(AppearGroup(gift_noadsbtn));
        }
        else if (Global.ins.data.GetLevel() > 4)
        {
            GetCoinGroup.SetActive(true);
            yield return StartCoroutine(AppearGroup(infoGrop));
            yield return StartCoroutine(AppearGroup(coin_adsbtn));
            yield return StartCoroutine(AppearGroup(coin_noadsbtn));
        }
        else
        {
            yield return StartCoroutine(AppearGroup(infoGrop));
            yield return StartCoroutine(AppearGroup(coin_noADS_Btn));
        }
    }

    private IEnumerator AppearGroup(CanvasGroup group)
    {
        group.gameObject.SetActive(true);
        group.alpha = 0;
        float time = 0;
        while (time < 1)
        {
            time += Time.deltaTime;
            // Alpha equals the elapsed seconds, so the fade takes about 1 s and is clamped to 1
            // afterwards.
            group.alpha = time;
            yield return new WaitForEndOfFrame();
        }
        group.alpha = 1;
    }

    private void NoAdsBtnFunc(int getCoin)
    {
        // Disables every coin button so that only one choice is processed.
        Coin_ADSBtn.interactable = Coin_NOADSBtn.interactable = Coin_NoADS_Btn.interactable = false;
        coinAniGroup.gameObject.SetActive(true);
        float coinAniTime = Utils.AniTime(coinAniGroup, "Complete_CoinAni");
        int lastCoin = Global.ins.data.GetCoins();
        // Counts from the balance before this reward (current minus getCoin) up to the current
        // balance.
        StartCoroutine(AddCoin(lastCoin - getCoin, lastCoin, coinAniTime));

        // Loads the main scene 0.5 s after the coin animation's length.
        Utils.DelayDo(coinAniTime + 0.5f, () =>
        {
             SceneManager.LoadScene("MainScene");
        });

        // The timestamp is stored as year-month-day-hour-minute-second joined by dashes. The
        // default parses to a 1900 date, which makes ts far above 120 s.
        int[] last = UnityEngine.PlayerPrefs.GetString("New_LastRewardAds", "1900-1-1-1-1-1").Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime lastSeeAdsTime = new DateTime(last[0], last[1], last[2], last[3], last[4], last[5]);
        TimeSpan ts = DateTime.Now - lastSeeAdsTime;
        // The level here is already incremented. Past level 2, the timestamp is rewritten when the
        // level is 2 or more above the SeeAds value or 120 s have passed.
        if(Global.ins.data.GetLevel() > 2)
        {
            if (Global.ins.data.GetLevel() - PlayerPrefs.GetInt("SeeAds", 0) >= 2 || ts.TotalSeconds >= 120)
            {
                int temp = PlayerPrefs.GetInt("SeeAds", Global.ins.data.GetLevel());
                UnityEngine.PlayerPrefs.SetString("New_LastRewardAds",
                    DateTime.Now.Year + "-" +
                    DateTime.Now.Month + "-" +
                    DateTime.Now.Day + "-" +
                    DateTime.Now.Hour + "-" +
                    DateTime.Now.Minute + "-" +
                    DateTime.Now.Second);
            }
        }
    }

    private IEnumerator AddCoin(int last, int now, float time)
    {
        float recordTime = 0;
        float shownCoins = last;
        // The per-frame step is fixed from the deltaTime when the coroutine starts. After the
        // loop, the label is set to the real balance.
        float delta = (now - last) / time * Time.deltaTime;
        while (recordTime < time)
        {
            recordTime += Time.deltaTime;
            shownCoins += delta;
            coinText.text = Utils.FormatNum((int)shownCoins);
            yield return new WaitForEndOfFrame();
        }
        coinText.text = Utils.FormatNum(Global.ins.data.GetCoins());
    }
}
