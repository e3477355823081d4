/*
 * Drives a singleton popup that grants stars through an ad call. InitUi finds the popup's parts
 * under Canvas/Skill/bg/linggan, sets the star count from the saved "titleLevel" and rebinds the
 * button. ShowLinggan slides the popup in and starts three looping animations. The second callback
 * given to ShowAd grants the stars, slides the popup out, stops the loops and starts a 300-second
 * cooldown, during which ShowLinggan does nothing. Start must run InitUi before targetPos is read
 * from the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// 灵感管理器
/// </summary>
public class LingganManager : MonoBehaviour {
    private static LingganManager instance;

    public static LingganManager Instance { get { return instance; } }

    private Transform lingganPop;//弹框
    private Transform guang;//光
    private Transform deng;//灯笼
    private Transform starParent;//星星的

    private Text starCount; //星星多少个

    private Button adBtn;//按钮
    private int[] titleStarCount;//灵感倍数

    private Vector3 birthPos;//锚定的位置
    private Vector3 targetPos;//目标的位置

    [HideInInspector]
    public bool isOpen;//是否正在开
    private bool inCd;//是否在cd计时中
    void Awake() {
        instance = this;
    }

    void Start() {
        InitUi();



        targetPos = lingganPop.localPosition;
        // For example, a target of (0,0,0) gives a start and exit point of (200,0,0).
        birthPos = targetPos + Vector3.right * 200;
        isOpen = false;
        inCd = false;
    }
  
    private void InitUi() {
        titleStarCount = LevelData.Instance.titleLingganStar;
        // Defaults to 1 when no level is saved.
        int curLevel = ES3.Load<int>("titleLevel", 1);
        int starCountInt;
        if (curLevel >= 10)
        {
            starCountInt = 999;//无限星星
        }
        else {
            // Levels 1 to 9 index 0 to 8, so level 3 reads titleStarCount[2].
            starCountInt = titleStarCount[curLevel - 1];

        }

        lingganPop = GameObject.Find("Canvas").transform.Find("Skill").Find("bg").Find("linggan");
        guang = lingganPop.Find("mask").Find("guang");
        deng = lingganPop.Find("deng");
        starParent = deng.Find("Star");
        starCount = lingganPop.Find("count").GetComponent<Text>();
        starCount.text = "+" + starCountInt;
        adBtn = lingganPop.Find("adBtn").GetComponent<Button>();

        // InitUi runs on Start and on every ShowLinggan, so without this the button would stack
        // handlers and grant stars several times per click.
        adBtn.onClick.RemoveAllListeners();
        adBtn.onClick.AddListener(() =>
        {
            TGManager.Instance.ShowAd(() => { }, () =>
                    {
                        MoneyManager2.Instance.GetStar(starCountInt);
                        FlyGold.Instance.ShowStarAnima();          
                        lingganPop.DOLocalMove(birthPos, 0.5f).OnComplete(() =>
                        {
                            lingganPop.gameObject.SetActive(false);
                            // Restores the resting position so the next From tween slides in from
                            // the right again.
                            lingganPop.localPosition = targetPos;
                        });
                        // String names are used because these coroutines were started by string.
                        StopCoroutine("GuangAnima");
                        StopCoroutine("DengAnima");
                        StopCoroutine("StarAnima");
                        isOpen = false;
                        SkillManager.Instance.CheckPoint();
                        inCd = true;
                        StartCoroutine("ClearCd");
                    });
        });
    }

    //清理CD
    IEnumerator ClearCd() {
        yield return new WaitForSeconds(300);
        inCd = false;
    }

    /// <summary>
    /// 显示灵感
    /// </summary>
    public void ShowLinggan() {
        if (isOpen) return;
        if (inCd) return;
        isOpen = true;
        // Re-run so the shown count follows the currently saved level.
        InitUi();
        lingganPop.gameObject.SetActive(true);
        // From makes the tween start at birthPos and end at the current position.
        lingganPop.DOLocalMove(birthPos, 0.5f).From();

        StartCoroutine("GuangAnima");
        StartCoroutine("DengAnima");
        StartCoroutine("StarAnima");
    }

    //光动画
    IEnumerator GuangAnima() {
        while (true)
        {
            // Each pass restarts at -130 and sweeps to 130 in 1.5 s, the same as the wait.
            guang.localPosition = new Vector3(-130, 0, 0);
            guang.DOLocalMove(new Vector3(130, 0, 0), 1.5f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(1.5f);
        }
    }

    //灯笼的动画
    IEnumerator DengAnima() {
        deng.localEulerAngles = Vector3.zero;
        while (true)
        {
            // Punches 10 degrees on z over 2 s with vibrato 3, matching the 2 s wait.
            deng.DOPunchRotation(new Vector3(0, 0, 10), 2f, 3, 1).SetEase(Ease.Linear);
            yield return new WaitForSeconds(2f);
        }
    }
    IEnumerator StarAnima() {
        for (int i = 0; i < starParent.childCount; i++)
        {
            Transform t = starParent.GetChild(i);
            // Infinite yoyo loops keep running after StopCoroutine, since the coroutine has
            // already ended, so the last opening's loop is killed before a new one starts.
            t.DOKill();
            t.localScale = Vector3.one;
            // The random delay of 0 to 1 s keeps the stars from pulsing in step.
            t.DOScale(0f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetDelay(Random.Range(0f, 1f));
        }
        yield return null;
    }

    /// <summary>
    /// Uses titleStarCount as set by InitUi, so it needs Start to have run.
    /// </summary>
    public int GetCount()
    {
        int curLevel = ES3.Load<int>("titleLevel", 1);
        return titleStarCount[curLevel - 1];
    }
}
