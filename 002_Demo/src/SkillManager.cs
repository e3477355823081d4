/*
 * Runs the skill panel as a singleton MonoBehaviour. On Start it copies per-tool tables from
 * LevelData, reorders five inspector sprite arrays to follow LevelData.toolQueue, finds its UI
 * nodes under "Canvas" and selects the first grid cell. All tool progress lives in ES3 keys
 * suffixed with the tool index (toolLevel, toolExp, toolUnlock, toolSkinLevel), plus the shared
 * peixunCount and one-time flags, and every method reloads these instead of caching them.
 * Selecting a cell runs UpdateDownInfo, which either binds jinxiu (spend a count and 2000 money
 * for 5 experience) or tupo (start a cooldown in SkillRemainTimeManager). FinishRemainTime then
 * raises the level by one and redraws. CheckPoint and UpdateUpgradeTagUi apply the same
 * experience-versus-threshold test to drive the red dot and the per-cell tags.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class SkillManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so callers reaching it before this component has woken get null; if
    /// several instances exist, the last one to wake wins.
    /// </summary>
    public static SkillManager Instance => instance;

    private static SkillManager instance;

    /// <summary>
    /// Indexed [tool][level] with the current level from 1 to 9, and holds the experience needed to
    /// leave that level, so each inner array needs at least 10 entries.
    /// </summary>
    private List<int[]> toolExperience;
    /// <summary>
    /// Read at [tool][level-1] for the current bonus and [tool][level] for the next one, always
    /// multiplied by toolBaseReward[tool] before display.
    /// </summary>
    private List<float[]> toolJinjieBuff;
    private List<float[]> toolJinxiuBuff;
    private List<string[]> toolUnlockSkin;
    /// <summary>
    /// Indexed [tool][level] like toolExperience; the value is multiplied by 60 before it goes to
    /// SetRemainTime, so 3 becomes 180.
    /// </summary>
    private List<int[]> tooljinjieTime;
    private int[] toolBaseReward;

    private Transform skillPop;
    private Button backBtn;
    private Transform skillGrid;
    private Image curToolImage;
    private Text curToolName;
    private Text curToolLevel;
    private Transform normalBuff;
    private Transform upgradeBuff;
    private Image curToolFillImage;
    private Text curToolFillText;
    private Button jinxiuBtn;
    private Button jinxiuAdBtn;
    private Button tupoBtn;
    private Button tupoAdBtn;
    /// <summary>
    /// Indexed by level-1, so it covers levels 1 to 10. A level above 10 would index past the end
    /// of this array and of tagBgIndex.
    /// </summary>
    private string[] tagName={"新手","熟手","高手","首席","总监","专家","大师","宗师","宗师","宗师"};
    /// <summary>
    /// Maps level-1 to an index into tagSprites, so tagSprites needs at least five entries (indexes
    /// 0 to 4).
    /// </summary>
    private int[] tagBgIndex={0,1,1,2,2,3,3,4,4,4};
    private GameObject manjiBtn;
    private GameObject skillPoint;
    private Transform unlockDownBg;

    private Transform jinxiuCountAd;

    public Sprite[] skillSprite1;
    public Sprite[] skillSprite2;
    public Sprite[] skillSprite3;
    /// <summary>
    /// Indexed by the saved toolSkinLevel minus one, so skin levels must stay between 1 and 3. It
    /// holds the arrays that TranslateSkill produced.
    /// </summary>
    private List<Sprite[]> skillSpriteList;
    public Sprite[] skillSpriteShadow;
    public Sprite[] skillSpriteShadow2;
    private string[] toolName;
    public Sprite[] tagSprites;

    public GameObject skillAddCell;

    /// <summary>
    /// Index of the last clicked cell. It is read by the P key in Update, by UpdateRemainTimeText
    /// to mirror the timer, and by DelayFinishRemainTime to redraw the lower panel.
    /// </summary>
    private int selectedIndex;

    private Text peixunCountText;
    private Text peixunRemainTimeText;
    
    /// <summary>
    /// Recomputed from scratch by each CheckPoint call; true when at least one tool has enough
    /// experience and is not cooling down.
    /// </summary>
    [HideInInspector]
    public bool couldUpgrade=false;

    /// <summary>
    /// Highlight object of the currently selected cell. Each click handler hides the previous one
    /// before showing its own, so only one cell looks selected.
    /// </summary>
    private GameObject tempSelected;


    private void Awake()
    {
        // Set here, not in Start, so other scripts' Start methods can already reach Instance.
        instance=this;
    }

    private void Start()
    {
        // Start must fill these tables before InitUi runs, because InitUi's UpdateUi and the
        // first-cell click read them.
        LevelData levelData = LevelData.Instance;
        toolExperience = levelData.toolExperience;
        toolJinjieBuff=levelData.toolJinjieBuff;
        toolJinxiuBuff=levelData.toolJinxiuBuff;
        toolUnlockSkin = levelData.toolUnlockSkin;
        tooljinjieTime = levelData.tooljinjieTime;
        toolBaseReward = levelData.toolBaseReward;
        toolName = LevelData.toolQueue;
        
        // TranslateSkill replaces skillSprite1..3 with new arrays. The list on the next line must
        // be built afterwards, or it would keep references to the old, unsorted arrays.
        TranslateSkill();
        skillSpriteList = new List<Sprite[]> { skillSprite1, skillSprite2, skillSprite3 };
        // InitUi runs only after skillSpriteList exists, because UpdateUi indexes into it.
        InitUi();
        StartCoroutine(ShowSkillAddAnima());
    }

    /// <summary>
    /// Reorders each inspector array so that slot i holds the sprite for toolName[i]. Each array is
    /// authored in the fixed order of the nine dictionary keys. For example, if toolName[0] is the
    /// seventh key, sprites1[0] becomes skillSprite1[6]. Each array needs at least nine elements
    /// for the dictionary setup, toolName must be at least as long as the array, and any name that
    /// is not one of the keys throws KeyNotFoundException. The fields are swapped for new arrays,
    /// so anything holding the old arrays keeps the old order.
    /// </summary>
    private void TranslateSkill()
    {
        Sprite[] sprites1 = new Sprite[skillSprite1.Length];
        Dictionary<string, Sprite> tempDic1 = new Dictionary<string, Sprite>()
        {
            {"搓背",skillSprite1[0]},
            {"挤痘",skillSprite1[1]},
            {"奶浴",skillSprite1[2]},
            {"刮痧",skillSprite1[3]},
            {"红酒浴",skillSprite1[4]},
            {"脱毛",skillSprite1[5]},
            {"拔火罐",skillSprite1[6]},
            {"采耳",skillSprite1[7]},
            {"针灸",skillSprite1[8]}
        };
        for (int i = 0; i < sprites1.Length; i++)
        {
            sprites1[i] = tempDic1[toolName[i]];
        }
        // The array length drives every later loop over tools (skillSprite1.Length), so it is in
        // effect the tool count.
        skillSprite1 = sprites1;
        
        Sprite[] sprites2 = new Sprite[skillSprite2.Length];
        Dictionary<string, Sprite> tempDic2 = new Dictionary<string, Sprite>()
        {
            {"搓背",skillSprite2[0]},
            {"挤痘",skillSprite2[1]},
            {"奶浴",skillSprite2[2]},
            {"刮痧",skillSprite2[3]},
            {"红酒浴",skillSprite2[4]},
            {"脱毛",skillSprite2[5]},
            {"拔火罐",skillSprite2[6]},
            {"采耳",skillSprite2[7]},
            {"针灸",skillSprite2[8]}
        };
        for (int i = 0; i < sprites2.Length; i++)
        {
            sprites2[i] = tempDic2[toolName[i]];
        }
        skillSprite2 = sprites2;
        
        Sprite[] sprites3 = new Sprite[skillSprite3.Length];
        Dictionary<string, Sprite> tempDic3 = new Dictionary<string, Sprite>()
        {
            {"搓背",skillSprite3[0]},
            {"挤痘",skillSprite3[1]},
            {"奶浴",skillSprite3[2]},
            {"刮痧",skillSprite3[3]},
            {"红酒浴",skillSprite3[4]},
            {"脱毛",skillSprite3[5]},
            {"拔火罐",skillSprite3[6]},
            {"采耳",skillSprite3[7]},
            {"针灸",skillSprite3[8]}
        };
        for (int i = 0; i < sprites3.Length; i++)
        {
            sprites3[i] = tempDic3[toolName[i]];
        }
        skillSprite3 = sprites3;
        
        
        // The two shadow sets are reordered the same way; skillSpriteShadow feeds the unlock panel
        // and skillSpriteShadow2 feeds the locked overlay in each grid cell.
        Sprite[] sprites4 = new Sprite[skillSpriteShadow.Length];
        Dictionary<string, Sprite> tempDic4 = new Dictionary<string, Sprite>()
        {
            {"搓背",skillSpriteShadow[0]},
            {"挤痘",skillSpriteShadow[1]},
            {"奶浴",skillSpriteShadow[2]},
            {"刮痧",skillSpriteShadow[3]},
            {"红酒浴",skillSpriteShadow[4]},
            {"脱毛",skillSpriteShadow[5]},
            {"拔火罐",skillSpriteShadow[6]},
            {"采耳",skillSpriteShadow[7]},
            {"针灸",skillSpriteShadow[8]}
        };
        for (int i = 0; i < sprites4.Length; i++)
        {
            sprites4[i] = tempDic4[toolName[i]];
        }
        skillSpriteShadow = sprites4;
        
        Sprite[] sprites5 = new Sprite[skillSpriteShadow2.Length];
        Dictionary<string, Sprite> tempDic5 = new Dictionary<string, Sprite>()
        {
            {"搓背",skillSpriteShadow2[0]},
            {"挤痘",skillSpriteShadow2[1]},
            {"奶浴",skillSpriteShadow2[2]},
            {"刮痧",skillSpriteShadow2[3]},
            {"红酒浴",skillSpriteShadow2[4]},
            {"脱毛",skillSpriteShadow2[5]},
            {"拔火罐",skillSpriteShadow2[6]},
            {"采耳",skillSpriteShadow2[7]},
            {"针灸",skillSpriteShadow2[8]}
        };
        for (int i = 0; i < sprites5.Length; i++)
        {
            sprites5[i] = tempDic5[toolName[i]];
        }
        skillSpriteShadow2 = sprites5;
    }

    public void OpenSkill()
    {
        skillPop.gameObject.SetActive(true);
        // With From(), the background starts 1300 units below the panel's local position and
        // slides to where it already sits over 0.5 seconds.
        skillPop.Find("bg").DOLocalMove(skillPop.localPosition+Vector3.down*1300,0.5f).From();
        GameObject.Find("Canvas").transform.Find("skillMask").gameObject.SetActive(true);
        GuideManager.Instance.ShowSkillGuideStep1_1();
        GuideManager.Instance.ShowSkillPeixunGuide2();
        // Sets the normal unlock state first, so the guide block below can override it while the
        // training guide is running.
        UpdatePeixunUnlock();
        // During the training guide the jinxiu button is forced visible and labelled free, even if
        // the peixunGuide flag has not been saved yet.
        if (GuideManager.Instance.inPeixunGuide)
        {
            jinxiuBtn.transform.Find("price").GetComponent<Text>().text = "免费";
            tupoAdBtn.transform.Find("free").gameObject.SetActive(true);
            tupoAdBtn.transform.Find("Text").gameObject.SetActive(false);
            tupoAdBtn.transform.Find("Image").gameObject.SetActive(false);
            jinxiuBtn.gameObject.SetActive(true);
            jinxiuBtn.transform.parent.Find("jinxiuUnlock").gameObject.SetActive(false);
        }
        CheckPoint();
        // Increments the shared popup counter; the back button listener set in InitUi decrements
        // it, so the two must stay paired.
        LevelData.Instance.inPop = true;
        LevelData.Instance.inPopCount += 1;
        UpdateUpgradeTagUi();
        LingganManager.Instance.ShowLinggan();
    }

    public void UpdatePeixunUnlock()
    {
        // The jinxiu button and its locked placeholder are mutually exclusive, both driven by the
        // saved peixunGuide flag, which defaults to false.
        bool unlock = ES3.Load("peixunGuide", false);
        jinxiuBtn.gameObject.SetActive(unlock);
        jinxiuBtn.transform.parent.Find("jinxiuUnlock").gameObject.SetActive(!unlock);
        // While either tupo button is showing, the remaining-count badge stays hidden whatever the
        // unlock flag says.
        if (tupoBtn.gameObject.activeSelf||tupoAdBtn.gameObject.activeSelf)
        {
            jinxiuBtn.transform.Find("peixunRemain").gameObject.SetActive(false);
            return;
        }
        jinxiuBtn.transform.Find("peixunRemain").gameObject.SetActive(unlock);
    }

    public void CloseSkill()
    {
        // Routes closing through the back button's listener, so cleanup and the counter decrement
        // happen in one place. The activeSelf check keeps a second close from decrementing
        // inPopCount again.
        if(skillPop.gameObject.activeSelf)
            backBtn.onClick.Invoke();
    }

    private void InitUi()
    {
        // Saved on every start, so tool 0 is always unlocked; GetMinToolLevel and the first-cell
        // click below rely on this.
        ES3.Save("toolUnlock" + 0, true);
        
        // Every node is found by hierarchy name, so renaming a child in the scene turns these into
        // null references.
        skillPop = GameObject.Find("Canvas").transform.Find("Skill");
        Transform bg = skillPop.Find("bg");
        Transform downBg = bg.Find("downBg");
        unlockDownBg = bg.Find("unlockDownBg");
        backBtn = bg.Find("back").GetComponent<Button>();
        skillGrid = bg.Find("skillGrid");
        curToolImage = downBg.Find("toolBg").Find("tool").GetComponent<Image>();
        curToolName = downBg.Find("name").GetComponent<Text>();
        curToolLevel = downBg.Find("level").GetComponent<Text>();
        normalBuff = downBg.Find("buffBg").Find("normal");
        upgradeBuff = downBg.Find("buffBg").Find("upgrade");
        curToolFillImage = downBg.Find("fillBg").Find("fill").GetComponent<Image>();
        curToolFillText = downBg.Find("fillBg").Find("fillText").GetComponent<Text>();
        jinxiuBtn = downBg.Find("jinxiu").GetComponent<Button>();
        jinxiuAdBtn = downBg.Find("jinxiuAd").GetComponent<Button>();
        tupoBtn = downBg.Find("tupo").GetComponent<Button>();
        tupoAdBtn = downBg.Find("tupoAd").GetComponent<Button>();
        manjiBtn = downBg.Find("manjiBtn").gameObject;
        skillPoint = GameObject.Find("Canvas").transform.Find("Main").Find("skill").Find("skillPoint").gameObject;
        peixunCountText = downBg.Find("jinxiu").Find("peixunRemain").Find("count").GetComponent<Text>();
        peixunRemainTimeText = downBg.Find("jinxiu").Find("peixunRemain").Find("time").GetComponent<Text>();
        jinxiuCountAd = downBg.Find("jinxiuCountAd");

        // Clearing listeners first keeps repeated InitUi calls from stacking duplicate close
        // handlers.
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            skillPop.gameObject.SetActive(false);
            DevelopManager.Instance.ButtonHaptic();
            // The audio object returned by PlayAudio is destroyed 5 seconds later; the same
            // pattern follows every click sound below.
            Destroy(AudioManager.Instance.PlayAudio("backClick"), 5);
            GameObject.Find("Canvas").transform.Find("skillMask").gameObject.SetActive(false);
            DevelopManager.Instance.CheckPoint();
            LevelData.Instance.inPop = false;
            LevelData.Instance.inPopCount-=1;
        });
        // The unlock panel stays hidden until a locked cell is clicked.
        unlockDownBg.gameObject.SetActive(false);
        UpdateUi();
        UpdatePeixunUi();
        // Simulates a click on the first cell to fill the lower panel. It has to run after
        // UpdateUi has bound the listeners, and because tool 0 is unlocked it takes the unlocked
        // branch. It also plays the click sound and haptic.
        skillGrid.GetChild(0).Find("selectedBtn").GetComponent<Button>().onClick.Invoke();
        CheckPoint();
    }

    /// <summary>
    /// Sets the red dot on the main screen's skill button. It stops at the first tool whose
    /// experience reaches the threshold for its current level while not cooling down. Example:
    /// level 3 with 120 exp and toolExperience[i][3] = 100 sets couldUpgrade. Both flag branches
    /// break, so the firstCouldUpgradeSkill key is written at most once.
    /// </summary>
    public void CheckPoint()
    {
        couldUpgrade = false;
        for (int i = 0; i < skillSprite1.Length; i++)
        {
            int level = ES3.Load("toolLevel" + i, 1);
            int exp = ES3.Load("toolExp" + i, 0);
            int targetExp;
            if (level >= 10)
            {
                // Sentinel value: levels at 10 or above have no next threshold, so the comparison
                // below fails for them.
                targetExp = 9999999;
            }
            else
            {
                targetExp = toolExperience[i][level];
            }
            if (exp >= targetExp && !SkillRemainTimeManager.Instance.CheckOneInCd(i))
            {
                couldUpgrade = true;
                if (ES3.Load("firstCouldUpgradeSkill", false))
                {
                    break;
                }
                else
                {
                    ES3.Save("firstCouldUpgradeSkill", true);
                    break;
                }
            }
        }
        skillPoint.SetActive(couldUpgrade);
        DevelopManager.Instance.CheckReturnPoint();
    }

    /// <summary>
    /// Returns the lowest saved level among unlocked tools. The starting value is tool 0's level,
    /// read without an unlock check; InitUi always marks tool 0 unlocked. With levels 3, 1 and 5 on
    /// unlocked tools, it returns 1.
    /// </summary>
    public int GetMinToolLevel()
    {
        int min = ES3.Load("toolLevel" + 0, 1);
        for (int i = 0; i < skillSprite1.Length; i++)
        {
            bool skillUnlock = ES3.Load("toolUnlock" + i, false);
            if (skillUnlock)
            {
                int level = ES3.Load("toolLevel" + i, 1);
                if (level < min)
                {
                    min = level;
                }
            }
        }
        return min;
    }

    /// <summary>
    /// Makes two passes over the grid: the first sets each cell's sprite by skin level and its
    /// name, and the second binds the click handler and state for locked or unlocked cells.
    /// skillGrid needs at least one child per tool.
    /// </summary>
    public void UpdateUi()
    {
        for (int i = 0; i < skillSprite1.Length; i++)
        {
            Transform cell = skillGrid.GetChild(i);
            int skinLevel = ES3.Load("toolSkinLevel" + i, 1);
            cell.Find("tool").GetComponent<Image>().sprite = skillSpriteList[skinLevel-1][i];
            cell.Find("unlockTool").GetComponent<Image>().sprite = skillSpriteShadow2[i];
            cell.Find("info").Find("name").GetComponent<Text>().text = toolName[i];
        }
        for (int i = 0; i < skillSprite1.Length; i++)
        {
            Transform cell = skillGrid.GetChild(i);
            Button selectedBtn = cell.Find("selectedBtn").GetComponent<Button>();
            GameObject selectedBg = cell.Find("selected").gameObject;
            Text level = cell.Find("info").Find("level").GetComponent<Text>();
            GameObject cdBg = cell.Find("cd").gameObject;
            GameObject unlockBg = cell.Find("unlockTool").gameObject;

            Transform info = cell.Find("info");
            Transform tag = cell.Find("tag");
            bool skillUnlock = ES3.Load("toolUnlock" + i, false);

            if (skillUnlock)
            {
                unlockBg.SetActive(false);
                cell.Find("tool").gameObject.SetActive(true);
                selectedBtn.interactable = true;
                selectedBtn.onClick.RemoveAllListeners();
                // The copy is needed because a lambda captures the single loop variable i, which
                // would read as the final count by the time a click happens.
                int index = i;
                selectedBtn.onClick.AddListener(()=>
                {
                    unlockDownBg.gameObject.SetActive(false);
                    skillPop.Find("bg").Find("downBg").gameObject.SetActive(true);
                    if (tempSelected != null)
                    {
                        tempSelected.SetActive(false);
                    }

                    selectedBg.SetActive(true);
                    tempSelected = selectedBg;
                    UpdateDownInfo(index);
                    selectedIndex = index;
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
                    UpdatePeixunUnlock();
                });
                info.gameObject.SetActive(true);
                Text tempName = info.Find("name").GetComponent<Text>();
                Text tempLevel = info.Find("level").GetComponent<Text>();
                tempName.text = toolName[i];
                tempLevel.text = "等级"+ES3.Load("toolLevel" + i,1);
                // The cooldown overlay depends only on the remaining time, which
                // SkillRemainTimeManager reports.
                cdBg.SetActive(GetRemainTime(index)>0);

                // The tag is only turned on here, never off, so the tupo click and the locked
                // branch hide it.
                if (!SkillRemainTimeManager.Instance.CheckOneInCd(index))
                {
                    tag.gameObject.SetActive(true);
                }
                int curLevel = ES3.Load("toolLevel" + i, 1);
                tag.Find("Text").GetComponent<Text>().text = tagName[curLevel-1];
                tag.GetComponent<Image>().sprite = tagSprites[tagBgIndex[curLevel-1]];
            }
            else
            {
                // Locked cells show the silhouette, the name on the overlay and no info or tag.
                // Clicking one opens the unlock panel instead of the lower panel, with the same
                // single-highlight handling.
                unlockBg.SetActive(true);
                cell.Find("tool").gameObject.SetActive(false);
                selectedBtn.onClick.RemoveAllListeners();
                int index = i;
                selectedBtn.onClick.AddListener(() =>
                {
                    unlockDownBg.gameObject.SetActive(true);
                    skillPop.Find("bg").Find("downBg").gameObject.SetActive(false);
                    if (tempSelected != null)
                    {
                        tempSelected.SetActive(false);
                    }

                    selectedBg.SetActive(true);
                    tempSelected = selectedBg;
                    UpdateUnlockDownInfo(index);
                    selectedIndex = index;
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
                    UpdatePeixunUnlock();
                });
                info.gameObject.SetActive(false);
                tag.gameObject.SetActive(false);
                unlockBg.GetComponentInChildren<Text>(true).text = toolName[i];
            }
        }
    }

    /// <summary>
    /// Shows a cell's upgrade tag when its experience reaches the next threshold and it is not
    /// cooling down; locked tools always hide it. The rule matches CheckPoint, but it runs for
    /// every tool instead of stopping at the first.
    /// </summary>
    public void UpdateUpgradeTagUi()
    {
        for (int i = 0; i < skillSprite1.Length; i++)
        {
            Transform upgradeTag = skillGrid.GetChild(i).Find("upgradeTag");
            if (ES3.Load("toolUnlock" + i, false))
            {
                int index = i;
                int exp = ES3.Load("toolExp" + index, 0);
                int level = ES3.Load("toolLevel" + i, 1);
                // As in CheckPoint, level 10 has no next entry, so a maxed skill shows no tag.
                int needExp = level >= 10 ? 9999999 : toolExperience[index][level];
                upgradeTag.gameObject.SetActive(exp >= needExp);
                if (SkillRemainTimeManager.Instance.CheckOneInCd(index))
                {
                    upgradeTag.gameObject.SetActive(false);
                }
            }
            else
            {
                upgradeTag.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateUnlockDownInfo(int index)
    {
        Image tool = unlockDownBg.Find("toolBg").Find("tool").GetComponent<Image>();
        Text content = unlockDownBg.Find("content").GetComponent<Text>();
        tool.sprite = skillSpriteShadow[index];
        // The label pairs index+1 with LevelData.titleName[index], so titleName needs an entry for
        // each tool index.
        content.text = "Lv."+(index+1) +" "+ LevelData.Instance.titleName[index];
    }

    /// <summary>
    /// Fills the lower panel for one tool and rebinds the action buttons for its current state. It
    /// is called again after every jinxiu or tupo click and after a level-up, and each call
    /// replaces the listeners, so the values the lambdas capture (level, exp) are always the
    /// latest.
    /// </summary>
    private void UpdateDownInfo(int index)
    {
        int level = ES3.Load("toolLevel" + index, 1);
        int skinLevel = ES3.Load("toolSkinLevel" + index, 1);
        curToolImage.sprite = skillSpriteList[skinLevel-1][index];
        curToolName.text = toolName[index];
        curToolLevel.text = "等级"+level;
        int exp = ES3.Load("toolExp" + index, 0);
        UpdatePeixunUnlock();
        // At max level the panel shows the level-10 bonus with a fixed "+10" experience line and
        // no progress bar math, and hides breakthrough and unbinds training, which may still hold
        // a skill shown before. Returning early skips reading toolExperience at an index past the
        // last level.
        if (level >= 10)
        {
            tupoAdBtn.gameObject.SetActive(false);
            tupoBtn.gameObject.SetActive(false);
            jinxiuBtn.onClick.RemoveAllListeners();
            manjiBtn.SetActive(true);
            curToolFillText.text = "max";
            curToolFillImage.fillAmount = 1;
            normalBuff.gameObject.SetActive(true);
            upgradeBuff.gameObject.SetActive(false);
            normalBuff.Find("cur").GetComponent<Text>().text = "+"+Conversion.StringUnit(
                toolJinjieBuff[index][level-1]*
                            toolBaseReward[index]);
            normalBuff.Find("exp").GetComponent<Text>().text = "+"+10;

            return;
        }
        // Safe because levels 1 to 9 read at most index 9.
        int needExp = toolExperience[index][level];

        bool upgrade = false;
        // Below the threshold the panel shows only the current bonus; at or above it shows current
        // and next. Example: level 2 with base reward 100 and toolJinjieBuff values 1.5 at [1] and
        // 2 at [2] gives 150 now and 200 next, with experience lines +2 and +3.
        if (exp < needExp)
        {
            normalBuff.gameObject.SetActive(true);
            upgradeBuff.gameObject.SetActive(false);
            normalBuff.Find("cur").GetComponent<Text>().text = "+"+Conversion.StringUnit(
                toolJinjieBuff[index][level-1]*
                            toolBaseReward[index]);
            normalBuff.Find("exp").GetComponent<Text>().text = "+"+level;
            upgrade = false;
        }
        else
        {
            normalBuff.gameObject.SetActive(false);
            upgradeBuff.gameObject.SetActive(true);
            upgradeBuff.Find("cur").GetComponent<Text>().text =Conversion.StringUnit(  toolJinjieBuff[index][level-1]*
                                                                                       toolBaseReward[index]);
            upgradeBuff.Find("next").GetComponent<Text>().text = Conversion.StringUnit( toolJinjieBuff[index][level]*
                                                                                        toolBaseReward[index]);
            upgradeBuff.Find("curExp").GetComponent<Text>().text ="+"+ level;
            upgradeBuff.Find("nextExp").GetComponent<Text>().text = "+"+(level + 1);
            upgrade = true;
        }

        manjiBtn.SetActive(false);
        // Experience can go past the threshold, so the text may read 130/100.
        curToolFillText.text = exp + "/" + needExp;
        curToolFillImage.fillAmount = exp * 1f / needExp;

        int star = ES3.Load<int>("star", 0);
        if (upgrade)
        {
            jinxiuBtn.gameObject.SetActive(false);
            jinxiuAdBtn.gameObject.SetActive(false);

            // A positive remaining time means a tupo is already running, so the ad button that
            // clears the cooldown replaces the plain tupo button.
            if (GetRemainTime(index) > 0)
            {
                tupoAdBtn.gameObject.SetActive(true);
                tupoBtn.gameObject.SetActive(false);
                tupoAdBtn.onClick.RemoveAllListeners();
                tupoAdBtn.onClick.AddListener(() =>
                {
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
                    // Until the SkillGuide flag is saved, the ad button clears the cooldown for
                    // free as part of the guide and disables itself for 5 seconds. After that, the
                    // cooldown clears only through the second callback passed to ShowAd.
                    if (!ES3.Load<bool>("SkillGuide", false))
                    {
                        tupoAdBtn.transform.Find("free").gameObject.SetActive(false);
                        tupoAdBtn.transform.Find("Text").gameObject.SetActive(true);
                        tupoAdBtn.transform.Find("Image").gameObject.SetActive(true);
                        GuideManager.Instance.ShowSkillGuideStep4();
                        // Invoke finds the method by name, so renaming SetTupoAdBtn silently
                        // breaks the re-enable.
                        Invoke("SetTupoAdBtn",5);
                        tupoAdBtn.interactable = false;
                        SkillRemainTimeManager.Instance.ClearSkillCd(index);
                    }
                    else
                    {
                        TGManager.Instance.ShowAd(() => { }, () => { SkillRemainTimeManager.Instance.ClearSkillCd(index); });
                    }
                    tupoAdBtn.transform.DOKill();
                    tupoAdBtn.transform.localScale=Vector3.one;
                });
            }
            else
            {
                tupoBtn.gameObject.SetActive(true);
                tupoAdBtn.gameObject.SetActive(false);
                tupoBtn.onClick.RemoveAllListeners();
                tupoBtn.onClick.AddListener(() =>
                {
                    skillGrid.GetChild(index).Find("tag").gameObject.SetActive(false);
                    // The level does not change here; it rises only in DelayFinishRemainTime. The
                    // cooldown length uses the level captured when this listener was bound.
                    SkillRemainTimeManager.Instance.SetRemainTime(index, tooljinjieTime[index][level] * 60);
                    SkillRemainTimeManager.Instance.OnTupoClick(index);
                    // The redraw right after reads the remaining time again, so the panel switches
                    // to the ad button branch once the cooldown is set.
                    UpdateUi();
                    UpdateDownInfo(index);
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
                    tupoBtn.transform.DOKill();
                    tupoBtn.transform.localScale=Vector3.one;
                    if (!ES3.Load<bool>("SkillGuide",false))
                    {
                        GuideManager.Instance.ShowSkillGuideStep2(3);
                    }
                    ShowGuideFinger(false);
                    CheckPoint();
                    UpdateUpgradeTagUi();
                });
            }
        }
        else
        {
            tupoBtn.gameObject.SetActive(false);
            tupoAdBtn.gameObject.SetActive(false);
            jinxiuBtn.gameObject.SetActive(true);
            jinxiuAdBtn.gameObject.SetActive(false);
            jinxiuBtn.onClick.RemoveAllListeners();
            // The handler adds 5 to the exp value captured at binding time. The UpdateDownInfo
            // call right after the save rebinds with the new value, so repeated clicks stack: 40
            // becomes 45, then 50.
            jinxiuBtn.onClick.AddListener(() =>
            {
                // The guide path needs no count check and no money, but still spends one count and
                // then restores the normal price label.
                if (GuideManager.Instance.inPeixunGuide)
                {
                    jinxiuBtn.transform.DOKill();
                    jinxiuBtn.transform.localScale=Vector3.one;
                    ES3.Save<int>("toolExp" + index, exp + 5);
                    UpdateDownInfo(index);
                    CheckPoint();
                    jinxiuBtn.transform.Find("price").GetComponent<Text>().text = "2000";
                    GuideManager.Instance.ShowSkillPeixunGuide3();
                    int peixunCount = ES3.Load<int>("peixunCount", 10);
                    ES3.Save<int>("peixunCount", peixunCount - 1);
                    UpdatePeixunUi();
                    GenerateExpUp();
                }
                else
                {
                    int peixunCount = ES3.Load<int>("peixunCount", 10);
                    // The count is checked before UseMoney, so money is never taken when no count
                    // is left.
                    if (peixunCount <= 0)
                    {
                        TipPop.GenerateTip("培训次数不够",0.5f);
                    }
                    else if(MoneyManager2.Instance.UseMoney(2000))
                    {
                        ES3.Save<int>("peixunCount", peixunCount - 1);
                        UpdatePeixunUi();
                        ES3.Save<int>("toolExp" + index, exp + 5);
                        UpdateDownInfo(index);
                        CheckPoint();
                        GenerateExpUp();
                    }
                    else
                    {
                        TipPop.GenerateTip("金币不够",0.5f);
                    }
                }
                UpdateUpgradeTagUi();
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
            });

        }
    }

    /// <summary>
    /// Target of the delayed Invoke in the tupo ad handler; it must keep this exact name.
    /// </summary>
    private void SetTupoAdBtn()
    {
        tupoAdBtn.interactable = true;
    }

    /// <summary>
    /// Keyboard shortcuts: P clears the selected tool's cooldown, G grants 999999 money and 99
    /// stars, T calls AddTili 30 times, and U and L set every equip and exist key to true or false.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            SkillRemainTimeManager.Instance.ClearSkillCd(selectedIndex);
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            MoneyManager2.Instance.GetMoney(999999);
            MoneyManager2.Instance.GetStar(99);
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            for (int i = 0; i < 30; i++)
            {
                TiliManager.Instance.AddTili();
            }
        }
        if (Input.GetKeyDown(KeyCode.U))
        {
            UnlockAllBuild(true);
        }

        if (Input.GetKeyDown(KeyCode.L))
        {
            UnlockAllBuild(false);
        }
    }

    /// <summary>
    /// Writes all 100 combinations of i and j from 0 to 9 for both key families "equip{i}_{j}" and
    /// "exist{i}_{j}".
    /// </summary>
    private void UnlockAllBuild(bool all)
    {
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                ES3.Save("equip" + i + "_" + j, all);
                ES3.Save("exist" + i + "_" + j, all);
            }
        }
    }

    private int GetRemainTime(int index)
    {
        
        return SkillRemainTimeManager.Instance.GetRemainTime(index);
    }

    /// <summary>
    /// Refreshes one cell's cooldown timer using format mode 3, and copies the same text onto the
    /// ad button only when that tool is the selected one.
    /// </summary>
    public void UpdateRemainTimeText(int index)
    {
        Text remainTimeText= skillGrid.GetChild(index).Find("cd").Find("time").GetComponent<Text>();
        remainTimeText.text= TimeManager.Instance.FormatTime(SkillRemainTimeManager.Instance.GetRemainTime(index),3);
        if (selectedIndex == index)
        {
            tupoAdBtn.transform.Find("time").GetComponent<Text>().text =
                remainTimeText.text;
        }
    }

    /// <summary>
    /// Runs the level-up in a coroutine, so it happens 0.02 seconds later rather than inside the
    /// caller's call.
    /// </summary>
    public void FinishRemainTime(int index)
    {
        StartCoroutine(DelayFinishRemainTime(index));
    }

    private IEnumerator DelayFinishRemainTime(int index)
    {
        yield return new WaitForSeconds(0.02f);
        skillGrid.GetChild(index).Find("tag").gameObject.SetActive(true);
        
        // The only place a tool's level goes up; it adds exactly one to the saved value, which
        // defaults to 1.
        ES3.Save("toolLevel" + index, ES3.Load<int>("toolLevel" + index, 1) + 1);
        UpdateUi();
        // Redraws the selected tool, not necessarily the one that finished, so an open panel for
        // another tool stays current.
        UpdateDownInfo(selectedIndex);
        UpdateUpgradeTagUi();
        TitleManager.Instance.CheckPoint();
        
        if (!ES3.Load<bool>("firstUpgradeSkillFinish",false))
        {
            ES3.Save<bool>("firstUpgradeSkillFinish",true);
        }
    }

    /// <summary>
    /// Waits one frame, then spawns one gain animation per settled entry, 0.4 seconds apart.
    /// settleSkillIndex and settleSkillCount are paired by position, so the count list must be at
    /// least as long.
    /// </summary>
    private IEnumerator ShowSkillAddAnima()
    {
        yield return null;
        List<int> settleSkillIndex = LevelData.Instance.settleSkillIndex;
        List<int> settleSkillCount = LevelData.Instance.settleSkillCount;
        Transform parent = GameObject.Find("Canvas").transform.Find("Main")
            .Find("skill").Find("skillAddAnima");
        if (settleSkillIndex != null && settleSkillIndex.Count > 0)
        {
            for (int i = 0; i < settleSkillIndex.Count; i++)
            {
                GameObject skillCellAnima = Instantiate(skillAddCell, parent);
                skillCellAnima.GetComponent<SkillCellAnima>().Anima(settleSkillIndex[i],settleSkillCount[i]);
                yield return new WaitForSeconds(0.4f);
            }
            // Clearing both lists makes the animations play only once per settlement; a null or
            // empty list leaves them untouched.
            LevelData.Instance.settleSkillIndex = null;
            LevelData.Instance.settleSkillCount = null;
        }
    }

    public void ShowGuideFinger(bool show)
    {
        tupoBtn.transform.parent.Find("GuideFinger").gameObject.SetActive(show);
    }

    /// <summary>
    /// Adds one count, capped at 10: 9 becomes 10 and 10 stays 10. With no saved value it starts
    /// from the default of 10. The label refresh is delayed by 0.02 seconds through Invoke by
    /// method name.
    /// </summary>
    public void AddPeixun()
    {
        int peixunCount = ES3.Load<int>("peixunCount", 10);
        if (peixunCount < 10)
        {
            peixunCount += 1;
        }
        ES3.Save<int>("peixunCount", peixunCount);
        Invoke("UpdatePeixunUi",0.02f);
    }
    
    public void UpdatePeixunUi()
    {
        // Missing saves default to 10, matching the cap in AddPeixun and the reset value in the ad
        // callback.
        int peixunCount = ES3.Load<int>("peixunCount", 10);
        if (peixunCountText != null)
        {
            peixunCountText.text = peixunCount + "/10";
        }

        // At zero counts the ad button appears, and its second ShowAd callback restores the count
        // to 10 and redraws this label.
        if (peixunCount > 0)
        {
            jinxiuCountAd.gameObject.SetActive(false);
        }
        else
        {
            jinxiuCountAd.gameObject.SetActive(true);
            jinxiuCountAd.GetComponent<Button>().onClick.RemoveAllListeners();
            jinxiuCountAd.GetComponent<Button>().onClick.AddListener(() =>
            {
                DevelopManager.Instance.ButtonHaptic();
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5);
                TGManager.Instance.ShowAd(()=>{},() =>
                {
                    ES3.Save<int>("peixunCount", 10);
                    UpdatePeixunUi();
                });
            });
        }
    }

    public void UpdateTime(int time)
    {
        // The text field is assigned only in InitUi, so calls that arrive before it return without
        // doing anything.
        if (peixunRemainTimeText == null)
        {
            return;
        }
        peixunRemainTimeText.text = TimeManager.Instance.FormatTime(time,4);
    }

    /// <summary>
    /// Spawns the flying experience prefab at the centre of the fill bar, moves it up 50 units over
    /// one second and destroys it when the tween completes.
    /// </summary>
    private void GenerateExpUp()
    {
        Transform fillBg = skillPop.Find("bg").Find("downBg").Find("fillBg");
        Transform flyExp = Instantiate(OnlineManager.Instance.flySkillExp, fillBg);
        flyExp.localPosition = new Vector3(0f, 0, 0);
        flyExp.DOLocalMove(flyExp.localPosition + Vector3.up * 50, 1.0f)
            .OnComplete(() =>
            {
                Destroy(flyExp.gameObject);
            });
    }
}
