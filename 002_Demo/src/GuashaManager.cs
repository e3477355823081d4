/*
 * Runs one scraping step of a demo. Start caches child transforms, parks the tool at birthPos and
 * deactivates the object until Play reactivates it. Play shows the guide and progress bar,
 * rebuilds the tool model and glides the tool into place before enabling control. CheckFinish
 * combines two paint-channel counters into a ratio, drives the bar from it, and on passing stops
 * the tool, plays effects, halts the current debris particles and asks MainManager after two
 * seconds whether play has ended. GenerateShiqi must have run before a passing CheckFinish,
 * because that branch reads curShiqi.
 */
using System;
using DG.Tweening;
using PaintIn3D.Examples;
using UnityEngine;
using UnityEngine.UI;

public class GuashaManager : MonoBehaviour
{
    Transform guashaBan;
    GuashaController controller;
    Transform initPos;
    Transform birthPos;
    [HideInInspector]
    public int cellLevel = -1;
    public P3dChannelCounter counter;
    public P3dChannelCounter counter2;
    private ParticleSystem finishFx;
    [HideInInspector]
    public Transform boundUp;
    [HideInInspector]
    public Transform boundDown;
    [HideInInspector]
    public Transform boundLeft;
    [HideInInspector]
    public Transform boundRight;
    Image fillImage;
    public Animator[] animators;
    SpriteRenderer fillSprite;
    public GameObject[] shiqi;
    GameObject curShiqi;
    // Start is called before the first frame update
    void Start()
    {
        initPos = transform.Find("initPos");
        birthPos = transform.Find("birthPos");
        guashaBan = transform.Find("guashaban");
        finishFx = transform.Find("finishFx").GetComponent<ParticleSystem>();
        controller = guashaBan.GetComponent<GuashaController>();
        guashaBan.position = birthPos.position;
        // Deactivating here comes after all lookups, so the cached references stay usable when
        // Play reactivates the object; Start does not run again on reactivation.
        gameObject.SetActive(false);
        boundUp = transform.Find("bound").Find("up");
        boundDown = transform.Find("bound").Find("down");
        boundLeft = transform.Find("bound").Find("left");
        boundRight = transform.Find("bound").Find("right");
        fillImage = GameObject.Find("Canvas").transform.Find("Progress").Find("fill").GetComponent<Image>();
        fillImage.fillAmount = 0;
        fillSprite = transform.Find("FillBg").Find("Fill").GetComponent<SpriteRenderer>() ;
        // Accessing material gives this renderer its own material instance, so the float set here
        // does not change other renderers sharing the asset.
        fillSprite.material.SetFloat("_Arc1",360);
    }

    public void Play()
    {
        MainManager.Instance.ShowStepTag("guasha");

        gameObject.SetActive(true);
        ShowGuide();
        // Enter runs only when the one-second move completes, so control starts once the tool sits
        // at initPos.
        guashaBan.DOMove(initPos.position,1).OnComplete(()=>{
            controller.Enter();
        });
        GenerateTool();
        ShowFill();
    }

    /// <summary>
    /// 出石屑
    /// </summary>
    public void GenerateShiqi()
    {
        curShiqi = Instantiate(shiqi[UnityEngine.Random.Range(0,shiqi.Length)],transform);
        // Spawning under this transform and then moving it up one level gives the debris this
        // object's placement at spawn time, while leaving it outside this object's hierarchy.
        curShiqi.transform.SetParent(curShiqi.transform.parent.parent);
    }

    /// <summary>
    /// 显示下方进度条
    /// </summary>
    public void ShowFill()
    {
        fillImage.transform.parent.gameObject.SetActive(true);
        fillImage.fillAmount = 0;
        fillImage.transform.parent.transform.DOScale(0,0.5f).From().SetEase(Ease.OutBack);
    }
    /// <summary>
    /// 隐藏下方进度条
    /// </summary>
    public void HideFill()
    {
        fillImage.transform.parent.gameObject.SetActive(false);
    }
    private void GenerateTool()
    {
        Transform toolParent = transform.Find("guashaban").Find("toolParent");
        // Destroy takes effect at frame end, so childCount stays fixed during the loop and each
        // old child is visited; the tool instantiated below is not removed.
        for (int i = 0; i < toolParent.childCount; i++)
        {
            Destroy(toolParent.GetChild(i).gameObject);
        }
        int skinLevel;
        // -1 means no level was set, so the saved level (default 1) is used; levels are 1-based,
        // hence skinLevel-1.
        if(cellLevel == -1)
            skinLevel = ES3.Load<int>("toolSkinLevel"+7,1); 
        else
            skinLevel = cellLevel; 
        // The level must lie between 1 and the length of guashaTool, or indexing throws.
        Instantiate(MainManager.Instance.guashaTool[skinLevel-1],toolParent);
    }

    /// <summary>
    /// 检查达到通过标准否
    /// </summary>
    public void CheckFinish()
    {
        float ratio = counter.RatioA;
        float ratio2 = counter2.RatioA;
        // Removes the share counter2 has not yet reached from counter's ratio, e.g. ratio 0.99 and
        // ratio2 0.98 give 0.97.
        ratio -= (1-ratio2);

        // Any bodyType other than 1, 2 or 3 keeps this default.
        float finishStandard = 0.997f;
        switch (MainManager.Instance.bodyType)
        {
            case 1:
                finishStandard = 0.966f;
                break;
            case 2:
                finishStandard = 0.973f;
                break;
            case 3:
                finishStandard = 0.984f;
                break;
        }

        // Progress grows as ratio falls toward the standard, e.g. ratio 0.99 against 0.973 gives
        // 0.01/0.027 ≈ 0.37; it passes 1 only once finished.
        float progress = (1-ratio)/(1-finishStandard);
        fillImage.fillAmount = progress;

        if(ratio<finishStandard)
        {
            // 完成刮痧
            controller.Exit();
            finishFx.Play();
            // The object returned by PlayAudio is destroyed five seconds later.
            Destroy(AudioManager.Instance.PlayAudio("toolSuccess"),5);
            // Invoke finds the method by its string name, so renaming CheckPlayEnd breaks this
            // call without a compile error.
            Invoke("CheckPlayEnd",2);
            // Stopping each particle system stops new emission while leaving particles already
            // emitted to finish.
            ParticleSystem[] ps = curShiqi.GetComponentsInChildren<ParticleSystem>();
            foreach (var item in ps)
            {
                item.Stop();
                ParticleSystem.MainModule pm = item.main;
                pm.simulationSpeed = 1;
            }
            HideFill();
        }
    }

    void CheckPlayEnd()
    {
        MainManager.Instance.CheckPlayEnd();
   }

    /// <summary>
    /// 显示指引
    /// </summary>
    public void ShowGuide()
    {
        GameObject.Find("Canvas").transform.Find("Guide").Find("GuashaGuide").gameObject.SetActive(true);
    }


    /// <summary>
    /// 隐藏指引
    /// </summary>
    public void HideGuide()
    {
        GameObject.Find("Canvas").transform.Find("Guide").Find("GuashaGuide").gameObject.SetActive(false);
    }


}
