/*
 * Runs the game's scripted tutorials: the opening story scene and the step-by-step walkthroughs
 * for furniture purchase, skills, training, building ads, timed income and promotion. Other UI
 * code calls the public Step methods as the player opens screens. Most steps spotlight a UI
 * element by pointing the Guide component at a mask RectTransform, shrinking that mask from 10x to
 * 1x with DOTween, then fading in a caption on guideText. Progress that must survive restarts is
 * kept through ES3 (the guideStep int and one bool key per walkthrough). In-session bool fields
 * make the later steps of a walkthrough react only after its first step ran. Story lines advance
 * through coroutines that type the text letter by letter and then wait for a left mouse click.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using UnityEngine.Events;

/// <summary>
/// Scene singleton. Every Transform it uses is looked up once by path in Init, so renaming or
/// moving those Canvas children breaks the guides.
/// </summary>
public class GuideManager : MonoBehaviour
{


    /// <summary>
    /// Assigned in Awake, so Instance is null before this object's Awake has run. If a second
    /// GuideManager wakes later, it replaces the first.
    /// </summary>
    private static GuideManager instance;
    public static GuideManager Instance => instance;

    /// <summary>
    /// Root of the spotlight overlay. Its Guide component is re-targeted by nearly every step, and
    /// hiding this object ends the current spotlight.
    /// </summary>
    private Transform guide;
    private Transform carGuide;
    private Transform carUi;
    private Transform workUi;
    private Transform buildEnterUi;
    private Transform skillEnterUi;
    private Transform upgradeUi;
    /// <summary>
    /// Shared pointing finger, moved onto each spotlighted mask's world position.
    /// </summary>
    private Transform guideFinger;
    /// <summary>
    /// Shared caption object. Steps reposition it vertically relative to the current mask and
    /// replace its text.
    /// </summary>
    private Transform guideText;
    /// <summary>
    /// Shown only while a spotlight mask is shrinking, and turned off in each tween's OnComplete.
    /// </summary>
    private Transform guideMask;

    /// <summary>
    /// Prefab spawned by DazaAnima for the smashing effect and destroyed once the scene swap runs.
    /// </summary>
    public GameObject dazaPs;
    /// <summary>
    /// Story dialogue panels under Canvas/MainLine. Each one holds a Text child that Writer fills
    /// in.
    /// </summary>
    private Transform main1;
    private Transform main2;
    private Transform main3;
    private Transform mainWork;
    //引导标记
    public GameObject bossGuideCamera, bossGuideAnima;
    /// <summary>
    /// One shared "continue" button used by the skill, timed-income and promotion walkthroughs.
    /// Every use removes all listeners before adding its own, so only the current walkthrough's
    /// handler fires.
    /// </summary>
    private Button onlineGuideBtn;

    /// <summary>
    /// Cached by ShowNewBuild while active and reused by DazaAnima after being toggled off.
    /// GameObject.Find could not locate them once they are inactive.
    /// </summary>
    private GameObject newBuild;
    private GameObject oldBuild;
    private GameObject unlockBuild;

    //技能引导
    private bool inSkillGuide = false;
    /// <summary>
    /// Set only when ShowSkillPeixunGuide1 starts the training walkthrough. Gates steps 2 and 3.
    /// </summary>
    [HideInInspector]public  bool inPeixunGuide = false;
    //建筑购买广告引导
    private bool inBuildAdGuide = false;
    //计时收益引导
    private bool inOnlineGuide = false;
    /// <summary>
    /// Set by ShowTitleGuideStep1 after its level check passes. Gates promotion steps 2 and 3.
    /// </summary>
    private bool inTitleGuide = false;
    private void Awake()
    {
        // Instance and the cached Transforms are ready during Awake, so other scripts can call
        // steps from their Start.
        instance = this;
        Init();
    }

    private void Init()
    {
        // GameObject.Find only returns active objects, so "Canvas" must be active at Awake. The
        // child lookups after it also reach inactive children. A missing name gives null and fails
        // with NullReferenceException on first use.
        guide = GameObject.Find("Canvas").transform.Find("Guide");
        carGuide = guide.Find("carGuide");
        carUi = GameObject.Find("Canvas").transform.Find("Main").Find("Car");
        workUi = GameObject.Find("Canvas").transform.Find("Main").Find("Start");
        buildEnterUi = GameObject.Find("Canvas").transform.Find("Main").Find("Build");
        skillEnterUi = GameObject.Find("Canvas").transform.Find("Main").Find("skill");
        guideFinger = guide.Find("GuideFinger").transform;
        guideText = guide.Find("guideText");
        guideMask = GameObject.Find("Canvas").transform.Find("guideMask").transform;
        upgradeUi = GameObject.Find("Canvas").transform.Find("Upgrade").Find("bg");

        Transform mainLine = GameObject.Find("Canvas").transform.Find("MainLine");
        main1 = mainLine.Find("main1");
        main2 = mainLine.Find("main2");
        main3 = mainLine.Find("main3");
        mainWork = mainLine.Find("mainWork");
        onlineGuideBtn = GameObject.Find("Canvas").transform.Find("OnlineGuideBtn").GetComponent<Button>();
    }

    private void Start()
    {
        // A missing key defaults to 1, so a fresh save starts the opening story. guideStep values
        // other than 1 and 2 start nothing here.
        int guideStep = ES3.Load<int>("guideStep",1);
        if (guideStep == 1)
        {
            //第一步
            GameObject.Find("Canvas").transform.Find("Common").gameObject.SetActive(false);
            LevelData.Instance.inGuide = true;
            // Invoke by method name with a short delay, so ShowMain0 runs after this Start has
            // returned.
            Invoke("ShowMain0", 0.02f);
            LevelData.Instance.guideSceneType = 1;
        }
        else if (guideStep == 2)
        {
            //第二步
            Invoke("ShowMain2", 0.02f);
        }
    }

    //运镖引导
    public void ShowCarGuide()
    {
        guide.gameObject.SetActive(true);
        guide.GetComponent<Guide>().SetTarget(carUi.GetComponent<RectTransform>());
        carGuide.gameObject.SetActive(true);
        carUi.gameObject.SetActive(true);
        // From() makes the car slide in from 150 units to the right back to its placed position
        // over 0.6s, with an OutBack overshoot.
        carUi.DOLocalMove(carUi.localPosition + Vector3.right * 150f, 0.6F).From().SetEase(Ease.OutBack);
    }
    public void CloseCarGuide()
    {
        // Guarded so closing does nothing when no spotlight is showing.
        if (guide.gameObject.activeSelf)
        {
            carGuide.gameObject.SetActive(false);
            guide.gameObject.SetActive(false);
        }
    }
    //第一步
    public void ShowMain0()
    {
        // Sets the scene to its intact furniture look before the boss intro plays.
        ShowNewBuild();
        bossGuideCamera.SetActive(true);
        bossGuideAnima.SetActive(true);
        GameObject.Find("Canvas").transform.Find("StartGame").gameObject.SetActive(false);
        GameObject.Find("Canvas").transform.Find("Main").gameObject.SetActive(false);
        GameObject.Find("Scene").transform.Find("guke_new").gameObject.SetActive(false);
        GameObject.Find("CustomLink").transform.Find("cuozao").gameObject.SetActive(false);
        // The first line of the story follows the boss's entrance.
        Invoke("ShowMain1", 3f);
    }

    //开始搓背
    public void ShowMain1()
    {
        // Types the boss's line, then starts listening for clicks to enter the guide scene.
        main1.gameObject.SetActive(true);
        Text text = main1.GetComponentInChildren<Text>();
        string str = "我们老大要搓背, 搓好了重重有赏, 搓不好店给你砸了!";
        StartCoroutine(Writer(str, text, () =>
        {
            // Started by name. The coroutine has no exit, so every later left click calls
            // EnterGuideScene again until it is stopped or this object is destroyed.
            StartCoroutine("CheckEnterGuideLevel");
        }));
    }

    public void ShowMain2()
    {
        // Saved before anything plays, so a restart during this scene resumes at step 3 instead of
        // replaying the smash.
        ES3.Save<int>("guideStep", 3);

        ShowNewBuild();
        main2.gameObject.SetActive(true);
        Text text = main2.GetComponentInChildren<Text>();
        string str = "老大最重要的纹身被搓掉了? ! 我看你的店是不想要了! 给我砸!";
        StartCoroutine(Writer(str, text, () =>
        {
            StartCoroutine("DazaAnima");
        }));
    }

    /// <summary>
    /// Restores the intact-shop look: newBuild hidden, oldBuild shown, unlockBuild hidden, and the
    /// unlocked-area objects shown.
    /// </summary>
    private void ShowNewBuild()
    {
        // Activates the equipment children first, so the named objects below are active and
        // GameObject.Find can return them.
        ShowAllBuild();
        newBuild = GameObject.Find("升级前");
        oldBuild = GameObject.Find("升级后");
        unlockBuild = GameObject.Find("待开发");
        newBuild.SetActive(false);
        oldBuild.SetActive(true);
        unlockBuild.SetActive(false);

        foreach (var go in AreaUnlockManager.Instance.newGos)
        {
            go.SetActive(true);
        }

        // Find is called twice. The second call is reached only when the first found an active
        // "Require".
        if (GameObject.Find("Require"))
        {
            GameObject.Find("Require").SetActive(false);
        }
    }

    public void ShowMain3()
    {
        // Saved on entry, so a restart after this point skips the smash sequence.
        ES3.Save<int>("guideStep", 4);
        main2.gameObject.SetActive(false);
        main3.gameObject.SetActive(true);
        Text text = main3.GetComponentInChildren<Text>();
        string str = "这家店已经破的不成样子了, 兄弟们, 我们撤!";
        StartCoroutine(Writer(str, text, () =>
        {
            // Flow: line typed, then a click hides main3 and shows Mei's line, then after
            // delayTime another click starts CheckFirstPlay.
            StartCoroutine(CheckClick(0, () =>
            {
                float delayTime = 0;
                main3.gameObject.SetActive(false);
                // The lambda captures delayTime as a variable, so CheckClick reads whatever
                // ShowMei has returned by the time the callback runs.
                delayTime = PlotManager.Instance.ShowMei("kuqi", "哥哥咱们店被拆了，员工也没了，呜呜呜......", () =>
                {
                    StartCoroutine(CheckClick(delayTime, () => {
                        // StartCoroutine runs CheckFirstPlay up to its first yield immediately,
                        // and GetMouseButtonDown stays true for the whole frame. So the click that
                        // finished CheckClick is also seen there, and ShowWork runs in that same
                        // frame.
                        StartCoroutine("CheckFirstPlay");
                    }));
                });
            }));
        }));
    }

    public void ShowWork()
    {
        // Step 5 is the last guideStep value written in this class.
        ES3.Save<int>("guideStep", 5);
        guide.gameObject.SetActive(true);
        // Spotlights the mask child of Main/Start rather than the button itself.
        guide.GetComponent<Guide>().SetTarget(workUi.Find("mask").GetComponent<RectTransform>());
        mainWork.gameObject.SetActive(true);
    }
    public void HideWork()
    {
        // Hides mainWork and the overlay only if the overlay is currently active.
        if (guide.gameObject.activeSelf)
        {
            mainWork.gameObject.SetActive(false);
            guide.gameObject.SetActive(false);
        }
    }

    IEnumerator CheckEnterGuideLevel()
    {
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                DevelopManager.Instance.EnterGuideScene();
            }
            yield return null;
        }
    }

    IEnumerator DazaAnima()
    {
        // The smash effect plays for 2 seconds before the screen is masked.
        GameObject go = Instantiate(dazaPs);
        yield return new WaitForSeconds(2);
        // The callback runs whenever ShowMask invokes it. It swaps the scene to the smashed look
        // (newBuild and unlockBuild on, oldBuild and new-area objects off), then lifts the mask.
        DevelopManager.Instance.ShowMask(() =>
        {
            Destroy(go);
            // Re-activates the equipment children before toggling the cached building objects.
            ShowAllBuild();
            newBuild.SetActive(true);
            oldBuild.SetActive(false);
            unlockBuild.SetActive(true);

            foreach (var newGo in AreaUnlockManager.Instance.newGos)
            {
                newGo.SetActive(false);
            }
            DevelopManager.Instance.HideMask();
        });
        // Waits a fixed second after calling ShowMask, without waiting for its callback to have
        // run.
        yield return new WaitForSeconds(1);
        float delayTime = 0;
        main2.gameObject.SetActive(false);
        delayTime = PlotManager.Instance.ShowMei("kuqi", "不要啊，哥哥咱们店被砸了。", () =>
        {
            StartCoroutine(CheckClick(delayTime, () =>
            {
                // ShowMain3 hides main2 again and saves guideStep 4 before Mei's portrait is
                // hidden.
                ShowMain3();
                PlotManager.Instance.HideMei();
            }));
        });
    }

    /// <summary>
    /// Waits for one left click, then clears Mei and moves to the work spotlight, ending the
    /// coroutine.
    /// </summary>
    IEnumerator CheckFirstPlay()
    {
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                PlotManager.Instance.HideMei();
                ShowWork();
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Ignores clicks for delay seconds, then runs action on the first frame the left button goes
    /// down, exactly once. Example: with delay 1.5, a click at 1.0s does nothing and the next click
    /// after 1.5s fires.
    /// </summary>
    IEnumerator CheckClick(float delay, UnityAction action)
    {
        yield return new WaitForSeconds(delay);
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                action.Invoke();
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Reveals content one character at a time: curLength starts at 1, so a 10-character string
    /// gets ten updates about 0.08s apart (about 0.8s), and then action runs. An empty string skips
    /// the loop and runs action at once, leaving the text unchanged.
    /// </summary>
    IEnumerator Writer(string content, Text text, UnityAction action)
    {
        int strLength = content.Length;
        int curLength = 1;
        while (curLength <= strLength)
        {
            text.text = content.Substring(0, curLength);
            curLength += 1;
            // Each character plays the "guideText" sound, and the object PlayAudio returns is
            // destroyed after 3 seconds.
            Destroy(AudioManager.Instance.PlayAudio("guideText"), 3);
            yield return new WaitForSeconds(0.08f);
        }
        action.Invoke();
    }


    /// <summary>
    /// Pairs newEquip[i] with oldEquip[i] by index, so oldEquip needs at least as many entries as
    /// newEquip.
    /// </summary>
    private void ShowAllBuild()
    {
        Transform[] newEquip = DevelopManager.Instance.newEquip;
        Transform[] oldEquip = DevelopManager.Instance.oldEquip;

        for (int i = 0; i < newEquip.Length; i++)
        {
            // The limit of 10 is fixed here and is not read from the child count of newEquip[i].
            for (int j = 0; j < 10; j++)
            {
                // GetChild throws for an index past the child count, so each newEquip group needs
                // at least 10 children. Old groups are protected by the childCount check below.
                newEquip[i].GetChild(j).gameObject.SetActive(true);
                if (j < oldEquip[i].childCount)
                {
                    oldEquip[i].GetChild(j).gameObject.SetActive(true);
                }
            }
        }
    }

    public void ShowBuildPurchaseGuideStep1()
    {
        // Owning the first furniture item (equip0_0) counts as having finished this walkthrough,
        // so it is marked done and skipped.
        if (ES3.Load<bool>("equip0_0",false))
        {
            ES3.Save<bool>("buildPurchaseGuide", true);
        }

        if (ES3.Load<bool>("buildPurchaseGuide", false))
            return;


        // Waits until the player can afford the first item. Example: money 80 and
        // allEquipPrice[0][0] 100 returns without starting, so a later call can try again.
        if (ES3.Load<int>("money", 0) < LevelData.Instance.allEquipPrice[0][0])
        {
            return;
        }
        LevelData.Instance.returnMain = true;
        float delayTime = 0;
        delayTime = PlotManager.Instance.ShowMei("wunai", "哥哥，咱们店现在破破烂烂的都没人来了，赚了钱先装修下店铺吧!", () =>
        {
            StartCoroutine(CheckClick(delayTime, () =>
            {
                PlotManager.Instance.HideMei();
                guide.gameObject.SetActive(true);

                Transform mask = buildEnterUi.Find("mask");
                // Spotlight pattern: the mask starts at 10x scale and shrinks to 1x over 0.7s with
                // OutQuad. guideMask is shown only during the shrink, and the finger sits on the
                // mask's position.
                mask.localScale = Vector3.one * 10;
                guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
                guideFinger.gameObject.SetActive(true);
                guideFinger.position = mask.position;
                guideMask.gameObject.SetActive(true);
                guideText.gameObject.SetActive(false);
                mask.DOScale(1f, 0.7f).OnComplete(() =>
                {
                    guideMask.gameObject.SetActive(false);

                    guideText.gameObject.SetActive(true);
                    // Caption placed 0.5 world units below the mask, keeping its own x and z.
                    guideText.position = new Vector3(guideText.position.x, mask.position.y -0.5f, guideText.position.z);
                    guideText.GetComponent<Text>().text = "这里可以对店铺进行装修和改造";
                    // Color is set to opaque white first, so DOFade(0).From() fades the caption in
                    // from alpha 0 to 1 over 0.3s.
                    guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
                    guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
                }).SetEase(Ease.OutQuad);
            }));
        });

    }

    public void ShowBuildPurchaseGuideStep2()
    {
        // Steps 2 to 5 stop once buildPurchaseGuide is saved, which only happens in step 5 or via
        // the equip0_0 check in step 1.
        if (ES3.Load<bool>("buildPurchaseGuide", false))
            return;
        guide.gameObject.SetActive(true);
        // Spotlights the first entry in equipList.
        Transform mask = upgradeUi.Find("equipList").GetChild(0).Find("mask");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideFinger.gameObject.SetActive(true);
        guideFinger.position = mask.position;
        guideMask.gameObject.SetActive(true);
        guideText.gameObject.SetActive(false);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);

            guideText.gameObject.SetActive(true);
            guideText.position = new Vector3(guideText.position.x, mask.position.y -0.3f, guideText.position.z);
            guideText.GetComponent<Text>().text = "选中即可对对应的物件进行装修操作";
            guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
        }).SetEase(Ease.OutQuad);
        // Turned off while the guide runs. Step 5 sets it back to true, and ShowBuildAdGuideStep2
        // and Step5 toggle it the same way.
        upgradeUi.Find("equipArea").Find("qiantai").Find("selected").GetComponent<Canvas>().overrideSorting = false;
    }

    public void ShowBuildPurchaseGuideStep3()
    {
        if (ES3.Load<bool>("buildPurchaseGuide", false))
            return;
        guide.gameObject.SetActive(true);
        Transform mask = upgradeUi.Find("upgradeBtn").Find("mask");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideFinger.gameObject.SetActive(true);
        guideFinger.position = mask.position;
        guideMask.gameObject.SetActive(true);
        guideText.gameObject.SetActive(false);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);

            guideText.gameObject.SetActive(true);
            // An offset of 0 puts the caption level with the upgrade button's mask.
            guideText.position = new Vector3(guideText.position.x, mask.position.y -0f, guideText.position.z);
            guideText.GetComponent<Text>().text = "赚到钱就可以购买新的家具";
            guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
        }).SetEase(Ease.OutQuad);
        upgradeUi.Find("equipArea").Find("qiantai").Find("selected").GetComponent<Canvas>().overrideSorting = false;
    }

    public void ShowBuildPurchaseGuideStep4()
    {
        if (ES3.Load<bool>("buildPurchaseGuide", false))
            return;
        // Points at the back button with its own finger object instead of the shared spotlight.
        upgradeUi.Find("backBtn").Find("mask").Find("finger").gameObject.SetActive(true);
        guide.gameObject.SetActive(false);
        guideText.gameObject.SetActive(false);
    }

    public void ShowBuildPurchaseGuideStep5()
    {
        if (ES3.Load<bool>("buildPurchaseGuide", false))
            return;

        // Marked done before the closing dialogue, so repeat calls return early even if the player
        // never clicks through.
        ES3.Save<bool>("buildPurchaseGuide", true);

        upgradeUi.Find("backBtn").Find("mask").Find("finger").gameObject.SetActive(false);
        // The work button finger is shown so the next action points at starting work.
        ShowWorkFinger();
        upgradeUi.Find("equipArea").Find("qiantai").Find("selected").GetComponent<Canvas>().overrideSorting = true;




        float delayTime = 0;
        delayTime = PlotManager.Instance.ShowMei("jidong", "哇!这么大的桌子，太舒服了!谢谢哥哥，哥哥继续加油呀!", () =>
        {
            StartCoroutine(CheckClick(delayTime, () =>
            {
                PlotManager.Instance.HideMei();
                // Leaving to the start page happens only after the click that closes Mei's line.
                DevelopManager.Instance.EnterStartPage();
            }));
        });
    }

    public void ShowWorkFinger()
    {
        // Showing activates the object directly, while hiding goes through FingerAnima.HideFinger.
        workUi.Find("GuideFinger").gameObject.SetActive(true);
    }
    public void HideWorkFinger()
    {
        workUi.Find("GuideFinger").GetComponent<FingerAnima>().HideFinger();
    }

    public void ShowSkillGuideStep1()
    {
        if (ES3.Load<bool>("SkillGuide", false))
            return;
        // Players already past total level 7 have the skill walkthrough marked done without seeing
        // it. Example: totalLevel 8 saves SkillGuide true and returns.
        if (ES3.Load<int>("totalLevel", 1) > 7)
        {
            ES3.Save<bool>("SkillGuide", true);
            return;
        }


        LevelData.Instance.returnMain = true;
        // Set before the dialogue, so the later skill steps react even if the player has not
        // clicked through yet.
        inSkillGuide = true;
        float delayTime = 0;
        delayTime = PlotManager.Instance.ShowMei("guwu", "哥哥，你的技能熟练度已经满了，现在可以去提升了!", () =>
        {
            StartCoroutine(CheckClick(delayTime, () =>
            {
                PlotManager.Instance.HideMei();
                guide.gameObject.SetActive(true);

                Transform mask = skillEnterUi.Find("mask");
                mask.localScale = Vector3.one * 10;
                guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
                guideFinger.gameObject.SetActive(true);
                guideFinger.position = mask.position;
                guideMask.gameObject.SetActive(true);
                guideText.gameObject.SetActive(false);
                mask.DOScale(1f, 0.7f).OnComplete(() =>
                {
                    guideMask.gameObject.SetActive(false);

                    guideText.gameObject.SetActive(true);
                    guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.5f, guideText.position.z);
                    guideText.GetComponent<Text>().text = "点击这里，可以看到技能详情";
                    guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
                    guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
                }).SetEase(Ease.OutQuad);
            }));
        });
    }

    public void ShowSkillGuideStep1_1()
    {
        if (!inSkillGuide)
            return;
        if (ES3.Load<bool>("SkillGuide", false))
            return;
        guide.gameObject.SetActive(true);
        guideFinger.gameObject.SetActive(false);
        // Full path lookup each call. It throws if Canvas/Skill/bg/downBg/toolBg/mask is missing.
        Transform mask = GameObject.Find("Canvas").transform.Find("Skill").Find("bg").Find("downBg").Find("toolBg").Find("mask");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideMask.gameObject.SetActive(true);
        guideText.gameObject.SetActive(false);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);
                   
            guideText.gameObject.SetActive(true);
            guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.1f, guideText.position.z);
            guideText.GetComponent<Text>().text = "服务顾客即可提升对应技能的熟练度，达到满值即可升级，提升收入与好评";
            guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
        }).SetEase(Ease.OutQuad);
        // The shared continue button advances to Step1_2 and hides itself, so one click moves one
        // step.
        onlineGuideBtn.gameObject.SetActive(true);
        onlineGuideBtn.onClick.RemoveAllListeners();
        onlineGuideBtn.onClick.AddListener(() =>
        {
            ShowSkillGuideStep1_2();
            onlineGuideBtn.gameObject.SetActive(false);
        });
    }

    void ShowSkillGuideStep1_2()
    {
        if (!inSkillGuide)
            return;
        if (ES3.Load<bool>("SkillGuide", false))
            return;
        guide.gameObject.SetActive(false);
        // The SkillManager finger replaces the spotlight for the next tap.
        SkillManager.Instance.ShowGuideFinger(true);

    }

    public void ShowSkillGuideStep2(int index)
    {
        if (!inSkillGuide)
            return;
        if (ES3.Load<bool>("SkillGuide", false))
            return;
        guide.gameObject.SetActive(true);
        // index 1 and 2 highlight normalBtnMask and index 3 highlights timeBtnMask. Any other
        // index highlights normalBtnMask and leaves the caption's earlier text in place.
        Transform mask = GameObject.Find("Canvas").transform.Find("Skill").Find("bg").Find("downBg").Find("normalBtnMask");
        if (index == 3)
        {
            mask = GameObject.Find("Canvas").transform.Find("Skill").Find("bg").Find("downBg").Find("timeBtnMask");
        }
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideMask.gameObject.SetActive(true);
        guideText.gameObject.SetActive(false);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);
                   
            guideText.gameObject.SetActive(true);
            guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.1f, guideText.position.z);
            if (index == 1)
            {
                guideText.GetComponent<Text>().text = "也可以花费金钱对技能进行训练，来快速提升熟练度";
            }
            else if (index == 2)
            {
                guideText.GetComponent<Text>().text = "熟练度达到满值后可以提升技能";
            }
            else if (index == 3)
            {
                guideText.GetComponent<Text>().text = "技能升级需要一定的等待时间，点击加速可以跳过";
            }
            guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
            SkillManager.Instance.ShowGuideFinger(true);
        }).SetEase(Ease.OutQuad);
    }

    public void ShowSkillGuideStep4()
    {
        // The overlay, caption and skill finger are cleared before the checks, so this also tidies
        // up when no skill walkthrough is running.
        guide.gameObject.SetActive(false);
        guideText.gameObject.SetActive(false);
        SkillManager.Instance.ShowGuideFinger(false);
        if (!inSkillGuide)
            return;
        if (ES3.Load<bool>("SkillGuide", false))
            return;
        // inSkillGuide stays true, but the saved flag makes every skill step return early from now
        // on.
        ES3.Save<bool>("SkillGuide", true);
    }

    void DelaySkillBack()
    {
        guide.gameObject.SetActive(true);
        // Spotlights the Skill screen's back button. Unlike the other steps it never turns
        // guideMask on, it only turns it off after the shrink.
        Transform mask = GameObject.Find("Canvas").transform.Find("Skill").Find("bg").Find("back").Find("mask");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideFinger.gameObject.SetActive(true);
        guideFinger.position = mask.position;
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);
        }).SetEase(Ease.OutQuad);
    }

    public void ShowSkillGuideStep5()
    {
        if (!inSkillGuide)
            return;
        if (ES3.Load<bool>("SkillGuide", false))
            return;
        // Saved before hiding the overlay. Unlike Step4, the overlay stays visible when this
        // returns early.
        ES3.Save<bool>("SkillGuide", true);
        guide.gameObject.SetActive(false);
        ShowWorkFinger();
    }

    public void ShowSkillPeixunGuide1()
    {
        // If the first tool is on cooldown, nothing happens and inPeixunGuide keeps its previous
        // value.
        if (SkillRemainTimeManager.Instance.CheckOneInCd(0))
            return;
        // Cleared before the checks, so a failed condition leaves steps 2 and 3 inert.
        inPeixunGuide = false;
        // All must hold: unsettled money above 0, walkthrough not done, first tool level at least
        // 3, no experience popup, and no VIP. Example: toolLevel0 at 2 means no walkthrough.
        if (LevelData.Instance.settleMoney > 0 && !ES3.Load<bool>("peixunGuide", false) && ES3.Load<int>("toolLevel"+0, 1) >= 3 && !TitleManager.Instance.inExpPop
            && !VipManager.Instance.CheckHasVip())
        {
            LevelData.Instance.returnMain = true;
            inPeixunGuide = true;
            float delayTime = 0;
            delayTime = PlotManager.Instance.ShowMei("guwu", "哥哥，你现在可以去参加技能培训了，可以更快的提升技能哦", () =>
            {
                StartCoroutine(CheckClick(delayTime, () =>
                {
                    PlotManager.Instance.HideMei();
                    guide.gameObject.SetActive(true);

                    Transform mask = skillEnterUi.Find("mask");
                    mask.localScale = Vector3.one * 10;
                    guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
                    guideFinger.gameObject.SetActive(true);
                    guideFinger.position = mask.position;
                    guideMask.gameObject.SetActive(true);
                    guideText.gameObject.SetActive(false);
                    mask.DOScale(1f, 0.7f).OnComplete(() =>
                    {
                        guideMask.gameObject.SetActive(false);

                        guideText.gameObject.SetActive(true);
                        guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.5f, guideText.position.z);
                        guideText.GetComponent<Text>().text = "点击这里，可以看到技能详情";
                        guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
                        guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
                    }).SetEase(Ease.OutQuad);
                }));
            });
        }
    }

    public void ShowSkillPeixunGuide2()
    {
        if (!inPeixunGuide)
            return;
        if (ES3.Load<bool>("peixunGuide", false))
            return;
        guide.gameObject.SetActive(true);
        Transform mask = GameObject.Find("Canvas").transform.Find("Skill").Find("bg").Find("downBg").Find("normalBtnMask");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideMask.gameObject.SetActive(true);
        guideText.gameObject.SetActive(false);
        // The finger is hidden here, so only the spotlight and caption mark the training button.
        guideFinger.gameObject.SetActive(false);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);

            guideText.gameObject.SetActive(true);
            guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.1f, guideText.position.z);
            guideText.GetComponent<Text>().text = "培训可以提升技能熟练度，培训次数用尽后需要等待时间恢复";
            guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
        }).SetEase(Ease.OutQuad);
    }

    public void ShowSkillPeixunGuide3()
    {
        if (!inPeixunGuide)
            return;
        if (ES3.Load<bool>("peixunGuide", false))
            return;
        // Saving the flag and clearing inPeixunGuide end the walkthrough before the skill screen
        // refreshes its training unlock state.
        ES3.Save<bool>("peixunGuide", true);
        inPeixunGuide = false;
        guide.gameObject.SetActive(false);
        guideText.gameObject.SetActive(false);
        SkillManager.Instance.UpdatePeixunUnlock();
    }

    public void ShowBuildAdGuideStep1()
    {
    }
    public void ShowBuildAdGuideStep2()
    {
        if (!inBuildAdGuide)
            return;
        if (ES3.Load<bool>("buildAdGuide", false))
            return;
        guide.gameObject.SetActive(true);
        // GetChild(8) is the ninth equipList entry, so the list needs at least nine children.
        Transform mask = upgradeUi.Find("equipList").GetChild(8).Find("mask");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideMask.gameObject.SetActive(true);
        // The finger is moved before the shrink and moved again when it ends, because the mask's
        // position is read at both times.
        guideFinger.position = mask.position;
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);
            guideFinger.gameObject.SetActive(true);
            guideFinger.position = mask.position;
        }).SetEase(Ease.OutQuad);
        upgradeUi.Find("equipArea").Find("qiantai").Find("selected").GetComponent<Canvas>().overrideSorting = false;
    }
    public void ShowBuildAdGuideStep3()
    {
        if (!inBuildAdGuide)
            return;
        if (ES3.Load<bool>("buildAdGuide", false))
            return;
        guide.gameObject.SetActive(true);
        Transform mask = upgradeUi.Find("upgradeBtn").Find("mask");
        // Also activates the ad-specific overlay on the upgrade button.
        upgradeUi.Find("upgradeBtnAdGuide").gameObject.SetActive(true);
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideFinger.gameObject.SetActive(true);
        guideFinger.position = mask.position;
        guideMask.gameObject.SetActive(true);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);
        }).SetEase(Ease.OutQuad);
    }
    public void ShowBuildAdGuideStep4()
    {
        if (!inBuildAdGuide)
            return;
        if (ES3.Load<bool>("buildAdGuide", false))
            return;
        guide.gameObject.SetActive(true);
        Transform mask = upgradeUi.Find("backBtn").Find("mask");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideFinger.gameObject.SetActive(true);
        guideFinger.position = mask.position;
        guideMask.gameObject.SetActive(true);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);
        }).SetEase(Ease.OutQuad);
    }
    public void ShowBuildAdGuideStep5()
    {
        if (!inBuildAdGuide)
            return;
        if (ES3.Load<bool>("buildAdGuide", false))
            return;
        // Clears the session flag and saves the done flag, then returns the pointer to the work
        // button.
        inBuildAdGuide = false;
        ES3.Save<bool>("buildAdGuide", true);
        guide.gameObject.SetActive(false);
        ShowWorkFinger();
        upgradeUi.Find("equipArea").Find("qiantai").Find("selected").GetComponent<Canvas>().overrideSorting = true;
    }

    public void ShowOnlineGuideStep1()
    {
        // Players above title level 4 have this walkthrough marked done. Example: titleLevel 5
        // saves OnlineGuide true and the check below returns.
        if (ES3.Load<int>("titleLevel", 1) > 4)
        {
            ES3.Save<bool>("OnlineGuide", true);
        }
        if (ES3.Load<bool>("OnlineGuide", false))
            return;

        float delayTime = 0;
        delayTime = PlotManager.Instance.ShowMei("jidong", "哥哥，咱们现在有淋浴区了!你忙的时候，店铺也能有收益了!", () =>
        {
            StartCoroutine(CheckClick(delayTime, () =>
            {
                PlotManager.Instance.HideMei();
                inOnlineGuide = true;
                guide.gameObject.SetActive(true);

                Transform mask = GameObject.Find("Canvas").transform.Find("Main").Find("OnlineEnter").Find("mask");
                mask.localScale = Vector3.one * 10;
                guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
                guideText.gameObject.SetActive(true);
                // This first placement is hidden straight away. The visible position is set after
                // the shrink, 0.2 above the mask.
                guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.3f, guideText.position.z);
                guideMask.gameObject.SetActive(true);
                guideText.gameObject.SetActive(false);
                mask.DOScale(1f, 0.7f).OnComplete(() =>
                {
                    guideMask.gameObject.SetActive(false);
                   
                    guideText.gameObject.SetActive(true);
                    guideText.position = new Vector3(guideText.position.x, mask.position.y + 0.2f, guideText.position.z);
                    guideText.GetComponent<Text>().text = "恭喜晋升,现在小店可以自行营业产生收益了!";
                    guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
                    guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
                }).SetEase(Ease.OutQuad);
            }));
        });
    }
    public void ShowOnlineGuideStep2()
    {
        if (!inOnlineGuide)
            return;
        if (ES3.Load<bool>("OnlineGuide", false))
            return;
        guide.gameObject.SetActive(true);

        // Spotlights the first section of the timed-income popup. The continue button then leads
        // to mask2.
        Transform mask = GameObject.Find("Canvas").transform.Find("OnlinePop").Find("content").Find("mask1");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideText.gameObject.SetActive(true);
        guideMask.gameObject.SetActive(true);
        guideText.gameObject.SetActive(false);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);

            guideText.gameObject.SetActive(true);
            guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.1f, guideText.position.z);
            guideText.GetComponent<Text>().text = "这是店铺当前的营收效益,可以通过装修来提升";
            guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
        }).SetEase(Ease.OutQuad);
        onlineGuideBtn.gameObject.SetActive(true);
        onlineGuideBtn.onClick.RemoveAllListeners();
        // Replaces any earlier listener, so this click runs step 3 and leaves the button visible
        // for the final click.
        onlineGuideBtn.onClick.AddListener(() =>
        {
            ShowOnlineGuideStep3();
        });
    }

    public void ShowOnlineGuideStep3()
    {
        if (!inOnlineGuide)
            return;
        if (ES3.Load<bool>("OnlineGuide", false))
            return;
        guide.gameObject.SetActive(true);
        Transform mask = GameObject.Find("Canvas").transform.Find("OnlinePop").Find("content").Find("mask2");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideText.gameObject.SetActive(true);
        guideMask.gameObject.SetActive(true);
        guideText.gameObject.SetActive(false);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);

            guideText.gameObject.SetActive(true);
            guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.7f, guideText.position.z);
            guideText.GetComponent<Text>().text = "这是当前累计经营的时间和收益,要记得经常回来领取哦";
            guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
        }).SetEase(Ease.OutQuad);
        // Swaps the listener again. The next click closes everything, and only then is OnlineGuide
        // saved.
        onlineGuideBtn.onClick.RemoveAllListeners();
        onlineGuideBtn.onClick.AddListener(() =>
        {
            onlineGuideBtn.gameObject.SetActive(false);
            guide.gameObject.SetActive(false);
            guideText.gameObject.SetActive(false);
            ES3.Save<bool>("OnlineGuide", true);
        });
    }

    public void ShowTitleGuideStep1()
    {
        if (ES3.Load<bool>("titleGuide", false))
            return;
        // Players above total level 5 have the promotion walkthrough marked done without seeing
        // it.
        if(ES3.Load<int>("totalLevel", 1) > 5)
        {
            ES3.Save<bool>("titleGuide", true);
            return;
        }
        LevelData.Instance.returnMain = true;
        inTitleGuide = true;
        float delayTime = 0;
        delayTime = PlotManager.Instance.ShowMei("jidong", "哥哥，顾客们好评不断，现在可以去晋升了，晋升后可以解锁新的区域和技能!", () =>
        {
            // Waits half of Mei's returned delay before accepting the click. Example: 2s becomes
            // 1s.
            StartCoroutine(CheckClick(delayTime / 2, () =>
            {
                PlotManager.Instance.HideMei();
                guide.gameObject.SetActive(true);

                // Spotlights the title icon in Canvas/Common, so that panel must be active for its
                // mask to be visible.
                Transform mask = GameObject.Find("Canvas").transform.Find("Common").Find("bg").Find("title").Find("Image").Find("mask");
                mask.localScale = Vector3.one * 10;
                guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
                guideFinger.gameObject.SetActive(true);
                guideFinger.position = mask.position;
                guideMask.gameObject.SetActive(true);
                guideText.gameObject.SetActive(false);
                mask.DOScale(1f, 0.7f).OnComplete(() =>
                {
                    guideMask.gameObject.SetActive(false);

                    guideText.gameObject.SetActive(true);
                    guideText.position = new Vector3(guideText.position.x, mask.position.y + 0.2f, guideText.position.z);
                    guideText.GetComponent<Text>().text = "点击这里可以进入晋升界面";
                    guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
                    guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
                }).SetEase(Ease.OutQuad);
            }));
        });
    }

    public void ShowTitleGuideStep2()
    {
        if (!inTitleGuide)
            return;
        if (ES3.Load<bool>("titleGuide", false))
            return;
        guide.gameObject.SetActive(true);

        Transform mask = GameObject.Find("Canvas").transform.Find("Title").Find("bg").Find("requireBg").Find("mask");
        mask.localScale = Vector3.one * 10;
        guide.GetComponent<Guide>().SetTarget(mask.GetComponent<RectTransform>());
        guideMask.gameObject.SetActive(true);
        guideText.gameObject.SetActive(false);
        guideFinger.gameObject.SetActive(false);
        mask.DOScale(1f, 0.7f).OnComplete(() =>
        {
            guideMask.gameObject.SetActive(false);

            guideText.gameObject.SetActive(true);
            // Caption placed 0.7 below the requirement panel's mask.
            guideText.position = new Vector3(guideText.position.x, mask.position.y - 0.7f, guideText.position.z);
            guideText.GetComponent<Text>().text = "好评度达到满值，并且满足晋升条件即可晋升";
            guideText.GetComponent<Text>().color = new Color(1, 1, 1, 1);
            guideText.GetComponent<Text>().DOFade(0, 0.3f).From();
        }).SetEase(Ease.OutQuad);
        onlineGuideBtn.gameObject.SetActive(true);
        onlineGuideBtn.onClick.RemoveAllListeners();
        onlineGuideBtn.onClick.AddListener(() =>
        {
            ShowTitleGuideStep3();
            onlineGuideBtn.gameObject.SetActive(false);
        });
    }

    public void ShowTitleGuideStep3()
    {
        if (!inTitleGuide)
            return;
        if (ES3.Load<bool>("titleGuide", false))
            return;
        ES3.Save<bool>("titleGuide", true);
        guide.gameObject.SetActive(false);

        // After saving, the finger on the Title screen's upgrade button takes over from the
        // spotlight.
        GameObject.Find("Canvas").transform.Find("Title").Find("bg").Find("upgrade").Find("mask").Find("GuideFinger").gameObject.SetActive(true);
    }

    /// <summary>
    /// Public toggle for the overlay that is otherwise shown only during spotlight shrinks.
    /// </summary>
    public void ShowGuideMask(bool show)
    {
        guideMask.gameObject.SetActive(show);
    }

    
    //遮罩被遮挡
    void HideGuideMask()
    {
        guideMask.gameObject.SetActive(false);
    }

    void Update()
    {
      // Each press of A replays Mei's thank-you line, with an empty callback.
      if (Input.GetKeyDown(KeyCode.A))
        {
          PlotManager.Instance.ShowMei("jidong", "哇!这么大的桌子，太舒服了!谢谢哥哥，哥哥继续加油呀!", () =>
          {
          });
        }

    }
}
