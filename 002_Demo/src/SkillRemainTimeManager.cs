/*
 * Tracks a cooldown for each tool upgrade and a separate repeating training-grant timer, saving
 * every tick through ES3 so progress survives restarts. Awake builds the arrays and calls
 * UpdateTime. UpdateTime reloads each saved cooldown, subtracts the offline seconds, finishes
 * cooldowns that ran out and restarts StartCd coroutines for the rest. Start then launches the
 * endless StartPeixunCd loop. Pausing stops the cooldown coroutines and clears updateTimeFinish,
 * so resuming rebuilds them from saved values. When a SkillManager is present, a finished cooldown
 * goes through its FinishRemainTime; otherwise the tool level is raised directly in saved data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class SkillRemainTimeManager : MonoBehaviour
{
    [HideInInspector]
    public int[] remainTimeArr;
    private static SkillRemainTimeManager instance;
    public static SkillRemainTimeManager Instance => instance;
    //两个cd都是一样的
    private int[] toolRemainTime;
    private SkillManager skillManager;
    private List<string[]> toolUnlockSkin;
    /// <summary>
    /// Guard so UpdateTime applies offline time once per launch or resume; OnApplicationPause
    /// clears it when the app pauses.
    /// </summary>
    private bool updateTimeFinish;
    /// <summary>
    /// Handles of the running StartCd coroutines, kept so a pause can stop them; each UpdateTime
    /// pass creates a new list.
    /// </summary>
    private List<Coroutine> startCdCoroutine;
    private void Awake()
    {
        instance = this;
        Init();
    }
    private void Start()
    {
        StartCoroutine(StartPeixunCd());
    }
    private void Init()
    {
        toolUnlockSkin = LevelData.Instance.toolUnlockSkin;
        skillManager = FindObjectOfType<SkillManager>();
        // One slot per entry in skillSprite1, so every tool index used here must stay below that
        // length.
        toolRemainTime = new int[skillManager.skillSprite1.Length];
        remainTimeArr = new int[skillManager.skillSprite1.Length];
        UpdateTime();
    }
    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            updateTimeFinish = false;
            // Stopped because resuming restarts each cooldown from its saved value minus the
            // offline seconds; leaving them running would count the same seconds twice.
            foreach (var item in startCdCoroutine)
            {
                StopCoroutine(item);
            }
        }
        else
        {
            UpdateTime();
        }
    }
    public void UpdateTime()
    {
        if (updateTimeFinish)
        {
            return;
        }
        updateTimeFinish = true;
        startCdCoroutine = new List<Coroutine>();
        for (int i = 0; i < toolRemainTime.Length; i++)
        {
            toolRemainTime[i] = ES3.Load<int>("toolRemainTime" + i, 0);
            int offlineSeconds = TimeManager.Instance.GetOfflineSeconds();
            // Example: saved 120 with 50 offline gives 70, and the cooldown resumes at 70. Saved
            // 30 with 100 offline gives -70, and the cooldown is treated as having ended while
            // away.
            int offlineRemainTime = toolRemainTime[i] - offlineSeconds;
            // Copied on each pass so every lambda and StartCd call captures its own index, not the
            // shared loop variable.
            int j = i;
            // Only a cooldown that was running (saved value above zero) is completed here; idle
            // tools go to the else branch with no level change.
            if (toolRemainTime[i] > 0 && offlineRemainTime <= 0)
            {
                //这里是防止升级工具cd完成时闪退的
                toolRemainTime[i] = 0;
                ES3.Save<int>("toolRemainTime" + i, 0);
                CheckUnlockSkin(j);
                // A running cooldown of a lower index has set skillManager to SkillManager.Instance,
                // which is not yet this scene's during Awake; without one the level is raised here,
                // as StartCd does.
                skillManager = FindObjectOfType<SkillManager>();
                if (skillManager != null)
                {
                    skillManager.FinishRemainTime(j);
                }
                else
                {
                    ES3.Save<int>("toolLevel" + j, ES3.Load<int>("toolLevel" + j, 1) + 1);
                }
            }
            if (offlineRemainTime > 0)
            {
                toolRemainTime[i] = offlineRemainTime;
                // The callbacks use the skillManager field, which StartCd refreshes from
                // SkillManager.Instance on every tick.
                Coroutine coroutine = StartCoroutine(StartCd(j, () =>
                {
                    skillManager.UpdateRemainTimeText(j);
                }, () =>
                {
                    skillManager.FinishRemainTime(j);
                }));
                startCdCoroutine.Add(coroutine);
            }
            else
            {
                toolRemainTime[i] = 0;
                ES3.Save<int>("toolRemainTime" + i, 0);
                if (!ES3.Load<bool>("firstUpgradeSkillFinish", false) && ES3.Load<int>("toolLevel" + i, 1) > 1)
                {
                    //第一次做完了就不再添加了,防止玩家滑动界面刷新知识点的
                    ES3.Save<bool>("firstUpgradeSkillFinish", true);
                }
            }
        }
        // One training grant for each full 300 seconds away; for example, 1000 offline seconds
        // give 3.
        int offlinePeixunCount = TimeManager.Instance.GetOfflineSeconds() / 300;
        if (SkillManager.Instance != null)
        {
            for (int i = 0; i < offlinePeixunCount; i++)
            {
                SkillManager.Instance.AddPeixun();
            }
        }
        else
        {
            // With no SkillManager the saved count is raised directly and capped at 10; a stored
            // value of 10 or more is left as it is.
            int peixunCount = ES3.Load<int>("peixunCount", 10);
            if (peixunCount < 10)
            {
                if (peixunCount + offlinePeixunCount >= 10)
                {
                    ES3.Save<int>("peixunCount", 10);
                }
                else
                {
                    ES3.Save<int>("peixunCount", peixunCount + offlinePeixunCount);
                }
            }
        }
    }
    public void ClearSkillCd(int index)
    {
        // On its next pass the running StartCd lowers this to 0, then exits after that second's
        // wait and runs the normal finish path.
        remainTimeArr[index] = 1;
    }
    private IEnumerator StartCd(int index, UnityAction action, UnityAction finish)
    {
        // Starts from toolRemainTime, so that slot must be set (by UpdateTime or SetRemainTime)
        // before the coroutine starts.
        remainTimeArr[index] = toolRemainTime[index];
        while (remainTimeArr[index] > 0)
        {
            //在刷新界面的时候先将skillManager赋值刷新
            //如果当前地图正在升级，那么就直接使用skillManager
            skillManager = SkillManager.Instance;
            remainTimeArr[index]--;
            toolRemainTime[index] = remainTimeArr[index];
            // Saved every tick, so killing the app loses at most about one second of progress.
            ES3.Save<int>("toolRemainTime" + index, remainTimeArr[index]);
            if (skillManager != null)
            {
                action.Invoke();
            }
            // A real-time wait keeps the cooldown running while Time.timeScale is 0, which
            // TGManager sets during ads.
            yield return new WaitForSecondsRealtime(1f);
        }
        ES3.Save<int>("toolRemainTime" + index, 0);
        if (skillManager != null)
        {
            CheckUnlockSkin(index);
            finish.Invoke();
        }
        else
        {
            // Runs before the level is raised, because CheckUnlockSkin reads the level stored
            // before this upgrade.
            CheckUnlockSkin(index);
            //这种情况下需要自己刷新star字段
            ES3.Save<int>("toolLevel" + index, ES3.Load<int>("toolLevel" + index, 1) + 1);
            TitleManager.Instance.CheckPoint();//这里的检测是必须的,用来检测事件1__2(第一次升级工具阶段)
        }
    }
    private void CheckUnlockSkin(int index)
    {
        //这里为什么加1，是因为后面的数字才能解锁后面的，加1刚好匹配上了data数据中的
        int toolLevel = ES3.Load<int>("toolLevel" + index, 1) + 1;
        // Example: saved level 2 gives toolLevel 3, so element 2 of this tool's row is read. The
        // string "null" marks levels that unlock no skin.
        string unlockEntry = toolUnlockSkin[index][toolLevel - 1];
        if (unlockEntry != "null")
        {
            int unlockSkinLevel = int.Parse(unlockEntry);
            //解锁到十以下的皮肤
            ES3.Save<int>("toolSkinLevel" + index, unlockSkinLevel);
        }
    }
    public int GetToolSkinLevel(int index)
    {
        return ES3.Load<int>("toolSkinLevel" + index, 1);
    }
    public int GetRemainTime(int index)
    {
        return toolRemainTime[index];
    }
    public void SetRemainTime(int index, int time)
    {
        // Only the mirror array changes here; a running StartCd overwrites it from remainTimeArr
        // on its next tick.
        toolRemainTime[index] = time;
    }
    public void OnTupoClick(int index)
    {
        Coroutine coroutine = StartCoroutine(StartCd(index, () =>
        {
            skillManager.UpdateRemainTimeText(index);
        }, () =>
        {
            skillManager.FinishRemainTime(index);
        }));
        startCdCoroutine.Add(coroutine);
    }
    public bool CheckAllInCd()
    {
        // Turns false if any unlocked tool has no remaining cooldown; with no tools unlocked it
        // stays true.
        bool inCd = true;
        for (int i = 0; i < toolRemainTime.Length; i++)
        {
            if (toolRemainTime[i] <= 0 && ES3.Load<bool>("toolUnlock" + i, false))
            {
                inCd = false;
            }
        }
        return inCd;
    }
    public bool CheckOneInCd(int index)
    {
        bool inCd = true;
        // Locked tools count as in cooldown, so this returns false only for an unlocked, idle
        // tool.
        if (toolRemainTime[index] <= 0 && ES3.Load<bool>("toolUnlock" + index, false))
        {
            inCd = false;
        }
        return inCd;
    }
    private IEnumerator StartPeixunCd()
    {
        int time;
        bool firstOpen = true;
        while (true)
        {
            time = 300;
            if (firstOpen)
            {
                firstOpen = false;
                // Only the first cycle resumes from the saved remainder (300 if none was saved);
                // every later cycle runs the full 300 seconds.
                time = ES3.Load<int>("peixunCdTime", time);
            }
            while (time > 0)
            {
                time--;
                ES3.Save<int>("peixunCdTime", time);
                SkillManager skill = FindObjectOfType<SkillManager>();
                if (skill != null)
                {
                    skill.UpdateTime(time);
                }
                // A scaled-time wait, so unlike StartCd this timer stops while Time.timeScale is
                // 0.
                yield return new WaitForSeconds(1);
            }
            SkillManager skillManager = FindObjectOfType<SkillManager>();
            if (skillManager != null)
            {
                skillManager.AddPeixun();//用协程自动添加
            }
            else
            {
                int peixunCount = ES3.Load<int>("peixunCount", 10);
                if (peixunCount < 10)
                {
                    peixunCount++;
                }
                ES3.Save<int>("peixunCount", peixunCount);
            }
            yield return null;
        }
    }
}
