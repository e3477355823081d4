/*
 * Runs the title (rank) upgrade panel, driven by the saved 1-based "titleLevel". Start caches the
 * tables from LevelData and finds the UI nodes, then runs CheckPoint after a short delay to set
 * the notification dot. SetRequire checks up to three requirement rows for the current level and
 * draws their cells; UpdateUi and CheckPoint both build on it. An upgrade saves the new level,
 * refreshes the other managers, and then opens the skill pop or unlocks an area.
 * UpdateTitleProgress switches between the exp bar and the title button and can queue one exp pop
 * per level, which opens the panel.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitleManager:MonoBehaviour{
    private static TitleManager instance;
    public GameObject title;
    Transform upgradePop;
    Button backBtn;
    Button backBtn2;
    Transform bg;
    Vector3 initPos;
    Vector3 targetPos;
    Text curTitle, nextTitle;
    Image unlockImage,areaImage;
    Text unlockSkillName,areaText;
    Transform require1, require2, require3;
    List<Transform> requireTransList;
    Button upgradeBtn, upgradeBtnNot;
    Transform unlockText,waitImage,waitText;
    GameObject titlePoint;
    Transform titleBtnImage;
    Transform titleProgress;
    Transform titleExpPop;
    /// <summary>
    /// Requirement type 2 holds a 1-based area number that indexes this array, so valid numbers are
    /// 1 to 6.
    /// </summary>
    string[] areaName = new string[6] { "前台区", "淋浴区", "泡澡区", "搓澡区", "坐浴区", "桑拿区" };
    string[] titleName; 
    [HideInInspector]
    public int maxTitleLevel = 10;
    /// <summary>
    /// Indexed as [requirement row][field][titleLevel - 1]; field 0 holds the type, and later
    /// fields hold that type's parameters.
    /// </summary>
    List<List<int[]>> requireList;
    int[] unlockSkill;
    string[] skillName;
    string[] skillDescription;
    int[] titleMaxExp;
    [HideInInspector]

    public bool inExpPop = false;
    /// <summary>
    /// Once set, SetRequire reports every row as met without touching the cells.
    /// </summary>
    bool cheat = false;
    public static TitleManager Instance
    {
        get
        {
            return instance;
        }
    }
    void Awake()
    {
        instance = this;
    }
    
    void Start()
    {
        InitUi();
        // Must come after InitUi, which assigns bg; initPos sits 830 units above the laid-out
        // position.
        targetPos = bg.localPosition;
        initPos = bg .localPosition+ Vector3.up *830;
        // Invoke runs CheckPoint 0.1 s later instead of inside this Start.
        Invoke("CheckPoint", 0.1f);
    }
    void InitUi()
    {
        titleName = LevelData.Instance.titleName;
        requireList = LevelData.Instance.requireList;
        unlockSkill = LevelData.Instance.unlockSkill;
        skillName = LevelData.Instance.skillNameStr;
        skillDescription = LevelData.Instance.skillDescription;
        titleMaxExp = LevelData.Instance.titleMaxExp;
        maxTitleLevel = titleName.Length;

        backBtn = title.transform.Find("back").GetComponent<Button>();
        bg = title.transform.Find("bg");
        curTitle = bg.Find("curTitle").GetComponent<Text>();
        nextTitle = bg.Find("nextTitle").GetComponent<Text>();
        unlockImage = bg.Find("grid").Find("imageBg").Find("image").GetComponent<Image>();
        unlockSkillName = bg.Find("grid").Find("imageBg").Find("skillName").GetComponent<Text>();

        require1 = bg.Find("requireBg").Find("cell1");
        require2 = bg.Find("requireBg").Find("cell2");
        require3 = bg.Find("requireBg").Find("cell3");
        requireTransList = new List<Transform> { require1, require2, require3 };

        upgradeBtn = bg.Find("upgrade").GetComponent<Button>();
        upgradeBtnNot = bg.Find("upgradeNot").GetComponent<Button>();
        unlockText = bg.Find("unlockText");
        waitImage = bg.Find("grid").Find("imageBg").Find("waitImage");
        waitText = bg.Find("waitText");
        titlePoint = GameObject.Find("Canvas").transform.Find("Common").Find("bg").Find("title").Find("Image").Find("titlePoint").gameObject;

        areaImage = bg.Find("grid").Find("areaBg").GetComponent<Image>();
        areaText = bg.Find("grid").Find("areaBg").Find("areaName").GetComponent<Text>();
        backBtn2 = bg.Find("backBtn").GetComponent<Button>();
        titleBtnImage = GameObject.Find("Canvas").transform.Find("Common").Find("bg").Find("title").Find("Image");
        titleProgress = titleBtnImage.parent.Find("progress");
        titleExpPop = GameObject.Find("Canvas").transform.Find("TitleExpPop");

        // Clearing first keeps a single handler on each button if InitUi runs again.
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            CloseTitle();
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("backClick"), 5);
        });
        backBtn2.onClick.RemoveAllListeners();
        backBtn2.onClick.AddListener(() =>
        {
            // The second back button reuses the first one's handler, so closing, haptics and sound
            // stay the same.
            backBtn.onClick.Invoke();
        });
        upgradeBtnNot.onClick.RemoveAllListeners();
        upgradeBtnNot.onClick.AddListener(() =>
        {
            TipPop.GenerateTip("好评不足，干活可以获得好评",1);
        });


    }

    /// <summary>
    /// Calls SetRequire for all three rows, not stopping at the first failure, so every cell gets
    /// redrawn. The dot shows only when all rows pass and the level is below the maximum.
    /// </summary>
    public void CheckPoint()
    {
        bool showPoint = true;
        if(SetRequire(0) == false)
        {
            showPoint = false;
        }
        if (SetRequire(1) == false)
        {
            showPoint = false;
        }
        if (SetRequire(2) == false)
        {
            showPoint = false;
        }
        if (ES3.Load("titleLevel", 1) >= maxTitleLevel)
        {
            showPoint = false;
            titleBtnImage.transform.Find("Text").GetComponent<Text>().text = "MAX";
        }
        titlePoint.SetActive(showPoint);
    }
    void UpdateUi()
    {
        int titleLevel = ES3.Load("titleLevel", 1);
        // titleLevel is 1-based, so the current name is at titleLevel - 1 and the next one at
        // titleLevel.
        curTitle.text = titleName[titleLevel - 1];
        if (titleLevel >= maxTitleLevel)
        {
            nextTitle.text = "???";
            upgradeBtn.gameObject.SetActive(false);
            upgradeBtnNot.gameObject.SetActive(false);
        }
        else
        {
            nextTitle.text = titleName[titleLevel];
        }
        // Skill arrays indexed by the current level give the skill the next level unlocks; for
        // example, level 3 previews skillName[3]. Past the last skill, the waiting image takes its
        // place.
        if (titleLevel >= skillName.Length)
        {
            unlockImage.gameObject.SetActive(false);
            waitImage.gameObject.SetActive(true);
            unlockSkillName.gameObject.SetActive(false);
            unlockText.gameObject.SetActive(false);
        }
        else
        {
            unlockImage.sprite = SkillManager.Instance.skillSprite1[titleLevel];
            unlockSkillName.text = skillName[titleLevel];
        }
        UpdateAreaImage();
        // finish is captured by the click handler below, so it holds the state at the time
        // UpdateUi runs; OpenTitle calls UpdateUi again to refresh it.
        bool finish = true;

        if (SetRequire(0) == false)
        {
            finish = false;
        }
        if (SetRequire(1) == false)
        {
            finish = false;
        }
        if (SetRequire(2) == false)
        {
            finish = false;
        }
        if(titleLevel >= maxTitleLevel)
        {
            finish = false;
        }
       
        upgradeBtn.onClick.RemoveAllListeners();
        upgradeBtn.onClick.AddListener(() =>
        {
            if(finish)
            {
                // titleLevel here is still the old level. Saving first lets UpdateUi draw the new
                // one, and the tool key uses the old number, so going from 2 to 3 saves
                // "toolUnlock2".
                ES3.Save("titleLevel", titleLevel + 1);
                UpdateUi();
                DevelopManager.Instance.UpdateTitle();
                ES3.Save("toolUnlock" + titleLevel, true);
                SkillManager.Instance.UpdateUi();
                LevelData.Instance.SetUsedLevelData();
                DevelopManager.Instance.UpdateRequire();
                // The skill pop unlocks an area when it is claimed, so an area is unlocked on
                // either branch.
                if (titleLevel < skillName.Length)
                {
                    OpenUpgradePop();
                }
                else
                {
                    AreaUnlockManager.Instance.UnlockArea();
                }
                Destroy(AudioManager.Instance.PlayAudio("titleUpgrade"), 5);
                CheckPoint();
                PlotManager.Instance.ShowVip1();
                UpdateTitleProgress();
                if(ES3.Load("firstUpgradeTitleFinish", false) == false)
                {
                    ES3.Save("firstUpgradeTitleFinish", true);
                }

                upgradeBtn.transform.Find("mask").gameObject.SetActive(false);
            }
            else
            {
                TipPop.GenerateTip("条件不满足",0.5f);
            }
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
        });
        
    }
    void UpdateAreaImage()
    {
        // Looks at the next level's area, index titleLevel - 1 of titleUnlockArea after the +1;
        // for example, saved level 1 reads index 1. The text "null" means that level has no area.
        int titleLevel = ES3.Load("titleLevel", 1) + 1;
        string area;
        if (titleLevel > maxTitleLevel)
        {
            area = "null";
        }
        else
        {
            area = AreaUnlockManager.Instance.titleUnlockArea[titleLevel-1];
        }
        
        if(area != "null")
        {
            areaImage.gameObject.SetActive(true);
            areaImage.sprite = AreaUnlockManager.Instance.GetSprite(area);
            areaText.text = area;
        }
        else
        {
            areaImage.gameObject.SetActive(false);
        }
    }

    public bool GetRequireIsFinish(int index)
    {
        return SetRequire(index);
    }

    /// <summary>
    /// Returns whether requirement row index is met and shows or hides its cell. Type -1 or below
    /// hides the cell and passes; types 0 to 3 check skill level, build count, a finished area or
    /// the minimum tool level. Any other type shows the cell unchanged and passes.
    /// </summary>
    bool SetRequire(int index)
    {
        if(cheat)
        {
            return true;
        }
        int titleLevel = ES3.Load("titleLevel", 1);
        int type = requireList[index][0][titleLevel - 1];
        if (type <= -1)
        {
            requireTransList[index].gameObject.SetActive(false);
            return true;
        }
        Transform trans = requireTransList[index];
        trans.gameObject.SetActive(true);
        if (type == 0)
        {
            // The skill number is 1-based in the data, while the "toolLevel" key is 0-based and
            // defaults to level 1. Example: fields 0, 2, 5 check "toolLevel1" against 5, showing
            // "3/5" while the level is 3.
            int skillIndex = requireList[index][1][titleLevel - 1];
            int targetLevel = requireList[index][2][titleLevel - 1];
            trans.Find("content").GetComponent<Text>().text = skillName[skillIndex - 1] + "等级达到";
            int curLevel = ES3.Load("toolLevel" + (skillIndex - 1), 1);
            if (curLevel >= targetLevel)
            {
                trans.Find("true").gameObject.SetActive(true);
                trans.Find("false").gameObject.SetActive(false);
                trans.Find("true").Find("target").GetComponent<Text>().text = curLevel + "/" + targetLevel;
                return true;
            }
            else
            {
                trans.Find("false").gameObject.SetActive(true);
                trans.Find("true").gameObject.SetActive(false);
                trans.Find("false").Find("target").GetComponent<Text>().text = curLevel + "/" + targetLevel;
                return false;
            }
            
        }
        else if (type == 1)
        {
            trans.Find("content").GetComponent<Text>().text = "累积翻新/购买物品";
            int targetBuildCount = requireList[index][1][titleLevel - 1];
            int buildCount = GetBuildFinishCount();
            if(buildCount >= targetBuildCount)
            {
                trans.Find("true").gameObject.SetActive(true);
                trans.Find("false").gameObject.SetActive(false);
                trans.Find("true").Find("target").GetComponent<Text>().text = buildCount + "/" + targetBuildCount;
                return true;
            }
            else
            {
                trans.Find("false").gameObject.SetActive(true);
                trans.Find("true").gameObject.SetActive(false);
                trans.Find("false").Find("target").GetComponent<Text>().text = buildCount + "/" + targetBuildCount;
                return false;
            }
        }
        else if (type == 2)
        {
            int areaIndex = requireList[index][1][titleLevel - 1];
            trans.Find("content").GetComponent<Text>().text = areaName[areaIndex - 1] + "全部翻新";
            // The area number is 1-based in the data, and DevelopManager gets the 0-based index.
            bool isFinish = GetAreaIsFinish(areaIndex - 1);
            if(isFinish)
            {
                trans.Find("true").gameObject.SetActive(true);
                trans.Find("false").gameObject.SetActive(false);
                trans.Find("true").Find("target").GetComponent<Text>().text = "已完成";
                return true;
            }
            else
            {
                trans.Find("false").gameObject.SetActive(true);
                trans.Find("true").gameObject.SetActive(false);
                trans.Find("false").Find("target").GetComponent<Text>().text = "未完成";
                return false;
            }    
        }
        else if (type == 3)
        {
            int targetLevel = requireList[index][1][titleLevel - 1];
            trans.Find("content").GetComponent<Text>().text = "所有技能达到";
            // Comparing the minimum over all tools means every skill has to reach the target.
            int toolLevel = GetMinToolLevel();
            if(toolLevel >= targetLevel)
            {
                trans.Find("true").gameObject.SetActive(true);
                trans.Find("false").gameObject.SetActive(false);
                trans.Find("true").Find("target").GetComponent<Text>().text = toolLevel + "/" + targetLevel;
                return true;
            }
            else
            {
                trans.Find("false").gameObject.SetActive(true);
                trans.Find("true").gameObject.SetActive(false);
                trans.Find("false").Find("target").GetComponent<Text>().text = toolLevel + "/" + targetLevel;
                return false;
            }
        }
        return true;
    }

    int GetBuildFinishCount()
    {
        return DevelopManager.Instance.GetFinishCount();
    }

    bool GetAreaIsFinish(int areaIndex)
    {
        return DevelopManager.Instance.GetAreaIsFinish(areaIndex);
    }
    int GetMinToolLevel()
    {
        return SkillManager.Instance.GetMinToolLevel();
    }
    public void OpenTitle()
    {
        DevelopManager.Instance.HideHighlighter();
        // The upgrade button follows the title button image, which UpdateTitleProgress shows once
        // the exp target is reached.
        upgradeBtn.gameObject.SetActive(titleBtnImage.gameObject.activeSelf);
        bool titleUpgrade = titleBtnImage.gameObject.activeSelf;
        title.SetActive(true);
        backBtn.gameObject.SetActive(true);
        bg.localScale = Vector3.zero;
        // The panel scales from zero to full size over 0.5 s with an overshoot.
        bg.DOScale(1, 0.5f).SetEase(Ease.OutBack);
        UpdateUi();
        GuideManager.Instance.ShowTitleGuideStep2();
        // inPopCount goes up here and down in CloseTitle, so each open must be paired with a
        // close.
        LevelData.Instance.inPop = true;
        LevelData.Instance.inPopCount++;
    }

    void CloseTitle()
    {
        DevelopManager.Instance.ShowHighlighter();
        backBtn.gameObject.SetActive(false);
        title.SetActive(false);
        LevelData.Instance.inPop = false;
        LevelData.Instance.inPopCount--;
    }

    void OpenUpgradePop()
    {
        upgradePop = title.transform.Find("upgradePop");
        upgradePop.gameObject.SetActive(true);
        // From() tweens from scale 0 up to the pop's current scale.
        upgradePop.DOScale(0, 0.3f).From();

        Text titleText = upgradePop.Find("name").GetComponent<Text>();
        Image image = upgradePop.Find("imageBg").Find("image").GetComponent<Image>();
        Text description = upgradePop.Find("descriptionBg").Find("description").GetComponent<Text>();
        Button claim = upgradePop.Find("claim").GetComponent<Button>();
        Transform ring = upgradePop.Find("ring");
        Text skillNameText = upgradePop.Find("imageBg").Find("name").GetComponent<Text>();

        

        ring.localEulerAngles = Vector3.zero;
        // The ring turns -60 degrees each second, adding up over endless loops; DOKill on claim
        // stops it.
        ring.DOLocalRotate(ring.localEulerAngles- Vector3.forward * 60, 1, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);

        // Read after the upgrade saved, so this is the new level; index titleLevel - 1 is the
        // skill UpdateUi previewed before the upgrade.
        int titleLevel = ES3.Load("titleLevel", 1);
        image.sprite = SkillManager.Instance.skillSprite1[titleLevel - 1];
        titleText.text = skillName[titleLevel - 1]+ "技能";
        skillNameText.text = skillName[titleLevel - 1];
        description.text = skillDescription[titleLevel - 1];
        claim.onClick.RemoveAllListeners();
        claim.onClick.AddListener(() =>
        {
            upgradePop.gameObject.SetActive(false);
            ring.DOKill(false);
            CloseTitle();
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
            AreaUnlockManager.Instance.UnlockArea();
            // Level 2 can only follow the first upgrade, from 1 to 2, so the start page opens
            // after that claim.
            if(titleLevel == 2)
            {
                DevelopManager.Instance.EnterStartPage();
            }
        });
    }

    public void UpdateTitleProgress()
    {
        int titleExp = ES3.Load("titleExp", 0);
        int titleLevel = ES3.Load("titleLevel", 1);
        int targetExp = titleMaxExp[titleLevel - 1];
        // Example: 30 exp against a target of 100 leaves the bar visible at fill 0.3 with
        // "30/100"; the 1.0f avoids integer division.
        if(titleExp >= targetExp)
        {
            titleBtnImage.gameObject.SetActive(true);
            titleProgress.gameObject.SetActive(false);
            // The "ShowExpPop" flag for each level lets this branch run once per level; level 1
            // sets the flag but never shows the pop.
            if(ES3.Load("ShowExpPop" + titleLevel,false) == false)
            {
                ES3.Save("ShowExpPop" + titleLevel, true);
                inExpPop = true;
                if(titleLevel > 1)//不是头衔1，头衔1不弹窗
                {
                    Invoke("ShowExpPop", 0.5f);
                }              
            }
        }
        else
        {
            titleBtnImage.gameObject.SetActive(false);
            titleProgress.gameObject.SetActive(true);
            Image fillImage = titleProgress.Find("fillBg").Find("fill").GetComponent<Image>();
            Text fillText = titleProgress.Find("fillBg").Find("fillText").GetComponent<Text>();
            fillImage.fillAmount = titleExp * 1.0f / targetExp;
            fillText.text = titleExp  + "/" + targetExp;
        }
    }

    void ShowExpPop()
    {
        titleExpPop.gameObject.SetActive(true);
        Transform content = titleExpPop.Find("content");
        Button enterBtn = content.Find("enter").GetComponent<Button>();
        enterBtn.onClick.RemoveAllListeners();
        enterBtn.onClick.AddListener(() =>
        {
            titleExpPop.gameObject.SetActive(false);
            OpenTitle();
        });
        // Enter stays disabled until the scale-in finishes, so a tap during the animation cannot
        // open the panel.
        enterBtn.interactable = false;
        content.DOScale(0, 0.5f).From().SetEase(Ease.OutBack).OnComplete(() =>
        {
            enterBtn.interactable = true;
        });
    }

    private void Update()
    {
        // Pressing J shows the upgrade button and sets cheat, so from then on every requirement
        // counts as met.
        if (Input.GetKeyDown(KeyCode.J))
        {
            upgradeBtnNot.gameObject.SetActive(false);
            upgradeBtn.gameObject.SetActive(true);
            cheat = true;
        }
    }
    /// <summary>
    /// Runs the same steps as the upgrade handler but skips the requirement check, the
    /// first-upgrade flag and the click sound, and does nothing at the maximum level.
    /// </summary>
    public void CheatUpgrade()
    {
        int titleLevel = ES3.Load("titleLevel", 1);
        if(titleLevel >= maxTitleLevel)
        {
            return;
        }

        ES3.Save("titleLevel", titleLevel + 1);
        UpdateUi();
        DevelopManager.Instance.UpdateTitle();
        ES3.Save("toolUnlock" + titleLevel, true);
        SkillManager.Instance.UpdateUi();
        LevelData.Instance.SetUsedLevelData();
        DevelopManager.Instance.UpdateRequire();
        if (titleLevel < skillName.Length)
        {
            OpenUpgradePop();
        }
        else
        {
            AreaUnlockManager.Instance.UnlockArea();
        }
        Destroy(AudioManager.Instance.PlayAudio("titleUpgrade"), 5);
        CheckPoint();
        PlotManager.Instance.ShowVip1();
        UpdateTitleProgress();

        upgradeBtn.transform.Find("mask").gameObject.SetActive(false);
    }
}
