/*
 * Holds shared helpers: loading development data from a spreadsheet into per-area lists, caching
 * Resources prefabs and sprites, delayed callbacks, number formatting, coin rules and a
 * two-language text table. Caches and tables are static, so all callers share them; InitForm must
 * run before devForm is read, and DelayDo depends on Global.ins being alive.
 */
using FlexFramework.Excel;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public class DevelopData
{
    public int index { get; private set; }
    public int areaIndex { get; private set; }
    public int type { get; private set; }
    public int[] cost { get; private set; }
    private string chInfo;
    private string enInfo;

    /// <summary>
    /// Columns are read by position: 0 index, 1 area, 2 type, 3 costs, 4 text.
    /// </summary>
    public DevelopData(Row row)
    {
        this.index = row[0].Convert<int>();
        this.areaIndex = row[1].Convert<int>();
        this.type = row[2].Convert<int>();
        // Costs are semicolon-separated integers, so "100;250" becomes [100, 250], and a
        // non-number throws.
        this.cost = row[3].Convert<string>().Split(';').Select(x => { return int.Parse(x); }).ToArray();
        this.chInfo = row[4].Convert<string>();
        // The sheet has no English column, so other languages show this text as well.
        this.enInfo = this.chInfo;
    }

    public string GetText()
    {        
        // Only SystemLanguage.Chinese selects the Chinese text; every other language value gets
        // enInfo.
        if (Application.systemLanguage != SystemLanguage.Chinese)
        {
            return enInfo;
        }
        else
        {
            return chInfo;
        }
    }
}

public static class Utils
{
    public const int MAX_AREA = 3;

    public static Dictionary<int, List<DevelopData>> devForm = new Dictionary<int, List<DevelopData>>();
    public static Dictionary<string, GameObject> prefabsDic = new Dictionary<string, GameObject>();
    public static Dictionary<string, Sprite> spriteDic = new Dictionary<string, Sprite>();

    /// <summary>
    /// Rebuilds devForm from the Dev sheet, grouping rows by their area column; the first row with
    /// an empty area ends the load, skipping any rows below it.
    /// </summary>
    public static void InitForm()
    {
        devForm = new Dictionary<int, List<DevelopData>>();
        foreach (Row row in new WorkBook(Application.streamingAssetsPath + "/DevelopData_RENSANOR.xlsx")["Dev"].Rows)
        {
            if (String.IsNullOrEmpty(row[1].ToString()))
            {
                return;
            }
            if (!devForm.ContainsKey(row[1].Convert<int>()))
            {
                devForm.Add(row[1].Convert<int>(), new List<DevelopData>());
            }
            devForm[row[1].Convert<int>()].Add(new DevelopData(row));
        }
    }

    public static GameObject LoadPrefabs(string prefabsName, Transform parent = null)
    {
        // The prefab asset is loaded once and cached by name, but every call instantiates a fresh
        // copy that the caller owns.
        if (prefabsDic.ContainsKey(prefabsName))
        {
            return MonoBehaviour.Instantiate(prefabsDic[prefabsName], parent);
        }
        else
        {
            GameObject go = Resources.Load<GameObject>(prefabsName);
            prefabsDic.Add(prefabsName, go);
            return MonoBehaviour.Instantiate(go, parent);
        }
    }

    public static Sprite LoadSprite(string spriteName)
    {
        // Sprites are looked up under Resources/Sprite once; later calls return the same cached
        // object.
        if (spriteDic.ContainsKey(spriteName))
        {
            return spriteDic[spriteName];
        }
        else
        {
            Sprite sprite = Resources.Load<Sprite>("Sprite/" + spriteName);
            spriteDic.Add(spriteName, sprite);
            return sprite;
        }
    }

    public static void DelayDo(float time, Action cb)
    {
        // The coroutine runs on Global.ins, so it stops if that object is disabled or destroyed
        // before the delay ends.
        Global.ins.StartCoroutine(DelayDoCor(time, cb));
    }

    private static IEnumerator DelayDoCor(float time, Action cb)
    {
        yield return new WaitForSeconds(time);
        cb?.Invoke();
    }

    //动画的时间
    public static float AniTime(Animator ani, string clipName)
    {
        // The first clip whose name matches wins; no match returns 0.
        var clips = ani.runtimeAnimatorController.animationClips;
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i].name.Equals(clipName))
            {
                return clips[i].length;
            }
        }
        return 0;
    }

    //关卡奖励
    public static int LevelRewardCoin(int level)
    {
        // Level 1 pays 100 coins and each further level adds 5, so level 5 pays 120.
        level--;
        return 100 + level * 5;
    }

    //数字转字符串
    public static string FormatNum(int value)
    {
        // Anything under 1000, negatives included, is printed as is.
        if (value < 1000)
        {
            return value.ToString();
        }
        if (value.ToString().Length > 63)
        {
            return "QAQ";
        }

        int numLength = value.ToString().Length;
        // Example: 12345 has 5 digits, so 2 lead digits; 12345 / 10^3 prints 12.3, and suffix
        // index (4 / 3) - 1 = 0 gives "12.3K".
        int leadDigits = (((numLength - 1) % 3) + 1);
        return (value / Mathf.Pow(10, numLength - leadDigits)).ToString("0.0") + strTable[((numLength - 1) / 3) - 1];
    }

    public static bool IsTouchUI()
    {
        bool isTouchUI = false;
        // Checks pointer id 0 only.
        if (EventSystem.current.IsPointerOverGameObject(0))
        {
            isTouchUI = true;
        }
        return isTouchUI;
    }

    /// <summary>
    /// Suffixes for each group of three digits beyond the first, starting at thousands.
    /// </summary>
    private static List<string> strTable = new List<string>() {
        "K","M","B","t","q","Q","s","S","o","n","d","U",
        "D","T","Qt","Qd","Sd","St","O","N","v","c"};

    /// <summary>
    /// Each talk list holds text IDs that TalkControl resolves with LoadText.
    /// </summary>
    public static List<string> Area1_StartTalk = new List<string>() { "TID_2", "TID_3" };
    public static List<string> Area2_StartTalk = new List<string>() { "TID_4" };
    public static List<string> Area3_StartTalk = new List<string>() { "TID_5" };
    public static List<string> Area1_NormalTalks = new List<string>() { "TID_6", "TID_7", "TID_8" };

    //每间场景的出生点大小
    public static List<List<int>> BuildObjSize = new List<List<int>>()
    {
        new List<int>(){6,6,0,15,0,15,0,10,4,3},
        new List<int>(){13,0,15,0,6,0,8,0,5,0},
        new List<int>(){8,0,15,0,6,0,15,0,6,0}
    };

    //接客金币数量
    public static int CountCoins(int diff)
    {
        // Rounds diff up to the next hundred, then clamps to 200–500: 130 gives 200, 250 gives
        // 300, 720 gives 500.
        return Mathf.Clamp(Mathf.CeilToInt(diff / 100f) * 100, 200, 500);
    }

    #region---多语言----
    public static string LoadText(string TID)
    {
        // An ID missing from the chosen table throws KeyNotFoundException.
        if (Application.systemLanguage != SystemLanguage.Chinese)
        {
            return enDic[TID];
        }
        else
        {
            return chDic[TID];
        }
    }

    /// <summary>
    /// Both tables need the same keys, since LoadText picks one by language with no fallback.
    /// </summary>
    private static Dictionary<string, string> enDic = new Dictionary<string, string>()
    {
        { "TID_1","Day @"},
        { "TID_2","看起来就是这里了，爷爷留给我的洗浴中心..." },
        { "TID_3","让我来把这里打造成属于我的洗浴帝国吧！！" },
        { "TID_4","扩建了VIP休息区，给顾客提供更好的服务" },
        { "TID_5","拥有一个干净整洁的洗浴区才会有更多客人光顾，现在就动手重整这里吧！" },
        { "TID_6","这里虽然很破旧，但也有客人，我们来开始接客吧" },
        { "TID_7","赚到了第一笔钱，先来改造下装修吧！" },
        { "TID_8","装修还需要更多的钱，我们继续接客赚钱吧" },

        { "TID_9","NO THANKS" },
        { "TID_10","REWARD " },
        { "TID_11","COMPLETE" },
        { "TID_12","收下礼物" },
        { "TID_13","FREE" },
    };

    private static Dictionary<string, string> chDic = new Dictionary<string, string>()
    {
        { "TID_1","第@天"},
        { "TID_2","看起来就是这里了，爷爷留给我的洗浴中心..." },
        { "TID_3","让我来把这里打造成属于我的洗浴帝国吧！！" },
        { "TID_4","扩建了VIP休息区，给顾客提供更好的服务" },
        { "TID_5","拥有一个干净整洁的洗浴区才会有更多客人光顾，现在就动手重整这里吧！" },
        { "TID_6","这里虽然很破旧，但也有客人，我们来开始接客吧" },
        { "TID_7","赚到了第一笔钱，先来改造下装修吧！" },
        { "TID_8","装修还需要更多的钱，我们继续接客赚钱吧" },

        { "TID_9","不，谢谢" },
        { "TID_10","奖励 " },
        { "TID_11","完 成" },
        { "TID_12","收下礼物" },
        { "TID_13","免费" },
    };

    #endregion
}
