/*
 * Holds the player's saved progress: level, coins, skin progress, eight skin states, and the
 * per-slot event status of three areas, plus a cursor for the current area and event. Load reads
 * one JSON string from PlayerPrefs, or builds a fresh record from Utils.devForm when nothing is
 * stored, and Save writes the whole object back under the same key. The area-based getters and
 * setters turn an area number into one of the three arrays, treating any number other than 1 or 2
 * as area 3, and index that array with a 1-based slot.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameData
{
    [SerializeField]
    int level;

    [SerializeField]
    int coins;

    [System.NonSerialized]
    public const int skinMaxPro = 5;

    [SerializeField]
    int skinPro;

    [SerializeField]
    int[] area1_event;
    [SerializeField]
    int[] area2_event;
    [SerializeField]
    int[] area3_event;
    [SerializeField]
    int curAreaIndex;//领域
    [SerializeField]
    int curEventIndex;//关卡

    /// <summary>
    /// Stays 0 until MSMgr.InitActor plays the first-launch intro and sets it to 1.
    /// </summary>
    public int firstIn;

    #region Level
    public void AddLevel()
    {
        level++;
    }

    public int GetLevel()
    {
        return level;
    }
    #endregion

    #region 皮肤
    [SerializeField]
    int[] skins;

    /// <summary>
    /// 每30关循环一次
    /// </summary>
    /// <returns></returns>
    public int GetUseLevel()
    {
        // Levels 1 to 30 map to themselves and then wrap: level 31 gives Repeat(30, 30) = 0, plus
        // 1, so 1 again.
        return ((int)Mathf.Repeat(GetLevel() - 1, 30) + 1);
    }

    /// <summary>
    /// 增加金币
    /// </summary>
    public void AddCoins(int value)
    {
        coins += value;
    }

    /// <summary>
    /// 获得金币
    /// </summary>
    public int GetCoins()
    {
        return coins;
    }

    /// <summary>
    /// 得到皮肤进度
    /// </summary>
    public int SkinPro => skinPro;

    /// <summary>
    /// 增加皮肤进度
    /// </summary>
    /// <returns>进度是否满</returns>
    public bool AddSkinPro()
    {
        // Calls one to four return false, and every fifth call resets progress to 0 and returns
        // true.
        skinPro++;
        if (skinPro >= skinMaxPro)
        {
            skinPro = 0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获取异常状态
    /// 0:未触发异常
    /// 1:触发未处理
    /// -1:已处理
    /// </summary>
    public int GetEventStatus()
    {
        return GetEventStatus(curAreaIndex, curEventIndex);
    }

    public int GetEventStatus(int area, int slot)
    {
        int[] events;
        switch (area)
        {
            case 1:
                events = area1_event;
                break;
            case 2:
                events = area2_event;
                break;
            default:
                events = area3_event;
                break;
        }
        // Slot is 1-based, so slot 1 reads element 0, and a slot past the array length throws.
        return events[slot - 1];
    }

    /// <summary>
    /// 设置异常状态
    /// 0:未触发异常
    /// 1:触发未处理
    /// -1:已处理
    /// </summary>
    public void SetEventStatus(int status)
    {
        SetEventStatus(curAreaIndex, curEventIndex, status);
    }

    public void SetEventStatus(int area, int slot, int status)
    {
        int[] events;
        switch (area)
        {
            case 1:
                events = area1_event;
                break;
            case 2:
                events = area2_event;
                break;
            default:
                events = area3_event;
                break;
        }
        events[slot - 1] = status;
    }

    public int GetCurAreaMaxEventCount()
    {
        return (curAreaIndex == 1 ? area1_event : curAreaIndex == 2 ? area2_event : area3_event).Length;
    }

    public int GetAreaMaxEventCount(int area)
    {
        int[] events;
        switch (area)
        {
            case 1:
                events = area1_event;
                break;
            case 2:
                events = area2_event;
                break;
            default:
                events = area3_event;
                break;
        }
        return events.Length;
    }

    /// <summary>
    /// 当前领域索引
    /// 1:叛逆的器官
    /// 2:文明的污染
    /// 3:液态的灵魂
    /// </summary>
    public int CurAreaIndex => curAreaIndex;
    /// <summary>
    /// 当前事件索引
    /// </summary>
    public int CurEventIndex => curEventIndex;

    /// <summary>
    /// 下一个事件
    /// </summary>
    /// <returns>是否是下一个领域</returns>
    public bool NextEvent()
    {
        curEventIndex += 1;
        // Example: if area 1 has four events, advancing from event 4 gives 5 > 4, so the cursor
        // becomes area 2, event 1 and the method returns true.
        if (curEventIndex > GetAreaMaxEventCount(curAreaIndex))
        {
            curEventIndex = 1;
            curAreaIndex += 1;
            return true;
        }
        return false;
    }

    /// <summary>
    /// 得到第一个未完成的皮肤并推进其状态
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public int CheckGetSkin(out int type)
    {
        // Status 3 marks a finished skin. The first unfinished entry is returned with its value
        // from before the post-increment, so an entry starting at 1 yields 1, then 2, then reads 3
        // and is skipped from then on. When all entries are 3, both type and the result are -1.
        type = -1;

        for (int i = 0; i < skins.Length; i++)
        {
            if (skins[i] != 3)
            {
                type = i;
                return skins[i]++;
            }
        }

        return -1;
    }
    /// <summary>
    /// 设置皮肤状态
    /// </summary>
    public void SetSkinStatus(int type, int status)
    {
        skins[type] = status;
    }

    /// <summary>
    /// 得到皮肤状态
    /// </summary>
    public int GetSkinStatus(int type)
    {
        return skins[type];
    }
    /// <summary>
    /// 检查是否已经集齐所有的皮肤
    /// </summary>
    public bool CheckGetAllSkin()
    {
        foreach (var skin in skins)
        {
            if (skin != 3)
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    public GameData(Dictionary<int, List<DevelopData>> devForm)
    {
        level = 1;
        coins = 0;
        curAreaIndex = 1;
        curEventIndex = 1;
        // Each array is sized from the devForm list under key 1, 2 or 3, so all three keys must
        // exist. Every slot starts at 0, meaning its event has not been triggered.
        area1_event = new int[devForm[1].Count];
        area2_event = new int[devForm[2].Count];
        area3_event = new int[devForm[3].Count];
        firstIn = 0;

        // Eight skins, each starting at status 1.
        skins = new int[] { 1, 1, 1, 1, 1, 1, 1, 1 };
    }

    public static GameData Load()
    {
        // A missing or empty save string is treated as a first run.
        string value = PlayerPrefs.GetString("New_Save", "");
        if (string.IsNullOrEmpty(value))
        {
            return new GameData(Utils.devForm);
        }
        else
        {
            return JsonUtility.FromJson<GameData>(value);
        }
    }

    public void Save()
    {
        PlayerPrefs.SetString("New_Save", JsonUtility.ToJson(this));
    }

}
