/*
 * Runs a two-step bath minigame in a milk or a wine variant, chosen by isMilk. Start finds the
 * guide and calls Init, which looks up the child objects, the step-1 controller and the skin
 * material. Start then deactivates the object until Play or GuidePlay brings it back. In step 1,
 * CheckStep1Progress raises personCounter's RatioA toward a target that depends on body type, then
 * switches to step 2. In step 2, CheckStep2Progress waits for RatioA to fall to a lower target,
 * with timed fallbacks near the end. Both checks scale the shared progress bar from the baseline
 * stored by SetStartRatioA, and FinishPlay fades the person out and passes control to the end
 * check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using PaintIn3D.Examples;

public class MilkBathManager : MonoBehaviour
{
    private GameObject person;
    private GameObject wineSkin;
    private GameObject step1;
    private GameObject step2;
    /// <summary>
    /// Both steps use this counter's RatioA as their only measure of progress and of completion.
    /// </summary>
    public P3dChannelCounter personCounter;
    public P3dChannelCounter skinCounter;

    private ParticleSystem step1fx;

    private WineController wineController;
    private WineHandController handController;

    [HideInInspector]
    public int cellLevel = -1;

    [HideInInspector]
    public Transform wineBirthPos;
    [HideInInspector]
    public Transform wineInitPos;
    [HideInInspector]
    public Transform leftBirthPos;
    [HideInInspector]
    public Transform rightBirthPos;

    /// <summary>
    /// Init, Play, CheckStep1Progress and ShowGuide read this flag. Changing it after Init leaves
    /// the step-1 controller and material from the earlier choice until Init runs again.
    /// </summary>
    public bool isMilk = false;
    public Material milkSkinMat;
    public Material wineSkinMat;
    public SkinnedMeshRenderer skinRenderer;

    [HideInInspector]
    public Transform boundUp;
    [HideInInspector]
    public Transform boundDown;
    [HideInInspector]
    public Transform boundLeft;
    [HideInInspector]
    public Transform boundRight;

    private SpriteRenderer fillSprite_wine;
    private SpriteRenderer fillSprite_milk;
    private SpriteRenderer fillSprite_hand;

    private Image fillImage;

    private GameObject guideGo;

    private Transform tempCucao;

    /// <summary>
    /// Both progress formulas measure distance from this baseline, so it has to be captured before
    /// the first check of each run.
    /// </summary>
    private float startRatioA = 0.0f;

    private void Awake()
    {
       
    }

    public void Init()
    {
        person = transform.Find("person").gameObject;
        step1 = transform.Find("Step1").gameObject;
        step2 = transform.Find("Step2").gameObject;
        step1fx = transform.Find("step1fx").GetComponent<ParticleSystem>();
        // Only the chosen liquid's child stays active, and its WineController drives step 1.
        if (isMilk == true)
        {
            wineController = step1.transform.Find("milk").GetComponent<WineController>();
            skinRenderer.material = milkSkinMat;
            step1.transform.Find("wine").gameObject.SetActive(false);
            step1.transform.Find("milk").gameObject.SetActive(true);
        }
        else
        {
            wineController = step1.transform.Find("wine").GetComponent<WineController>();
            skinRenderer.material = wineSkinMat;
            step1.transform.Find("wine").gameObject.SetActive(true);
            step1.transform.Find("milk").gameObject.SetActive(false);
        }
        
        handController = step2.GetComponent<WineHandController>();
        wineBirthPos = step1.transform.Find("birthPos");
        wineInitPos = step1.transform.Find("initPos");
        leftBirthPos = step2.transform.Find("LeftBirthPos");
        rightBirthPos = step2.transform.Find("RightBirthPos");
        boundUp = transform.Find("bound").Find("up");
        boundDown = transform.Find("bound").Find("down");
        boundLeft = transform.Find("bound").Find("left");
        boundRight = transform.Find("bound").Find("right");

        // The bar is found through the scene-wide Canvas rather than under this object, so a
        // Canvas with Progress/fill must exist when Init runs.
        fillImage = GameObject.Find("Canvas").transform.Find("Progress").Find("fill").GetComponent<Image>();
    }

    /// <summary>
    /// The three updaters do the same thing. Image clamps fillAmount to 0–1, so a p below 0 or
    /// above 1 from the checks shows as an empty or a full bar.
    /// </summary>
    private void UpdateFillWine(float percent)
    {
        fillImage.fillAmount = percent; 
    }

    private void UpdateFillMilk(float percent)
    {
        fillImage.fillAmount = percent; 
    }

    private void UpdateFillHand(float percent)
    {
        fillImage.fillAmount = percent;
    }

    public void ShowFillStep1()
    {
        fillImage.transform.parent.gameObject.SetActive(true);
        fillImage.fillAmount = 0f;
        // From() starts the tween at scale 0 and grows the bar back to its current scale over half
        // a second; OutBack overshoots slightly before it settles.
        fillImage.transform.parent.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack);
    }

    public void HideAllFill()
    {
        fillImage.transform.parent.gameObject.SetActive(false);
    }

    public void ShowFillHand()
    {
        fillImage.transform.parent.gameObject.SetActive(true);
        fillImage.fillAmount = 0f;
        fillImage.transform.parent.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack);
    }

    /// <summary>
    /// The old tools are cleared first, so repeated Play calls leave only one tool. Destroy takes
    /// effect at the end of the frame, so childCount stays the same during the loop and every old
    /// child is visited.
    /// </summary>
    private void GenerateMilkTool()
    {
        Transform toolParent = transform.Find("Step1").Find("milk").Find("toolParent");
        for (int i = 0;i < toolParent.childCount;i++)
        {
            Destroy(toolParent.GetChild(i).gameObject);
        }
        int toolLevel;
        if (cellLevel == -1)
        {
            // Without a forced level, the saved value under toolSkinLevel2 is used, with a default
            // of 1. Level 1 maps to milkTool[0], and level 3 maps to milkTool[2].
            toolLevel = ES3.Load<int>("toolSkinLevel" + 2, 1);
        }
        else
        {
            toolLevel = cellLevel;
        }
        Instantiate(MainManager.Instance.milkTool[toolLevel - 1], toolParent);
    }

    private void GenerateWineTool()
    {
        Transform toolParent = transform.Find("Step1").Find("wine").Find("toolParent");
        for (int i = 0; i < toolParent.childCount; i++)
        {
            Destroy(toolParent.GetChild(i).gameObject);
        }
        int toolLevel;
        if (cellLevel == -1)
        {
            // The wine variant reads toolSkinLevel8 with the same default and the same 1-based
            // mapping into wineTool.
            toolLevel = ES3.Load<int>("toolSkinLevel" + 8, 1);
        }
        else
        {
            toolLevel = cellLevel;
        }
        Instantiate(MainManager.Instance.wineTool[toolLevel - 1], toolParent);
    }

    /// <summary>
    /// Init runs here because Awake is empty, and the object then switches itself off. Play and
    /// GuidePlay rely on the references set here, and they reactivate the object.
    /// </summary>
    void Start()
    {
        guideGo = GameObject.Find("Canvas").transform.Find("Guide").Find("MilkBathGuide").gameObject;
        Init();
        gameObject.SetActive(false);
    }

    public void Play()
    {
        if (isMilk == true)
        {
            MainManager.Instance.ShowStepTag("milk");

            GenerateMilkTool();
        }
        else
        {
            MainManager.Instance.ShowStepTag("wine");

            GenerateWineTool();
        }
        // Records the starting paint ratio as step 1's baseline, so it must run before any
        // progress check; the hands record step 2's as they come in.
        SetStartRatioA();
        MainManager.Instance.ShowSlider("null");
        gameObject.SetActive(true);
        wineController.Enter();
        ShowGuide(1);
        // Does nothing if ShowCucao has not run or found no child.
        HideCucao();
    }

    /// <summary>
    /// Moves the child named cucao up to this object's parent, so deactivating this object no
    /// longer hides it. A later call finds no such child and sets tempCucao to null.
    /// </summary>
    public void ShowCucao()
    {
        tempCucao = transform.Find("cucao");
        if (tempCucao != null)
        {
            tempCucao.SetParent(tempCucao.parent.parent);
        }
    }

    private void HideCucao()
    {
        if (tempCucao != null)
        {
            tempCucao.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts the same way as Play but skips the step tag, tool generation, slider and cucao
    /// handling, so whatever tool is already under toolParent stays.
    /// </summary>
    public void GuidePlay()
    {
        SetStartRatioA();
        gameObject.SetActive(true);
        wineController.Enter();
        ShowGuide(1);
    }

    public void CheckStep1Progress()
    {
        float current = personCounter.RatioA;
        float min = 0.997f;

        // Targets by body type are 1→0.255, 2→0.0824, 3→0.168, and 4 or no MainManager→0.015. Any
        // other body type keeps 0.997.
        int bodyType = 1;
        if (MainManager.Instance != null)
        {
            bodyType = MainManager.Instance.bodyType;
        }
        else
        {
            bodyType = 4;
        }
        if (bodyType == 1)
        {
            min = 0.255f;
        }
        else if (bodyType == 2)
        {
            min = 0.0824f;
        }
        else if (bodyType == 3)
        {
            min = 0.168f;
        }
        else if(bodyType == 4)
        {
            min = 0.015f;
        }

        // There is no latch, so every call at or above the target runs Exit and EnterStep2 again.
        if (current >= min)
        {
            wineController.Exit();
            step1fx.Play();
            EnterStep2();

            ShowGuide(2);
            HideAllFill();
        }
        // With body type 1 (target 0.255), a baseline of 0.1 and current 0.1775, p = 1 - 0.0775 /
        // 0.155 = 0.5.
        float p = 1 - (min - current) / (min - startRatioA);
        if(isMilk == true)
        {
            UpdateFillMilk(p);
        }
        else
        {
            UpdateFillWine(p);
        }
    }

    public void SetStartRatioA()
    {
        startRatioA = personCounter.RatioA;
    }

    /// <summary>
    /// In step 2 RatioA must fall to a target. Targets are 1→0.005 and 3→0.033; any other body type
    /// gets 0.001. Here a missing MainManager leaves body type 1, whereas step 1 uses 4.
    /// </summary>
    public void CheckStep2Progress()
    {
        float current = personCounter.RatioA;

        float min = 0.001f;
        int bodyType = 1;
        if (MainManager.Instance != null)
        {
            bodyType = MainManager.Instance.bodyType;
        }
        if (bodyType == 1)
        {
            min = 0.005f;
        }
        else if (bodyType == 2)
        {
            min = 0.001f;
        }
        else if (bodyType == 3)
        {
            min = 0.033f;
        }
        
        // For example, with startRatioA at 0.2, min at 0.005 and current at 0.1025, p comes to 0.5.
        float p = 1 - (current - min) / (startRatioA - min);
        // Reaching the target cancels pending timers and finishes the bath. The bar still updates
        // afterwards, and the current > min guard keeps the 90% branch from starting a timer.
        if (current <= min)
        {
            StopCoroutine("Percent80");
            StopCoroutine("Percent90");
            FinishPlay();
        }
        UpdateFillHand(p);
        // Between 80% and 90%, a 10-second timer finishes the bath even if the target is never
        // reached; from 90% on, a 5-second timer replaces it. The coroutines are started by name
        // so that StopCoroutine with the same name can cancel them.
        if(p > 0.8f && p < 0.9f)
        {
            StartCoroutine("Percent80");
        }
        else if(p >= 0.9f && current > min)
        {
            StopCoroutine("Percent80");
            StartCoroutine("Percent90");
        }
    }

    /// <summary>
    /// This flag is never cleared in this class, so only the first Percent80 ever waits, and later
    /// starts exit at once. in90 works the same way for Percent90.
    /// </summary>
    private bool in80 = false;
    private IEnumerator Percent80()
    {
        if (in80 == true)
        {
            yield break;
        }
        in80 = true;
        yield return new WaitForSeconds(10f);
        FinishPlay();
    }

    private bool in90 = false;
    private IEnumerator Percent90()
    {
        if (in90 == true)
        {
            yield break;
        }
        in90 = true;
        yield return new WaitForSeconds(5f);
        FinishPlay();
    }

    /// <summary>
    /// The fade goes to the SkinnedMeshRenderer if one exists, otherwise to the MeshRenderer. The
    /// end check is delayed by 1 second, and the success sound object is destroyed after 5 seconds.
    /// </summary>
    private void FinishPlay()
    {
        BathFinish();
        if (personCounter.GetComponent<SkinnedMeshRenderer>())
        {
            personCounter.GetComponent<SkinnedMeshRenderer>().material.DOColor(Color.clear, 0.5f);
        }
        else{
            personCounter.GetComponent<MeshRenderer>().material.DOColor(Color.clear, 0.5f);
        }
        Invoke("CheckPlayEnd", 1f);
        Destroy(AudioManager.Instance.PlayAudio("toolSuccess"), 5f);
    }

    /// <summary>
    /// Guide runs go to the guide settle screen; all other runs go to MainManager's end check.
    /// </summary>
    private void CheckPlayEnd()
    {
        if (LevelData.Instance.inGuide == true)
        {
            SettleManager.Instance.ShowSettleGuide();
        }
        else
        {
            MainManager.Instance.CheckPlayEnd();
        }
    }

    public void EnterStep2()
    {
        step1.SetActive(false);
        step2.SetActive(true);
        // The hand controller is initialised before Enter, and only after step 2 is active.
        handController.Init();
        handController.Enter();
    }

    public void BathFinish()
    {
        handController.Exit();
        step1fx.Play();
    }

    /// <summary>
    /// Activates the guide root and one child for the given step and variant. An index other than 1
    /// or 2 shows only the root.
    /// </summary>
    public void ShowGuide(int index)
    {
        guideGo.SetActive(true);
        if (index == 1)
        {
            if(isMilk == true)
            {
                guideGo.transform.Find("step1_milk").gameObject.SetActive(true);
            }
            else
            {
                guideGo.transform.Find("step1_wine").gameObject.SetActive(true);
            }
        }
        else if(index == 2)
        {
            if (isMilk == true)
            {
                guideGo.transform.Find("step2_milk").gameObject.SetActive(true);
            }
            else
            {
                guideGo.transform.Find("step2_wine").gameObject.SetActive(true);
            }
        }
    }

    public void HideGuide(float delay = 0f)
    {
        // The step children switch off at once, while the root switches off only after the delay.
        Invoke("DelayHideGuide", delay);
        guideGo.transform.Find("step1_milk").gameObject.SetActive(false);
        guideGo.transform.Find("step1_wine").gameObject.SetActive(false);
        guideGo.transform.Find("step2_milk").gameObject.SetActive(false);
        guideGo.transform.Find("step2_wine").gameObject.SetActive(false);
    }
    
    private void DelayHideGuide()
    {
        guideGo.SetActive(false);
    }
}
