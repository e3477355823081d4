/*
 * Decides which bath areas appear unlocked, based on the saved title level. Each title-level entry
 * in titleUnlockArea names an area label or holds "null". name_index_dic turns a label into one
 * index that is shared by oldGos, newGos, unlockGos, unlockPs, titleUnlockImage and
 * unlockCameraPos. Start applies the saved state to those objects. CheckUnlock reads the state
 * back from whether oldGos is active, so the scene objects themselves are the record. UnlockArea
 * reveals the area for the current level after panels close and the camera moves.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AreaUnlockManager : MonoBehaviour
{
    //单例
    private static AreaUnlockManager instance;
    /// <summary>
    /// Assigned in Awake; it stays null until this component's Awake has run.
    /// </summary>
    public static AreaUnlockManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Parallel arrays, each indexed by the values 0 to 4 in name_index_dic.
    /// </summary>
    public GameObject[] oldGos;
    public GameObject[] newGos;
    public GameObject[] unlockGos;
    public GameObject[] unlockPs;

    /// <summary>
    /// Labels missing from this table count as unlocked in CheckUnlock and would throw in
    /// GetSprite.
    /// </summary>
    private Dictionary<string, int> name_index_dic = new Dictionary<string, int>()
    {
        { "淋浴区",0 },
        { "泡澡区",1},
        { "泥皴区",2 },
        { "坐浴区",3 },
        { "桑拿区", 4}
    };

    [HideInInspector]
    public string[] titleUnlockArea;

    public Sprite[] titleUnlockImage;

    public GameObject paozaoPs, linyuPs, sangnaPs;

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // InitState indexes this array, so it has to be assigned first.
        titleUnlockArea = LevelData.Instance.titleUnlockArea;
        InitState();
    }

    /// <summary>
    /// 初始化解锁状态
    /// </summary>
    private void InitState()
    {
        // ES3 returns 1 when no title level has been saved yet.
        int titleLevel = ES3.Load("titleLevel", 1);
        // Shows entries 0 to titleLevel - 1 as unlocked. For example, titleLevel 3 covers entries
        // 0 to 2.
        for(int i = 0; i < titleLevel; i++)
        {
            // The string "null" marks a level that unlocks no area; both loops skip those entries.
            if (titleUnlockArea[i] != "null")
            {
                int areaIndex = name_index_dic[titleUnlockArea[i]];
                oldGos[areaIndex].SetActive(true);//已经解锁过的之前区域显示
                newGos[areaIndex].SetActive(true);
                unlockGos[areaIndex].SetActive(false);
                //特效
                if (areaIndex == 0)
                {
                    // Only indices 0, 1 and 4 have an extra effect object to toggle.
                    linyuPs.SetActive(true);
                }
                if (areaIndex == 1)
                {
                    paozaoPs.SetActive(true);
                }
                if (areaIndex == 4)
                {
                    sangnaPs.SetActive(true);
                }
            }
        }

        // Starts at titleLevel, the first entry not yet reached.
        for(int i = titleLevel; i < titleUnlockArea.Length; i++)
        {
            if (titleUnlockArea[i] != "null")
            {
                int areaIndex = name_index_dic[titleUnlockArea[i]];
                oldGos[areaIndex].SetActive(false);//还未解锁过的之前区域隐藏
                newGos[areaIndex].SetActive(false);
                unlockGos[areaIndex].SetActive(true);

                if(areaIndex == 0)
                {
                    linyuPs.SetActive(false);
                }
                if (areaIndex == 1)
                {
                    paozaoPs.SetActive(false);
                }
                if (areaIndex == 4)
                {
                    sangnaPs.SetActive(false);
                }
            }
            
        }
    }

    /// <summary>
    /// 检查是否解锁指定区域
    /// </summary>
    public bool CheckUnlock(string name)
    {
        if (!name_index_dic.ContainsKey(name))
        {
            return true;//不在解锁区域内的归为已解锁
        }
        int index = name_index_dic[name];
        // The active flag of oldGos serves as the unlock record; InitState and UnlockArea are what
        // set it.
        if (oldGos[index].activeSelf)
        {
            return true;
        }
        return false;
    }

    public void UnlockArea()
    {
        int titleLevel = ES3.Load("titleLevel", 1);
        // Entry titleLevel - 1 is the newest one that InitState treats as unlocked. For example,
        // saved level 3 reveals entry 2.
        string unlockArea = titleUnlockArea[titleLevel - 1];
        if(unlockArea == "null")
        {
            return;
        }
        int index = name_index_dic[unlockArea];

        //移动相机
        float delayTime = 0.5f;
        // The result is the panel-closing time plus the 0.3 s camera move.
        delayTime = MoveCamera(index);

        // Timeline: the unlock effect appears after delayTime, and 2 s later the area is revealed.
        // If panels take 0.5 s, the reveal happens at 0.8 + 2 = 2.8 s.
        StartCoroutine(DelayFunc(delayTime, () =>
        {
            StartCoroutine(DelayFunc(2.0f, () =>
            {
                oldGos[index].SetActive(true);
                newGos[index].SetActive(true);
                unlockGos[index].SetActive(false);
                unlockPs[index].SetActive(false);
                // The sound object is destroyed 3 s after it is spawned.
                Destroy(AudioManager.Instance.PlayAudio("toolSuccess"), 3.0f);
                OnlineManager.Instance.ShowEnterGuide();
            }));
            unlockPs[index].SetActive(true);
        }));
    }

    public Sprite GetSprite(string name)
    {
        return titleUnlockImage[name_index_dic[name]];
    }

    /// <summary>
    /// Runs the action once after waiting the given number of seconds.
    /// </summary>
    private IEnumerator DelayFunc(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }

    /// <summary>
    /// 移动相机
    /// </summary>
    private float MoveCamera(int index)
    {
        float delayTime = 0.0f;
        float moveTime = 0.3f;
        CloseSkillPop();
        delayTime = CloseGanhuo();
        // If CloseGanhuo reports a nonzero duration, that duration is used alone; CloseZhuangxiu
        // is still called, but its return is ignored. The two times are never added.
        if (delayTime == 0.0f)
        {
            delayTime = CloseZhuangxiu();
        }
        else
        {
            CloseZhuangxiu();
        }
        // The tween waits delayTime before moving, so the returned sum is when the camera arrives.
        Camera.main.transform.DOMove(unlockCameraPos[index].position, moveTime).SetDelay(delayTime);
        return delayTime + moveTime;
    }

    public Transform[] unlockCameraPos;

    /// <summary>
    /// 解锁时关闭技能面板
    /// </summary>
    private void CloseSkillPop()
    {
        SkillManager.Instance.CloseSkill();
    }

    /// <summary>
    /// 解锁时关闭干活界面
    /// </summary>
    private float CloseGanhuo()
    {
        return DevelopManager.Instance.CloseGanhuo();
    }

    /// <summary>
    /// 解锁时关闭装修界面
    /// </summary>
    private float CloseZhuangxiu()
    {
        return DevelopManager.Instance.CloseZhuangxiu();
    }

    public int GetAreaUnlockLevel(string name)
    {
        // Scans only the first maxTitleLevel entries. A match at index i gives level i + 1; with
        // no match, the result is 1.
        for(int i=0;i<TitleManager.Instance.maxTitleLevel;i++)
        {
            if(name ==titleUnlockArea[i])
            {
                return i + 1;
            }
        }
        return 1;
    }
}
