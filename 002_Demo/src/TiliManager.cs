/*
 * Shows and refills the energy value "tili", stored in ES3 with a normal cap of 60. InitUi binds
 * the top-bar gauge and the pop-up. OpenTiliPop offers a rewarded ad worth 30 while the daily
 * count "tiliAdCount" (default 5) lasts. The AddTili overloads apply the timed and offline refills
 * that TiliRemainTime calls for. Each change saves first and then calls UpdateUi to redraw the
 * gauge, and the pop-up adjusts LevelData's inPop flag and counter on open and close.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class TiliManager : MonoBehaviour
{
    private static TiliManager instance;
    public static TiliManager Instance => instance;
    private Text fillText;
    private Image fill;
    private Button enterBtn;
    private Transform tiliPop;
    private Transform popContent;
    private Text popRemainText;
    private Transform pop1;
    private Transform pop2;
    private Text tiliRemainTimeText;
    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        InitUi();
    }
    private void InitUi()
    {
        Transform tiliSlider = GameObject.Find("Canvas").transform.Find("Common").Find("bg").Find("tili");
        fillText = tiliSlider.Find("fillText").GetComponent<Text>();
        fill = tiliSlider.Find("fill").GetComponent<Image>();
        tiliRemainTimeText = tiliSlider.Find("timeBg").Find("remainTime").GetComponent<Text>();
        enterBtn = tiliSlider.Find("tiliBtn").GetComponent<Button>();
        enterBtn.onClick.RemoveAllListeners();
        enterBtn.onClick.AddListener(() =>
        {
            OpenTiliPop();
        });
        tiliPop = GameObject.Find("Canvas").transform.Find("tiliPop").gameObject.transform;
        popContent = tiliPop.Find("content");
        popRemainText = popContent.Find("remain").GetComponent<Text>();
        pop1 = popContent.Find("Pop1");
        pop2 = popContent.Find("Pop2");
        UpdateUi();
    }
    public void UpdateUi()
    {
        int tili = ES3.Load<int>("tili", 60);
        // Null until InitUi runs in Start, so earlier calls only save and skip drawing.
        if (fillText != null)
        {
            fillText.text = tili + "/60";
            // Example: 45 energy shows "45/60" and a 0.75 fill.
            fill.fillAmount = tili * 1.0f / 60;
        }
    }
    public void OpenTiliPop()
    {
        DevelopManager.Instance.HideHighlighter();
        Button claimBtn = pop1.Find("claim").GetComponent<Button>();
        Button backBtn = pop1.Find("back").GetComponent<Button>();
        tiliPop.gameObject.SetActive(true);
        // The back button is hidden below and reappears only when the pop-in finishes, so the
        // pop-up cannot close mid-animation.
        popContent.DOScale(0, 0.5f).From().SetEase(Ease.OutBack).OnComplete(() =>
         {
             backBtn.gameObject.SetActive(true);
         });
        // Loaded once per opening; the claim handler lowers this captured copy, so repeated claims
        // in one opening keep counting down.
        int tiliAdCount = ES3.Load<int>("tiliAdCount", 5);
        popRemainText.text = "今日免费次数:" + tiliAdCount;
        if (tiliAdCount > 0)
        {
            pop1.gameObject.SetActive(true);
            pop2.gameObject.SetActive(false);
            backBtn.gameObject.SetActive(false);
            claimBtn.onClick.RemoveAllListeners();
            claimBtn.onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
                // Nothing happens when the ad starts; all the work is in the award callback.
                TGManager.Instance.ShowAd(() => {  },
                () =>
                 {
                     tiliAdCount--;
                     ES3.Save<int>("tiliAdCount", tiliAdCount);
                     popRemainText.text = "今日免费次数:" + tiliAdCount;
                     // When the last free claim is used, the view switches to pop2, whose back
                     // button is wired to close.
                     if (tiliAdCount <= 0)
                     {
                         pop1.gameObject.SetActive(false);
                         pop2.gameObject.SetActive(true);
                         Button backBtn1 = pop2.Find("back").GetComponent<Button>();
                         backBtn1.onClick.RemoveAllListeners();
                         backBtn1.onClick.AddListener(() =>
                         {
                             CloseTiliPop();
                         });
                     }
                     // Adds 30 to the saved value without the 60 cap, so an ad claim can take
                     // energy above 60.
                     ES3.Save<int>("tili", ES3.Load<int>("tili", 60) + 30);
                     UpdateUi();
                     CloseTiliPop();
                     //来个飞行动画
                     FlyGold.Instance.ShowTiliAnima();
                 });
            });
            backBtn.onClick.RemoveAllListeners();
            backBtn.onClick.AddListener(() =>
            {
                CloseTiliPop();
                Destroy(AudioManager.Instance.PlayAudio("backClick"), 5);
            });
        }
        else
        {
            pop1.gameObject.SetActive(false);
            pop2.gameObject.SetActive(true);
            Button backBtn1 = pop2.Find("back").GetComponent<Button>();
            backBtn1.onClick.RemoveAllListeners();
            backBtn1.onClick.AddListener(() =>
            {
                CloseTiliPop();
            });
        }

        // Raised here and lowered again in CloseTiliPop.
        LevelData.Instance.inPop = true;
        LevelData.Instance.inPopCount++;

    }
    private void CloseTiliPop()
    {
        DevelopManager.Instance.ShowHighlighter();
        tiliPop.gameObject.SetActive(false);
        LevelData.Instance.inPop = false;
        LevelData.Instance.inPopCount--;
    }
    public void AddTili()
    {
        int tili = ES3.Load<int>("tili", 60);
        // Adds one point only below the cap, then saves in either case.
        if (tili < 60)
        {
            tili++;
        }
        ES3.Save<int>("tili", tili);
        UpdateUi();
    }
    public void AddTili(int Count)
    {
        int tili = ES3.Load<int>("tili", 60);
        // Nothing happens at or above 60; below that the sum is clamped, so 50 plus 15 saves 60.
        if (tili < 60)
        {
            tili += Count;
            if (tili >= 60)
            {
                ES3.Save<int>("tili", 60);
            }
            else
            {
                ES3.Save<int>("tili", tili);
            }
            UpdateUi();
        }
    }
    public void CheatTili()
    {
        int tili = ES3.Load<int>("tili", 60);
        // Adds 999 with no cap.
        tili += 999;
        ES3.Save<int>("tili", tili);
        UpdateUi();
    }
    public void UpdateTime(int time)
    {
        if (tiliRemainTimeText == null)
        {
            return;
        }
        // A full gauge shows zero time instead of the countdown.
        if (ES3.Load<int>("tili", 60) >= 60)
        {
            tiliRemainTimeText.text = "00:00:00";
            return;
        }

        tiliRemainTimeText.text = TimeManager.Instance.FormatTime(time, 3);
    }

    public void UpdatePop2Time()
    {
        // Seconds left in the current day, as given by TimeManager through TiliRemainTime, written
        // to pop2's remain text.
        int time = TiliRemainTime.Instance.GetRemainTime();
        if (pop2 != null)
        {
            Text remainTime = pop2.Find("remain").GetComponent<Text>();
            //直接刷新前台数据，给玩家实时感受
            remainTime.text = TimeManager.Instance.FormatTime(time, 3);
        }
    }
}
