/*
 * Drives the hub scene: it restores purchased equipment from ES3 save keys, wires the main,
 * start-game and upgrade panels, and runs the purchase flow for each area's items. Start copies
 * the item tables from LevelData, applies saved state to the scene with InitScene, and builds the
 * fixed button handlers in InitUi; ShowUpgradeUi and ResetUpgradeState rebuild the per-item
 * listeners each time an area or item is chosen. An item is addressed by an area index and an item
 * index, which select a child of newEquip/oldEquip, a child of equipList and entries of the
 * allEquip tables, and the keys equip{area}_{item}, exist{area}_{item} and
 * equipAdCount{area}_{item} carry its progress between sessions. tempHighlighter, tempPreview and
 * tempCamera hold the current selection's outlined object, preview clone and close-up camera, and
 * Cinemachine priorities (2 idle, 10 start page, 12 item close-up) decide which virtual camera the
 * view blends to.
 */
using System.Collections;
using System.Collections.Generic;
using BitBenderGames;
using Cinemachine;
using DG.Tweening;
using HighlightingSystem;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Awake assigns the static instance, so if two DevelopManagers exist the one that wakes last is
/// the one Instance returns.
/// </summary>
public class DevelopManager : MonoBehaviour
{
    private static DevelopManager instance;
    private AsyncOperation asyncOperation;
    /// <summary>
    /// Full-screen image used for scene fades: ShowMask fades it in before a scene load, and
    /// HideMask fades it out and then deactivates it so it stops covering the UI.
    /// </summary>
    public Image mask;

    /// <summary>
    /// Per-area parents of the old item objects. Child j of oldEquip[a] pairs with child j of
    /// newEquip[a], oldCamera[a] and equipList. An area may have fewer old children than new ones;
    /// InitScene saves exist{a}_{j} as false for every index past the last old child.
    /// </summary>
    public Transform[] oldEquip;

    /// <summary>
    /// Per-area parents of the new item objects. InitScene reads children 0 to 9 of each, so every
    /// entry needs at least ten children, and oldEquip needs at least as many entries as newEquip.
    /// </summary>
    public Transform[] newEquip;

    /// <summary>
    /// Per-area parents of close-up virtual cameras, indexed like the equipment parents.
    /// ResetUpgradeState picks the old camera while an existing item is still unrenovated and the
    /// new camera in every other case.
    /// </summary>
    public Transform[] oldCamera;

    public Transform[] newCamera;

    //共用UI
    private Button settingBtn;
    private Text moneyText;
    private Text levelText;
    private Button startBtnMain;

    //装修界面
    private Button upgradeBackBtn;
    private Image upgradeEquipImage;
    private Text upgradeEquipName;
    private Text upgradeEquipContent;
    private Text upgradeEquipMoneyRate;
    private Text upgradeEquipExpRate;
    private Button upgradeBtn;
    private Text upgradePrice;
    private Text upgradeTitle;
    private GameObject upgradeFinishImage;
    private Transform equipList;

    // PreGame界面
    private Button requireBackBtn;
    private Button startBtnRequire;
    private TextMesh requireText;
    private GameObject requireTip;
    public static DevelopManager Instance { get { return instance; } }

    private Transform mainTrans;
    private Transform upgradeTrans;
    private Transform startGameTrans;

    /// <summary>
    /// Shows the saved mudCount followed by "G"; InitUi sets it once and nothing shown here
    /// refreshes it afterwards.
    /// </summary>
    public TextMesh mudCountText;

    /// <summary>
    /// Same object as upgradeEquipBuff; both come from the equipBuff child of the upgrade bg, and
    /// this one is also the first entry of oldHideGos.
    /// </summary>
    private GameObject equipBuff;
    private Button qiantaiBtn;
    private Button linyuBtn;
    private Button paozaoBtn;
    private Button cuobeiBtn;
    private Button zuoyuBtn;
    private Button sangnaBtn;

    private GameObject upgradeEquipBuff;
    private Text upgradeEquipBuffText;

    /// <summary>
    /// Ad-purchase buttons. In the "A" shop variant items 8 and 9 use upgradeBtnAdVersionA and
    /// other ad items use upgradeBtnAd; the other variant uses upgradeBtnAd alone.
    /// </summary>
    private Button upgradeBtnAd;
    private Button upgradeBtnAdVersionA;
    
    
    private Button buildBtn;
    private Button skillBtn;

    private Text personTitleText;
    private Text personTitleLevel;
    private Button personTitleBtn;

    private Text commonBuffText;
    private Image tiliFill;

    /// <summary>
    /// Badge on the Build button, shown while CheckUnlockEnough finds an affordable or ad-ready
    /// item.
    /// </summary>
    private GameObject buildPoint;

    /// <summary>
    /// Raised to priority 10 while the start-game panel is open and dropped to 2 when leaving it.
    /// The area cameras are reset to 2 as well, and an item close-up uses 12, so a close-up
    /// outranks this camera if both are raised.
    /// </summary>
    public CinemachineVirtualCamera rubPlayCamera;
    public Transform viewCamera;
    public CinemachineVirtualCamera qiantaiCamera;
    public CinemachineVirtualCamera linyuCamera;
    public CinemachineVirtualCamera paozaoCamera;
    public CinemachineVirtualCamera cuozaoCamera;
    public CinemachineVirtualCamera zuoyuCamera;
    public CinemachineVirtualCamera sangnaCamera;

    /// <summary>
    /// True while the free-look touch camera is attached: set in Start and RestoreViewCamera,
    /// cleared when the start page opens.
    /// </summary>
    [HideInInspector]public bool inViewCamera;
  
    /// <summary>
    /// Paired by position with playTypeUnlockName; both hold seven entries.
    /// </summary>
    private List<int> playTypeUnlockLevel = new List<int>() { 1, 3, 7, 11, 15, 19, 23 };
    private string[] playTypeUnlockName = new string[] { "搓背", "挤痘", "奶浴", "刮痧", "红酒浴", "脱毛","拔火罐" };

    /// <summary>
    /// Holds four names, while the area tables and buttons here cover six areas.
    /// </summary>
    private string[] areaNameArr = new string[] { "前台", "淋浴区", "泡澡区", "搓澡区" };
    
    
    /// <summary>
    /// Item icons, one array per area indexed by item. Start gathers them into allEquipSprites in
    /// this order, so area index 0 to 5 selects area1Sprites to area6Sprites; each array needs an
    /// entry for every row of equipList.
    /// </summary>
    public Sprite[] area1Sprites;
    public Sprite[] area2Sprites;
    public Sprite[] area3Sprites;
    public Sprite[] area4Sprites;
    public Sprite[] area5Sprites;
    public Sprite[] area6Sprites;
    
    /// <summary>
    /// Icons shown while an existing item is still unrenovated, gathered into allEquipSpritesOld in
    /// the same area order as the new icons.
    /// </summary>
    public Sprite[] area1SpritesOld;
    public Sprite[] area2SpritesOld;
    public Sprite[] area3SpritesOld;
    public Sprite[] area4SpritesOld;
    public Sprite[] area5SpritesOld;
    public Sprite[] area6SpritesOld;
    
    private List<Sprite[]> allEquipSprites;
    private List<Sprite[]> allEquipSpritesOld;
    /// <summary>
    /// Exactly three objects, built in InitUi; index 2 must stay equipContentBg, because
    /// ShowBuffGos gates that entry on the OnlineGuide flag.
    /// </summary>
    private List<GameObject> oldHideGos;
    
    /// <summary>
    /// All allEquip tables are indexed [area][item]. ResetUpgradeState reads
    /// allEquipAdCount[area][i] for every child of equipList, so that inner array must be at least
    /// as long as the list.
    /// </summary>
    private List<string[]> allEquipName;
    private List<int[]> allEquipIndex;
    private List<string[]> allEquipContent;
    private List<int[]> allEquipPrice;
    private List<string[]> allEquipNameOld;
    private List<string[]> allEquipContentOld;
    private List<int[]> allEquipMoneyRate;
    private List<int[]> allEquipExpRate;

    /// <summary>
    /// Material put on every MeshRenderer of the preview clone that stands in for an item not yet
    /// built.
    /// </summary>
    public Material airMat;
    
    /// <summary>
    /// Indexed by the level from GetCurLevelIndex minus one, so that level is treated as 1-based; a
    /// level of 0 would read index -1 and throw.
    /// </summary>
    private string[] levelRequire;
    
    /// <summary>
    /// Fraction added to the total build buff for each purchased item; 0.05 shows as "+5%" in the
    /// item panel and adds 0.05 to GetBuildTotalBuff.
    /// </summary>
    private List<float[]> allEquipBuff;
    /// <summary>
    /// Number of ads needed to unlock an item; zero or less means the item is bought with money
    /// through upgradeBtn instead.
    /// </summary>
    private List<int[]> allEquipAdCount;
    /// <summary>
    /// Time allowed for a camera blend. Buttons on a newly opened panel stay locked for
    /// cameraMoveTime + 0.1 = 0.7 s, and CloseZhuangxiu/CloseGanhuo report cameraMoveTime + 0.2 =
    /// 0.8 s for callers to wait.
    /// </summary>
    private float cameraMoveTime = 0.6f;
    /// <summary>
    /// Current selection state shared by all item listeners: at most one highlighter enabled, one
    /// preview clone and one close-up camera. Every path that changes the selection disables,
    /// destroys or lowers the previous one first.
    /// </summary>
    private Highlighter tempHighlighter;
    private GameObject tempPreview;
    private CinemachineVirtualCamera tempCamera;
    /// <summary>
    /// Runs before any Start in the scene, so other scripts can read Instance from their own Start.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Caps rendering at 45 frames per second for the whole application, not just this scene.
        Application.targetFrameRate = 45;
        // These fields take references to LevelData's lists, so changes made to the same list
        // objects are seen here; UpdateRequire re-reads levelRequire, which picks up a replaced
        // array.
        allEquipName = LevelData.Instance.allEquipName;
        allEquipIndex = LevelData.Instance.allEquipIndex;
        allEquipContent = LevelData.Instance.allEquipContent;
        allEquipPrice = LevelData.Instance.allEquipPrice;
        allEquipNameOld = LevelData.Instance.allEquipNameOld;
        allEquipContentOld = LevelData.Instance.allEquipContentOld;
        levelRequire = LevelData.Instance.levelRequire;
        allEquipBuff = LevelData.Instance.allEquipBuff;
        allEquipAdCount = LevelData.Instance.allEquipAdCount;
        allEquipMoneyRate = LevelData.Instance.allEquipMoneyRate;
        allEquipExpRate = LevelData.Instance.allEquipExpRate;
        // Starts in free-look mode; the auto-open of the start page below clears the flag again
        // unless returnMain is set.
        inViewCamera = true;
        // The order here fixes which sprite array each area index 0 to 5 uses.
        allEquipSprites = new List<Sprite[]>()
        {
            area1Sprites,area2Sprites,area3Sprites,area4Sprites,area5Sprites,area6Sprites
        };
        allEquipSpritesOld = new List<Sprite[]>()
        {
            area1SpritesOld,area2SpritesOld,area3SpritesOld,area4SpritesOld,area5SpritesOld,area6SpritesOld
        };

        // Fades in from black over 0.4 s while the rest of Start continues in the same frame.
        HideMask();
        FindObjectOfType<LoadManager>().ShowLoad();

        // InitScene saves exist{area}_{item}, which SetUpgradeSprite and ResetUpgradeState read
        // once the upgrade panel opens.
        InitScene();
        InitUi();
        UpdateUi();
        // Sets the Build badge and the back-button tip; CheckUnlockEnough also records the
        // cheapest unlockable item in LevelData for the Build button.
        CheckPoint();
        
        // InitUi has run by now and may have set returnMain (car guide at level 9, or title level
        // 3 without FemaleWork), which keeps the scene on the main panel instead of opening the
        // start page.
        if (!LevelData.Instance.returnMain)
        {
            EnterStartPage();
        }
    }

    /// <summary>
    /// Simulates a click, so the start page opens through the same handler as a real tap, including
    /// haptics, sound and the inPopCount increment.
    /// </summary>
    public void EnterStartPage()
    {
        startBtnMain.onClick.Invoke();
    }

    /// <summary>
    /// Shows the tip on the start panel's back button when an item can be unlocked or SkillManager
    /// reports an upgrade. CheckUnlockEnough also rewrites LevelData.unlockNew and the recorded
    /// area/index as a side effect.
    /// </summary>
    public void CheckReturnPoint()
    {
        bool unlockNew =false;
        if (CheckUnlockEnough())
        {
            unlockNew = true;
        }

        if (SkillManager.Instance.couldUpgrade)
        {
            unlockNew = true;
        }

        requireBackBtn.transform.Find("tip").gameObject.SetActive(unlockNew);
    }
    
    /// <summary>
    /// Opens the area that CheckUnlockEnough last recorded in unlockNewArea and then clicks row
    /// unlockNewIndex of equipList. An area value outside 0 to 5 enters no area, but the row click
    /// still runs.
    /// </summary>
    private IEnumerator EnterUpgradeArea()
    {
        int area = LevelData.Instance.unlockNewArea;
        if (area==0)
        {
            FindObjectOfType<AreaTrigger>().EnterQiantai();
        }

        if (area==1)
        {
            FindObjectOfType<AreaTrigger>().EnterLinyu();
        }

        if (area==2)
        {
            FindObjectOfType<AreaTrigger>().EnterPaozao();
        }

        if (area==3)
        {
            FindObjectOfType<AreaTrigger>().EnterCuozao();
        }

        if (area==4)
        {
            FindObjectOfType<AreaTrigger>().EnterZuoyu();
        }

        if (area==5)
        {
            FindObjectOfType<AreaTrigger>().EnterSangna();
        }

        // The 0.1 s wait lets the area entry run before the row's button is clicked, as the row
        // listeners are rebuilt per area by ResetUpgradeState.
        yield return new WaitForSeconds(0.1f);
        equipList.GetChild(LevelData.Instance.unlockNewIndex).Find("btn").GetComponent<Button>().onClick.Invoke();
    }
    
    /// <summary>
    /// Variant used by GotoBuildFromGanhuo with an explicit area and row; it handles area values 0
    /// to 3 and hides the guide mask after the row is clicked.
    /// </summary>
    private IEnumerator EnterUpgradeArea(int area,int index)
    {
        if (area==0)
        {
            FindObjectOfType<AreaTrigger>().EnterQiantai();
        }

        if (area==1)
        {
            FindObjectOfType<AreaTrigger>().EnterLinyu();
        }

        if (area==2)
        {
            FindObjectOfType<AreaTrigger>().EnterPaozao();
        }

        if (area==3)
        {
            FindObjectOfType<AreaTrigger>().EnterCuozao();
        }

        yield return new WaitForSeconds(0.1f);
        equipList.GetChild(index).Find("btn").GetComponent<Button>().onClick.Invoke();
        GuideManager.Instance.ShowGuideMask(false);
    }

    /// <summary>
    /// Applies saved purchases to the scene: a purchased item shows its new object and hides the
    /// old one at the same index, an unpurchased item shows the old one.
    /// </summary>
    private void InitScene()
    {
        

        for (int i = 0; i < newEquip.Length; i++)
        {
            // Fixed at ten items per area, independent of equipList.childCount; GetChild throws if
            // a newEquip parent has fewer than ten children.
            for (int j = 0; j < 10; j++)
            {

                // ES3.Load returns the given default when the key is missing, so an item never
                // saved counts as not purchased.
                if (ES3.Load($"equip{i}_{j}", false))
                {
                    newEquip[i].GetChild(j).gameObject.SetActive(true);
                    if (j<oldEquip[i].childCount)
                    {
                        oldEquip[i].GetChild(j).gameObject.SetActive(false);
                    }
                    // Saved the same way in both branches: with 7 old children, exist{i}_0 to
                    // exist{i}_6 become true and exist{i}_7 to exist{i}_9 false, marking the
                    // latter as new builds rather than renovations in the upgrade panel.
                    ES3.Save($"exist{i}_{j}", j<oldEquip[i].childCount);

                }
                else
                {
                    newEquip[i].GetChild(j).gameObject.SetActive(false);
                    if (j<oldEquip[i].childCount)
                    {
                        oldEquip[i].GetChild(j).gameObject.SetActive(true);
                    }
                    ES3.Save($"exist{i}_{j}", j<oldEquip[i].childCount);

                }
            }
        }
    }

    /// <summary>
    /// Soft-impact haptic played by most button handlers here next to their click sound.
    /// </summary>
    public void ButtonHaptic()
    {
        MMVibrationManager.Haptic(HapticTypes.SoftImpact);
    }

    private void InitUi()
    {
        // Every lookup here follows a name path under the object named "Canvas"; a renamed child
        // makes Find return null and the following GetComponent or Find call throws.
        Transform canvas = GameObject.Find("Canvas").transform;

        //------------------Main------------------
        mainTrans = canvas.Find("Main");

        upgradeTrans = canvas.Find("Upgrade");
        startGameTrans = canvas.Find("StartGame");

        //------------------UI------------------
        Transform commonUiTrans = canvas.Find("Common").Find("bg");
        settingBtn = canvas.Find("Common").Find("Setting").GetComponent<Button>();
        moneyText = commonUiTrans.Find("money").Find("moneyText").GetComponent<Text>();
        // levelText lives under the start-game panel, not the common bar, although its Transform
        // is found here with the common UI.
        levelText = startGameTrans.Find("level").Find("Text").GetComponent<Text>();
        startBtnMain = mainTrans.Find("Start").GetComponent<Button>();

        //------------------升级------------------
        Transform upgradeUiTrans = upgradeTrans.Find("bg");

        upgradeBackBtn = upgradeUiTrans.Find("backBtn").GetComponent<Button>();
        upgradeEquipImage = upgradeUiTrans.Find("equipImage").GetComponent<Image>();
        upgradeEquipName = upgradeUiTrans.Find("equipName").GetComponent<Text>();
        upgradeEquipContent = upgradeUiTrans.Find("equipContent").GetComponent<Text>();
        upgradeEquipMoneyRate = upgradeUiTrans.Find("equipContentBg").Find("moneyRate").GetComponent<Text>();
        upgradeEquipExpRate = upgradeUiTrans.Find("equipContentBg").Find("expRate").GetComponent<Text>();

        upgradeBtn = upgradeUiTrans.Find("upgradeBtn").GetComponent<Button>();
        upgradeBtnAd = upgradeUiTrans.Find("upgradeBtnAd").GetComponent<Button>();
        upgradeBtnAdVersionA = upgradeUiTrans.Find("upgradeBtnAdVersionA").GetComponent<Button>();
        upgradeFinishImage = upgradeUiTrans.Find("upgradeFinish").gameObject;

        upgradePrice = upgradeUiTrans.Find("upgradeBtn").Find("price").GetComponent<Text>();
        upgradeTitle = upgradeUiTrans.Find("upgradeBtn").Find("Text").GetComponent<Text>();
        equipList = upgradeUiTrans.Find("equipList");
        requireBackBtn = startGameTrans.Find("backBtn").GetComponent<Button>();
        startBtnRequire = startGameTrans.Find("Start").GetComponent<Button>();

        requireText = GameObject.Find("Require").transform.Find("Text").GetComponent<TextMesh>();
        
        equipBuff = upgradeUiTrans.Find("equipBuff").gameObject;
        qiantaiBtn = upgradeUiTrans.Find("equipArea").Find("qiantai").GetComponent<Button>();
        linyuBtn = upgradeUiTrans.Find("equipArea").Find("linyu").GetComponent<Button>();
        paozaoBtn = upgradeUiTrans.Find("equipArea").Find("paozao").GetComponent<Button>();
        cuobeiBtn = upgradeUiTrans.Find("equipArea").Find("cuobei").GetComponent<Button>();
        zuoyuBtn = upgradeUiTrans.Find("equipArea").Find("zuoyu").GetComponent<Button>();
        sangnaBtn = upgradeUiTrans.Find("equipArea").Find("sangna").GetComponent<Button>();

        buildBtn = mainTrans.Find("Build").GetComponent<Button>();
        skillBtn = mainTrans.Find("skill").GetComponent<Button>();

        personTitleText = commonUiTrans.Find("title").Find("name").GetComponent<Text>();
        personTitleLevel= commonUiTrans.Find("title").Find("level").GetComponent<Text>();
        personTitleBtn = commonUiTrans.Find("title").GetComponent<Button>();
        
        commonBuffText = commonUiTrans.Find("buff").Find("buffText").GetComponent<Text>();
        tiliFill = commonUiTrans.Find("tili").Find("fill").GetComponent<Image>();

        // Looked up again from the same equipBuff child as equipBuff; the Text may sit on an
        // inactive child, hence the includeInactive argument.
        upgradeEquipBuff = upgradeUiTrans.Find("equipBuff").gameObject;
        upgradeEquipBuffText = upgradeEquipBuff.GetComponentInChildren<Text>(true);
        buildPoint = mainTrans.Find("Build").Find("buildPoint").gameObject;
        // The three objects the item panel hides for items not yet owned; ShowBuffGos toggles them
        // together.
        oldHideGos = new List<GameObject>()
        {
            equipBuff, upgradeUiTrans.Find("equipBuffBg").gameObject,upgradeUiTrans.Find("equipContentBg").gameObject
        };

        // Sets the buff text without the flying animation, since this runs during scene setup.
        UpdateTotalBuffNoAnima();
        UpdateTitle();

        // RemoveAllListeners clears only listeners added at runtime; any listener assigned in the
        // Inspector still fires alongside the one added here.
        personTitleBtn.onClick.RemoveAllListeners();
        personTitleBtn.onClick.AddListener(() =>
        {
            // The title panel opens from totalLevel 5; below that a tip is shown. totalLevel
            // defaults to 1 when never saved.
            if (ES3.Load("totalLevel", 1) >= 5)
            {
                TitleManager.Instance.OpenTitle();
                
                instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            }
            else
            {
                TipPop.GenerateTip("暂未解锁");
            }
        });
        
        buildBtn.onClick.RemoveAllListeners();
        // Build stays locked while item 0 of area 0 is unbought and unaffordable: with a price of
        // 100 and 80 money the placeholder BuildUnlock button replaces it. Its listener is still
        // added below, ready for when the button is shown.
        if (!ES3.Load("equip0_0", false) && ES3.Load("money", 0) <
            LevelData.Instance.allEquipPrice[0][0])
        {
            buildBtn.gameObject.SetActive(false);
            mainTrans.Find("BuildUnlock").gameObject.SetActive(true);
            mainTrans.Find("BuildUnlock").GetComponent<Button>().onClick.RemoveAllListeners();
            mainTrans.Find("BuildUnlock").GetComponent<Button>().onClick.AddListener(() =>
            {
                TipPop.GenerateTip("暂未开放");
            });
        }

        // The skill button is swapped for a placeholder below totalLevel 7; at exactly 7 the skill
        // guide starts.
        if (ES3.Load("totalLevel", 1) < 7)
        {
            skillBtn.gameObject.SetActive(false);
            mainTrans.Find("SkillUnlock").gameObject.SetActive(true);
            mainTrans.Find("SkillUnlock").GetComponent<Button>().onClick.RemoveAllListeners();
            mainTrans.Find("SkillUnlock").GetComponent<Button>().onClick.AddListener(() =>
            {
                TipPop.GenerateTip("暂未开放");
            });
        }

        if (ES3.Load("totalLevel", 1) == 7)
        {
            GuideManager.Instance.ShowSkillGuideStep1();
        }

        TitleManager.Instance.UpdateTitleProgress();

        // These guide calls run on every scene load; which step, if any, appears is decided inside
        // GuideManager.
        GuideManager.Instance.ShowBuildPurchaseGuideStep1();
        GuideManager.Instance.ShowBuildAdGuideStep1();
        
        GuideManager.Instance.ShowSkillPeixunGuide1();
        
        VipManager.Instance.GenerateVipPop();
        
        //离线奖励
        OnlineManager.Instance.OpenOfflinePop();

        ScratchManager.Instance.ShowCar();


        if (ES3.Load("totalLevel", 1) == 5)
        {
            GuideManager.Instance.ShowTitleGuideStep1();
        }

        // Setting returnMain here takes effect in Start, which checks it after InitUi returns.
        if (!ES3.Load("carGuide", false) && ES3.Load("totalLevel", 1) == 9)
        {
            LevelData.Instance.returnMain = true;
        }

        if (ES3.Load("titleLevel", 1) >= 3 &&  !ES3.Load("FemaleWork", false))
        {
            LevelData.Instance.returnMain = true;
            FemaleBath.Instance.ShowEnter();
        }
        
        // With unlockNew set by the last CheckUnlockEnough, jumps straight to the recorded item's
        // row; otherwise calls EnterQiantai with haptics and sound.
        buildBtn.onClick.AddListener(() =>
        {
            if (LevelData.Instance.unlockNew)
            {
                StartCoroutine(EnterUpgradeArea());
            }
            else
            {
                FindObjectOfType<AreaTrigger>().EnterQiantai();
                instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            }

            GuideManager.Instance.ShowBuildPurchaseGuideStep3();
            GuideManager.Instance.ShowBuildAdGuideStep2();
        });
        // The count comes from the mudCount key, 0 when unsaved, so a first launch shows "0G".
        mudCountText.text = ES3.Load("mudCount", 0) + "G";

        
        settingBtn.onClick.RemoveAllListeners();
        settingBtn.onClick.AddListener(() =>
        {
            SettingManager.Instance.OpenSetting();
            instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
        });

        skillBtn.onClick.RemoveAllListeners();
        skillBtn.onClick.AddListener(() =>
        {
            SkillManager.Instance.OpenSkill();
            instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
        });

        // Area buttons 0 and 3 open without a check; 1, 2, 4 and 5 first ask AreaUnlockManager by
        // area name. Each switch runs ChangeUpgradeArea for the tab look, ClearCurUpgrade to close
        // the current selection, then the AreaTrigger entry for the new area.
        qiantaiBtn.onClick.RemoveAllListeners();
        qiantaiBtn.onClick.AddListener(() =>
        {
            ChangeUpgradeArea(0);
            ClearCurUpgrade();
            FindObjectOfType<AreaTrigger>().EnterQiantai();
            instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
        });
        linyuBtn.onClick.RemoveAllListeners();
        linyuBtn.onClick.AddListener(() =>
        {
            if (AreaUnlockManager.Instance.CheckUnlock("淋浴区"))
            {
                ChangeUpgradeArea(1);
                ClearCurUpgrade();
                FindObjectOfType<AreaTrigger>().EnterLinyu();
                instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            }
            else
            {
                TipPop.GenerateTip("区域未开放");
            }
        });
        paozaoBtn.onClick.RemoveAllListeners();
        paozaoBtn.onClick.AddListener(() =>
        {
            if (AreaUnlockManager.Instance.CheckUnlock("泡澡区"))
            {
                ChangeUpgradeArea(2);
                ClearCurUpgrade();
                FindObjectOfType<AreaTrigger>().EnterPaozao();
                instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            }
            else
            {
                TipPop.GenerateTip("区域未开放");
            }
        });
        cuobeiBtn.onClick.RemoveAllListeners();
        cuobeiBtn.onClick.AddListener(() =>
        {
            ChangeUpgradeArea(3);
            ClearCurUpgrade();
            FindObjectOfType<AreaTrigger>().EnterCuozao();
            instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
        });
        zuoyuBtn.onClick.RemoveAllListeners();
        zuoyuBtn.onClick.AddListener(() =>
        {
            if (AreaUnlockManager.Instance.CheckUnlock("坐浴区"))
            {
                ChangeUpgradeArea(4);
                ClearCurUpgrade();
                FindObjectOfType<AreaTrigger>().EnterZuoyu();
                instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            }
            else
            {
                TipPop.GenerateTip("区域未开放");
            }
        });
        sangnaBtn.onClick.RemoveAllListeners();
        sangnaBtn.onClick.AddListener(() =>
        {
            if (AreaUnlockManager.Instance.CheckUnlock("桑拿区"))
            {
                ChangeUpgradeArea(5);
                ClearCurUpgrade();
                FindObjectOfType<AreaTrigger>().EnterSangna();
                instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            }
            else
            {
                TipPop.GenerateTip("区域未开放");
            }
        });


        int totalLevel = ES3.Load("totalLevel", 1);
        // Padded to three digits by TranslateLevel, so level 7 shows "007".
        levelText.text = TranslateLevel(totalLevel);

        
        // playLevel is set here and again in UpdateRequire, which must be called when the level
        // changes for the requirement text to follow.
        int curLevel = LevelData.Instance.GetCurLevelIndex();
        LevelData.Instance.playLevel = curLevel;
        requireText.text = levelRequire[curLevel - 1];

        startBtnMain.onClick.RemoveAllListeners();
        // Opens the start-game panel: detaches the touch camera, raises rubPlayCamera so the view
        // blends to it, and locks both panel buttons for 0.7 s so they cannot be pressed
        // mid-blend.
        startBtnMain.onClick.AddListener(() =>
        {
            HideViewCamera();
            rubPlayCamera.Priority = 10;
            mainTrans.gameObject.SetActive(false);
            startGameTrans.gameObject.SetActive(true);
            startBtnRequire.interactable = false;
            requireBackBtn.interactable = false;
            StartCoroutine(DelayAction(cameraMoveTime + 0.1f, () =>
            {
                startBtnRequire.interactable = true;
                requireBackBtn.interactable = true;
            }));
            inViewCamera = false;
            instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            GuideManager.Instance.HideWork();
            GuideManager.Instance.HideWorkFinger();

            if (!ES3.Load("firstWork", false))
            {
                ES3.Save("firstWork", true);
            }

            // inPopCount is raised here and lowered by requireBackBtn or GotoBuildFromGanhuo. They
            // must stay paired, or the pop-up counter drifts.
            LevelData.Instance.inPop = true;
            LevelData.Instance.inPopCount++;
            StartGameBuild.Instance.UpdateUi();

        });

        // Costs 5 from tili, which defaults to 60 when unsaved: with 7 the save becomes 2 and the
        // scene change starts; with 4 nothing is spent and the tili pop-up opens instead.
        startBtnRequire.onClick.RemoveAllListeners();
        startBtnRequire.onClick.AddListener(() =>
        {
            int tili = ES3.Load("tili", 60);
            if (tili >= 5)
            {
                ES3.Save("tili", tili - 5);
                // The fade in EnterRubBack takes 0.4 s before the scene loads, so the calls that
                // follow run first.
                EnterRubBack();
                instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                FemaleBathRemainTime.Instance.StartTime();
            }
            else
            {
                TipPop.GenerateTip("体力不足", 1f);
                TiliManager.Instance.OpenTiliPop();
            }
        });

        requireBackBtn.onClick.RemoveAllListeners();
        // Leaves the start-game panel: drops rubPlayCamera to 2 so the view blends back, and
        // reattaches the touch camera through RestoreViewCamera after 0.7 s.
        requireBackBtn.onClick.AddListener(() =>
        {
            rubPlayCamera.Priority = 2;
            mainTrans.gameObject.SetActive(true);
            startGameTrans.gameObject.SetActive(false);
            Invoke(nameof(RestoreViewCamera), cameraMoveTime + 0.1f);
            instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("backClick"), 5f);
            // startBtnMain and buildBtn stay disabled until RestoreViewCamera re-enables them,
            // which stops a new panel from opening during the return blend.
            startBtnMain.interactable = false;
            buildBtn.interactable = false;
            LevelData.Instance.inPop = false;
            LevelData.Instance.inPopCount--;
        });
    }

    /// <summary>
    /// Refreshes the Build badge and the back-button tip together; purchase paths call it after
    /// saving a purchase so both reflect the new money and items.
    /// </summary>
    public void CheckPoint()
    {
        buildPoint.SetActive(CheckUnlockEnough());
        CheckReturnPoint();
    }
    
    /// <summary>
    /// Left-pads the level to three characters: 7 gives "007", 42 gives "042", and 123 or more is
    /// returned unchanged.
    /// </summary>
    private string TranslateLevel(int level)
    {
        if (level.ToString().Length == 1)
        {
            return "00" + level;
        }

        if (level.ToString().Length == 2)
        {
            return "0" + level;
        }

        return level.ToString();
    }

    /// <summary>
    /// Call after the level changes; it re-reads the requirement list from LevelData and uses the
    /// same 1-based index rule as InitUi.
    /// </summary>
    public void UpdateRequire()
    {
        int curLevel = LevelData.Instance.GetCurLevelIndex();
        LevelData.Instance.playLevel = curLevel;
        levelRequire = LevelData.Instance.levelRequire;
        requireText.text = levelRequire[curLevel - 1];
    }

    /// <summary>
    /// titleLevel defaults to 1 and is used as a 1-based index into LevelData.titleName, so level 1
    /// shows titleName[0] as "Lv.1".
    /// </summary>
    public void UpdateTitle()
    {
        int titleLevel = ES3.Load("titleLevel", 1);
        
        personTitleText.text = LevelData.Instance.titleName[titleLevel - 1];
        personTitleLevel.text = "Lv." + titleLevel;
    }
    
    /// <summary>
    /// Shows the selected look on the tab at index and the normal look on the other five; an index
    /// outside 0 to 5 leaves all six normal.
    /// </summary>
    public void ChangeUpgradeArea(int index)
    {
        List<Transform> btnArr = new List<Transform>()
        {
            qiantaiBtn.transform, linyuBtn.transform, paozaoBtn.transform, cuobeiBtn.transform,
            zuoyuBtn.transform, sangnaBtn.transform
        };
        for (int i = 0; i < btnArr.Count; i++)
        {
            if (i == index)
            {
                btnArr[i].Find("normal").gameObject.SetActive(false);
                btnArr[i].Find("selected").gameObject.SetActive(true);
            }
            else
            {
                btnArr[i].Find("normal").gameObject.SetActive(true);
                btnArr[i].Find("selected").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Moves viewCamera out from under the main camera and disables touch panning and input, so
    /// touches on the panel do not move the view while a virtual camera takes over.
    /// </summary>
    public void HideViewCamera()
    {
        viewCamera.SetParent(Camera.main.transform.parent);
        Camera.main.GetComponent<MobileTouchCamera>().enabled = false;
        Camera.main.GetComponent<TouchInputController>().enabled = false;
    }

    /// <summary>
    /// Invoked by name after a panel closes; it reattaches viewCamera, re-enables the two main
    /// buttons and sets inViewCamera.
    /// </summary>
    private void RestoreViewCamera()
    {
        viewCamera.SetParent(Camera.main.transform);
        // Touch control comes back 0.1 s after the reattach, a second delay after the blend wait.
        Invoke(nameof(RestoreMobileCamera), 0.1f);
        inViewCamera = true;
        startBtnMain.interactable = true;
        buildBtn.interactable = true;
    }

    private void RestoreMobileCamera()
    {
        Camera.main.GetComponent<MobileTouchCamera>().enabled = true;
        Camera.main.GetComponent<TouchInputController>().enabled = true;
    }

    /// <summary>
    /// Closes the upgrade panel when switching areas and undoes the current selection: all area
    /// cameras and any close-up back to 2, the preview destroyed, the highlight off. It leaves
    /// inPop and the detached view camera as they are.
    /// </summary>
    private void ClearCurUpgrade()
    {
        upgradeTrans.gameObject.SetActive(false);
        mainTrans.gameObject.SetActive(true);
        // The area entered next raises it again in ShowUpgradeUi.
        LevelData.Instance.inPopCount--;
        qiantaiCamera.Priority = 2;
        linyuCamera.Priority = 2;
        paozaoCamera.Priority = 2;
        cuozaoCamera.Priority = 2;
        zuoyuCamera.Priority = 2;
        sangnaCamera.Priority = 2;
        if (tempCamera != null)
        {
            tempCamera.Priority = 2;
            tempCamera = null;
        }

        if (tempPreview != null)
        {
            DestroyImmediate(tempPreview);
        }

        if (tempHighlighter != null)
        {
            tempHighlighter.enabled = false;
        }
    }

    /// <summary>
    /// Opens the upgrade panel for one area: counts the pop-up, sets row icons, slides the panel
    /// in, wires the back button, then selects item 0 through its row button. Callers are expected
    /// to have entered the area first; the area button handlers call this after ClearCurUpgrade.
    /// </summary>
    public void ShowUpgradeUi(int areaIndex)
    {
        LevelData.Instance.inPop = true;
        LevelData.Instance.inPopCount++;
        SetUpgradeSprite(areaIndex);
        int money = ES3.Load("money", 0);
        // The back button stays locked for 0.7 s so the panel cannot close during the camera
        // blend.
        upgradeBackBtn.interactable = false;
        StartCoroutine(DelayAction(cameraMoveTime + 0.1f, () =>
        {
            upgradeBackBtn.interactable = true;
        }));
        mainTrans.gameObject.SetActive(false);
        upgradeTrans.gameObject.SetActive(true);
        // With From(), the panel starts 500 units lower and slides up to its current position over
        // 0.5 s.
        upgradeTrans.DOLocalMove(upgradeTrans.localPosition + Vector3.down * 500, 0.5f).From();
        upgradeBackBtn.onClick.RemoveAllListeners();
        // Back button handler: closes the panel, lowers every camera to 2 and the close-up with
        // them, clears preview and highlight, and reattaches the touch camera after 0.7 s.
        upgradeBackBtn.onClick.AddListener(() =>
        {
            upgradeTrans.gameObject.SetActive(false);
            mainTrans.gameObject.SetActive(true);
            qiantaiCamera.Priority = 2;
            linyuCamera.Priority = 2;
            paozaoCamera.Priority = 2;
            cuozaoCamera.Priority = 2;
            zuoyuCamera.Priority = 2;
            sangnaCamera.Priority = 2;
            if (tempCamera != null)
            {
                tempCamera.Priority = 2;
                tempCamera = null;
            }

            Invoke(nameof(RestoreViewCamera), cameraMoveTime + 0.1f);
            startBtnMain.interactable = false;
            buildBtn.interactable = false;
            if (tempPreview != null)
            {
                DestroyImmediate(tempPreview);
            }

            if (tempHighlighter != null)
            {
                tempHighlighter.enabled = false;
            }

            instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            GuideManager.Instance.ShowBuildPurchaseGuideStep5();
            GuideManager.Instance.ShowBuildAdGuideStep5();
            
            
            // Pairs with the inPopCount++ at the top of ShowUpgradeUi.
            LevelData.Instance.inPop = false;
            LevelData.Instance.inPopCount--;
        });
        // Item 0 is shown in its old form first; the branch below switches to the new form when it
        // is already renovated.
        upgradeEquipImage.sprite = allEquipSpritesOld[areaIndex][0];
        upgradeEquipName.text = allEquipNameOld[areaIndex][0];
        ShowBuffGos(false);
        upgradeEquipContent.text = allEquipContentOld[areaIndex][0];
        upgradeEquipMoneyRate.text = allEquipMoneyRate[areaIndex][0] + "/h";
        upgradeEquipExpRate.text = allEquipExpRate[areaIndex][0] + "/h";

        int price1 = allEquipPrice[areaIndex][0];
        upgradePrice.text = Conversion.StringUnit(price1);
        // Only for an item 0 with an old counterpart. The row click further down replaces the
        // upgradeBtn listener set here, so the final state comes from ResetUpgradeState's handler.
        if (ES3.Load($"exist{areaIndex}_{0}", false))
        {
            if (ES3.Load($"equip{areaIndex}_{0}", false))
            {
                upgradeBtn.gameObject.SetActive(false);
                
                var go = newEquip[areaIndex].GetChild(0).gameObject;
                if (go.GetComponent<Highlighter>() != null)
                {
                    tempHighlighter = go.GetComponent<Highlighter>();
                    
                }
                else
                {
                    tempHighlighter = go.AddComponent<Highlighter>();
                    tempHighlighter.overlay = true;
                    tempHighlighter.tween = true;
                    // The highlight tweens from black at alpha 0.4 to white at alpha 1, the same
                    // gradient used for every highlight here.
                    var colorKeys = new GradientColorKey[]
                    {
                        new GradientColorKey(Color.black, 0),
                        new GradientColorKey(Color.white, 1f),
                    };
                    var alphaKeys = new GradientAlphaKey[]
                    {
                        new GradientAlphaKey(0.4f, 0),
                        new GradientAlphaKey(1, 1),
                    };
                
                    tempHighlighter.tweenGradient.SetKeys(colorKeys,alphaKeys);
                }
                tempHighlighter .enabled = true;
                
                upgradeEquipName.text = allEquipName[areaIndex][0];
                upgradeEquipImage.sprite = allEquipSprites[areaIndex][0];
                ShowBuffGos(true);
                upgradeEquipContent.text = allEquipContent[areaIndex][0];
                upgradeEquipMoneyRate.text = allEquipMoneyRate[areaIndex][0] + "/h";
                upgradeEquipExpRate.text = allEquipExpRate[areaIndex][0] + "/h";
            }
            else
            {
                upgradeBtn.gameObject.SetActive(true);
                
                upgradeTitle.text = "翻新";

                // The button is only enabled when the money read at the top of this method covers
                // the price; UseMoney still decides the purchase when clicked.
                upgradeBtn.interactable = money >= price1;
                upgradeBtn.onClick.RemoveAllListeners();
                upgradeBtn.onClick.AddListener(() =>
                {
                    if (MoneyManager2.Instance.UseMoney(price1))
                    {
                        ES3.Save($"equip{areaIndex}_{0}", true);
                        equipList.GetChild(0).Find("tagUpgrade").gameObject.SetActive(false);
                        equipList.GetChild(0).Find("tagDisUpgrade").gameObject.SetActive(false);
                        upgradeBtn.gameObject.SetActive(false);
                        upgradeFinishImage.SetActive(true);
                        upgradeEquipName.text = allEquipName[areaIndex][0];
                        upgradeEquipImage.sprite = allEquipSprites[areaIndex][0];
                        ShowBuffGos(true);
                        SetUpgradeSprite(areaIndex, 0);
                        upgradeEquipContent.text = allEquipContent[areaIndex][0];
                        upgradeEquipMoneyRate.text = allEquipMoneyRate[areaIndex][0] + "/h";
                        upgradeEquipExpRate.text = allEquipExpRate[areaIndex][0] + "/h";
                        UpdateTotalBuff();
                        TitleManager.Instance.CheckPoint();
                        CheckPoint();
                        
                        BuildAnima(newEquip[areaIndex].GetChild(0), areaIndex, 0);
                        OnlineRunManager.Instance.UpdateTotalMoneyRate();
                        OnlineRunManager.Instance.UpdateTotalExpRate();
                    }

                    instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                });
                
                var go = oldEquip[areaIndex].GetChild(0).gameObject;
                if (go.GetComponent<Highlighter>() != null)
                {
                    tempHighlighter = go.GetComponent<Highlighter>();
                    
                }
                else
                {
                    tempHighlighter = go.AddComponent<Highlighter>();
                    tempHighlighter.overlay = true;
                    tempHighlighter.tween = true;
                    var colorKeys = new GradientColorKey[]
                    {
                        new GradientColorKey(Color.black, 0),
                        new GradientColorKey(Color.white, 1f),
                    };
                    var alphaKeys = new GradientAlphaKey[]
                    {
                        new GradientAlphaKey(0.4f, 0),
                        new GradientAlphaKey(1, 1),
                    };
                
                    tempHighlighter.tweenGradient.SetKeys(colorKeys,alphaKeys);
                }
                tempHighlighter .enabled = true;
            }
        }

        // Rebuilds every row for this area before item 0's row button is clicked below.
        ResetUpgradeState(areaIndex);

        // Selecting item 0 through its row handler sets the panel text, upgrade button and
        // highlight, and raises its close-up camera to 12.
        equipList.GetChild(0).Find("btn").GetComponent<Button>().onClick.Invoke();
        // Lowers the close-up that the simulated click just raised, so the panel opens on item 0
        // without moving the view to it.
        if (tempCamera!=null)
        {
            tempCamera.Priority = 2;
        }
    }

    /// <summary>
    /// Closes the upgrade panel if it is open and returns 0.8 s for the caller to wait out the
    /// blend; returns 0 when it was already closed.
    /// </summary>
    public float CloseZhuangxiu()
    {
        if (upgradeTrans.gameObject.activeSelf)
        {
            upgradeBackBtn.onClick.Invoke();
            return cameraMoveTime + 0.2f;
        }

        return 0;
    }
    
    /// <summary>
    /// Same as CloseZhuangxiu for the start-game panel, closing it through its back button.
    /// </summary>
    public float CloseGanhuo()
    {
        if (startGameTrans.gameObject.activeSelf)
        {
            requireBackBtn.onClick.Invoke();
            return cameraMoveTime + 0.2f;
        }
        return 0;
    }

    /// <summary>
    /// Leaves the start-game panel straight for an item in the upgrade panel. The decrement pairs
    /// with the one in startBtnMain, and the touch camera stays detached.
    /// </summary>
    public void GotoBuildFromGanhuo(int area, int index)
    {
        rubPlayCamera.Priority = 2;
        startGameTrans.gameObject.SetActive(false);
        LevelData.Instance.inPopCount--;
        instance.ButtonHaptic();
        Destroy(AudioManager.Instance.PlayAudio("backClick"), 5f);
        StartCoroutine(EnterUpgradeArea(area, index));
    }
    
    /// <summary>
    /// Sets all four icon images of every row: old icon for an existing unrenovated item, new icon
    /// otherwise. For example exist = false with equip = false still shows the new icon, as a build
    /// preview.
    /// </summary>
    private void SetUpgradeSprite(int areaIndex)
    {
        for (int i = 0; i < equipList.childCount; i++)
        {
            Transform childTrans = equipList.GetChild(i);
            var exist = ES3.Load($"exist{areaIndex}_{i}", false);
            var finish = ES3.Load($"equip{areaIndex}_{i}", false);
            
            if (exist && !finish)
            {
                childTrans.Find("equipNormal").GetComponent<Image>().sprite = allEquipSpritesOld[areaIndex][i];
                childTrans.Find("equipSelected").GetComponent<Image>().sprite = allEquipSpritesOld[areaIndex][i];
                childTrans.Find("equipUnlock").GetComponent<Image>().sprite = allEquipSpritesOld[areaIndex][i];
                childTrans.Find("equipUnlockAd").GetComponent<Image>().sprite = allEquipSpritesOld[areaIndex][i];
            }
            else
            {
                childTrans.Find("equipNormal").GetComponent<Image>().sprite = allEquipSprites[areaIndex][i];
                childTrans.Find("equipSelected").GetComponent<Image>().sprite = allEquipSprites[areaIndex][i];
                childTrans.Find("equipUnlock").GetComponent<Image>().sprite = allEquipSprites[areaIndex][i];
                childTrans.Find("equipUnlockAd").GetComponent<Image>().sprite = allEquipSprites[areaIndex][i];
            }
           
        }
    }
    
    /// <summary>
    /// Single-row version, called after a purchase so only the bought row changes icon.
    /// </summary>
    private void SetUpgradeSprite(int areaIndex,int equipIndex)
    {
        var childTrans = equipList.GetChild(equipIndex);
        var exist = ES3.Load($"exist{areaIndex}_{equipIndex}", false);
        var finish = ES3.Load($"equip{areaIndex}_{equipIndex}", false);
            
        if (exist && !finish)
        {
            childTrans.Find("equipNormal").GetComponent<Image>().sprite = allEquipSpritesOld[areaIndex][equipIndex];
            childTrans.Find("equipSelected").GetComponent<Image>().sprite = allEquipSpritesOld[areaIndex][equipIndex];
            childTrans.Find("equipUnlock").GetComponent<Image>().sprite = allEquipSpritesOld[areaIndex][equipIndex];
            childTrans.Find("equipUnlockAd").GetComponent<Image>().sprite = allEquipSpritesOld[areaIndex][equipIndex];
        }
        else
        {
            childTrans.Find("equipNormal").GetComponent<Image>().sprite = allEquipSprites[areaIndex][equipIndex];
            childTrans.Find("equipSelected").GetComponent<Image>().sprite = allEquipSprites[areaIndex][equipIndex];
            childTrans.Find("equipUnlock").GetComponent<Image>().sprite = allEquipSprites[areaIndex][equipIndex];
            childTrans.Find("equipUnlockAd").GetComponent<Image>().sprite = allEquipSprites[areaIndex][equipIndex];
        }
    }

    /// <summary>
    /// Rebuilds every row of equipList for one area and gives each row's button a listener. Rows
    /// fall into four cases: existing and renovated, existing and not renovated, new and built, and
    /// new and not built. Each listener first calls this method again to put all rows back to
    /// unselected, then marks its own row selected.
    /// </summary>
    private void ResetUpgradeState(int areaIndex)
    {
        // Read once per rebuild; the tags below and the interactable state of upgradeBtn in the
        // listeners use this value, not the money at click time.
        int money = ES3.Load("money", 0);
        for (int i = 0; i < equipList.childCount; i++)
        {
            Transform childTrans = equipList.GetChild(i);
            GameObject bgNormal = childTrans.Find("normal").gameObject;
            GameObject bgSelected = childTrans.Find("selected").gameObject;
            GameObject bgUnlock = childTrans.Find("unlock").gameObject;
            GameObject bgNormalAd = childTrans.Find("normalAd").gameObject;
            GameObject bgSelectedAd = childTrans.Find("selectedAd").gameObject;
            GameObject bgUnlockAd = childTrans.Find("unlockAd").gameObject;
            GameObject equipNormal = childTrans.Find("equipNormal").gameObject;
            GameObject equipSelected = childTrans.Find("equipSelected").gameObject;
            GameObject equipUnlock = childTrans.Find("equipUnlock").gameObject;
            GameObject equipUnlockAd = childTrans.Find("equipUnlockAd").gameObject;
            GameObject upgradeTag = childTrans.Find("tagUpgrade").gameObject;
            GameObject unlockTag = childTrans.Find("tagUnlock").gameObject;
            GameObject disUpgradeTag = childTrans.Find("tagDisUpgrade").gameObject;
            GameObject disUnlockTag = childTrans.Find("tagDisUnlock").gameObject;
            Button btn = childTrans.Find("btn").GetComponent<Button>();
            // exist means the item has an old object, so buying it renovates rather than builds.
            if (ES3.Load($"exist{areaIndex}_{i}", false))
            {
                    bgNormal.SetActive(true);
                    bgSelected.SetActive(false);
                    bgUnlock.SetActive(false);
                    equipNormal.SetActive(true);
                    equipSelected.SetActive(false);
                    equipUnlock.SetActive(false);
                    unlockTag.SetActive(false);
                    disUnlockTag.SetActive(false);
                    bgNormalAd.SetActive(false);
                    bgSelectedAd.SetActive(false);
                    bgUnlockAd.SetActive(false);
                    equipUnlockAd.SetActive(false);


                    // Already renovated: no price tag, and the ad background shows when the item
                    // is an ad item.
                    if (ES3.Load($"equip{areaIndex}_{i}", false))
                    {
                        if (allEquipAdCount[areaIndex][i] > 0)
                        {
                            bgNormalAd.SetActive(true);
                        }

                        upgradeTag.SetActive(false);
                        disUpgradeTag.SetActive(false);
                        // A copy per pass, so each listener keeps its own row index instead of the
                        // loop variable's final value.
                        int index = i;
                        btn.onClick.RemoveAllListeners();
                        btn.onClick.AddListener(() =>
                        {
                            // Resets all rows first so only this row ends up selected; this also
                            // replaces the listeners of every row, including this one.
                            ResetUpgradeState(areaIndex);
                            bgNormal.SetActive(false);
                            bgSelected.SetActive(true);
                            bgUnlock.SetActive(false);
                            equipNormal.SetActive(false);
                            equipSelected.SetActive(true);
                            equipUnlock.SetActive(false);
                            // Sets the ad buttons and may show upgradeBtn; the next lines hide
                            // upgradeBtn again because the item is owned.
                            ShowUpgradeBtnAd(areaIndex, index);
                            if (allEquipAdCount[areaIndex][index]>0)
                            {
                                bgSelectedAd.SetActive(true);
                            }

                            upgradeBtn.gameObject.SetActive(false);
                            upgradeFinishImage.gameObject.SetActive(true);

                            
                            // The highlight moves to the new object, reusing an existing
                            // Highlighter when the object already has one.
                            var go = newEquip[areaIndex].GetChild(index).gameObject;
                            if (go.GetComponent<Highlighter>() != null)
                            {
                                if (tempHighlighter != null)
                                {
                                    tempHighlighter.enabled = false;
                                }
                                tempHighlighter = go.GetComponent<Highlighter>();
                                tempHighlighter .enabled = true;
                                
                            }
                            else
                            {
                                if (tempHighlighter != null)
                                {
                                    tempHighlighter.enabled = false;
                                }
                                tempHighlighter = go.AddComponent<Highlighter>();
                                tempHighlighter.overlay = true;
                                tempHighlighter.tween = true;
                                var colorKeys = new GradientColorKey[]
                                {
                                    new GradientColorKey(Color.black, 0),
                                    new GradientColorKey(Color.white, 1f),
                                };
                                var alphaKeys = new GradientAlphaKey[]
                                {
                                    new GradientAlphaKey(0.4f, 0),
                                    new GradientAlphaKey(1, 1),
                                };
                
                                tempHighlighter.tweenGradient.SetKeys(colorKeys,alphaKeys);
                                tempHighlighter .enabled = true;
                            }
                            if (tempPreview!=null)
                            {
                                DestroyImmediate(tempPreview);
                            }
                            
                            // Close-up on the renovated object; SetEquipCamera lowers the previous
                            // close-up.
                            SetEquipCamera(newCamera[areaIndex].GetChild(index).GetComponent<CinemachineVirtualCamera>());
                            
                            upgradeEquipName.text = allEquipName[areaIndex][index];
                            upgradeEquipContent.text = allEquipContent[areaIndex][index];
                            upgradeEquipImage.sprite = allEquipSprites[areaIndex][index];
                            ShowBuffGos(true);
                            upgradeEquipMoneyRate.text = allEquipMoneyRate[areaIndex][index] + "/h";
                            upgradeEquipExpRate.text = allEquipExpRate[areaIndex][index] + "/h";
                            // The buff shows as a whole percent, truncated: 0.08 gives "+8%" and
                            // 0.075 gives "+7%".
                            upgradeEquipBuffText.text = "+" + (int) (allEquipBuff[areaIndex][index] * 100f) +
                                                        "%";
                            instance.ButtonHaptic();
                            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                        });
                    }
                    else
                    {
                        // Unrenovated item: exactly one of the two tags shows, depending on
                        // whether the money read above covers its price.
                        upgradeTag.SetActive(money >= allEquipPrice[areaIndex][i]);
                        disUpgradeTag.SetActive(money < allEquipPrice[areaIndex][i]);
                        int index = i;
                        
                        // An ad item shows the ad background and icon and the affordable tag,
                        // whatever the money.
                        if (allEquipAdCount[areaIndex][index] > 0)
                        {
                            bgUnlockAd.SetActive(true);
                            equipUnlockAd.SetActive(true);
                            equipNormal.SetActive(false);
                            equipSelected.SetActive(false);
                            equipUnlock.SetActive(false);
                            
                            upgradeTag.SetActive(true);
                            disUpgradeTag.SetActive(false);
                        }
                        btn.onClick.RemoveAllListeners();
                        btn.onClick.AddListener(() =>
                        {
                            
                            ResetUpgradeState(areaIndex);
                            bgNormal.SetActive(false);
                            bgSelected.SetActive(true);
                            bgUnlock.SetActive(false);
                            equipNormal.SetActive(false);
                            equipSelected.SetActive(true);
                            equipUnlock.SetActive(false);
                            ShowUpgradeBtnAd(areaIndex, index);
                            if (allEquipAdCount[areaIndex][index]>0)
                            {
                                bgSelectedAd.SetActive(true);
                            }
                            

                            // Overrides the visibility set by ShowUpgradeBtnAd: the money button
                            // shows only for items needing no ads.
                            upgradeBtn.gameObject.SetActive(allEquipAdCount[areaIndex][index] <= 0);
                            int price = allEquipPrice[areaIndex][index];
                            // Reflects the money read when this listener was built; UseMoney is
                            // the check that decides the purchase.
                            upgradeBtn.interactable = (money >= price);
                            upgradeBtn.onClick.RemoveAllListeners();
                            upgradeBtn.onClick
                                .AddListener(() =>
                                {
                                    if (MoneyManager2.Instance.UseMoney(price))
                                    {
                                        // Buying item 1 of area 0 also shows the rating pop-up.
                                        if (areaIndex == 0 && index == 1)
                                        {
                                            AppraterScript.ShowRaterPopup();
                                        }
                                        GuideManager.Instance.ShowBuildPurchaseGuideStep4();
                                        Destroy(AudioManager.Instance.PlayAudio("newBuild"), 5f);
                                        ES3.Save($"equip{areaIndex}_{index}", true);
                                        upgradeTag.SetActive(false);
                                        disUpgradeTag.SetActive(false);
                                        upgradeBtn.gameObject.SetActive(false);
                                        upgradeFinishImage.SetActive(true);

                                        // Swaps the old object for the new one right away,
                                        // matching what InitScene does on the next load.
                                        instance.oldEquip[areaIndex].GetChild(index).gameObject
                                            .SetActive(false);
                                        instance.newEquip[areaIndex].GetChild(index).gameObject
                                            .SetActive(true);


                                        var go = newEquip[areaIndex].GetChild(index).gameObject;
                                        if (tempHighlighter != null)
                                        {
                                            tempHighlighter.enabled = false;
                                        }

                                        // Adds a Highlighter to the new object without first
                                        // checking for one, as the click path above does.
                                        tempHighlighter = go.AddComponent<Highlighter>();
                                        tempHighlighter.overlay = true;
                                        tempHighlighter.tween = true;
                                        var colorKeys = new GradientColorKey[]
                                        {
                                            new GradientColorKey(Color.black, 0),
                                            new GradientColorKey(Color.white, 1f),
                                        };
                                        var alphaKeys = new GradientAlphaKey[]
                                        {
                                            new GradientAlphaKey(0.4f, 0),
                                            new GradientAlphaKey(1, 1),
                                        };

                                        tempHighlighter.tweenGradient.SetKeys(colorKeys, alphaKeys);
                                        tempHighlighter.enabled = true;
                                        upgradeEquipName.text = allEquipName[areaIndex][index];
                                        upgradeEquipImage.sprite = allEquipSprites[areaIndex][index];
                                        ShowBuffGos(true);
                                        // Updates only this row's icon; the full rebuild right
                                        // after resets tags and listeners for all rows.
                                        SetUpgradeSprite(areaIndex, index);

                                        upgradeEquipContent.text = allEquipContent[areaIndex][index];
                                        upgradeEquipMoneyRate.text = allEquipMoneyRate[areaIndex][index] + "/h";
                                        upgradeEquipExpRate.text = allEquipExpRate[areaIndex][index] + "/h";

                                        // Rebuilds the rows so this one moves into the renovated
                                        // case.
                                        ResetUpgradeState(areaIndex);

                                        UpdateTotalBuff();
                                        TitleManager.Instance.CheckPoint();
                                        CheckPoint();
                                        
                                        // Drops the new object into place and then plays the build
                                        // effect.
                                        BuildAnima(newEquip[areaIndex].GetChild(index), areaIndex, index);
                                        OnlineRunManager.Instance.UpdateTotalMoneyRate();
                                        OnlineRunManager.Instance.UpdateTotalExpRate();
                                    }

                                    instance.ButtonHaptic();
                                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                                });
                            upgradeFinishImage.gameObject.SetActive(false);
                            upgradePrice.text = Conversion.StringUnit(price);
                            upgradeTitle.text = "翻新";

                            // Until renovated, the old object is highlighted and its close-up
                            // used.
                            var go = oldEquip[areaIndex].GetChild(index).gameObject;
                            if (go.GetComponent<Highlighter>() != null)
                            {
                                if (tempHighlighter != null)
                                {
                                    tempHighlighter.enabled = false;
                                }
                                tempHighlighter = go.GetComponent<Highlighter>();
                                tempHighlighter .enabled = true;
                                
                            }
                            else
                            {
                                if (tempHighlighter != null)
                                {
                                    tempHighlighter.enabled = false;
                                }
                                tempHighlighter = go.AddComponent<Highlighter>();
                                tempHighlighter.overlay = true;
                                tempHighlighter.tween = true;
                                var colorKeys = new GradientColorKey[]
                                {
                                    new GradientColorKey(Color.black, 0),
                                    new GradientColorKey(Color.white, 1f),
                                };
                                var alphaKeys = new GradientAlphaKey[]
                                {
                                    new GradientAlphaKey(0.4f, 0),
                                    new GradientAlphaKey(1, 1),
                                };
                
                                tempHighlighter.tweenGradient.SetKeys(colorKeys,alphaKeys);
                                tempHighlighter .enabled = true;
                            }
                            if (tempPreview!=null)
                            {
                                DestroyImmediate(tempPreview);
                            }
                            
                            SetEquipCamera(oldCamera[areaIndex].GetChild(index).GetComponent<CinemachineVirtualCamera>());
                            
                            upgradeEquipName.text = allEquipNameOld[areaIndex][index];
                            upgradeEquipContent.text = allEquipContentOld[areaIndex][index];
                            upgradeEquipImage.sprite = allEquipSpritesOld[areaIndex][index];
                            // The buff objects stay hidden until the item is owned.
                            ShowBuffGos(false);
                            upgradeEquipMoneyRate.text = allEquipMoneyRate[areaIndex][index] + "/h";
                            upgradeEquipExpRate.text = allEquipExpRate[areaIndex][index] + "/h";
                            upgradeEquipBuffText.text = "+" + (int) (allEquipBuff[areaIndex][index] * 100f) +
                                                        "%";
                            instance.ButtonHaptic();
                            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                        });
                    }
            }
            else
            {
               
                // No old object: the row starts in the unlock look, changed below when the item is
                // already built.
                bgNormal.SetActive(false);
                bgSelected.SetActive(false);
                bgUnlock.SetActive(true);
                equipNormal.SetActive(false);
                equipSelected.SetActive(false);
                equipUnlock.SetActive(true);
                upgradeTag.SetActive(false);
                disUpgradeTag.SetActive(false);
                bgNormalAd.SetActive(false);
                bgSelectedAd.SetActive(false);
                bgUnlockAd.SetActive(false);
                equipUnlockAd.SetActive(false);
                // Built: same selection behaviour as a renovated item, using the new object and
                // its camera.
                if (ES3.Load($"equip{areaIndex}_{i}", false))
                {
                    bgNormal.SetActive(true);
                    bgUnlock.SetActive(false);
                    equipNormal.SetActive(true);
                    equipUnlock.SetActive(false);
                    int index = i;
                    if (allEquipAdCount[areaIndex][i] > 0)
                    {
                        bgNormalAd.SetActive(true);
                    }

                    unlockTag.SetActive(false);
                    disUnlockTag.SetActive(false);
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() =>
                    {
                        ResetUpgradeState(areaIndex);
                        bgNormal.SetActive(false);
                        bgSelected.SetActive(true);
                        bgUnlock.SetActive(false);
                        equipNormal.SetActive(false);
                        equipSelected.SetActive(true);
                        equipUnlock.SetActive(false);
                        ShowUpgradeBtnAd(areaIndex, index);
                        if (allEquipAdCount[areaIndex][index]>0)
                        {
                            bgSelectedAd.SetActive(true);
                        }

                        upgradeBtn.gameObject.SetActive(false);
                        upgradeFinishImage.gameObject.SetActive(true);

                        // The preview is destroyed before the highlight moves, since the real
                        // object now stands where it was.
                        var go = newEquip[areaIndex].GetChild(index).gameObject;
                        
                        if (tempPreview != null)
                        {
                            DestroyImmediate(tempPreview);
                        }
                        
                        if (go.GetComponent<Highlighter>() != null)
                        {
                            if (tempHighlighter != null)
                            {
                                tempHighlighter.enabled = false;
                            }
                            tempHighlighter = go.GetComponent<Highlighter>();
                            tempHighlighter .enabled = true;
                            
                        }
                        else
                        {
                            if (tempHighlighter != null)
                            {
                                tempHighlighter.enabled = false;
                            }
                            tempHighlighter = go.AddComponent<Highlighter>();
                            tempHighlighter.overlay = true;
                            tempHighlighter.tween = true;
                            var colorKeys = new GradientColorKey[]
                            {
                                new GradientColorKey(Color.black, 0),
                                new GradientColorKey(Color.white, 1f),
                            };
                            var alphaKeys = new GradientAlphaKey[]
                            {
                                new GradientAlphaKey(0.4f, 0),
                                new GradientAlphaKey(1, 1),
                            };
            
                            tempHighlighter.tweenGradient.SetKeys(colorKeys,alphaKeys);
                            tempHighlighter .enabled = true;
                        }

                        SetEquipCamera(newCamera[areaIndex].GetChild(index).GetComponent<CinemachineVirtualCamera>());
                        
                        upgradeEquipName.text = allEquipName[areaIndex][index];
                        upgradeEquipContent.text = allEquipContent[areaIndex][index];
                        upgradeEquipImage.sprite = allEquipSprites[areaIndex][index];
                        ShowBuffGos(true);
                        upgradeEquipMoneyRate.text = allEquipMoneyRate[areaIndex][index] + "/h";
                        upgradeEquipExpRate.text = allEquipExpRate[areaIndex][index] + "/h";
                        upgradeEquipBuffText.text = "+" + (int) (allEquipBuff[areaIndex][index] * 100f) +
                                                    "%";
                        instance.ButtonHaptic();
                        Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                    });
                }
                else
                {
                    // Not built: exactly one unlock tag shows, based on the money read above; ad
                    // items always show the affordable one.
                    unlockTag.SetActive(money >= allEquipPrice[areaIndex][i]);
                    disUnlockTag.SetActive(money < allEquipPrice[areaIndex][i]);
                    int index = i;
                    
                    if (allEquipAdCount[areaIndex][index] > 0)
                    {
                        bgUnlockAd.SetActive(true);
                        equipUnlockAd.SetActive(true);
                        equipNormal.SetActive(false);
                        equipSelected.SetActive(false);
                        equipUnlock.SetActive(false);
                        
                        unlockTag.SetActive(true);
                        disUnlockTag.SetActive(false);
                    }
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() =>
                    {
                        // The ad guide advances when an unbuilt row is picked, before the rows are
                        // reset.
                        GuideManager.Instance.ShowBuildAdGuideStep3();
                        ResetUpgradeState(areaIndex);
                        bgNormal.SetActive(false);
                        bgSelected.SetActive(true);
                        bgUnlock.SetActive(false);
                        equipNormal.SetActive(false);
                        equipSelected.SetActive(true);
                        equipUnlock.SetActive(false);
                        ShowUpgradeBtnAd(areaIndex, index);
                        if (allEquipAdCount[areaIndex][index]>0)
                        {
                            bgSelectedAd.SetActive(true);
                        }

                        upgradeBtn.gameObject.SetActive(allEquipAdCount[areaIndex][index] <= 0);
                        int price = allEquipPrice[areaIndex][index];
                        upgradeBtn.interactable = (money >= price);
                        upgradeBtn.onClick.RemoveAllListeners();
                        upgradeBtn.onClick
                            .AddListener(() =>
                            {
                                if (MoneyManager2.Instance.UseMoney(price))
                                {
                                    // Building plays "addBuild"; renovating plays "newBuild".
                                    Destroy(AudioManager.Instance.PlayAudio("addBuild"), 5f);
                                    ES3.Save($"equip{areaIndex}_{index}", true);
                                    unlockTag.SetActive(false);
                                    disUnlockTag.SetActive(false);
                                    upgradeBtn.gameObject.SetActive(false);
                                    upgradeFinishImage.SetActive(true);
                                    
                                    // The preview clone goes before the real object is activated,
                                    // so the two are never shown together.
                                    DestroyImmediate(tempPreview);
                                    var go = newEquip[areaIndex].GetChild(index).gameObject;
                                    go.SetActive(true);
                                    if (tempHighlighter != null)
                                    {
                                        tempHighlighter.enabled = false;
                                    }

                                    tempHighlighter = go.AddComponent<Highlighter>();
                                    tempHighlighter.overlay = true;
                                    tempHighlighter.tween = true;
                                    var colorKeys = new GradientColorKey[]
                                    {
                                        new GradientColorKey(Color.black, 0),
                                        new GradientColorKey(Color.white, 1f),
                                    };
                                    var alphaKeys = new GradientAlphaKey[]
                                    {
                                        new GradientAlphaKey(0.4f, 0),
                                        new GradientAlphaKey(1, 1),
                                    };

                                    tempHighlighter.tweenGradient.SetKeys(colorKeys, alphaKeys);
                                    tempHighlighter.enabled = true;
                                    // Rebuilds the rows so this one moves into the built case.
                                    ResetUpgradeState(areaIndex);
                                    UpdateTotalBuff();
                                    ShowBuffGos(true);
                                    TitleManager.Instance.CheckPoint();
                                    CheckPoint();
                                    
                                    BuildAnima(newEquip[areaIndex].GetChild(index), areaIndex, index);
                                    OnlineRunManager.Instance.UpdateTotalMoneyRate();
                                    OnlineRunManager.Instance.UpdateTotalExpRate();
                                }

                                instance.ButtonHaptic();
                                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                            });
                        upgradeFinishImage.gameObject.SetActive(false);
                        upgradePrice.text =Conversion.StringUnit(price);
                        upgradeTitle.text = "翻新";


                        // A previous preview is removed first; at most one clone exists at a time.
                        if (tempPreview != null)
                        {
                            DestroyImmediate(tempPreview);
                        }
                        // Clone of the new object, shown at the same place with airMat on every
                        // MeshRenderer; the real object stays inactive until bought.
                        tempPreview = Instantiate(newEquip[areaIndex].GetChild(index).gameObject);
                        tempPreview.SetActive(true);
                        foreach (var meshRenderer in tempPreview.GetComponentsInChildren<MeshRenderer>())
                        {
                            meshRenderer.material = airMat;
                        }
                        var go = tempPreview;
                        if (tempHighlighter != null)
                        {
                            tempHighlighter.enabled = false;
                        }
                        tempHighlighter = go.AddComponent<Highlighter>();
                        tempHighlighter.overlay = true;
                        tempHighlighter.tween = true;
                        var colorKeys = new GradientColorKey[]
                        {
                            new GradientColorKey(Color.black, 0),
                            new GradientColorKey(Color.white, 1f),
                        };
                        var alphaKeys = new GradientAlphaKey[]
                        {
                            new GradientAlphaKey(0.4f, 0),
                            new GradientAlphaKey(1, 1),
                        };
        
                        tempHighlighter.tweenGradient.SetKeys(colorKeys,alphaKeys);
                        tempHighlighter .enabled = true;
                        SetEquipCamera(newCamera[areaIndex].GetChild(index).GetComponent<CinemachineVirtualCamera>());
                        
                        upgradeEquipName.text = allEquipName[areaIndex][index];
                        upgradeEquipContent.text = allEquipContent[areaIndex][index];
                        upgradeEquipImage.sprite = allEquipSprites[areaIndex][index];
                        // Buff objects hidden while the item is only previewed, though its buff
                        // text is still filled in.
                        ShowBuffGos(false);
                        upgradeEquipMoneyRate.text = allEquipMoneyRate[areaIndex][index] + "/h";
                        upgradeEquipExpRate.text = allEquipExpRate[areaIndex][index] + "/h";
                        upgradeEquipBuffText.text = "+" + (int) (allEquipBuff[areaIndex][index] * 100f) +
                                                    "%";
                        instance.ButtonHaptic();
                        Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Decides between the money button and the ad buttons for the selected item and wires the ad
    /// path. The shop variant comes from the ShopAB key, "A" when unsaved.
    /// </summary>
    private void ShowUpgradeBtnAd(int area, int index)
    {
        if (ES3.Load("ShopAB", "A") == "A")
        {
            // No ads needed: only the money button shows, and the method returns before the guide
            // button below is wired.
            if (allEquipAdCount[area][index] <= 0)
            {
                upgradeBtnAd.gameObject.SetActive(false);
                upgradeBtnAdVersionA.gameObject.SetActive(false);
                upgradeBtn.gameObject.SetActive(true);
                return;
            }
            else
            {
                upgradeBtn.gameObject.SetActive(false);
                // Items 8 and 9 use the alternate ad button; adBtn below refers to whichever one
                // is shown.
                if (index==8 || index==9)
                {
                    upgradeBtnAdVersionA.gameObject.SetActive(true);
                    upgradeBtnAd.gameObject.SetActive(false);
                }
                else
                {
                    upgradeBtnAdVersionA.gameObject.SetActive(false);
                    upgradeBtnAd.gameObject.SetActive(true);
                }
                Button adBtn = index == 8 || index == 9 ? upgradeBtnAdVersionA : upgradeBtnAd;
                var maxCount = allEquipAdCount[area][index];
                // Per-item counter of ads watched, 0 when unsaved; the text reads e.g. "1/3".
                var curEquipAdCount = ES3.Load($"equipAdCount{area}_{index}", 0);
                var totalCount = ES3.Load("totalAdCount", 0);

                // Already owned: the finish image shows instead of any buy button.
                if (ES3.Load($"equip{area}_{index}", false))
                {
                    upgradeFinishImage.SetActive(true);
                    upgradeBtnAd.gameObject.SetActive(false);
                    upgradeBtnAdVersionA.gameObject.SetActive(false);
                    ShowBuffGos(true);
                }
                else
                {
                    ShowBuffGos(false);
                    adBtn.transform.Find("count").GetComponent<Text>().text =
                        curEquipAdCount + "/" + maxCount;

                    adBtn.onClick.RemoveAllListeners();
                    adBtn.onClick.AddListener(() =>
                    {
                        instance.ButtonHaptic();
                        Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                        // The count moves only in the second callback passed to ShowAd; the first
                        // does nothing.
                        TGManager.Instance.ShowAd(() => { }, () =>
                        {
                            // Captured by the closure, so each call adds to the last: with max 3
                            // and 1 saved, two more calls reach 3, which saves the item as owned.
                            curEquipAdCount++;
                            adBtn.transform.Find("count").GetComponent<Text>().text =
                                curEquipAdCount + "/" + maxCount;
                            ES3.Save($"equipAdCount{area}_{index}", curEquipAdCount);
                            // When the count reaches the requirement the item is built exactly as
                            // a money purchase would build it, without spending money.
                            if (curEquipAdCount >= maxCount)
                            {
                                ES3.Save($"equip{area}_{index}", true);
                                equipList.GetChild(index).Find("tagUnlock").gameObject.SetActive(false);
                                equipList.GetChild(index).Find("tagDisUnlock").gameObject.SetActive(false);
                                equipList.GetChild(index).Find("tagDisUpgrade").gameObject.SetActive(false);
                                equipList.GetChild(index).Find("tagUpgrade").gameObject.SetActive(false);
                                adBtn.gameObject.SetActive(false);
                                upgradeBtn.gameObject.SetActive(false);
                                upgradeFinishImage.SetActive(true);

                                DestroyImmediate(tempPreview);
                                var go = newEquip[area].GetChild(index).gameObject;
                                go.SetActive(true);
                                if (tempHighlighter != null)
                                {
                                    tempHighlighter.enabled = false;
                                }

                                tempHighlighter = go.AddComponent<Highlighter>();
                                tempHighlighter.overlay = true;
                                tempHighlighter.tween = true;
                                var colorKeys = new GradientColorKey[]
                                {
                                    new GradientColorKey(Color.black, 0),
                                    new GradientColorKey(Color.white, 1f),
                                };
                                var alphaKeys = new GradientAlphaKey[]
                                {
                                    new GradientAlphaKey(0.4f, 0),
                                    new GradientAlphaKey(1, 1),
                                };

                                tempHighlighter.tweenGradient.SetKeys(colorKeys, alphaKeys);
                                tempHighlighter.enabled = true;

                                ResetUpgradeState(area);
                                UpdateTotalBuff();
                                ShowBuffGos(true);
                                Destroy(AudioManager.Instance.PlayAudio("addBuild"), 5f);
                                TitleManager.Instance.CheckPoint();
                                CheckPoint();
                                
                                BuildAnima(newEquip[area].GetChild(index), area, index);
                                OnlineRunManager.Instance.UpdateTotalMoneyRate();
                                OnlineRunManager.Instance.UpdateTotalExpRate();
                            }
                        });
                    });
                }
            }
        }
        else
        {
            // Other variant: uses the shared totalAdCount rather than a per-item counter, and
            // never adds to it here.
            if (allEquipAdCount[area][index] <= 0)
            {
                upgradeBtnAd.gameObject.SetActive(false);
                upgradeBtn.gameObject.SetActive(true);
                return;
            }
            else
            {
                upgradeBtn.gameObject.SetActive(false);
                upgradeBtnAd.gameObject.SetActive(true);
                var maxCount = allEquipAdCount[area][index];
                var totalCount = ES3.Load("totalAdCount", 0);
                // Read once when the button is set up; a click grants the item only if that total
                // already covers the requirement.
                var curCount = totalCount;
            
                if (ES3.Load($"equip{area}_{index}",false))
                {
                    upgradeFinishImage.SetActive(true);
                    upgradeBtnAd.gameObject.SetActive(false);
                    ShowBuffGos(true);
                }
                else
                {
                    ShowBuffGos(false);
                    upgradeBtnAd.transform.Find("count").GetComponent<Text>().text = curCount + "/" + maxCount;
                    
                    upgradeBtnAd.onClick.RemoveAllListeners();
                    upgradeBtnAd.onClick.AddListener(() =>
                    {
                        instance.ButtonHaptic();
                        Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                        // With totalAdCount 5 and a requirement of 3 the click builds the item;
                        // with 2 it shows a tip instead.
                        if (curCount >= maxCount)
                        {
                            ES3.Save($"equip{area}_{index}", true);
                            equipList.GetChild(index).Find("tagUnlock").gameObject.SetActive(false);
                            equipList.GetChild(index).Find("tagDisUnlock").gameObject.SetActive(false);
                            equipList.GetChild(index).Find("tagDisUpgrade").gameObject.SetActive(false);
                            equipList.GetChild(index).Find("tagUpgrade").gameObject.SetActive(false);
                            upgradeBtnAd.gameObject.SetActive(false);
                            upgradeBtn.gameObject.SetActive(false);
                            upgradeFinishImage.SetActive(true);

                            DestroyImmediate(tempPreview);
                            var go = newEquip[area].GetChild(index).gameObject;
                            go.SetActive(true);
                            if (tempHighlighter != null)
                            {
                                tempHighlighter.enabled = false;
                            }

                            tempHighlighter = go.AddComponent<Highlighter>();
                            tempHighlighter.overlay = true;
                            tempHighlighter.tween = true;
                            var colorKeys = new GradientColorKey[]
                            {
                                new GradientColorKey(Color.black, 0),
                                new GradientColorKey(Color.white, 1f),
                            };
                            var alphaKeys = new GradientAlphaKey[]
                            {
                                new GradientAlphaKey(0.4f, 0),
                                new GradientAlphaKey(1, 1),
                            };

                            tempHighlighter.tweenGradient.SetKeys(colorKeys, alphaKeys);
                            tempHighlighter.enabled = true;
                            
                            ResetUpgradeState(area);
                            UpdateTotalBuff();
                            ShowBuffGos(true);
                            Destroy(AudioManager.Instance.PlayAudio("addBuild"), 5f);
                            TitleManager.Instance.CheckPoint();
                            CheckPoint();
                            
                            BuildAnima(newEquip[area].GetChild(index), area, index);
                            OnlineRunManager.Instance.UpdateTotalMoneyRate();
                            OnlineRunManager.Instance.UpdateTotalExpRate();
                        }
                        else
                        {
                            TipPop.GenerateTip("累积广告次数不足", 1f, 100f);
                        }
                    });
                }
            }
        }
        
        
        
        
        
        // Reached only for ad items, since the early returns above skip it. Clicking saves 2 as
        // the item's ad count and marks it owned at once, then builds it like the other paths and
        // moves the ad guide on.
        Button adGuideBtn = upgradeTrans.Find("bg").Find("upgradeBtnAdGuide").GetComponent<Button>();
        adGuideBtn.onClick.RemoveAllListeners();
        adGuideBtn.onClick.AddListener(() =>
        {
            instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            
         
            ES3.Save($"equipAdCount{area}_{index}", 2);
            ES3.Save($"equip{area}_{index}", true);
            equipList.GetChild(index).Find("tagUnlock").gameObject.SetActive(false);
            equipList.GetChild(index).Find("tagDisUnlock").gameObject.SetActive(false);
            equipList.GetChild(index).Find("tagDisUpgrade").gameObject.SetActive(false);
            equipList.GetChild(index).Find("tagUpgrade").gameObject.SetActive(false);
            upgradeBtnAd.gameObject.SetActive(false);
            upgradeBtn.gameObject.SetActive(false);
            adGuideBtn.gameObject.SetActive(false);
            upgradeFinishImage.SetActive(true);

            DestroyImmediate(tempPreview);
            var go = newEquip[area].GetChild(index).gameObject;
            go.SetActive(true);
            if (tempHighlighter != null)
            {
                tempHighlighter.enabled = false;
            }

            tempHighlighter = go.AddComponent<Highlighter>();
            tempHighlighter.overlay = true;
            tempHighlighter.tween = true;
            var colorKeys = new GradientColorKey[]
            {
                new GradientColorKey(Color.black, 0),
                new GradientColorKey(Color.white, 1f),
            };
            var alphaKeys = new GradientAlphaKey[]
            {
                new GradientAlphaKey(0.4f, 0),
                new GradientAlphaKey(1, 1),
            };

            tempHighlighter.tweenGradient.SetKeys(colorKeys, alphaKeys);
            tempHighlighter.enabled = true;
                            
            ResetUpgradeState(area);
            UpdateTotalBuff();
            ShowBuffGos(true);
            Destroy(AudioManager.Instance.PlayAudio("addBuild"), 5f);
            TitleManager.Instance.CheckPoint();
            GuideManager.Instance.ShowBuildAdGuideStep4();
            OnlineRunManager.Instance.UpdateTotalMoneyRate();
            OnlineRunManager.Instance.UpdateTotalExpRate();
        });
    }
    
    /// <summary>
    /// Makes virtualCamera the close-up at priority 12. The area cameras are reset to 2 only when a
    /// previous close-up exists, so the first close-up after ClearCurUpgrade leaves them as they
    /// are.
    /// </summary>
    private void SetEquipCamera(CinemachineVirtualCamera virtualCamera)
    {
        if (tempCamera!=null)
        {
            tempCamera.Priority = 2;
            qiantaiCamera.Priority = 2;
            linyuCamera.Priority = 2;
            paozaoCamera.Priority = 2;
            cuozaoCamera.Priority = 2;
            zuoyuCamera.Priority = 2;
            sangnaCamera.Priority = 2;
        }
        tempCamera = virtualCamera;
        // Priority 12 is above the 10 used for rubPlayCamera and the 2 used for idle cameras.
        tempCamera.Priority = 12;
    }

    /// <summary>
    /// Coroutine used for all the short delays here; the action runs after time seconds of scaled
    /// time.
    /// </summary>
    private IEnumerator DelayAction(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action.Invoke();
    }

    private void UpdateUi()
    {
        MoneyManager2.Instance.UpdateMoney();
        MoneyManager2.Instance.UpdateStar();
    }

    private void EnterRubBack()
    {
        ShowMask(() =>
        {
            SceneManager.LoadScene("RubBack");
        });
    }
    public void EnterGuideScene()
    {
        ShowMask(() =>
        {
            SceneManager.LoadScene("GuideScene");
        });
    }

    /// <summary>
    /// Starts from a transparent mask and fades to opaque over 0.4 s, then runs action; the scene
    /// loads are passed in here so they happen behind a black screen.
    /// </summary>
    public void ShowMask(UnityAction action)
    {
        mask.gameObject.SetActive(true);
        mask.color = Color.clear;
        mask.DOFade(1, 0.4f).OnComplete(delegate () { action.Invoke(); }).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Starts from opaque black and fades out over 0.4 s, then deactivates the mask.
    /// </summary>
    public void HideMask()
    {
        mask.gameObject.SetActive(true);
        mask.color = Color.black;
        mask.DOFade(0, 0.4f).OnComplete(delegate () { mask.gameObject.SetActive(false); }).SetEase(Ease.Linear);
    }
    
    /// <summary>
    /// Used once at scene setup; purchases go through UpdateTotalBuff, which animates before
    /// changing the text.
    /// </summary>
    private void UpdateTotalBuffNoAnima()
    {
        float buff = GetBuildTotalBuff();
        // Shows the bonus above 1: a total of 1.15 reads "+15%". Rounded, as float sums such as
        // 1.05 fall just short.
        commonBuffText.text = "+" + (int)((buff - 1f) * 100f + 0.5f) + "%";
        LevelData.Instance.totalBuildBuff = buff;
    }

    /// <summary>
    /// Entry point after each purchase; the shown value changes 1.5 s into the flight animation.
    /// </summary>
    private void UpdateTotalBuff()
    {
        TotalBuffAnima();
    }

    /// <summary>
    /// Spawns a fly-buff icon 100 units above its parent, grows it, then moves it to the buff
    /// counter while the text updates.
    /// </summary>
    private void TotalBuffAnima()
    {
        Transform tarPos = FlyGold.Instance.targetBuffPos;
        float offsetY = Random.Range(-3.5f, -2.5f) / 8;
        float ranZ = Random.Range(0.1f, 1f);
        Transform flyBuff = Instantiate(FlyGold.Instance.flyBuff, FlyGold.Instance.transform);
        flyBuff.localPosition = Vector3.zero + Vector3.up * 100f;
        Vector3 startPos = flyBuff.localPosition;
        // From() fades the icon in from transparent over 0.5 s; after a further 1 s delay it fades
        // to full alpha over 1 s and is then destroyed.
        flyBuff.GetComponent<Image>().DOFade(0f, 0.5f).From().OnComplete(() =>
        {
            flyBuff.GetComponent<Image>().DOFade(1f, 1f).SetDelay(1f).OnComplete(() =>
            {
                Destroy(flyBuff.gameObject);
            });
        });
        Vector3 tarPosition = tarPos.localPosition;
        Vector3 dis = tarPosition - startPos;
        Vector3 endScale = new Vector3(Random.Range(-0.6f, -0.4f) / 8, offsetY, 0);
        // Scales to 3 over 1 s with overshoot, then shrinks to 1.5 while it moves to targetBuffPos
        // over 2.5 s.
        flyBuff.DOScale(3f, 1f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            flyBuff.DOScale(1.5f, 1.5f);
            flyBuff.DOLocalMove(tarPos.localPosition, 2.5f).OnComplete(() =>
            {

            }).SetEase(Ease.InOutQuart);
            // Recomputes from the save keys, so every purchase made before this point is counted.
            StartCoroutine(DelayAction(1.5f, () =>
            {
                float buff = GetBuildTotalBuff();
                commonBuffText.text = "+" + (int)((buff - 1f) * 100f + 0.5f) + "%";
                LevelData.Instance.totalBuildBuff = buff;
            }));
        });

    }





    /// <summary>
    /// Sums buffs over every owned item, starting from 1: owned items with 0.05 and 0.10 give 1.15,
    /// shown as "+15%". Iterates allEquipBuff's own sizes, not equipList.
    /// </summary>
    public float GetBuildTotalBuff()
    {
        float totalBuff = 1f;
        for (int i = 0; i < allEquipBuff.Count; i++)
        {
            for (int j = 0; j < allEquipBuff[i].Length; j++)
            {
                if (ES3.Load($"equip{i}_{j}",false))
                {
                    totalBuff += allEquipBuff[i][j];
                }
            }
        }
        return totalBuff;
    }

    /// <summary>
    /// Counts owned items over oldEquip.Length areas and equipList.childCount rows each; items past
    /// those bounds are not counted.
    /// </summary>
    public int GetFinishCount()
    {
        int count = 0;
        for (int i = 0; i < oldEquip.Length; i++)
        {
            for (int j = 0; j < equipList.childCount; j++)
            {
                if (ES3.Load($"equip{i}_{j}", false))
                {
                    count++;
                }
            }
        }

        return count;
    }


    /// <summary>
    /// True only if every row index of equipList is owned in this area; it stops at the first
    /// missing one.
    /// </summary>
    public bool GetAreaIsFinish(int areaIndex)
    {
        bool isFinish = true;
        for (int i = 0; i < equipList.childCount; i++)
        {
            if (ES3.Load($"equip{areaIndex}_{i}", false)) continue;;
            isFinish = false;
            break;
        }

        return isFinish;
    }
    
    /// <summary>
    /// Finds whether any unowned item can be unlocked now and records one in LevelData for the
    /// Build button. Money items count when affordable; ad items count when totalAdCount reaches
    /// their requirement and item 0 of the same area is owned.
    /// </summary>
    private bool CheckUnlockEnough()
    {
        bool result = false;
        // Starting value for the cheapest price; an affordable price at or above it still sets
        // result but is never recorded.
        float min = 9.999999e06f;
        int money = ES3.Load("money", 0);
        int curAd = ES3.Load("totalAdCount", 0);
        for (int i = 0; i < allEquipPrice.Count; i++)
        {
            for (int j = 0; j < allEquipPrice[i].Length; j++)
            {
                if (!ES3.Load($"equip{i}_{j}",false))
                {
                    // An ad item records its position without touching min, so a later affordable
                    // money item cheaper than min still replaces it. With several ready ad items,
                    // the last one in scan order is kept.
                    if (allEquipAdCount[i][j] > 0)
                    {
                        int max = allEquipAdCount[i][j];
                        if (curAd>=max)
                        {
                            if (ES3.Load($"equip{i}_{0}",false))
                            {
                                LevelData.Instance.unlockNewArea = i;
                                LevelData.Instance.unlockNewIndex = j;
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        // Among affordable money items the cheapest wins: with 500 money and
                        // prices 300 then 200, the 200 item is recorded.
                        int price = allEquipPrice[i][j];
                        if (money >= price)
                        {
                            if (price < min)
                            {
                                min = price;
                                LevelData.Instance.unlockNewArea = i;
                                LevelData.Instance.unlockNewIndex = j;
                            }

                            result = true;
                        }   
                    }
                }
            }
        }

        // Written even when false, so unlockNew follows the latest save state.
        LevelData.Instance.unlockNew = result;
        return result;
    }
    
    /// <summary>
    /// Returns true and records the first ad item whose saved per-item ad count is below its
    /// requirement. It scans the tables in the order 0, 3, 1, 2; i and j are positions in that
    /// reordered list and are used as they are for the save key and unlockNewArea.
    /// </summary>
    private bool CheckUnlockAd()
    {
        var allEquipAdCount = new List<int[]>()
        {
            this.allEquipAdCount[0], this.allEquipAdCount[3],
            this.allEquipAdCount[1], this.allEquipAdCount[2]
        };
        for (int i = 0; i < allEquipAdCount.Count; i++)
        {
            for (int j = 0; j < allEquipAdCount[i].Length; j++)
            {
                var requireAdCount = allEquipAdCount[i][j];
                if(requireAdCount <=0) continue;
                
                if (ES3.Load($"equipAdCount{i}_{j}", 0) >= requireAdCount)continue;
                
                    LevelData.Instance.unlockNewArea = i;
                    LevelData.Instance.unlockNewIndex = j;
                    return true;
            }
        }
       
        return false;
    }

    /// <summary>
    /// Does nothing while the upgrade panel is hidden. Otherwise turns off sorting override on four
    /// of the six area tabs' selected looks and the current highlight.
    /// </summary>
    public void HideHighlighter()
    {
        if (!upgradeTrans.gameObject.activeSelf)return;
        var areaBtns = upgradeTrans.Find("bg").Find("equipArea");
        areaBtns.Find("qiantai").Find("selected").GetComponent<Canvas>().overrideSorting = false;
        areaBtns.Find("cuobei").Find("selected").GetComponent<Canvas>().overrideSorting = false;
        areaBtns.Find("linyu").Find("selected").GetComponent<Canvas>().overrideSorting = false;
        areaBtns.Find("paozao").Find("selected").GetComponent<Canvas>().overrideSorting = false;
        if (tempHighlighter != null)
        {
            tempHighlighter.enabled = false;
        }

    }
    /// <summary>
    /// Counterpart of HideHighlighter for the same four tabs; the current highlight is re-enabled
    /// when one exists.
    /// </summary>
    public void ShowHighlighter()
    {
        
        if (!upgradeTrans.gameObject.activeSelf)return;
        var areaBtns = upgradeTrans.Find("bg").Find("equipArea");
        areaBtns.Find("qiantai").Find("selected").GetComponent<Canvas>().overrideSorting = true;
        areaBtns.Find("cuobei").Find("selected").GetComponent<Canvas>().overrideSorting = true;
        areaBtns.Find("linyu").Find("selected").GetComponent<Canvas>().overrideSorting = true;
        areaBtns.Find("paozao").Find("selected").GetComponent<Canvas>().overrideSorting = true;
        
        if (tempHighlighter != null)
        {
            tempHighlighter.enabled = true;
        }
    }

    /// <summary>
    /// Shows or hides the three objects of oldHideGos together.
    /// </summary>
    private void ShowBuffGos(bool show)
    {
        foreach (var go in oldHideGos)
        {
            go.SetActive(show);
        }

        if (show)
        {
            // When shown, equipContentBg still appears only once OnlineGuide is saved as true; it
            // is false when unsaved.
            oldHideGos[2].SetActive(ES3.Load("OnlineGuide",false));
        }
    }
    
    /// <summary>
    /// With From(), the object starts 0.5 units above its place and drops in over 0.5 s with InBack
    /// easing; the build effect plays when it lands.
    /// </summary>
    private void BuildAnima(Transform target, int areaIndex, int index)
    {
        target.DOMove(target.position + Vector3.up * 0.5f, 0.5f).From().SetEase(Ease.InBack).OnComplete(
            () =>
            {
                // These area/item pairs get two effects at their pos1 and pos2 children, which
                // such objects must have; all others get one effect at the object itself.
                if ((areaIndex==0 && index==9)||(areaIndex==1 && index==2)||(areaIndex==1 && index==5)||
                    (areaIndex==1 && index==6)||(areaIndex==1 && index==7)||(areaIndex==1 && index==9)||
                    (areaIndex==3 && index==2)||(areaIndex==3 && index==5)||(areaIndex==3 && index==4)||
                    (areaIndex==2 && index==3)||(areaIndex==2 && index==6)||(areaIndex==4 && index==2)||
                    (areaIndex==4 && index==5)||(areaIndex==4 && index==6)||(areaIndex==4 && index==8))
                {
                    PsManager.Instance.GeneratePs(target.Find("pos1"), "buildPs");
                    PsManager.Instance.GeneratePs(target.Find("pos2"), "buildPs");
                }
                else
                {
                    PsManager.Instance.GeneratePs(target, "buildPs");
                }
            });
    }
}
