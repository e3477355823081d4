/*
 * Runs one level of the body-care scene. At Awake it reads the level's body order, per-body
 * service ids and parameters from LevelData, switches on the matching service nodes and shows the
 * first body. Static properties expose the managers chosen for the body now shown. playList holds
 * one Play delegate per service across every body, and totalPlayIndex walks through it. Each
 * finished service reports through CheckPlayEnd, which counts down bodyPlayCount and then
 * bodyTypeCount and hands NewCellManager a continue callback and a settle callback; after the last
 * body an extra service may be offered through SellManager and run by SellPlay, before
 * ResetPlayIndex trims curPlayTypeList for SettleManager.ShowSettleNew.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and never cleared here, so it refers to the most recently awoken
    /// MainManager.
    /// </summary>
    private static MainManager instance;

    /// <summary>
    /// Picked from brushManagers at bodyType - 1 by ShowBody or SellPlay; ShowBody leaves it at its
    /// last value while body type 4 is shown.
    /// </summary>
    private static BrushManager brushInstance;

    private static SmallPoxManager poxInstance;


    #region 中医系列
    /// <summary>
    /// Like the brush and pox managers, these are reassigned from their inspector arrays at index
    /// bodyType - 1 whenever a new body is shown.
    /// </summary>
    private static CuppingManager cuppingInstance;
    private static GuashaManager guashaInstance;
    private static MilkBathManager milkInstance;
    private static PluckManager pluckInstance;
    private static PinManager pinInstance;
    #endregion

    #region 属性
    public static MainManager Instance
    {
        get
        {
            return instance;
        }
    }
    public static BrushManager BrushInstance
    {
        get
        {
            return brushInstance;
        }
    }
    public static SmallPoxManager PoxInstance
    {
        get { return poxInstance; }
    }

    #region 中医系列
    public static CuppingManager CuppingInstance
    {
        get
        {
            return cuppingInstance;
        }
    }
    public static GuashaManager GuashaInstance
    {
        get
        {
            return guashaInstance;
        }
    }
    public static MilkBathManager MilkInstance
    {
        get
        {
            return milkInstance;
        }
    }
    public static PluckManager PluckInstance
    {
        get
        {
            return pluckInstance;
        }
    } 

    public static PinManager pinManager
    {
        get { return pinInstance; }
    }

    #endregion
    #endregion

    #region 参数
    public int tempLevel;

    // 现在身体的类型
    [HideInInspector]
    public int bodyType;

    // 当前的身体模型
    public GameObject[] bodyScene;

    // 拔罐管理数组 
    public CuppingManager[] cuppingManagers;
    // 刮痧管理数组
    public GuashaManager[] guashaManagers;
    // 奶浴管理数组
    public MilkBathManager[] milkBathManagers;
    // 脱毛管理数组
    public PluckManager[] pluckManagers;

    // 清理关节管理数组
    public BrushManager[] brushManagers;
    // 挤痘管理数组
    public SmallPoxManager[] smallPoxManagers;
    // 针灸管理数组
    public PinManager[] pinManagers;
    /// <summary>
    /// Ear service manager shared by all bodies; SetParameter and SellPlay set its levelIndex and
    /// call Init on it.
    /// </summary>
    public New_EarMgr earMgr;

    //清理身体个数
    private int bodyTypeCount;

    //每个身体的服务个数
    private int bodyPlayCount;

    /// <summary>
    /// Body type of each stage, 1-based: 1 to 3 index the per-body manager arrays and bodyScene,
    /// and 4 uses earPlays and keeps the previous managers.
    /// </summary>
    private int[] bodyTypeArray;
    /// <summary>
    /// For each stage, the 1-based service type ids in play order, copied from LevelData by
    /// InitScene.
    /// </summary>
    private int[][] bodyPlayArray;
    /// <summary>
    /// Per stage and per service, the first and second configuration values; SetParameter reads
    /// them only for the stage now shown, e.g. cupping count or ear level.
    /// </summary>
    private int[][] parameter1Array;
    private int[][] parameter2Array;


    // 背部的服务节点
    public GameObject[] backPlays;
    // 大臂的服务节点
    public GameObject[] armPlays;
    // 小腿的服务节点
    public GameObject[] legPlays;

    /// <summary>
    /// Unlike the other three node arrays, this one is not reordered; InitScene puts it into
    /// allPlays as it is, as the fourth list.
    /// </summary>
    public GameObject[] earPlays;


    // 所有的服务节点
    private List<GameObject[]> allPlays;

    //当前播放的流程
    private int totalPlayIndex;

    //各服务项类型的数组
    private int[] playCountArr;
    /// <summary>
    /// Type ids of every service of the level in play order, plus any added by AddNewPlay;
    /// ResetPlayIndex trims it to sellCount entries before settlement.
    /// </summary>
    private List<int> curPlayTypeList;

    /// <summary>
    /// Maps each service name to its 1-based type id; the id minus one indexes playCountArr and
    /// firstSetParameter.
    /// </summary>
    private Dictionary<string, int> toolIndex;

    /// <summary>
    /// One delegate per service across all stages, in the same order as curPlayTypeList, indexed by
    /// totalPlayIndex.
    /// </summary>
    private List<playDele> playList;

    //黑色遮罩
    public Image mask;
    /// <summary>
    /// Number of services with type id 1 in the whole level, counted by InitScene.
    /// </summary>
    [HideInInspector]
    public int mudPlayCount;

    public GameObject[] brushTool;

    public GameObject[] poxLeftTool;

    public GameObject[] poxRightTool;

    public GameObject[] cuppingTool;

    public GameObject[] guashaTool;

    public GameObject[] milkTool;

    public GameObject[] wineTool;

    public GameObject[] pluckTool;

    public GameObject[] pinTool;

    public GameObject cuppingYuqing;

    public GameObject cuppingClear;

    public GameObject[] shizhen;

    //辅助咚咕播放的组件
    [HideInInspector]
    public AudioSource tongkuAudio;

    /// <summary>
    /// Decided by CheckCouldSell; when true, the end of the last stage opens an extra-service offer
    /// before settlement.
    /// </summary>
    [HideInInspector]
    public bool hasVip;
    //所附加的新服务
    [HideInInspector]
    public int vipIndex;
    /// <summary>
    /// Set when the extra service is first offered, so the next end-of-level pass in CheckBodyEnd
    /// goes to settlement instead of offering again.
    /// </summary>
    private bool finishVip;
    [HideInInspector]
    public float vipPrice;

    #endregion

    //委托
    private delegate void playDele();


    //bool[] 用来一次锁定参数传递
    private bool[] firstSetParameter;

    /// <summary>
    /// InitScene must run first, because ShowBody reads bodyTypeArray, bodyTypeCount and the
    /// per-stage arrays that InitScene fills.
    /// </summary>
    private void Awake()
    {
        instance = this;
        InitScene();
        ShowBody();
    }

    /// <summary>
    /// The roll waits 0.1 s through Invoke, so it runs after ShowBody in Awake has filled
    /// curPlayTypeList.
    /// </summary>
    private void Start()
    {
        HideMask();

        Invoke("CheckCouldSell", 0.1f);
        //初始化咚咕播放的类
        tongkuAudio = AudioManager.Instance.PlayAudio("tongku").GetComponent<AudioSource>();
        // The source is created through AudioManager and stopped at once, so it stays ready with
        // looping off for single plays through the public field.
        tongkuAudio.loop = false;
        tongkuAudio.Stop();
    }

    /// <summary>
    /// The extra-service chance rises with the number of treatments: 1 gives 10%, 2 gives 30%, 3
    /// gives 60%, 4 or more always.
    /// </summary>
    private void CheckCouldSell()
    {
        // If SellManager declines, hasVip keeps its current value. The int Random.Range excludes
        // 100, so < 10 hits 10 of the 100 values from 0 to 99. A count of 0 also falls into the
        // last branch.
        if (SellManager.Instance.CheckCouldSell())
        {
            int count=curPlayTypeList.Count;
            if (count == 1)
            {
                hasVip= UnityEngine.Random.Range(0, 100) < 10;//10%             
            }
            else if (count == 2)
            {
                hasVip=UnityEngine.Random.Range(0, 100) < 30;//30%
            }
            else if (count == 3)
            {
                hasVip =UnityEngine.Random.Range(0, 100) < 60;//60%
            }
            else//4个及以上服务
            {
                hasVip = true;
            }
        }
    }

    /// <summary>
    /// 根据配置表的数据，初始化场景
    /// </summary>
   private void InitScene()
    {
        // One slot per service type, matching the nine names in the tables below, indexed by type
        // id minus one. All flags start true so that the first SetParameter counts every type
        // present.
        playCountArr = new int[9];
        firstSetParameter = new bool[9];
        for (int i = 0; i < firstSetParameter.Length; i++)
        {
            firstSetParameter[i] = true;
        }

        mudPlayCount = 0;

        // A level of 0 or below falls back to tempLevel set in the inspector; level numbers are
        // 1-based, so level - 1 selects the row.
        int level = LevelData.Instance.playLevel;
        if (level <= 0)
        {
            level = tempLevel;
        }

        // bodyTypeArray is still null on the first run from Awake, so LevelData prepares its
        // used-level data before its arrays are read.
        if (bodyTypeArray == null)
        {
            LevelData.Instance.SetUsedLevelData();
        }

        //第几关
        bodyTypeArray = LevelData.Instance.bodyTypeArray[level - 1];

        // Each stage's service list is copied into new arrays, so this manager holds its own
        // arrays, separate from LevelData's.
        int[][] levelPlays = LevelData.Instance.bodyPlayArray[level - 1];
        bodyPlayArray = new int[levelPlays.Length][];
        for (int i = 0; i < bodyPlayArray.Length; i++)
        {
            int[] sourcePlays = levelPlays[i];
            int[] copiedPlays = new int[sourcePlays.Length];
            for (int j = 0; j < sourcePlays.Length; j++)
            {
                copiedPlays[j] = sourcePlays[j];
            }
            bodyPlayArray[i] = copiedPlays;
        }
        // toolIndex and the parameter tables are reference types, so these assignments share
        // LevelData's objects rather than copying them.
        toolIndex = LevelData.Instance.toolIndex;
        parameter1Array = LevelData.Instance.parameter1Array[level - 1];
        parameter2Array = LevelData.Instance.parameter2Array[level - 1];
        // Counts the stages left; CheckBodyEnd decrements it, and the stage now shown is Length -
        // bodyTypeCount.
        bodyTypeCount = bodyTypeArray.Length;


        // toolQueue must name at least nine services, each of them a key of the tables below.
        string[] toolOrder=LevelData.toolQueue;

        //临时创建数据，填充
        var backPlayItems = new Dictionary<string, GameObject>
        {
            {"搓背",backPlays[0] },
            {"挤痘",backPlays[1] },
            {"奶浴",backPlays[4] },
            {"刮痧",backPlays[3] },
            {"红酒浴",backPlays[5] },
            {"脱毛",backPlays[6] },
            {"拔火罐",backPlays[2] },
            {"采耳",backPlays[7] },
            {"针灸",backPlays[8] }
        };
        // Position i gets the node for the service named toolOrder[i]. The activation loop below
        // indexes with type id minus one, so toolQueue order has to be the type id order. Each
        // inspector node array needs at least nine entries.
        GameObject[] sortedBackPlays = new GameObject[backPlayItems.Count];
        for (int i = 0; i < sortedBackPlays.Length; i++)
        {
            sortedBackPlays[i] = backPlayItems[toolOrder[i]];
        }


        //临时创建数据，填充
        var armPlayItems = new Dictionary<string, GameObject>
        {
            {"搓背",armPlays[0] },
            {"挤痘",armPlays[1] },
            {"奶浴",armPlays[4] },
            {"刮痧",armPlays[3] },
            {"红酒浴",armPlays[5] },
            {"脱毛",armPlays[6] },
            {"拔火罐",armPlays[2] },
            {"采耳",armPlays[7] },
            {"针灸",armPlays[8] }
        };
        // Same reordering for the arm nodes.
        GameObject[] sortedArmPlays = new GameObject[armPlayItems.Count];
        for (int i = 0; i < sortedArmPlays.Length; i++)
        {
            sortedArmPlays[i] = armPlayItems[toolOrder[i]];
        }


        //临时创建数据，填充
        var legPlayItems = new Dictionary<string, GameObject>
        {
            {"搓背",legPlays[0] },
            {"挤痘",legPlays[1] },
            {"奶浴",legPlays[4] },
            {"刮痧",legPlays[3] },
            {"红酒浴",legPlays[5] },
            {"脱毛",legPlays[6] },
            {"拔火罐",legPlays[2] },
            {"采耳",legPlays[7] },
            {"针灸",legPlays[8] }
        };
        // Same reordering for the leg nodes.
        GameObject[] sortedLegPlays = new GameObject[legPlayItems.Count];
        for (int i = 0; i < sortedLegPlays.Length; i++)
        {
            sortedLegPlays[i] = legPlayItems[toolOrder[i]];
        }

        // Indexed by bodyType - 1: back, arm, leg, then ear.
        allPlays = new List<GameObject[]>() { sortedBackPlays , sortedArmPlays, sortedLegPlays,earPlays};


        //先把上次播放的服务隐藏
        foreach(GameObject backPlay in backPlays)
        {
            backPlay.SetActive(false);
        }
        foreach (GameObject armPlay in armPlays)
        {
            armPlay.SetActive(false);
        }
        foreach (GameObject legPlay in legPlays)
        {
            legPlay.SetActive(false);
        }
        foreach (GameObject earPlay in earPlays)
        {
            earPlay.SetActive(false);
        }

        // Example: a stage of body type 2 with service id 4 activates allPlays[1][3], the arm node
        // for toolOrder[3].
        for (int i = 0; i < bodyPlayArray.Length; i++)
        {
            int[] playArr = bodyPlayArray[i];
            for (int j = 0; j < playArr.Length; j++)
            {
                if (playArr[j] == 1)
                {
                    mudPlayCount++;
                }
                int typeIndex = bodyTypeArray[i] - 1;
                // The ear body has its one node at 0, as SellPlay uses it.
                int playIndex = typeIndex == 3 ? 0 : playArr[j] - 1;
                allPlays[typeIndex][playIndex].SetActive(true);
            }  
        }

        // Playback starts at the first delegate of playList.
        totalPlayIndex = 0;
    }

    /// <summary>
    /// 播放完一项服务双击屏幕，结算单
    /// </summary>
    public void CheckPlayEnd()
    {
        // bodyPlayCount holds the current body's remaining services. After the last stage it is
        // already at or below zero, so every further call goes straight to CheckBodyEnd. Otherwise
        // NewCellManager.Play gets a callback that advances the global index and runs the next
        // delegate, and one that trims the list and shows settlement.
        bodyPlayCount -= 1;  
        if (bodyPlayCount <= 0)
        {
            CheckBodyEnd();
        }
        else
        {
            NewCellManager.Instance.Play(()=> {
                totalPlayIndex++;
                NextPlay();
            },()=> {
                ResetPlayIndex();
                SettleManager.Instance.ShowSettleNew(hasVip,curPlayTypeList,vipIndex);
            });
        }
    }



    #region 播放节点的辅助方法
    /// <summary>
    /// The index spans all stages, so it runs on from one body's services into the next. ShowBody
    /// also calls this by name through Invoke.
    /// </summary>
    private void NextPlay()
    {
        playList[totalPlayIndex].Invoke();
    }

    /// <summary>
    /// 清理身体阶段 播放身体流程阶段结束
    /// </summary>
    private void CheckBodyEnd()
    {
        // Example with stages of 2 and 1 services: ShowBody starts playList[0], and the first
        // CheckPlayEnd moves on to index 1. The second empties the body, bodyTypeCount goes from 2
        // to 1, and the continue callback moves to index 2 and makes ShowBody pick stage 1.
        bodyTypeCount -= 1;
        //下一个身体阶段
        if (bodyTypeCount <= 0)
        {
            if(LevelData.Instance.changeSettle)// 如果点击新手引导有完成结算单页面
            {
                //完成游戏
                Utils.LoadPrefabs("CompleteUI").GetComponent<New_CompleteUI>().Init();
            }
            else
            {
                // On the first pass after the last stage, finishVip is set, the offer opens and
                // NewCellManager gets RandomPlay as its continue callback. A later pass, with
                // bodyTypeCount below zero, takes the finishVip branch.
                if (hasVip)
                {
                    if (finishVip)
                    {
                        // sellCount grows by one before ResetPlayIndex trims curPlayTypeList to
                        // sellCount entries.
                        NewCellManager.Instance.sellCount+=1;
                        ResetPlayIndex();
                        SettleManager.Instance.ShowSettleNew(hasVip, curPlayTypeList, vipIndex);
                    }
                    else
                    {
                        finishVip = true;
                        
                        SellManager.Instance.OpenSell(curPlayTypeList);
                        NewCellManager.Instance.Play(()=> { SellManager.Instance.RandomPlay(); },()=> {
                            ResetPlayIndex();
                            SettleManager.Instance.ShowSettleNew(hasVip, curPlayTypeList, vipIndex);
                        });
                    }
                }
                else
                {
                    // Same settlement as the finishVip branch: one more sellCount, trim, then
                    // show.
                    NewCellManager.Instance.sellCount += 1;
                    ResetPlayIndex();
                    SettleManager.Instance.ShowSettleNew(hasVip, curPlayTypeList, vipIndex);
                }
            }
        }
        else
        {
            // Stages remain: behind a fade to black, the index moves past the finished body,
            // ShowBody sets up the next stage and the mask fades out again.
            NewCellManager.Instance.Play(()=> {
                ShowMask(() =>
                {
                    totalPlayIndex++;
                    ShowBody();
                    HideMask();
                });
            },()=> {
                ResetPlayIndex();
                SettleManager.Instance.ShowSettleNew(hasVip, curPlayTypeList, vipIndex);
            });
        }
    }

    /// <summary>
    /// Appends the extra service's type id; ResetPlayIndex keeps it only if sellCount reaches its
    /// position.
    /// </summary>
    public void AddNewPlay()
    {
        curPlayTypeList.Add(vipIndex);
    }

    /// <summary>
    /// 根据皮肤的编号，展示对应的皮肤
    /// </summary>
    private void ShowBody()
    {
        //身体的类型
        int index = bodyTypeArray.Length - bodyTypeCount;
        // Stage index from the countdown: with 3 stages and bodyTypeCount 3 it is 0, and after one
        // CheckBodyEnd it is 1.
        bodyType = bodyTypeArray[index];
        bodyPlayCount = bodyPlayArray[index].Length;

        // Body type 4 has no per-body managers, so the statics keep the previous body's.
        if (bodyType < 4)
        {
            cuppingInstance = cuppingManagers[bodyType - 1];
            guashaInstance = guashaManagers[bodyType - 1];

            milkInstance = milkBathManagers[bodyType - 1];
            pluckInstance = pluckManagers[bodyType - 1];

            brushInstance = brushManagers[bodyType - 1];
            poxInstance = smallPoxManagers[bodyType - 1];
            pinInstance = pinManagers[bodyType - 1];
        }

        // Runs after the managers above are chosen, since it binds playList to them, and before
        // the body scene is switched on.
        SetParameter();

        // Only bodyScene[bodyType - 1] stays active.
        for (int i = 0; i < bodyScene.Length; i++)
        {
            bodyScene[i].SetActive(i + 1 == bodyType);
        }
        // The new body's first service starts 0.1 s later.
        Invoke("NextPlay", 0.1f);
    }

    /// <summary>
    /// Runs a single extra service on a chosen body. bodyIndex is 1-based, playIndex is a type id
    /// compared with toolIndex, and selectedIndex goes to cellLevel where that is used. The
    /// managers are picked at bodyIndex - 1 directly, and the scene switch happens inside the fade
    /// callback, while the screen is black.
    /// </summary>
    public void SellPlay(int bodyIndex, int playIndex, int selectedIndex)
    {
        bodyType = bodyIndex;
        cuppingInstance = cuppingManagers[bodyIndex - 1];
        guashaInstance = guashaManagers[bodyIndex - 1];

        milkInstance = milkBathManagers[bodyIndex - 1];
        pluckInstance = pluckManagers[bodyIndex - 1];

        brushInstance = brushManagers[bodyIndex - 1];
        poxInstance = smallPoxManagers[bodyIndex - 1];
        pinInstance = pinManagers[bodyType - 1];

        ShowMask(() =>
        {
            HideMask();
            for (int i = 0; i < bodyScene.Length; i++)
            {
                bodyScene[i].SetActive(i + 1 == bodyIndex);
            }

            // A playIndex that matches none of the branches, as with the 搓背 or 挤痘 ids, only
            // switches the body.
            if (playIndex == toolIndex["奶浴"])
            {
                // Both baths share milkInstance; isMilk picks the variant before Init, and Play
                // starts 0.1 s later. The cucao child is hidden if present.
                MilkInstance.gameObject.SetActive(true);
                milkInstance.cellLevel = selectedIndex;
                milkInstance.isMilk = true;
                milkInstance.Init();
                StartCoroutine(DelayPlay(0.1f, milkInstance.Play));

                //隐藏小草
                if (milkInstance.transform.Find("cucao") != null)
                {
                    milkInstance.transform.Find("cucao").gameObject.SetActive(false);
                }
            }
            else if (playIndex == toolIndex["红酒浴"])
            {
                MilkInstance.gameObject.SetActive(true);
                milkInstance.cellLevel = selectedIndex;
                milkInstance.isMilk = false;
                milkInstance.Init();
                StartCoroutine(DelayPlay(0.1f, milkInstance.Play));
                //隐藏小草
                if (milkInstance.transform.Find("cucao") != null)
                {
                    milkInstance.transform.Find("cucao").gameObject.SetActive(false);
                }
            }
            else if (playIndex == toolIndex["刮痧"])
            {
                GuashaInstance.gameObject.SetActive(true);
                guashaInstance.cellLevel = selectedIndex;
                // GenerateShiqi runs at once, before the delayed Play.
                StartCoroutine(DelayPlay(0.1f, guashaInstance.Play));
                guashaInstance.GenerateShiqi();
            }
            else if (playIndex == toolIndex["拔火罐"])
            {
                CuppingInstance.gameObject.SetActive(true);
                cuppingInstance.cellLevel = selectedIndex;
                // The int Random.Range excludes the max, so this gives 3, 4 or 5 cups.
                cuppingInstance.cuppingCount = UnityEngine.Random.Range(3, 6);
                StartCoroutine(DelayPlay(0.1f, cuppingInstance.Play));
                cuppingInstance.GenerateYuqing();
            }
            else if (playIndex == toolIndex["采耳"])
            {
                // The ear has no per-body manager: bodyScene[3] and its first node are shown, and
                // earMgr gets a random level from 1 to 10.
                bodyScene[3].gameObject.SetActive(true);
                allPlays[3][0].SetActive(true);
                earMgr.levelIndex = UnityEngine.Random.Range(1, 11);
                StartCoroutine(DelayPlay(0.1f, earMgr.Init)); 
            }
            else if (playIndex == toolIndex["脱毛"])
            {
                PluckInstance.gameObject.SetActive(true);
                // Random value from 1 to type_Model.Length inclusive.
                pluckInstance.hairType = UnityEngine.Random.Range(0, pluckInstance.type_Model.Length) + 1;
                StartCoroutine(DelayPlay(0.1f, pluckInstance.Play));
            }
            else if (playIndex == toolIndex["针灸"])
            {
                // pinManager is the property returning pinInstance; GenerateShizhen runs before
                // the delayed Play.
                pinManager.gameObject.SetActive(true);
                pinManager.GenerateShizhen();
                StartCoroutine(DelayPlay(0.1f, pinManager.Play));
            }
        });
    }

    /// <summary>
    /// Coroutine that waits time seconds and then calls action once.
    /// </summary>
    private IEnumerator DelayPlay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }

    /// <summary>
    /// 设置一些初始参数 需要在setactive之前
    /// </summary>
    private void SetParameter()
    {
        // Both lists are rebuilt on every call and cover every stage, not only the current one, so
        // their positions stay aligned with totalPlayIndex. Delegates are bound to the managers
        // chosen for the current body.
        playList = new List<playDele>();
        curPlayTypeList = new List<int>();
        for (int body = 0; body < bodyTypeArray.Length; body++)
        {
            for (int play = 0; play < bodyPlayArray[body].Length; play++)
            {
                int type = bodyPlayArray[body][play];
                curPlayTypeList.Add(type);
                int parameter1 = parameter1Array[body][play];
                int parameter2 = parameter2Array[body][play];
                // Only the body now shown sets its managers' parameters; the others only keep
                // their places in playList.
                bool curBody = bodyTypeArray.Length - bodyTypeCount == body;
                // parameter1 of 2 sets isYouqi, and the 1-based parameter2 is stored minus one as
                // typeIndex. InitMat runs for every brush entry, whatever the stage.
                if (type == toolIndex["搓背"])
                {
                    if (brushInstance != null)
                    {
                        if (curBody)
                        {
                            brushInstance.isYouqi = parameter1 == 2 ? true : false;
                            brushInstance.typeIndex = parameter2 - 1;
                        }
                        playList.Add(brushInstance.Play);
                        brushInstance.InitMat();
                        // Counted only while the type's flag is true, so the totals come from the
                        // first call. Example: brushing on two stages gives
                        // playCountArr[toolIndex["搓背"] - 1] = 2 on the first call; the flag then
                        // turns false and later calls add nothing.
                        if (firstSetParameter[toolIndex["搓背"] - 1])
                        {
                            playCountArr[toolIndex["搓背"] - 1]++;
                            print("搓背");
                        }
                    }
                }
                else if (type == toolIndex["挤痘"])
                {
                    if (poxInstance != null)
                    {
                        if (curBody) poxInstance.SetPitCount(parameter1);
                        playList.Add(poxInstance.Play);
                        if (firstSetParameter[toolIndex["挤痘"] - 1])
                        {
                            playCountArr[toolIndex["挤痘"] - 1]++;
                            print("挤痘");
                        }
                    }
                }
                else if (type == toolIndex["拔火罐"])
                {
                    if (cuppingInstance != null)
                    {
                        if (curBody) cuppingInstance.cuppingCount = parameter1;
                        playList.Add(cuppingInstance.Play);
                        if (firstSetParameter[toolIndex["拔火罐"] - 1])
                        {
                            playCountArr[toolIndex["拔火罐"] - 1]++;
                            print("拔罐");
                        }
                        // GenerateYuqing runs only for the current stage, by the same test as
                        // curBody.
                        if (bodyTypeArray.Length - bodyTypeCount == body)
                        {
                            cuppingInstance.GenerateYuqing();
                        }
                    }
                }
                else if (type == toolIndex["刮痧"])
                {
                    if (guashaInstance != null)
                    {
                        playList.Add(guashaInstance.Play);
                        if (firstSetParameter[toolIndex["刮痧"] - 1])
                        {
                            playCountArr[toolIndex["刮痧"] - 1]++;
                            print("刮痧");
                        }
                        if (bodyTypeArray.Length - bodyTypeCount == body)
                        {
                            guashaInstance.GenerateShiqi();
                        }
                    }
                }
                else if (type == toolIndex["红酒浴"])
                {
                    if (milkInstance != null)
                    {
                        // Both bath types share milkInstance; the current stage's entry decides
                        // isMilk, and ShowCucao runs for it.
                        if (curBody) milkInstance.isMilk = false;
                        playList.Add(milkInstance.Play);
                        if (firstSetParameter[toolIndex["红酒浴"] - 1])
                        {
                            playCountArr[toolIndex["红酒浴"] - 1]++;
                            print("酒浴");
                        }
                        if (bodyTypeArray.Length - bodyTypeCount == body)
                        {
                            milkInstance.ShowCucao();
                        }
                    }
                }
                else if (type == toolIndex["奶浴"])
                {
                    if (milkInstance != null)
                    {
                        if (curBody) milkInstance.isMilk = true;
                        playList.Add(milkInstance.Play);
                        if (firstSetParameter[toolIndex["奶浴"] - 1])
                        {
                            playCountArr[toolIndex["奶浴"] - 1]++;
                            print("奶浴");
                        }
                        if (bodyTypeArray.Length - bodyTypeCount == body)
                        {
                            milkInstance.ShowCucao();
                        }
                    }
                }
                else if (type == toolIndex["脱毛"])
                {
                    if (pluckInstance != null)
                    {
                        if (curBody) pluckInstance.hairType = parameter1;
                        playList.Add(pluckInstance.Play);
                        if (firstSetParameter[toolIndex["脱毛"] - 1])
                        {
                            playCountArr[toolIndex["脱毛"] - 1]++;
                            print("脱毛");
                        }
                    }
                }
                else if (type == toolIndex["采耳"])
                {
                    // earMgr is the one shared manager, so its Init is added for ear services on
                    // any stage; only the current stage sets levelIndex.
                    if (curBody) earMgr.levelIndex = parameter1;
                    playList.Add(earMgr.Init);
                    if (firstSetParameter[toolIndex["采耳"] - 1])
                    {
                        playCountArr[toolIndex["采耳"] - 1]++;
                        print("采耳");
                    }
                }
                else if (type == toolIndex["针灸"])
                {
                    if (pinInstance != null)
                    {
                        playList.Add(pinInstance.Play);
                        if (firstSetParameter[toolIndex["针灸"] - 1])
                        {
                            playCountArr[toolIndex["针灸"] - 1]++;
                            print("针灸");
                        }
                        if (bodyTypeArray.Length - bodyTypeCount == body)
                        {
                            pinInstance.GenerateShizhen();
                        }
                    }
                }
            }
        }
        // Types counted at least once are locked for later calls; types with a count of zero stay
        // open.
        for (int i = 0; i < firstSetParameter.Length; i++)
        {
            firstSetParameter[i] = playCountArr[i] <= 0 ? true : false;
        }
    }

    /// <summary>
    /// Shakes the pox manager's back camera for 0.2 s with strength 0.001 and vibrato 3, so
    /// poxInstance must already be chosen.
    /// </summary>
    public void CameraShake()
    {
        poxInstance.leftHandController.backCamera.DOShakePosition(0.2f, 0.001f, 3);
    }

    /// <summary>
    /// Fades the mask from clear to opaque in 0.4 s, linearly, and calls action at full cover;
    /// callers switch bodies or scenes inside action so that the change happens behind black.
    /// </summary>
    public void ShowMask(UnityAction action)
    {
        mask.gameObject.SetActive(true);
        mask.color = Color.clear;
        mask.DOFade(1, 0.4f).OnComplete(() =>
        {
            action();
        }).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Starts from opaque black, fades out in 0.4 s and then disables the mask object.
    /// </summary>
    public void HideMask()
    {
        mask.gameObject.SetActive(true);
        mask.color = Color.black;
        mask.DOFade(0, 0.4f).OnComplete(() =>
        {
            mask.gameObject.SetActive(false);
        }).SetEase(Ease.Linear);
    }
    #endregion

    #region 切换场景
    /// <summary>
    /// Loads the Develop scene once the fade to black completes; Unity needs that scene in the
    /// build settings.
    /// </summary>
    public void EnterDevelop()
    {
        ShowMask(() =>
        {
            SceneManager.LoadScene("Develop");
        });
    }
    #endregion

    #region 游戏中系列
    /// <summary>
    /// 显示颜色进度条
    /// </summary>
    public void ShowSlider(string sliderName)
    {
        // Expects a Canvas object with a child named Slider. Every child slider is hidden, then
        // the named one is shown if present, so an unknown name leaves them all hidden.
        Transform parentSlider = GameObject.Find("Canvas").transform.Find("Slider");
        for (int i = 0; i < parentSlider.childCount; i++)
        {
            parentSlider.GetChild(i).gameObject.SetActive(false);
        }

        if (parentSlider.Find(sliderName) != null)
        {
            parentSlider.Find(sliderName).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 显示指引
    /// </summary>
    public void ShowStepTag(string tagName)
    {
    }

    /// <summary>
    /// 服务项在播放列表中的索引
    /// </summary>
    /// <returns></returns>
    public int GetPlayIndex(int sellCount)
    {
        // Returns the type id at position sellCount of curPlayTypeList, so sellCount must be below
        // its Count.
        return curPlayTypeList[sellCount];
    }

    /// <summary>
    /// 与sell.spend保持兼容
    /// 把新增的部位从原列表中去掉
    /// </summary>
    private void ResetPlayIndex()
    {
        // Removes entries from the end until sellCount remain. Example: Count 5 and sellCount 3
        // remove two; a sellCount at or above Count removes nothing.
        int count=NewCellManager.Instance.sellCount;
        for (int i = curPlayTypeList.Count, j = count; j < i; j++)
        {
            curPlayTypeList.RemoveAt(curPlayTypeList.Count-1);
        }
    }
    #endregion
}
