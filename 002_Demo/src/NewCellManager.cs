/*
 * Runs a timing minigame: a pointer sweeps back and forth across a bar, and pressing the sell
 * button while it is inside a randomly placed target zone counts as a hit. Play starts each round
 * and wires the button to Success or Fail. Success shows a popup once enough hits are made, while
 * Fail opens a popup with a five-second countdown. sellCount is shared across rounds and makes
 * each later round narrower, faster and longer. Until the saved NewSellGuide flag is set, a guide
 * mode pauses the pointer inside the zone and only accepts clicks then. Awake must run before
 * Start, and Start before Play, because Play relies on the references that Init caches.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NewCellManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several instances exist, the one whose Awake ran last is the one
    /// returned.
    /// </summary>
    private static NewCellManager instance;
    public static NewCellManager Instance
    {
        get { return instance; }
    }
    private Transform cellTrans;
    private Transform targetBg;
    private Transform target;
    private Transform point;
    private Image toolImage;
    private Text addition;
    private Image fillImage;
    private Button sellBtn;
    private Text sellRemainCount;
    private GameObject successText, failText, star;
    // danmu
    private Vector3 danmuUp, danmuDown;
    // pop
    private Transform successPop;
    private Image rotate;
    private Transform failImage;
    private Transform failPop;
    private Image circleImage;
    /// <summary>
    /// The success callback from the latest Play, which Fail's forced-sale path also calls after
    /// the panel closes.
    /// </summary>
    private UnityAction successAction;
    // guide
    private GameObject guideFinger;
    [HideInInspector]
    public int sellCount;
    /// <summary>
    /// Width of the target zone in the bar's local units, recomputed by Play from sellCount.
    /// </summary>
    private float targetWidth;
    /// <summary>
    /// Lowest centre x that keeps the whole target zone inside the bar; the highest is its
    /// negative.
    /// </summary>
    private float leftLimit;
    /// <summary>
    /// Hit window on the pointer's local x, exclusive at both ends. ResetParam sets it to the full
    /// zone and CheckGuideCouldClick narrows it.
    /// </summary>
    private float leftPos, rightPos;
    /// <summary>
    /// Hits needed this round (sellCount + 1) and hits made so far.
    /// </summary>
    private int clickCount;
    private int curClickCount;
    // danmu
    private Dictionary<string, string[]> successDanmu;
    private Dictionary<string, string[]> failDanmu;
    // guide
    private bool couldGuideClick = false;
    // relive
    private Coroutine reliveIe;
    // last play
    private bool inLastPlay = false;

    private void Awake()
    {
        instance = this;
    }
    private void Start()
    {
        // LevelData.Instance must already be set when Start runs.
        successDanmu = LevelData.Instance.danmuSuccessDic;
        failDanmu = LevelData.Instance.danmuFailDic;
        Init();
    }
    private void Init()
    {
        // Every lookup is by child name under Canvas/NewSell, so renaming a child in the scene
        // breaks these references.
        cellTrans = GameObject.Find("Canvas").transform.Find("NewSell");
        targetBg = cellTrans.Find("bg");
        target = targetBg.Find("target");
        point = cellTrans.Find("point");
        toolImage = target.Find("tool").GetComponent<Image>();
        addition = cellTrans.Find("fillBg").Find("addition").GetComponent<Text>();
        fillImage = cellTrans.Find("fillBg").Find("fill").GetComponent<Image>();
        sellBtn = cellTrans.Find("sellBtn").GetComponent<Button>();
        sellRemainCount = sellBtn.transform.Find("count").GetComponent<Text>();
        failPop = cellTrans.Find("failPop");
        successText = cellTrans.Find("danmu").Find("success").gameObject;
        failText = cellTrans.Find("danmu").Find("fail").gameObject;
        star = cellTrans.Find("danmu").Find("star").gameObject;
        danmuUp = cellTrans.Find("danmu").Find("up").localPosition;
        danmuDown = cellTrans.Find("danmu").Find("down").localPosition;
        successPop = cellTrans.Find("successPop").transform;
        rotate = cellTrans.Find("rotate").GetComponent<Image>();
        failImage = cellTrans.Find("fillBg").Find("fail");
        circleImage = failPop.Find("bg").Find("circle").GetComponent<Image>();
        guideFinger = cellTrans.Find("GuideFinger").gameObject;
        sellCount = 0;
        // The panel stays hidden until Play shows it.
        cellTrans.gameObject.SetActive(false);
    }
    /// <summary>
    /// 主入口 出现推销界面
    /// </summary>
    public void Play(UnityAction action, UnityAction actionFail)
    {
        // After a forced sale, this call returns without showing the panel or changing sellCount.
        if (inLastPlay)
        {
            actionFail();
            return;
        }

        cellTrans.gameObject.SetActive(true);
        // From() tweens the panel from 500 units below back up to its resting position; the close
        // handlers restore that position after sliding it down.
        cellTrans.DOLocalMove(cellTrans.localPosition + Vector3.down * 500, 0.5f).From().SetEase(Ease.OutBack);
        sellCount += 1;
        // All difficulty values read sellCount after the increment. For example, round 2 gives a
        // zone 0.25 of the bar wide, speed 1.8 (one sweep in about 0.83 s) and 3 hits.
        float targetPercent = GetTargetWidthPercent();
        float speed = GetSpeed();
        float targetBgWidth = targetBg.GetComponent<RectTransform>().sizeDelta.x;
        clickCount = GetClickCount(sellCount);
        curClickCount = 0;
        targetWidth = targetBgWidth * targetPercent;
        // With a bar width of 600 in round 1, targetWidth is 300 and leftLimit is -150, so the
        // zone centre is drawn from [-150, 150].
        leftLimit = -targetBgWidth / 2 + targetWidth / 2;
        target.GetComponent<RectTransform>().sizeDelta = new Vector2(targetWidth, target.GetComponent<RectTransform>().sizeDelta.y);
        toolImage.sprite = GetNextToolSprite();
        point.GetComponent<Image>().sprite = GetNextToolSprite();
        ResetParam();
        // Stops the previous round's looping tween before the pointer is moved back to the left
        // edge.
        point.DOKill();
        point.localPosition = new Vector3(-targetBgWidth / 2, point.localPosition.y, point.localPosition.z);
        // Infinite yoyo between the two bar edges; Pause and Play on this tween are what freeze
        // and resume the pointer.
        point.DOLocalMoveX(targetBgWidth / 2, 1.5f / speed).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        addition.text = "x" + GetRate(sellCount - 1);
        rotate.gameObject.SetActive(false);
        fillImage.fillAmount = 0f;
        sellRemainCount.text = "还需推销" + (clickCount - curClickCount) + "次";
        successAction = action;
        inLastPlay = false;

        // 推销点击事件回调
        sellBtn.interactable = true;
        // Clearing listeners keeps handlers from earlier rounds from firing several times per
        // click.
        sellBtn.onClick.RemoveAllListeners();
        sellBtn.onClick.AddListener(() => {
            if (DevelopManager.Instance != null)
                DevelopManager.Instance.ButtonHaptic();
            // The object returned by PlayAudio is destroyed after five seconds.
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
            // In guide mode, clicks are ignored unless CheckGuideCouldClick has paused the pointer
            // in the window.
            if (!ES3.Load<bool>("NewSellGuide", false))
            {
                if (couldGuideClick)
                {
                    sellBtn.transform.localScale = Vector3.one;
                    sellBtn.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 4, 0.4f);
                    Success(action);
                    couldGuideClick = false;
                    // Success has already counted this hit, so reaching clickCount here ends the
                    // guide for good.
                    if (curClickCount >= clickCount)
                    {
                        ES3.Save("NewSellGuide", true);
                    }
                    else
                    {
                        // Restarted after Success moved the target; it waits a frame and then
                        // rebuilds the window from the new position.
                        StartCoroutine("CheckGuideCouldClick");
                        point.DOPlay();
                    }
                    guideFinger.SetActive(false);
                }
            }
            else
            {
                sellBtn.transform.localScale = Vector3.one;
                sellBtn.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 4, 0.4f);
                // Normal mode: the hit test uses the pointer's position at the moment of the click
                // against the window set by ResetParam.
                if (point.localPosition.x > leftPos && point.localPosition.x < rightPos)
                {
                    Success(action);
                    Destroy(AudioManager.Instance.PlayAudio("newSellHit"), 3);
                }
                else
                {
                    Fail(actionFail);
                    Destroy(AudioManager.Instance.PlayAudio("newSellMiss"), 3);
                }
            }
        });
        // 引导
        if (!ES3.Load<bool>("NewSellGuide", false))
        {
            StartCoroutine("CheckGuideCouldClick");
        }
    }
    private IEnumerator CheckGuideCouldClick()
    {
        // Waiting one frame lets the target position from Play or Success be used before the
        // window is computed.
        yield return null;
        // Narrows the window to the middle fifth of the zone. With targetWidth 300 and the centre
        // at 40, the window is (10, 70).
        leftPos = target.localPosition.x - targetWidth / 10;
        rightPos = leftPos + targetWidth / 5;
        while (true)
        {
            // Checked every frame, so at high speed the pointer could cross the narrow window
            // between frames and keep looping.
            if (point.localPosition.x > leftPos && point.localPosition.x < rightPos)
            {
                point.DOPause();
                couldGuideClick = true;
                guideFinger.SetActive(true);
                yield break;
            }
            yield return null;
        }
    }
    /// <summary>
    /// 安全区的宽度占满
    /// </summary>
    /// <returns></returns>
    private float GetTargetWidthPercent()
    {
        // Round 1 fills half the bar; each round after that is 1/sellCount of that.
        return 0.5f / sellCount;
    }
    /// <summary>
    /// 指针速度
    /// </summary>
    /// <returns></returns>
    private float GetSpeed()
    {
        // Round 1 is 1, round 2 is 1.8 and round 3 is 2.28; the 0.8^(n-1) factor slows the growth
        // for later rounds.
        return 1f + Mathf.Pow(0.8f, sellCount - 1) * (sellCount - 1);
    }
    /// <summary>
    /// 收益率提升
    /// </summary>
    /// <param name="index">当前序号-1</param>
    /// <returns></returns>
    public float GetRate(int index)
    {
        // Play reads sellCount - 1, and Success and the pops read sellCount; past the fifth rate
        // the last one holds.
        return new float[] { 1f, 3, 5, 7, 10 }[Mathf.Min(index, 4)];
    }
    /// <summary>
    /// 点击数
    /// </summary>
    /// <returns></returns>
    private int GetClickCount(int index)
    {
        // Callers pass sellCount, so round 1 needs two hits.
        return index + 1;
    }
    private void ResetParam()
    {
        // Random.Range with floats includes both ends, so the zone can sit flush against either
        // edge of the bar.
        target.localPosition = new Vector3(Random.Range(leftLimit, -leftLimit), target.localPosition.y, target.localPosition.z);
        leftPos = target.localPosition.x - targetWidth / 2;
        rightPos = leftPos + targetWidth;
    }
    /// <summary>
    /// 图像集合中选一个
    /// </summary>
    /// <returns></returns>
    private Sprite GetNextToolSprite()
    {
        // The value from GetPlayIndex minus one indexes row 0 of cellSprites, so it must be at
        // least 1 and inside that row.
        int index = MainManager.Instance.GetPlayIndex(sellCount) - 1;
        return SellManager.Instance.cellSprites[0][index];
    }
    /// <summary>
    /// 推销成功
    /// </summary>
    /// <param name="action"></param>
    private void Success(UnityAction action)
    {
        curClickCount += 1;
        // The final hit opens the success popup and locks the button; earlier hits move the zone
        // to a new spot.
        if (curClickCount >= clickCount)
        {
            ShowSuccessPop(action);
            sellBtn.interactable = false;
        }
        else
        {
            ResetParam();
        }
        // 倍数百分比
        float startRate = GetRate(sellCount - 1);
        float endRate = GetRate(sellCount);
        float percent = curClickCount * 1.0f / clickCount;
        addition.text = "x" + (startRate + (endRate - startRate) * percent).ToString("0.0");
        fillImage.DOFillAmount(percent, 0.5f);
        sellRemainCount.text = "还需推销" + (clickCount - curClickCount) + "次";
        // 生成五角星
        GenerateStar();
        // 生成弹幕
        GenerateDanmu(true);
        // 动画
        toolImage.transform.DOPunchScale(Vector3.one * 0.3f, 0.4f, 4, 0.4f);
        point.DOPunchScale(Vector3.one * 0.3f, 0.4f, 4, 0.4f);
    }
    private void ShowSuccessPop(UnityAction action)
    {
        Destroy(AudioManager.Instance.PlayAudio("newSellSuccess"), 3);
        // The pointer stays paused until the next Play kills and restarts its tween.
        point.DOPause();
        rotate.gameObject.SetActive(true);
        rotate.DOKill();
        rotate.transform.DOKill();
        // Fades the spinning glow in; the infinite 45-degree incremental loop is killed on the
        // next success.
        rotate.DOFade(0, 0.5f).From();
        rotate.transform.localEulerAngles = new Vector3(0, 0, 0);
        rotate.transform.DOLocalRotate(new Vector3(0f, 0f, 45f), 0.3f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        // The popup waits 1.5 s (scaled time) so the hit effects can finish first.
        StartCoroutine(Delay(1.5f, () => {
            successPop.gameObject.SetActive(true);
            Transform bg = successPop.Find("bg");
            Button claim = bg.Find("claim").GetComponent<Button>();
            Text rate = bg.Find("rate").GetComponent<Text>();
            bg.Find("tool").GetComponent<Image>().sprite = GetNextToolSprite();
            bg.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
            rate.text = "推销成功,收入x" + GetRate(sellCount);
            claim.onClick.RemoveAllListeners();
            claim.onClick.AddListener(() => {
                if (DevelopManager.Instance != null)
                    DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
                successPop.gameObject.SetActive(false);
                // Slides the panel down, hides it, then moves it back up by 500 so the next Play's
                // From() starts from the same resting spot; only after that does the success
                // callback run.
                cellTrans.DOLocalMove(cellTrans.localPosition + Vector3.down * 500, 0.5f).SetEase(Ease.InBack).OnComplete(()=> {
                    cellTrans.gameObject.SetActive(false);
                    cellTrans.localPosition += Vector3.up * 500;
                    action();
                });
            });
        }));
    }
    private void ShowFailPop(UnityAction action)
    {
        Destroy(AudioManager.Instance.PlayAudio("newSellFail"), 3);
        failPop.gameObject.SetActive(true);
        Transform bg = failPop.Find("bg");
        Button claim = bg.Find("claim").GetComponent<Button>();
        Button guideBtn = bg.Find("guideClaim").GetComponent<Button>();
        // Both buttons show the same rate, read from sellCount before Fail's close action
        // increments it.
        Text rate = bg.Find("claim").Find("rate").GetComponent<Text>();
        bg.Find("tool").GetComponent<Image>().sprite = GetNextToolSprite();
        rate.text = "强买强卖,收入x" + GetRate(sellCount);
        bg.Find("guideClaim").Find("rate").GetComponent<Text>().text = "强买强卖,收入x" + GetRate(sellCount);
        bg.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
        claim.onClick.RemoveAllListeners();
        claim.onClick.AddListener(() => {
            if (DevelopManager.Instance != null)
                DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
            // Of the two callbacks passed, one stops the countdown and the other runs the
            // forced-sale action.
            TGManager.Instance.ShowAd(()=> {
                StopCoroutine(reliveIe);
            }, ()=> {
                action();
            });
        });
        // The free guide button is shown only until it is used once; its click skips ShowAd and
        // saves the flag.
        if (!ES3.Load<bool>("sellFailGuide", false))
        {
            guideBtn.gameObject.SetActive(true);
        }
        guideBtn.onClick.RemoveAllListeners();
        guideBtn.onClick.AddListener(() => {
            if (DevelopManager.Instance != null)
                DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
            action();
            guideBtn.gameObject.SetActive(false);
            ES3.Save("sellFailGuide", true);
        });
    }
    /// <summary>
    /// 延迟执行
    /// </summary>
    /// <param name="time"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    private IEnumerator Delay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }
    /// <summary>
    /// 五角星
    /// </summary>
    private void GenerateStar()
    {
        Vector3 startPos = toolImage.transform.position;
        Vector3 targetPos = fillImage.transform.position;
        // Spawns eight stars that each burst to a random point within 100 units, then fly into the
        // fill bar after a random delay of up to 0.2 s and are destroyed.
        for (int i = 0; i < 8; i++)
        {
            Vector3 randomOffset = new Vector3(Random.Range(-100f, 100f), Random.Range(-100f, 100f), 0);
            GameObject go = Instantiate(star, startPos, Quaternion.Euler(Vector3.forward * Random.Range(0, 360)), cellTrans);
            go.transform.DOMove(startPos + randomOffset, 0.3f).OnComplete(()=> {
                go.transform.DOMove(targetPos, 1f).SetEase(Ease.InBack).OnComplete(()=> {
                    Destroy(go);
                }).SetDelay(Random.Range(0f, 0.2f));
            });
            go.transform.DOScale(0, 0.3f).From().SetEase(Ease.OutBack);
        }
    }
    private void GenerateDanmu(bool success)
    {
        string text = "";
        Transform danmuLine = null;
        // LevelData.toolQueue at this index must be a key in both danmu dictionaries, and so must
        // "通用".
        int index = MainManager.Instance.GetPlayIndex(sellCount) - 1;
        string[] toolSuccessDanmu = successDanmu[LevelData.toolQueue[index]];
        string[] commonSuccessDanmu = successDanmu["通用"];
        string[] toolFailDanmu = failDanmu[LevelData.toolQueue[index]];
        string[] commonFailDanmu = failDanmu["通用"];
        if (success)
        {
            // Values 3 to 9 pass, so a success line comes from the tool's own list 7 times in 10;
            // fail lines are split 50/50.
            if (Random.Range(0, 10) > 2)
            {
                text = toolSuccessDanmu[Random.Range(0, toolSuccessDanmu.Length)];
            }
            else
            {
                text = commonSuccessDanmu[Random.Range(0, commonSuccessDanmu.Length)];
            }
            danmuLine = Instantiate(successText, successText.transform.parent).transform;
        }
        else
        {
            if (Random.Range(0, 2) == 0)
            {
                text = toolFailDanmu[Random.Range(0, toolFailDanmu.Length)];
            }
            else
            {
                text = commonFailDanmu[Random.Range(0, commonFailDanmu.Length)];
            }
            danmuLine = Instantiate(failText, failText.transform.parent).transform;
        }
        danmuLine.GetComponent<Text>().text = text;
        // The random height is set in the template's parent space before reparenting; SetParent
        // keeps the world position.
        danmuLine.localPosition = new Vector3(danmuLine.localPosition.x, Random.Range(danmuDown.y, danmuUp.y), danmuLine.localPosition.z);
        danmuLine.SetParent(GameObject.Find("Canvas").transform);
        // Moves left by 300 every 1.5 s indefinitely, and the object is destroyed after 10
        // seconds.
        danmuLine.DOLocalMoveX(danmuLine.localPosition.x - 300, 1.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        Destroy(danmuLine.gameObject, 10);
    }
    private void Fail(UnityAction action)
    {
        failImage.gameObject.SetActive(true);
        failImage.localEulerAngles = Vector3.zero;
        // The fail mark is reset to zero rotation so repeated punches start from the same angle.
        failImage.DOPunchRotation(new Vector3(0, 0, 45), 0.5f, 4, 0.5f);
        point.DOPause();
        GenerateDanmu(false);
        // Locks the button so no further hits or misses count during the 1.5 s delay and the
        // popup.
        sellBtn.interactable = false;
        StartCoroutine(Delay(1.5f, () => {
            // The forced-sale path advances sellCount and then runs the round's success callback.
            // It also sets inLastPlay, so the next Play call returns through its fail callback.
            ShowFailPop(()=> {
                sellCount += 1;
                failPop.gameObject.SetActive(false);
                cellTrans.DOLocalMove(cellTrans.localPosition + Vector3.down * 500, 0.5f).SetEase(Ease.InBack).OnComplete(() => {
                    cellTrans.gameObject.SetActive(false);
                    cellTrans.localPosition += Vector3.up * 500;
                    successAction();
                    inLastPlay = true;
                });
            });
            // When the countdown runs out, the fail callback from Play runs and the panel is
            // hidden.
            reliveIe = StartCoroutine(ReliveTime(() => {
                action();
                cellTrans.gameObject.SetActive(false);
            }));
            // While the fail guide is unfinished, the countdown stops and its ring is hidden, so
            // the player has to use the guide button.
            if (!ES3.Load<bool>("sellFailGuide", false))
            {
                StopCoroutine(reliveIe);
                circleImage.gameObject.SetActive(false);
            }
        }));
    }
    private IEnumerator ReliveTime(UnityAction action)
    {
        float time = 1;
        circleImage.fillAmount = 1;
        float duration = 0;
        while (time > 0)
        {
            yield return null;
            // Dividing deltaTime by 5 empties the ring from 1 to 0 in about five seconds.
            time -= Time.deltaTime / 5;
            circleImage.fillAmount = time;
            duration += Time.deltaTime;
            // Roughly once per second, the claim button and the ring pulse.
            if (duration >= 1)
            {
                failPop.Find("bg").Find("claim").DOPunchScale(Vector3.one * 0.1f, 0.3f, 4, 0.4f);
                circleImage.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 4, 0.4f);
                duration = 0;
            }
        }
        action();
    }
}
