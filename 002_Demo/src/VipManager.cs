/*
 * Singleton that runs VIP visits on the main screen. When the saved level count qualifies, it
 * spawns a VIP customer (or only triggers the entry prompt), shows a pulsing entry button, and
 * opens a reward popup. The popup's Claim button goes through an ad call into a guide scene, and
 * its back button sends the visitor away. Awake publishes the instance, and Start then finds the
 * Canvas objects, so those UI references exist only after Start has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VipManager : MonoBehaviour
{
    private static VipManager instance;

    public static VipManager Instance
    {
        get { return instance; }
    }

    public GameObject vipMan;

    public Transform targetPos;
    public Transform leavePos;
    public Transform birthPos;

    private GameObject vipEnter;
    private GameObject tempVipMan;

    private Transform vipPop;
    /// <summary>
    /// Chooses the man or woman variant and is recomputed by GenerateVipPop from the level count.
    /// </summary>
    private bool isMan = true;


    /// <summary>
    /// The first totalLevel at which VIP visits can happen; later visits come every third level
    /// from here.
    /// </summary>
    private int vipUnlockLevel = 13;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        vipPop = GameObject.Find("Canvas").transform.Find("VipPop");
        vipEnter = GameObject.Find("Canvas").transform.Find("Main").Find("VipEnter").gameObject;
        vipEnter.SetActive(false);
        var enterButton = vipEnter.GetComponentInChildren<Button>(true);
        // Listeners are cleared first so running Init again never stacks duplicate OpenVipPop
        // handlers.
        enterButton.onClick.RemoveAllListeners();
        enterButton.onClick.AddListener(() => { OpenVipPop(); });
    }

    private void GenerateVipMan()
    {
        tempVipMan = Instantiate(vipMan, birthPos.position, Quaternion.identity);
        tempVipMan.GetComponent<VipCustomer>().GotoIdle();
        // Runs the onClick listeners of the child named Button as if it had been clicked.
        vipEnter.transform.Find("Button").GetComponent<Button>().onClick.Invoke();
    }

    private void GenerateVipWoMan()
    {
        vipEnter.transform.Find("Button").GetComponent<Button>().onClick.Invoke();
    }

    public void ShowEnter()
    {
        vipEnter.transform.localScale = Vector3.one;
        vipEnter.SetActive(true);
        // From() makes the scale grow from 0 up to its current 1 with an overshoot, after which
        // the looping pulse starts. It is started by name so HideEnter can stop it by name.
        vipEnter.transform.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack).OnComplete(() =>
        {
            StartCoroutine("VipEnterAnima");
        });
        var fill = vipEnter.transform.Find("Button").Find("fill").GetComponent<Image>();
        fill.fillAmount = 1f;
        // The fill drains linearly over 10 s, the same length as VipCustomer's idle wait.
        fill.DOFillAmount(0f, 10f).SetEase(Ease.Linear);
    }

    private IEnumerator VipEnterAnima()
    {
        vipEnter.transform.localScale = Vector3.one;
        while (true)
        {
            // Each pulse grows to 1.1 over 0.4 s and settles back over 0.2 s, which together fill
            // the 0.6 s wait.
            vipEnter.transform.DOScale(1.1f, 0.4f).SetEase(Ease.InOutQuad).OnComplete(() =>
            {
                vipEnter.transform.DOScale(1f, 0.2f).SetEase(Ease.Linear);
            });
            yield return new WaitForSeconds(0.6f);
        }
    }

    public void HideEnter()
    {
        vipEnter.SetActive(false);
        // Kills tweens on the transform without completing them; the fill tween runs on the Image
        // and is not targeted here.
        vipEnter.transform.DOKill(false);
        StopCoroutine("VipEnterAnima");
    }

    private void OpenVipPop()
    {
        vipPop.gameObject.SetActive(true);
        Transform content;
        // Only the content for the current variant is shown; the other is hidden explicitly.
        if (isMan)
        {
            content = vipPop.Find("contentMan");
            vipPop.Find("contentWoman").gameObject.SetActive(false);
        }
        else
        {
            content = vipPop.Find("contentWoman");
            vipPop.Find("contentMan").gameObject.SetActive(false);
        }

        content.gameObject.SetActive(true);

        content.localScale = Vector3.one;
        content.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack);

        var claimButton = content.Find("Claim").GetComponent<Button>();
        claimButton.onClick.RemoveAllListeners();
        claimButton.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            // On the second callback passed to ShowAd, the guide flag is set and the guide scene
            // is entered.
            TGManager.Instance.ShowAd(() => { }, () =>
            {
                LevelData.Instance.inGuide = true;
                DevelopManager.Instance.EnterGuideScene();
            });
        });
        var backButton = content.Find("back").GetComponent<Button>();
        backButton.onClick.RemoveAllListeners();
        backButton.onClick.AddListener(CloseVipPop);
    }

    private void CloseVipPop()
    {
        vipPop.gameObject.SetActive(false);
        HideEnter();
        // Any visitor still present is sent to the leave point, and the reference is dropped
        // either way.
        if (tempVipMan != null)
        {
            tempVipMan.GetComponent<VipCustomer>().GoToLeave();
        }

        tempVipMan = null;
    }

    private IEnumerator GenerateVipIe()
    {
        // The int overload of Random.Range excludes its max, so this first wait is 5 to 9 whole
        // seconds.
        yield return new WaitForSeconds(UnityEngine.Random.Range(5, 10));

        while (true)
        {
            // Below title level 2 the check repeats every 5 s; otherwise each spawn is followed by
            // a 90 s pause.
            if (ES3.Load("titleLevel", 1) >= 2)
            {
                if (isMan)
                {
                    GenerateVipMan();
                    LevelData.Instance.guideSceneType = 2;
                }
                else
                {
                    // The woman variant waits an extra 10 s before triggering.
                    yield return new WaitForSeconds(10f);
                    GenerateVipWoMan();
                    LevelData.Instance.guideSceneType = 3;
                }

                yield return new WaitForSeconds(90);
            }
            else
            {
                yield return new WaitForSeconds(5f);
            }
        }
    }

    public void GenerateVipPop()
    {
        var totalLevel = ES3.Load("totalLevel", 1);
        if (totalLevel < vipUnlockLevel)
        {
            return;
        }

        // Example: at totalLevel 13 the offset is 0, so it is active and 0/3%2 is 0, giving the
        // man. At 16 it is 3, active, 3/3=1, giving the woman. At 19 it is 6, giving the man
        // again. At 14 it is inactive.
        var levelsSinceUnlock = totalLevel - vipUnlockLevel;
        var canActive = levelsSinceUnlock % 3 == 0;
        // isMan is updated before the activity check, so it changes even on levels that return
        // early.
        isMan = levelsSinceUnlock / 3 % 2 == 0;
        if (!canActive) return;
        // The per-level save key stops a second popup on the same level. It is written only after
        // the experience-popup check passes, so a blocked level can still trigger later.
        if (ES3.Load($"vipHasPop{totalLevel}", false)) return;
        if (TitleManager.Instance.inExpPop) return;
        ES3.Save($"vipHasPop{totalLevel}", true);
        LevelData.Instance.returnMain = true;
        if (isMan)
        {
            GenerateVipMan();
            LevelData.Instance.guideSceneType = 2;
        }
        else
        {
            GenerateVipWoMan();
            LevelData.Instance.guideSceneType = 3;
        }
    }

    //检查当前关卡是否需要生成贵宾弹窗
    public bool CheckHasVip()
    {
        // Uses the same level arithmetic as GenerateVipPop but skips the per-level save key and
        // inExpPop checks. It can therefore be true for a level whose popup already appeared.
        var totalLevel = ES3.Load("totalLevel", 1);
        if (totalLevel < vipUnlockLevel)
        {
            return false;
        }

        var levelsSinceUnlock = totalLevel - vipUnlockLevel;
        return levelsSinceUnlock % 3 == 0;
    }
}
