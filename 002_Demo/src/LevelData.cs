using System.IO;
using UnityEngine;
using FlexFramework.Excel;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
/// <summary>
/// Singleton MonoBehaviour that parses the bundled design spreadsheets in Awake and exposes the
/// results as public arrays and lists. Each table skips column 0, which holds the row label, so
/// element 0 of every array is the first data column.
/// </summary>
public class LevelData : MonoBehaviour
{

    /// <summary>
    /// Set in Awake only. Reading it before this object's Awake has run returns null.
    /// </summary>
    public static LevelData Instance { get => instance; }
    private static LevelData instance;
    public Config Config;
    [HideInInspector] public int settleMoney;
    [HideInInspector] public int settleStar;
    [HideInInspector] public int mudMoney;
    [HideInInspector] public int settleTitle;
    [HideInInspector] public List<int> settleSkillIndex;
    [HideInInspector] public List<int> settleSkillCount;
    [HideInInspector] public bool firstEnter = true;
    [HideInInspector] public bool returnMain = false;
    [HideInInspector] public bool inPop;
    [HideInInspector] public int inPopCount;

    /// <summary>
    /// This order fixes the 1-based tool ids used everywhere: 搓背 is 1 and 红酒浴 is 9. bodyPlayDic,
    /// toolIndex, param1Dic, toolBaseReward and the per-tool sheet order all derive from it, so
    /// reordering it renumbers every tool in the level and title tables.
    /// </summary>
    [HideInInspector]
    public static string[] toolQueue = new string[]
         {"搓背", "挤痘", "奶浴", "脱毛", "拔火罐", "采耳", "针灸", "刮痧", "红酒浴"};
    WorkBook book;
    WorkBook developBook;
    WorkBook titleBook;
    WorkBook danmuBook;
    WorkBook scratchBook;

    [HideInInspector]
    public bool inGuide;
    [HideInInspector]
    public int guideSceneType;
    //实际
    [HideInInspector] public int[] levelIndexArray;
    [HideInInspector] public List<int[]> bodyTypeArray;
    [HideInInspector] public List<int[][]> bodyPlayArray;
    [HideInInspector] public List<int[][]> parameter1Array;
    [HideInInspector] public List<int[][]> parameter2Array;
    [HideInInspector] public string[] levelRequire;
    [HideInInspector] public List<string[][]> bodyFeatureArray;

    //称号1
    int[] levelIndexArray_1;
    List<int[]> bodyTypeArray_1;
    List<int[][]> bodyPlayArray_1;
    List<int[][]> parameter1Array_1;
    List<int[][]> parameter2Array_1;
    string[] levelRequire_1;
    List<string[][]> bodyFeatureArray_1;

    //称号2
    int[] levelIndexArray_2;
    List<int[]> bodyTypeArray_2;
    List<int[][]> bodyPlayArray_2;
    List<int[][]> parameter1Array_2;
    List<int[][]> parameter2Array_2;
    string[] levelRequire_2;
    List<string[][]> bodyFeatureArray_2;

    //称号3
    int[] levelIndexArray_3;
    List<int[]> bodyTypeArray_3;
    List<int[][]> bodyPlayArray_3;
    List<int[][]> parameter1Array_3;
    List<int[][]> parameter2Array_3;
    string[] levelRequire_3;
    List<string[][]> bodyFeatureArray_3;

    //称号4
    int[] levelIndexArray_4;
    List<int[]> bodyTypeArray_4;
    List<int[][]> bodyPlayArray_4;
    List<int[][]> parameter1Array_4;
    List<int[][]> parameter2Array_4;
    string[] levelRequire_4;
    List<string[][]> bodyFeatureArray_4;

    //称号5
    int[] levelIndexArray_5;
    List<int[]> bodyTypeArray_5;
    List<int[][]> bodyPlayArray_5;
    List<int[][]> parameter1Array_5;
    List<int[][]> parameter2Array_5;
    string[] levelRequire_5;
    List<string[][]> bodyFeatureArray_5;

    //称号6
    int[] levelIndexArray_6;
    List<int[]> bodyTypeArray_6;
    List<int[][]> bodyPlayArray_6;
    List<int[][]> parameter1Array_6;
    List<int[][]> parameter2Array_6;
    string[] levelRequire_6;
    List<string[][]> bodyFeatureArray_6;

    //称号7
    int[] levelIndexArray_7;
    List<int[]> bodyTypeArray_7;
    List<int[][]> bodyPlayArray_7;
    List<int[][]> parameter1Array_7;
    List<int[][]> parameter2Array_7;
    string[] levelRequire_7;
    List<string[][]> bodyFeatureArray_7;

    //称号8
    int[] levelIndexArray_8;
    List<int[]> bodyTypeArray_8;
    List<int[][]> bodyPlayArray_8;
    List<int[][]> parameter1Array_8;
    List<int[][]> parameter2Array_8;
    string[] levelRequire_8;
    List<string[][]> bodyFeatureArray_8;

    //称号9
    int[] levelIndexArray_9;
    List<int[]> bodyTypeArray_9;
    List<int[][]> bodyPlayArray_9;
    List<int[][]> parameter1Array_9;
    List<int[][]> parameter2Array_9;
    string[] levelRequire_9;
    List<string[][]> bodyFeatureArray_9;
    #region 楼盘升级
    [HideInInspector] public List<string[]> allEquipName;
    [HideInInspector] public List<int[]> allEquipIndex;
    [HideInInspector] public List<string[]> allEquipContent;
    [HideInInspector] public List<int[]> allEquipPrice;
    [HideInInspector] public List<float[]> allEquipBuff;
    [HideInInspector] public List<int[]> allEquipAdCount;


    [HideInInspector] public List<string[]> allEquipNameOld;
    [HideInInspector] public List<string[]> allEquipContentOld;
    [HideInInspector] public List<int[]> allEquipMoneyRate;
    [HideInInspector] public List<int[]> allEquipExpRate;
    #endregion
    /// <summary>
    /// Maps the body-part names in the level sheets to ids 1 to 4. Any other name in a 身体部位 cell
    /// throws KeyNotFoundException while loading.
    /// </summary>
    Dictionary<string, int> bodyTypeDic = new Dictionary<string, int>
    {
        { "背", 1 },
        { "手", 2 },
        { "脚", 3 },
        { "耳", 4 },
    };
    Dictionary<string, int> bodyPlayDic;
    /// <summary>
    /// Values for the 泥 and 油 rows. "null" maps to -1. 数量N and 样式N both map to N, so a value's
    /// meaning depends on which row and slot it came from, not on the number.
    /// </summary>
    Dictionary<string, int> parameterDic = new Dictionary<string, int>
    {
        { "泥", 1 },
        { "油漆", 2 },
        { "null", -1 },
        { "数量1", 1 },
        { "数量2", 2 },
        { "数量3", 3 },
        { "数量4", 4 },
        { "数量5", 5 },
        { "数量6", 6 },
        { "数量7", 7 },
        { "数量8", 8 },
        { "数量9", 9 },
        { "数量10", 10 },
        { "样式1", 1 },
        { "样式2", 2 },
        { "样式3", 3 },
        { "样式4", 4 },
        { "样式5", 5 },
        { "样式6", 6 },
        { "样式7", 7 },
        { "样式8", 8 },
        { "样式9", 9 },
        { "样式10", 10 },
    };
    #region 工具
    [HideInInspector] public int[] toolBaseReward;
    [HideInInspector] public int playLevel;
    [HideInInspector] public bool changeSettle;
    [HideInInspector] public bool unlockNew;
    [HideInInspector] public int unlockNewArea;
    [HideInInspector] public int unlockNewIndex;
    [HideInInspector] public float totalBuildBuff;

    [HideInInspector] public List<int[]> toolExperience;
    [HideInInspector] public List<float[]> toolJinjieBuff;
    [HideInInspector] public List<float[]> toolJinxiuBuff;
    [HideInInspector] public List<string[]> toolUnlockSkin;
    [HideInInspector] public List<int[]> tooljinjieTime;
    [HideInInspector] public Dictionary<string, int> toolIndex;
    #endregion 

    #region 技能升级
    /// <summary>
    /// Number of title sheets (称号1 to 称号9). It is also the cap applied to the saved titleLevel.
    /// </summary>
    int titleCount = 9;
    [HideInInspector] public string[] titleName;
    [HideInInspector] public List<List<int[]>> requireList;
    [HideInInspector] public int[] unlockSkill;
    Dictionary<string, int> typeDic;
    Dictionary<string, int> param1Dic;
    [HideInInspector] public string[] skillNameStr;
    [HideInInspector] public string[] skillDescription;
    [HideInInspector] public int[] titleLingganStar;
    [HideInInspector] public List<List<string>> qiantaiPopList;
    [HideInInspector] public string[] vipPop;
    [HideInInspector] public string[] lihuiPop;
    [HideInInspector] public string[] titleUnlockArea;
    [HideInInspector] public int[] titleMaxExp;

    #endregion

    #region 弹幕大师
    public Dictionary<string, string[]> danmuSuccessDic;
    public Dictionary<string, string[]> danmuFailDic;
    #endregion

    [HideInInspector] public int[] scratchPrice;
    [HideInInspector] public string[] scratchRewardType;
    [HideInInspector] public int[] scratchRewardBase;
    [HideInInspector] public int[] scratchRewardRandom1;
    [HideInInspector] public int[] scratchRewardRandom2;
    [HideInInspector] public int[] lotteryPrice;
    [HideInInspector] public int[] lotteryRate3;
    [HideInInspector] public int[] lotteryRate4;
    [HideInInspector] public int[] lotteryRate5;

    /// <summary>
    /// The order matters. InitData must run first because it opens every workbook the later Init
    /// methods read.
    /// </summary>
    private void Awake()
    {
        // Assigned before parsing so that Instance is set even if a later sheet throws.
        instance = this;
        InitData();
        InitDevelop();
        InitSkill();
        InitTitle();
        InitDanmu();
        InitScratch();
        // Cleared after loading so that a fresh scene never starts with a pending unlock notice.
        unlockNew = false;
    }
    IEnumerator LoadFile(string fileName)
    {
        UnityWebRequest request = UnityWebRequest.Get(new System.Uri(Path.Combine(Application.streamingAssetsPath, fileName)));
        yield return request.SendWebRequest();
    }

    /// <summary>
    /// Opens all five workbooks from the Config assets, then parses only the level sheets. The
    /// other books are parsed by the Init methods called after this one.
    /// </summary>
    private void InitData()
    {
        //excel初始化
        book = new WorkBook(Config.LevelData);
        developBook = new WorkBook(Config.DevelopData);
        titleBook = new WorkBook(Config.TitleData);
        danmuBook = new WorkBook(Config.DanmuData);
        scratchBook = new WorkBook(Config.ScratchData);
        InitLevel();
    }

    /// <summary>
    /// Swaps the level workbook for Config.LevelData_GJN and re-parses only the level sheets.
    /// developBook and titleBook are reopened, but InitDevelop, InitSkill and InitTitle are not
    /// rerun, so their tables keep the data loaded in Awake. Call SetUsedLevelData afterwards to
    /// refresh the active arrays.
    /// </summary>
    public void ReInitData()
    {
        book = new WorkBook(Config.LevelData_GJN);
        developBook = new WorkBook(Config.DevelopData);
        titleBook = new WorkBook(Config.TitleData);

        InitLevel();
    }

    /// <summary>
    /// Parses all nine title sheets into their per-title fields. Each sheet must be named 称号N and
    /// follow the row layout that InitTitleLevel reads.
    /// </summary>
    void InitLevel()
    {
        // Rebuilt on every call because Dictionary.Add throws on a duplicate key when ReInitData
        // runs a second time.
        bodyPlayDic = new Dictionary<string, int>();
        for (int i = 0; i < toolQueue.Length; i++)
        {
            bodyPlayDic.Add(toolQueue[i], i + 1);
        }
        InitTitleLevel(book["称号1"], out levelIndexArray_1, out bodyTypeArray_1, out bodyPlayArray_1, out parameter1Array_1, out parameter2Array_1, out levelRequire_1, out bodyFeatureArray_1);
        InitTitleLevel(book["称号2"], out levelIndexArray_2, out bodyTypeArray_2, out bodyPlayArray_2, out parameter1Array_2, out parameter2Array_2, out levelRequire_2, out bodyFeatureArray_2);
        InitTitleLevel(book["称号3"], out levelIndexArray_3, out bodyTypeArray_3, out bodyPlayArray_3, out parameter1Array_3, out parameter2Array_3, out levelRequire_3, out bodyFeatureArray_3);
        InitTitleLevel(book["称号4"], out levelIndexArray_4, out bodyTypeArray_4, out bodyPlayArray_4, out parameter1Array_4, out parameter2Array_4, out levelRequire_4, out bodyFeatureArray_4);
        InitTitleLevel(book["称号5"], out levelIndexArray_5, out bodyTypeArray_5, out bodyPlayArray_5, out parameter1Array_5, out parameter2Array_5, out levelRequire_5, out bodyFeatureArray_5);
        InitTitleLevel(book["称号6"], out levelIndexArray_6, out bodyTypeArray_6, out bodyPlayArray_6, out parameter1Array_6, out parameter2Array_6, out levelRequire_6, out bodyFeatureArray_6);
        InitTitleLevel(book["称号7"], out levelIndexArray_7, out bodyTypeArray_7, out bodyPlayArray_7, out parameter1Array_7, out parameter2Array_7, out levelRequire_7, out bodyFeatureArray_7);
        InitTitleLevel(book["称号8"], out levelIndexArray_8, out bodyTypeArray_8, out bodyPlayArray_8, out parameter1Array_8, out parameter2Array_8, out levelRequire_8, out bodyFeatureArray_8);
        InitTitleLevel(book["称号9"], out levelIndexArray_9, out bodyTypeArray_9, out bodyPlayArray_9, out parameter1Array_9, out parameter2Array_9, out levelRequire_9, out bodyFeatureArray_9);
    }

    /// <summary>
    /// Returns the 1-based level number to play for the saved title. Titles above titleCount are
    /// clamped to titleCount, and a saved title below 1 makes the list lookup throw.
    /// </summary>
    public int GetCurLevelIndex()
    {
        int titleLevel = ES3.Load("titleLevel", 1);
        if (titleLevel > titleCount)
        {
            titleLevel = titleCount;
        }
        // Progress is stored per title under its own key. For example, title 3 reads
        // "titleLevelIndex3" and starts at 1 when nothing is saved.
        int titleLevelIndex = ES3.Load("titleLevelIndex" + titleLevel, 1);

        List<string[]> levelRequireList = new List<string[]>();
        levelRequireList.Add(levelRequire_1);
        levelRequireList.Add(levelRequire_2);
        levelRequireList.Add(levelRequire_3);
        levelRequireList.Add(levelRequire_4);
        levelRequireList.Add(levelRequire_5);
        levelRequireList.Add(levelRequire_6);
        levelRequireList.Add(levelRequire_7);
        levelRequireList.Add(levelRequire_8);
        levelRequireList.Add(levelRequire_9);

        // If the title has 8 levels, indexes 1 to 8 are returned as is.
        int levelCount = levelRequireList[titleLevel - 1].Length;
        if (titleLevelIndex <= levelCount)
        {
            return titleLevelIndex;
        }
        else
        {
            // Once the title's levels are used up, the result is a random pick from the current
            // levelRequire. The int overload of Random.Range excludes its upper bound, so with 20
            // entries the result is 1 to 20. The result depends on SetUsedLevelData having filled
            // levelRequire.
            return Random.Range(1, levelRequire.Length + 1);

        }
    }

    /// <summary>
    /// Advances the saved progress of the clamped title by one. With title 12 saved,
    /// "titleLevelIndex9" is the key that advances.
    /// </summary>
    public void SetLevelIndex()
    {
        int titleLevel = ES3.Load("titleLevel", 1);
        if (titleLevel > titleCount)
        {
            titleLevel = titleCount;
        }
        int titleLevelIndex = ES3.Load("titleLevelIndex" + titleLevel, 1);
        ES3.Save("titleLevelIndex" + titleLevel, titleLevelIndex + 1);
    }

    private void Update()
    {
        // In the editor, pressing the S key advances the level progress exactly as SetLevelIndex
        // does.
#if UNITY_EDITOR
        if (Input.GetKeyDown(KeyCode.S))
        {
            SetLevelIndex();
        }
#endif
    }

    /// <summary>
    /// Points the public level arrays at the data for the saved title. Call it after the title or
    /// its progress changes, and before reading levelIndexArray, bodyTypeArray and the related
    /// arrays.
    /// </summary>
    public void SetUsedLevelData()
    {
        int titleLevel = ES3.Load("titleLevel", 1);
        if (titleLevel > titleCount)
        {
            titleLevel = titleCount;
        }
        int titleLevelIndex = ES3.Load("titleLevelIndex" + titleLevel, 1);
        List<int[]> levelIndexArrayList = new List<int[]>();
        levelIndexArrayList.Add(levelIndexArray_1);
        levelIndexArrayList.Add(levelIndexArray_2);
        levelIndexArrayList.Add(levelIndexArray_3);
        levelIndexArrayList.Add(levelIndexArray_4);
        levelIndexArrayList.Add(levelIndexArray_5);
        levelIndexArrayList.Add(levelIndexArray_6);
        levelIndexArrayList.Add(levelIndexArray_7);
        levelIndexArrayList.Add(levelIndexArray_8);
        levelIndexArrayList.Add(levelIndexArray_9);
        List<List<int[]>> bodyTypeArrayList = new List<List<int[]>>();
        bodyTypeArrayList.Add(bodyTypeArray_1);
        bodyTypeArrayList.Add(bodyTypeArray_2);
        bodyTypeArrayList.Add(bodyTypeArray_3);
        bodyTypeArrayList.Add(bodyTypeArray_4);
        bodyTypeArrayList.Add(bodyTypeArray_5);
        bodyTypeArrayList.Add(bodyTypeArray_6);
        bodyTypeArrayList.Add(bodyTypeArray_7);
        bodyTypeArrayList.Add(bodyTypeArray_8);
        bodyTypeArrayList.Add(bodyTypeArray_9);
        List<List<int[][]>> bodyPlayArrayList = new List<List<int[][]>>();
        bodyPlayArrayList.Add(bodyPlayArray_1);
        bodyPlayArrayList.Add(bodyPlayArray_2);
        bodyPlayArrayList.Add(bodyPlayArray_3);
        bodyPlayArrayList.Add(bodyPlayArray_4);
        bodyPlayArrayList.Add(bodyPlayArray_5);
        bodyPlayArrayList.Add(bodyPlayArray_6);
        bodyPlayArrayList.Add(bodyPlayArray_7);
        bodyPlayArrayList.Add(bodyPlayArray_8);
        bodyPlayArrayList.Add(bodyPlayArray_9);
        List<List<int[][]>> parameter1ArrayList = new List<List<int[][]>>();
        parameter1ArrayList.Add(parameter1Array_1);
        parameter1ArrayList.Add(parameter1Array_2);
        parameter1ArrayList.Add(parameter1Array_3);
        parameter1ArrayList.Add(parameter1Array_4);
        parameter1ArrayList.Add(parameter1Array_5);
        parameter1ArrayList.Add(parameter1Array_6);
        parameter1ArrayList.Add(parameter1Array_7);
        parameter1ArrayList.Add(parameter1Array_8);
        parameter1ArrayList.Add(parameter1Array_9);
        List<List<int[][]>> parameter2ArrayList = new List<List<int[][]>>();
        parameter2ArrayList.Add(parameter2Array_1);
        parameter2ArrayList.Add(parameter2Array_2);
        parameter2ArrayList.Add(parameter2Array_3);
        parameter2ArrayList.Add(parameter2Array_4);
        parameter2ArrayList.Add(parameter2Array_5);
        parameter2ArrayList.Add(parameter2Array_6);
        parameter2ArrayList.Add(parameter2Array_7);
        parameter2ArrayList.Add(parameter2Array_8);
        parameter2ArrayList.Add(parameter2Array_9);
        List<string[]> levelRequireList = new List<string[]>();
        levelRequireList.Add(levelRequire_1);
        levelRequireList.Add(levelRequire_2);
        levelRequireList.Add(levelRequire_3);
        levelRequireList.Add(levelRequire_4);
        levelRequireList.Add(levelRequire_5);
        levelRequireList.Add(levelRequire_6);
        levelRequireList.Add(levelRequire_7);
        levelRequireList.Add(levelRequire_8);
        levelRequireList.Add(levelRequire_9);

        // The titleLevel <= titleCount test always holds after the clamp above, so only the
        // progress check decides the branch.
        int levelCount = levelRequireList[titleLevel - 1].Length;
        if (titleLevelIndex <= levelCount && titleLevel <= titleCount)
        {
            // The public fields take the per-title lists themselves, not copies. Changing their
            // contents also changes the stored title data.
            levelIndexArray = levelIndexArrayList[titleLevel - 1];
            bodyTypeArray = bodyTypeArrayList[titleLevel - 1];
            bodyPlayArray = bodyPlayArrayList[titleLevel - 1];
            parameter1Array = parameter1ArrayList[titleLevel - 1];
            parameter2Array = parameter2ArrayList[titleLevel - 1];
            levelRequire = levelRequireList[titleLevel - 1];
            return;
        }
        else
        {
            // After the title's levels are exhausted, the pool becomes every level of titles 1
            // through titleLevel, in order. For example, at title 3 with 10, 12 and 15 levels, the
            // pool holds 37 entries. All arrays are concatenated in the same order, so index n
            // refers to the same level in each.
            List<int> indexList = new List<int>();
            bodyTypeArray = new List<int[]>();
            bodyPlayArray = new List<int[][]>();
            parameter1Array = new List<int[][]>();
            parameter2Array = new List<int[][]>();
            List<string> levelRequireStringList = new List<string>();
            for (int i = 0; i < titleLevel; i++)
            {
                indexList.AddRange(new List<int>(levelIndexArrayList[i]));
                bodyTypeArray.AddRange(bodyTypeArrayList[i]);
                bodyPlayArray.AddRange(bodyPlayArrayList[i]);
                parameter1Array.AddRange(parameter1ArrayList[i]);
                parameter2Array.AddRange(parameter2ArrayList[i]);
                levelRequireStringList.AddRange(new List<string>(levelRequireList[i]));
            }
            levelIndexArray = indexList.ToArray();
            levelRequire = levelRequireStringList.ToArray();
            // The VIP popup appears only when a PlotManager exists in the loaded scene.
            var plot = FindObjectOfType<PlotManager>();
            if (plot != null)
            {
                plot.ShowVipPop();
            }
        }
    }

    /// <summary>
    /// Parses one title sheet. The rows are: 0 level numbers, 1 body parts, 2 scrub tools, 3 mud
    /// parameters, 4 oil parameters, 5 unlock requirements. Column 0 of each row is the label, so N
    /// data columns give N levels. All rows must have the same column count, or the per-level
    /// arrays fall out of step.
    /// </summary>
    void InitTitleLevel(WorkSheet sheet,
        out int[] levelIndexArrayTitle,
        out List<int[]> bodyTypeArrayTitle,
        out List<int[][]> bodyPlayArrayTitle,
        out List<int[][]> parameter1ArrayTitle,
        out List<int[][]> parameter2ArrayTitle,
        out string[] levelRequireTitle,
        out List<string[][]> bodyFeatureTitle)
    {
        //节点序号
        Row row = sheet.Rows[0];
        // A row with only a label gives a zero-length array. A completely empty row makes the size
        // -1 and throws.
        levelIndexArrayTitle = new int[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            levelIndexArrayTitle[i - 1] = row[i].Convert<int>();
        }

        //身体部位
        row = sheet.Rows[1];
        bodyTypeArrayTitle = new List<int[]>();
        for (int i = 1; i < row.Count; i++)
        {
            // '+' separates body parts within one level. For example, "背+手" becomes [1, 2].
            string[] parts = ((string)row[i]).Split('+');
            int[] partIds = new int[parts.Length];
            for (int j = 0; j < parts.Length; j++)
            {
                partIds[j] = bodyTypeDic[parts[j]];
            }
            bodyTypeArrayTitle.Add(partIds);
        }

        //搓澡
        row = sheet.Rows[2];
        bodyPlayArrayTitle = new List<int[][]>();
        for (int i = 1; i < row.Count; i++)
        {
            // '+' separates body parts and '_' separates the steps on each part. For example,
            // "搓背_挤痘+奶浴" becomes [[1, 2], [3]]. Each part lines up with the same position in the
            // body-part row.
            string[] parts = ((string)row[i]).Split('+');
            int[][] partSteps = new int[parts.Length][];
            for (int j = 0; j < parts.Length; j++)
            {
                string[] steps = parts[j].Split('_');
                int[] stepIds = new int[steps.Length];
                for (int k = 0; k < steps.Length; k++)
                {
                    stepIds[k] = bodyPlayDic[steps[k]];
                }
                partSteps[j] = stepIds;
            }
            bodyPlayArrayTitle.Add(partSteps);
        }

        //泥
        row = sheet.Rows[3];
        parameter1ArrayTitle = new List<int[][]>();
        for (int i = 1; i < row.Count; i++)
        {
            // Same shape as the tool row. For example, "泥_null+数量3" becomes [[1, -1], [3]]. Each
            // step should line up with the step at the same position in the tool row.
            string[] parts = ((string)row[i]).Split('+');
            int[][] partParams = new int[parts.Length][];
            for (int j = 0; j < parts.Length; j++)
            {
                string[] steps = parts[j].Split('_');
                int[] stepParams = new int[steps.Length];
                for (int k = 0; k < steps.Length; k++)
                {
                    stepParams[k] = parameterDic[steps[k]];
                }
                partParams[j] = stepParams;
            }
            parameter1ArrayTitle.Add(partParams);
        }
        //油
        row = sheet.Rows[4];
        parameter2ArrayTitle = new List<int[][]>();
        for (int i = 1; i < row.Count; i++)
        {
            string[] parts = ((string)row[i]).Split('+');
            int[][] partParams = new int[parts.Length][];
            for (int j = 0; j < parts.Length; j++)
            {
                string[] steps = parts[j].Split('_');
                int[] stepParams = new int[steps.Length];
                for (int k = 0; k < steps.Length; k++)
                {
                    stepParams[k] = parameterDic[steps[k]];
                }
                partParams[j] = stepParams;
            }
            parameter2ArrayTitle.Add(partParams);
        }
        //解锁要求
        row = sheet.Rows[5];
        levelRequireTitle = new string[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            levelRequireTitle[i - 1] = row[i].Convert<string>();
        }

        // Left empty. No sheet row fills body features.
        bodyFeatureTitle = new List<string[][]>();
    }



    /// <summary>
    /// Loads the facility upgrade tables. List position 0 to 5 is the area: 前台, 淋浴, 泡澡, 搓澡, 坐浴, 桑拿.
    /// Each "new" sheet must have at least 11 columns, and exactly columns 1 to 10 are read as
    /// upgrade levels.
    /// </summary>
    void InitDevelop()
    {
        WorkSheet pSheetNew = developBook["前台"];
        WorkSheet cSheetNew = developBook["淋浴"];
        WorkSheet xSheetNew = developBook["泡澡"];
        WorkSheet cbSheetNew = developBook["搓澡"];
        WorkSheet zSheetNew = developBook["坐浴"];
        WorkSheet sSheetNew = developBook["桑拿"];

        WorkSheet pSheetOld = developBook["前台旧"];
        WorkSheet cSheetOld = developBook["淋浴旧"];
        WorkSheet xSheetOld = developBook["泡澡旧"];
        WorkSheet cbSheetOld = developBook["搓澡旧"];
        WorkSheet zSheetOld = developBook["坐浴旧"];
        WorkSheet sSheetOld = developBook["桑拿旧"];

        //名字
        Row pRowName = pSheetNew.Rows[0];
        string[] pTempName = new string[10];
        for (int i = 1; i < 11; i++)
        {
            pTempName[i - 1] = pRowName[i].Convert<string>();
        }
        Row cRowName = cSheetNew.Rows[0];
        string[] cTempName = new string[10];
        for (int i = 1; i < 11; i++)
        {
            cTempName[i - 1] = cRowName[i].Convert<string>();
        }
        Row xRowName = xSheetNew.Rows[0];
        string[] xTempName = new string[10];
        for (int i = 1; i < 11; i++)
        {
            xTempName[i - 1] = xRowName[i].Convert<string>();
        }
        Row cbRowName = cbSheetNew.Rows[0];
        string[] cbTempName = new string[10];
        for (int i = 1; i < 11; i++)
        {
            cbTempName[i - 1] = cbRowName[i].Convert<string>();
        }
        Row zRowName = zSheetNew.Rows[0];
        string[] zTempName = new string[10];
        for (int i = 1; i < 11; i++)
        {
            zTempName[i - 1] = zRowName[i].Convert<string>();
        }
        Row sRowName = sSheetNew.Rows[0];
        string[] sTempName = new string[10];
        for (int i = 1; i < 11; i++)
        {
            sTempName[i - 1] = sRowName[i].Convert<string>();
        }

        // The list order here must match the sheet order above, because callers index these lists
        // by area number.
        allEquipName = new List<string[]> { pTempName, cTempName, xTempName, cbTempName, zTempName, sTempName };

        //编号
        Row pRowIndex = pSheetNew.Rows[5];
        int[] pTempIndex = new int[10];
        for (int i = 1; i < 11; i++)
        {
            pTempIndex[i - 1] = pRowIndex[i].Convert<int>();
        }
        Row cRowIndex = cSheetNew.Rows[5];
        int[] cTempIndex = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cTempIndex[i - 1] = cRowIndex[i].Convert<int>();
        }
        Row xRowIndex = xSheetNew.Rows[5];
        int[] xTempIndex = new int[10];
        for (int i = 1; i < 11; i++)
        {
            xTempIndex[i - 1] = xRowIndex[i].Convert<int>();
        }
        Row cbRowIndex = cbSheetNew.Rows[5];
        int[] cbTempIndex = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cbTempIndex[i - 1] = cbRowIndex[i].Convert<int>();
        }
        Row zRowIndex = zSheetNew.Rows[5];
        int[] zTempIndex = new int[10];
        for (int i = 1; i < 11; i++)
        {
            zTempIndex[i - 1] = zRowIndex[i].Convert<int>();
        }
        Row sRowIndex = sSheetNew.Rows[5];
        int[] sTempIndex = new int[10];
        for (int i = 1; i < 11; i++)
        {
            sTempIndex[i - 1] = sRowIndex[i].Convert<int>();
        }

        allEquipIndex = new List<int[]> { pTempIndex, cTempIndex, xTempIndex, cbTempIndex, zTempIndex, sTempIndex };

        //价格
        Row pRowPrice = pSheetNew.Rows[1];
        int[] pTempPrice = new int[10];
        for (int i = 1; i < 11; i++)
        {
            pTempPrice[i - 1] = pRowPrice[i].Convert<int>();
        }
        Row cRowPrice = cSheetNew.Rows[1];
        int[] cTempPrice = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cTempPrice[i - 1] = cRowPrice[i].Convert<int>();
        }
        Row xRowPrice = xSheetNew.Rows[1];
        int[] xTempPrice = new int[10];
        for (int i = 1; i < 11; i++)
        {
            xTempPrice[i - 1] = xRowPrice[i].Convert<int>();
        }
        Row cbRowPrice = cbSheetNew.Rows[1];
        int[] cbTempPrice = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cbTempPrice[i - 1] = cbRowPrice[i].Convert<int>();
        }
        Row zRowPrice = zSheetNew.Rows[1];
        int[] zTempPrice = new int[10];
        for (int i = 1; i < 11; i++)
        {
            zTempPrice[i - 1] = zRowPrice[i].Convert<int>();
        }
        Row sRowPrice = sSheetNew.Rows[1];
        int[] sTempPrice = new int[10];
        for (int i = 1; i < 11; i++)
        {
            sTempPrice[i - 1] = sRowPrice[i].Convert<int>();
        }
        allEquipPrice = new List<int[]> { pTempPrice, cTempPrice, xTempPrice, cbTempPrice, zTempPrice, sTempPrice };

        //介绍
        Row pRowContent = pSheetNew.Rows[2];
        string[] pTempContent = new string[10];
        for (int i = 1; i < 11; i++)
        {
            pTempContent[i - 1] = pRowContent[i].Convert<string>();
        }
        Row cRowContent = cSheetNew.Rows[2];
        string[] cTempContent = new string[10];
        for (int i = 1; i < 11; i++)
        {
            cTempContent[i - 1] = cRowContent[i].Convert<string>();
        }
        Row xRowContent = xSheetNew.Rows[2];
        string[] xTempContent = new string[10];
        for (int i = 1; i < 11; i++)
        {
            xTempContent[i - 1] = xRowContent[i].Convert<string>();
        }
        Row cbRowContent = cbSheetNew.Rows[2];
        string[] cbTempContent = new string[10];
        for (int i = 1; i < 11; i++)
        {
            cbTempContent[i - 1] = cbRowContent[i].Convert<string>();
        }
        Row zRowContent = zSheetNew.Rows[2];
        string[] zTempContent = new string[10];
        for (int i = 1; i < 11; i++)
        {
            zTempContent[i - 1] = zRowContent[i].Convert<string>();
        }
        Row sRowContent = sSheetNew.Rows[2];
        string[] sTempContent = new string[10];
        for (int i = 1; i < 11; i++)
        {
            sTempContent[i - 1] = sRowContent[i].Convert<string>();
        }
        allEquipContent = new List<string[]> { pTempContent, cTempContent, xTempContent, cbTempContent, zTempContent, sTempContent };

        //buff
        Row pRowBuff = pSheetNew.Rows[3];
        float[] pTempBuff = new float[10];
        for (int i = 1; i < 11; i++)
        {
            pTempBuff[i - 1] = pRowBuff[i].Convert<float>();
        }
        Row cRowBuff = cSheetNew.Rows[3];
        float[] cTempBuff = new float[10];
        for (int i = 1; i < 11; i++)
        {
            cTempBuff[i - 1] = cRowBuff[i].Convert<float>();
        }
        Row xRowBuff = xSheetNew.Rows[3];
        float[] xTempBuff = new float[10];
        for (int i = 1; i < 11; i++)
        {
            xTempBuff[i - 1] = xRowBuff[i].Convert<float>();
        }
        Row cbRowBuff = cbSheetNew.Rows[3];
        float[] cbTempBuff = new float[10];
        for (int i = 1; i < 11; i++)
        {
            cbTempBuff[i - 1] = cbRowBuff[i].Convert<float>();
        }
        Row zRowBuff = zSheetNew.Rows[3];
        float[] zTempBuff = new float[10];
        for (int i = 1; i < 11; i++)
        {
            zTempBuff[i - 1] = zRowBuff[i].Convert<float>();
        }
        Row sRowBuff = sSheetNew.Rows[3];
        float[] sTempBuff = new float[10];
        for (int i = 1; i < 11; i++)
        {
            sTempBuff[i - 1] = sRowBuff[i].Convert<float>();
        }
        allEquipBuff = new List<float[]> { pTempBuff, cTempBuff, xTempBuff, cbTempBuff, zTempBuff, sTempBuff };
        // Row 4 holds the number of ads tied to each upgrade level.
        Row pRowAdCount = pSheetNew.Rows[4];
        int[] pTempAdCount = new int[10];
        for (int i = 1; i < 11; i++)
        {
            pTempAdCount[i - 1] = pRowAdCount[i].Convert<int>();
        }
        Row cRowAdCount = cSheetNew.Rows[4];
        int[] cTempAdCount = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cTempAdCount[i - 1] = cRowAdCount[i].Convert<int>();
        }
        Row xRowAdCount = xSheetNew.Rows[4];
        int[] xTempAdCount = new int[10];
        for (int i = 1; i < 11; i++)
        {
            xTempAdCount[i - 1] = xRowAdCount[i].Convert<int>();
        }
        Row cbRowAdCount = cbSheetNew.Rows[4];
        int[] cbTempAdCount = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cbTempAdCount[i - 1] = cbRowAdCount[i].Convert<int>();
        }
        Row zRowAdCount = zSheetNew.Rows[4];
        int[] zTempAdCount = new int[10];
        for (int i = 1; i < 11; i++)
        {
            zTempAdCount[i - 1] = zRowAdCount[i].Convert<int>();
        }
        Row sRowAdCount = sSheetNew.Rows[4];
        int[] sTempAdCount = new int[10];
        for (int i = 1; i < 11; i++)
        {
            sTempAdCount[i - 1] = sRowAdCount[i].Convert<int>();
        }
        allEquipAdCount = new List<int[]> { pTempAdCount, cTempAdCount, xTempAdCount, cbTempAdCount, zTempAdCount, sTempAdCount };
        // Row 6 holds the money multiplier for each upgrade level.
        Row pRowMoneyRate = pSheetNew.Rows[6];
        int[] pTempMoneyRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            pTempMoneyRate[i - 1] = pRowMoneyRate[i].Convert<int>();
        }
        Row cRowMoneyRate = cSheetNew.Rows[6];
        int[] cTempMoneyRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cTempMoneyRate[i - 1] = cRowMoneyRate[i].Convert<int>();
        }
        Row xRowMoneyRate = xSheetNew.Rows[6];
        int[] xTempMoneyRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            xTempMoneyRate[i - 1] = xRowMoneyRate[i].Convert<int>();
        }
        Row cbRowMoneyRate = cbSheetNew.Rows[6];
        int[] cbTempMoneyRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cbTempMoneyRate[i - 1] = cbRowMoneyRate[i].Convert<int>();
        }
        Row zRowMoneyRate = zSheetNew.Rows[6];
        int[] zTempMoneyRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            zTempMoneyRate[i - 1] = zRowMoneyRate[i].Convert<int>();
        }
        Row sRowMoneyRate = sSheetNew.Rows[6];
        int[] sTempMoneyRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            sTempMoneyRate[i - 1] = sRowMoneyRate[i].Convert<int>();
        }

        allEquipMoneyRate = new List<int[]> { pTempMoneyRate, cTempMoneyRate, xTempMoneyRate, cbTempMoneyRate, zTempMoneyRate, sTempMoneyRate };
        //经验加成倍数
        Row pRowExpRate = pSheetNew.Rows[7];
        int[] pTempExpRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            pTempExpRate[i - 1] = pRowExpRate[i].Convert<int>();
        }
        Row cRowExpRate = cSheetNew.Rows[7];
        int[] cTempExpRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cTempExpRate[i - 1] = cRowExpRate[i].Convert<int>();
        }
        Row xRowExpRate = xSheetNew.Rows[7];
        int[] xTempExpRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            xTempExpRate[i - 1] = xRowExpRate[i].Convert<int>();
        }
        Row cbRowExpRate = cbSheetNew.Rows[7];
        int[] cbTempExpRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            cbTempExpRate[i - 1] = cbRowExpRate[i].Convert<int>();
        }
        Row zRowExpRate = zSheetNew.Rows[7];
        int[] zTempExpRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            zTempExpRate[i - 1] = zRowExpRate[i].Convert<int>();
        }
        Row sRowExpRate = sSheetNew.Rows[7];
        int[] sTempExpRate = new int[10];
        for (int i = 1; i < 11; i++)
        {
            sTempExpRate[i - 1] = sRowExpRate[i].Convert<int>();
        }
        allEquipExpRate = new List<int[]> { pTempExpRate, cTempExpRate, xTempExpRate, cbTempExpRate, zTempExpRate, sTempExpRate };
        // The old sheets are read up to their actual column count into fixed 10-slot arrays. Fewer
        // than 10 data columns leaves the trailing slots null, and more than 10 throws
        // IndexOutOfRangeException.
        Row pRowNameOld = pSheetOld.Rows[0];
        string[] pTempNameOld = new string[10];
        for (int i = 1; i < pRowNameOld.Count; i++)
        {
            pTempNameOld[i - 1] = pRowNameOld[i].Convert<string>();
        }
        Row cRowNameOld = cSheetOld.Rows[0];
        string[] cTempNameOld = new string[10];
        for (int i = 1; i < cRowNameOld.Count; i++)
        {
            cTempNameOld[i - 1] = cRowNameOld[i].Convert<string>();
        }
        Row xRowNameOld = xSheetOld.Rows[0];
        string[] xTempNameOld = new string[10];
        for (int i = 1; i < xRowNameOld.Count; i++)
        {
            xTempNameOld[i - 1] = xRowNameOld[i].Convert<string>();
        }
        Row cbRowNameOld = cbSheetOld.Rows[0];
        string[] cbTempNameOld = new string[10];
        for (int i = 1; i < cbRowNameOld.Count; i++)
        {
            cbTempNameOld[i - 1] = cbRowNameOld[i].Convert<string>();
        }
        Row zRowNameOld = zSheetOld.Rows[0];
        string[] zTempNameOld = new string[10];
        for (int i = 1; i < zRowNameOld.Count; i++)
        {
            zTempNameOld[i - 1] = zRowNameOld[i].Convert<string>();
        }
        Row sRowNameOld = sSheetOld.Rows[0];
        string[] sTempNameOld = new string[10];
        for (int i = 1; i < sRowNameOld.Count; i++)
        {
            sTempNameOld[i - 1] = sRowNameOld[i].Convert<string>();
        }

        allEquipNameOld = new List<string[]> { pTempNameOld, cTempNameOld, xTempNameOld, cbTempNameOld, zTempNameOld, sTempNameOld };

        //介绍
        Row pRowDesOld = pSheetOld.Rows[1];
        string[] pTempDesOld = new string[10];
        for (int i = 1; i < pRowDesOld.Count; i++)
        {
            pTempDesOld[i - 1] = pRowDesOld[i].Convert<string>();
        }
        Row cRowDesOld = cSheetOld.Rows[1];
        string[] cTempDesOld = new string[10];
        for (int i = 1; i < cRowDesOld.Count; i++)
        {
            cTempDesOld[i - 1] = cRowDesOld[i].Convert<string>();
        }
        Row xRowDesOld = xSheetOld.Rows[1];
        string[] xTempDesOld = new string[10];
        for (int i = 1; i < xRowDesOld.Count; i++)
        {
            xTempDesOld[i - 1] = xRowDesOld[i].Convert<string>();
        }
        Row cbRowDesOld = cbSheetOld.Rows[1];
        string[] cbTempDesOld = new string[10];
        for (int i = 1; i < cbRowDesOld.Count; i++)
        {
            cbTempDesOld[i - 1] = cbRowDesOld[i].Convert<string>();
        }
        Row zRowDesOld = zSheetOld.Rows[1];
        string[] zTempDesOld = new string[10];
        for (int i = 1; i < zRowDesOld.Count; i++)
        {
            zTempDesOld[i - 1] = zRowDesOld[i].Convert<string>();
        }
        Row sRowDesOld = sSheetOld.Rows[1];
        string[] sTempDesOld = new string[10];
        for (int i = 1; i < sRowDesOld.Count; i++)
        {
            sTempDesOld[i - 1] = sRowDesOld[i].Convert<string>();
        }

        allEquipContentOld = new List<string[]> { pTempDesOld, cTempDesOld, xTempDesOld, cbTempDesOld, zTempDesOld, sTempDesOld };
    }

    /// <summary>
    /// Loads per-tool progression from the title workbook. Each tool's sheet must be named exactly
    /// as in toolQueue.
    /// </summary>
    void InitSkill()
    {
        WorkSheet pSheet = titleBook["搓背"];
        WorkSheet jSheet = titleBook["挤痘"];
        WorkSheet hSheet = titleBook["拔火罐"];
        WorkSheet gSheet = titleBook["刮痧"];
        WorkSheet hhSheet = titleBook["红酒浴"];
        WorkSheet nSheet = titleBook["奶浴"];
        WorkSheet tSheet = titleBook["脱毛"];
        WorkSheet cSheet = titleBook["采耳"];
        WorkSheet zSheet = titleBook["针灸"];

        //工具信息
        Dictionary<string, int> toolReward = new Dictionary<string, int>
        {
            { "搓背", 100 },
           { "挤痘" , 100},
           { "奶浴",100},
           { "脱毛", 100},
           { "拔火罐",100},
           { "采耳", 100},
           { "针灸",100},
           { "刮痧", 100},
           { "红酒浴", 100},
        };
        // Every tool currently gets a base reward of 100. Array slot i belongs to toolQueue[i], so
        // slot 0 is 搓背.
        toolBaseReward = new int[toolQueue.Length];
        for (int i = 0; i < toolBaseReward.Length; i++)
        {
            toolBaseReward[i] = toolReward[toolQueue[i]];
        }
        toolIndex = new Dictionary<string, int>();
        for (int i = 0; i < toolQueue.Length; i++)
        {
            // Tool ids are 1-based, matching bodyPlayDic.
            toolIndex.Add(toolQueue[i], i + 1);
        }
        toolExperience = new List<int[]>();
        toolJinjieBuff = new List<float[]>();
        toolJinxiuBuff = new List<float[]>();
        toolUnlockSkin = new List<string[]>();
        tooljinjieTime = new List<int[]>();
        Dictionary<string, WorkSheet> toolDic = new Dictionary<string, WorkSheet>
        {
            { "搓背", pSheet },
           { "挤痘" , jSheet},
           { "奶浴",nSheet},
           { "脱毛",tSheet },
           { "拔火罐",hSheet},
           { "采耳",cSheet },
           { "针灸",zSheet},
           { "刮痧",gSheet },
           { "红酒浴",hhSheet},
        };
        // Sheets are added in toolQueue order, so toolExperience[i] and the other tool lists
        // belong to toolQueue[i] no matter how toolDic is written.
        for (int i = 0; i < toolQueue.Length; i++)
        {
            AddTool(toolDic[toolQueue[i]]);
        }

    }
    /// <summary>
    /// Reads rows 1 to 5 of a tool sheet: experience needed, 进阶 buff, 进修 buff, unlock skin, 进阶
    /// time. Row 0 is not read. Each list gets one array per tool, sized to that row's column
    /// count.
    /// </summary>
    void AddTool(WorkSheet toolSheet)
    {
        //经验需求
        Row expRow = toolSheet.Rows[1];
        int[] expTemp = new int[expRow.Count - 1];
        for (int i = 1; i < expRow.Count; i++)
        {
            expTemp[i - 1] = expRow[i].Convert<int>();
        }
        toolExperience.Add(expTemp);

        //进阶效率增益
        Row buffRow = toolSheet.Rows[2];
        float[] buffTemp = new float[buffRow.Count - 1];
        for (int i = 1; i < buffRow.Count; i++)
        {
            buffTemp[i - 1] = buffRow[i].Convert<float>();
        }
        toolJinjieBuff.Add(buffTemp);

        //进修准确增益
        Row xiuRow = toolSheet.Rows[3];
        float[] xiuTemp = new float[xiuRow.Count - 1];
        for (int i = 1; i < xiuRow.Count; i++)
        {
            xiuTemp[i - 1] = xiuRow[i].Convert<float>();
        }
        toolJinxiuBuff.Add(xiuTemp);

        //解锁样式
        Row skinRow = toolSheet.Rows[4];
        string[] skinTemp = new string[skinRow.Count - 1];
        for (int i = 1; i < skinRow.Count; i++)
        {
            skinTemp[i - 1] = skinRow[i].Convert<string>();
        }
        toolUnlockSkin.Add(skinTemp);

        //消耗进阶时间
        Row jinjieTime = toolSheet.Rows[5];
        int[] jinjieTimeTemp = new int[jinjieTime.Count - 1];
        for (int i = 1; i < jinjieTime.Count; i++)
        {
            jinjieTimeTemp[i - 1] = jinjieTime[i].Convert<int>();
        }
        tooljinjieTime.Add(jinjieTimeTemp);
    }
    /// <summary>
    /// Parses the 称号 sheet. Column i+1 describes title i+1, so all per-title arrays are 0-based by
    /// title.
    /// </summary>
    void InitTitle()
    {
        typeDic = new Dictionary<string, int>()
        {
            {"技能",0 },
            {"翻修",1 },
            {"区域",2 },
            {"全部技能",3 }
        };
        param1Dic = new Dictionary<string, int>();
        // This shares the same array as toolQueue. Writing into either one changes both.
        skillNameStr = toolQueue;
        for (int i = 0; i < toolQueue.Length; i++)
        {
            param1Dic.Add(toolQueue[i], i + 1);
        }
        // Gives "null" the value -1, the same as in parameterDic, so an empty tool cell reads as
        // -1.
        param1Dic.Add("null", -1);
        WorkSheet sheet = titleBook["称号"];

        Row row = sheet.Rows[0];
        titleName = new string[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            titleName[i - 1] = row[i].Convert<string>();
        }
        // Rows 1 to 3 are three requirement slots per title. Each SetRequire call appends one
        // entry of [type, param1, param2], so requireList[slot][0][title] is a type.
        requireList = new List<List<int[]>>();
        SetRequire(sheet.Rows[1]);
        SetRequire(sheet.Rows[2]);
        SetRequire(sheet.Rows[3]);

        row = sheet.Rows[4];
        unlockSkill = new int[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            // An explicit string cast plus a dictionary lookup. A tool name not listed in
            // toolQueue, or a missing "null" cell, throws.
            unlockSkill[i - 1] = param1Dic[(string)row[i]];
        }

        row = sheet.Rows[5];
        skillDescription = new string[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            skillDescription[i - 1] = row[i].Convert<string>();
        }
        row = sheet.Rows[6];
        titleLingganStar = new int[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            titleLingganStar[i - 1] = row[i].Convert<int>();
        }

        // Rows 7 to 9 are zipped by column: entry i holds the three front-desk lines for title
        // i+1. Rows 8 and 9 must have at least as many columns as row 7, or the zip throws.
        Row qiantaiPop1 = sheet.Rows[7];
        Row qiantaiPop2 = sheet.Rows[8];
        Row qiantaiPop3 = sheet.Rows[9];
        qiantaiPopList = new List<List<string>>();
        var popList1 = new List<string>();
        var popList2 = new List<string>();
        var popList3 = new List<string>();
        for (int i = 1; i < qiantaiPop1.Count; i++)
        {
            popList1.Add(qiantaiPop1[i].Convert<string>());
        }
        for (int i = 1; i < qiantaiPop2.Count; i++)
        {
            popList2.Add(qiantaiPop2[i].Convert<string>());
        }
        for (int i = 1; i < qiantaiPop3.Count; i++)
        {
            popList3.Add(qiantaiPop3[i].Convert<string>());
        }
        for (int i = 0; i < popList1.Count; i++)
        {
            var l = new List<string>();
            l.Add(popList1[i]);
            l.Add(popList2[i]);
            l.Add(popList3[i]);
            qiantaiPopList.Add(l);
        }

        Row vip = sheet.Rows[10];
        vipPop = new string[vip.Count - 1];
        for (int i = 1; i < vip.Count; i++)
        {
            vipPop[i - 1] = vip[i].Convert<string>();
        }

        Row lihui = sheet.Rows[11];
        lihuiPop = new string[lihui.Count - 1];
        for (int i = 1; i < lihui.Count; i++)
        {
            lihuiPop[i - 1] = lihui[i].Convert<string>();
        }
        Row unlockArea = sheet.Rows[12];
        titleUnlockArea = new string[unlockArea.Count - 1];
        for (int i = 1; i < unlockArea.Count; i++)
        {
            titleUnlockArea[i - 1] = unlockArea[i].Convert<string>();
        }
        Row maxExp = sheet.Rows[13];
        titleMaxExp = new int[maxExp.Count - 1];
        for (int i = 1; i < maxExp.Count; i++)
        {
            titleMaxExp[i - 1] = maxExp[i].Convert<int>();
        }
    }

    /// <summary>
    /// Parses one requirement row. A "null" cell gives type -1 with both params 0. Otherwise the
    /// cell is type_param or type_tool_count. For example, "技能_搓背_3" gives type 0, param1 1, param2
    /// 3, and "区域_2" gives type 2, param1 2, param2 0. A non-numeric number part makes int.Parse
    /// throw FormatException.
    /// </summary>
    void SetRequire(Row row)
    {
        int[] type = new int[row.Count - 1];
        int[] param1 = new int[row.Count - 1];
        int[] param2 = new int[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            string cellText = row[i].Convert<string>();
            // This branch must run before the split, because "null" has no '_' and typeDic has no
            // "null" key.
            if (cellText == "null")
            {
                type[i - 1] = -1;
                continue;
            }
            string[] parts = cellText.Split('_');
            type[i - 1] = typeDic[parts[0]];
            // Three parts mean the middle part is a tool name looked up in param1Dic. Two parts
            // mean it is a plain number.
            if (parts.Length >= 3)
            {
                param1[i - 1] = param1Dic[parts[1]];
                param2[i - 1] = int.Parse(parts[2]);
            }
            else
            {
                param1[i - 1] = int.Parse(parts[1]);
            }
        }
        List<int[]> list = new List<int[]>();
        list.Add(type);
        list.Add(param1);
        list.Add(param2);
        requireList.Add(list);
    }

    /// <summary>
    /// Loads the viewer comment lines. Each row has two label columns, so its data starts at column
    /// 2. Rows come in success/fail pairs: an even row (0, 2, ...) is a tool's success lines and
    /// the next row is its fail lines. Rows 18 and 19 are the "通用" fallback.
    /// </summary>
    void InitDanmu()
    {
        danmuSuccessDic = new Dictionary<string, string[]>();
        danmuFailDic = new Dictionary<string, string[]>();
        WorkSheet sheet = danmuBook["弹幕"];
        Row row1 = sheet.Rows[0];
        // A row with fewer than two cells gives a negative size and throws.
        string[] lines1 = new string[row1.Count - 2];
        for (int i = 2; i < row1.Count; i++)
        {
            lines1[i - 2] = row1[i].Convert<string>();
        }
        Row row2 = sheet.Rows[1];
        string[] lines2 = new string[row2.Count - 2];
        for (int i = 2; i < row2.Count; i++)
        {
            lines2[i - 2] = row2[i].Convert<string>();
        }
        Row row3 = sheet.Rows[2];
        string[] lines3 = new string[row3.Count - 2];
        for (int i = 2; i < row3.Count; i++)
        {
            lines3[i - 2] = row3[i].Convert<string>();
        }
        Row row4 = sheet.Rows[3];
        string[] lines4 = new string[row4.Count - 2];
        for (int i = 2; i < row4.Count; i++)
        {
            lines4[i - 2] = row4[i].Convert<string>();
        }
        Row row5 = sheet.Rows[4];
        string[] lines5 = new string[row5.Count - 2];
        for (int i = 2; i < row5.Count; i++)
        {
            lines5[i - 2] = row5[i].Convert<string>();
        }
        Row row6 = sheet.Rows[5];
        string[] lines6 = new string[row6.Count - 2];
        for (int i = 2; i < row6.Count; i++)
        {
            lines6[i - 2] = row6[i].Convert<string>();
        }
        Row row7 = sheet.Rows[6];
        string[] lines7 = new string[row7.Count - 2];
        for (int i = 2; i < row7.Count; i++)
        {
            lines7[i - 2] = row7[i].Convert<string>();
        }
        Row row8 = sheet.Rows[7];
        string[] lines8 = new string[row8.Count - 2];
        for (int i = 2; i < row8.Count; i++)
        {
            lines8[i - 2] = row8[i].Convert<string>();
        }
        Row row9 = sheet.Rows[8];
        string[] lines9 = new string[row9.Count - 2];
        for (int i = 2; i < row9.Count; i++)
        {
            lines9[i - 2] = row9[i].Convert<string>();
        }

        Row row10 = sheet.Rows[9];
        string[] lines10 = new string[row10.Count - 2];
        for (int i = 2; i < row10.Count; i++)
        {
            lines10[i - 2] = row10[i].Convert<string>();
        }
        Row row11 = sheet.Rows[10];
        string[] lines11 = new string[row11.Count - 2];
        for (int i = 2; i < row11.Count; i++)
        {
            lines11[i - 2] = row11[i].Convert<string>();
        }
        Row row12 = sheet.Rows[11];
        string[] lines12 = new string[row12.Count - 2];
        for (int i = 2; i < row12.Count; i++)
        {
            lines12[i - 2] = row12[i].Convert<string>();
        }
        Row row13 = sheet.Rows[12];
        string[] lines13 = new string[row13.Count - 2];
        for (int i = 2; i < row13.Count; i++)
        {
            lines13[i - 2] = row13[i].Convert<string>();
        }
        Row row14 = sheet.Rows[13];
        string[] lines14 = new string[row14.Count - 2];
        for (int i = 2; i < row14.Count; i++)
        {
            lines14[i - 2] = row14[i].Convert<string>();
        }
        Row row15 = sheet.Rows[14];
        string[] lines15 = new string[row15.Count - 2];
        for (int i = 2; i < row15.Count; i++)
        {
            lines15[i - 2] = row15[i].Convert<string>();
        }
        Row row16 = sheet.Rows[15];
        string[] lines16 = new string[row16.Count - 2];
        for (int i = 2; i < row16.Count; i++)
        {
            lines16[i - 2] = row16[i].Convert<string>();
        }
        Row row17 = sheet.Rows[16];
        string[] lines17 = new string[row17.Count - 2];
        for (int i = 2; i < row17.Count; i++)
        {
            lines17[i - 2] = row17[i].Convert<string>();
        }
        Row row18 = sheet.Rows[17];
        string[] lines18 = new string[row18.Count - 2];
        for (int i = 2; i < row18.Count; i++)
        {
            lines18[i - 2] = row18[i].Convert<string>();
        }
        Row row19 = sheet.Rows[18];
        string[] lines19 = new string[row19.Count - 2];
        for (int i = 2; i < row19.Count; i++)
        {
            lines19[i - 2] = row19[i].Convert<string>();
        }
        Row row20 = sheet.Rows[19];
        string[] lines20 = new string[row20.Count - 2];
        for (int i = 2; i < row20.Count; i++)
        {
            lines20[i - 2] = row20[i].Convert<string>();
        }
        // The sheet's row order is not toolQueue order. For example, 挤痘 uses rows 14 and 15 and 搓背
        // uses rows 16 and 17. Keep this mapping in step if rows are moved.
        danmuSuccessDic.Add("奶浴", lines1);
        danmuSuccessDic.Add("脱毛", lines3);
        danmuSuccessDic.Add("拔火罐", lines5);
        danmuSuccessDic.Add("采耳", lines7);
        danmuSuccessDic.Add("针灸", lines9);
        danmuSuccessDic.Add("刮痧", lines11);
        danmuSuccessDic.Add("红酒浴", lines13);
        danmuSuccessDic.Add("搓背", lines17);
        danmuSuccessDic.Add("挤痘", lines15);
        danmuSuccessDic.Add("通用", lines19);
        danmuFailDic.Add("奶浴", lines2);
        danmuFailDic.Add("脱毛", lines4);
        danmuFailDic.Add("拔火罐", lines6);
        danmuFailDic.Add("采耳", lines8);
        danmuFailDic.Add("针灸", lines10);
        danmuFailDic.Add("刮痧", lines12);
        danmuFailDic.Add("红酒浴", lines14);
        danmuFailDic.Add("搓背", lines18);
        danmuFailDic.Add("挤痘", lines16);
        danmuFailDic.Add("通用", lines20);
    }


    /// <summary>
    /// Loads the scratch-card and lottery tables. The 购买价格 sheet holds both price rows: row 1 for
    /// scratch cards and row 2 for the lottery. In 刮刮乐, rows 0 to 3 are reward type, base, random 1
    /// and random 2, read column by column. In 大乐透, rows 1 to 3 are read as the 3, 4 and 5 rates,
    /// and row 0 is not read.
    /// </summary>
    void InitScratch()
    {
        WorkSheet scratchSheet = scratchBook["刮刮乐"];
        WorkSheet lotterySheet = scratchBook["大乐透"];
        WorkSheet priceSheet = scratchBook["购买价格"];

        Row row = priceSheet.Rows[1];
        scratchPrice = new int[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            scratchPrice[i - 1] = row[i].Convert<int>();
        }

        row = scratchSheet.Rows[0];
        scratchRewardType = new string[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            scratchRewardType[i - 1] = row[i].Convert<string>();
        }
        row = scratchSheet.Rows[1];
        scratchRewardBase = new int[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            scratchRewardBase[i - 1] = row[i].Convert<int>();
        }
        row = scratchSheet.Rows[2];
        scratchRewardRandom1 = new int[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            scratchRewardRandom1[i - 1] = row[i].Convert<int>();
        }
        row = scratchSheet.Rows[3];
        scratchRewardRandom2 = new int[row.Count - 1];
        for (int i = 1; i < row.Count; i++)
        {
            scratchRewardRandom2[i - 1] = row[i].Convert<int>();
        }

        // The lottery price comes from the price sheet, not from lotterySheet.
        Row lotteryRow = priceSheet.Rows[2];
        lotteryPrice = new int[lotteryRow.Count - 1];
        for (int i = 1; i < lotteryRow.Count; i++)
        {
            lotteryPrice[i - 1] = lotteryRow[i].Convert<int>();
        }

        lotteryRow = lotterySheet.Rows[1];
        lotteryRate3 = new int[lotteryRow.Count - 1];
        for (int i = 1; i < lotteryRow.Count; i++)
        {
            lotteryRate3[i - 1] = lotteryRow[i].Convert<int>();
        }
        lotteryRow = lotterySheet.Rows[2];
        lotteryRate4 = new int[lotteryRow.Count - 1];
        for (int i = 1; i < lotteryRow.Count; i++)
        {
            lotteryRate4[i - 1] = lotteryRow[i].Convert<int>();
        }
        lotteryRow = lotterySheet.Rows[3];
        lotteryRate5 = new int[lotteryRow.Count - 1];
        for (int i = 1; i < lotteryRow.Count; i++)
        {
            lotteryRate5[i - 1] = lotteryRow[i].Convert<int>();
        }
    }

}
