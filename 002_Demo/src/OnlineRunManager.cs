/*
 * Accrues online money and experience while the game runs, then moves the accrued amounts into
 * saved totals. StartRun launches a coroutine that, about once a second, reads the saved
 * online-time counter and adds a per-second share of the hourly rates to in-memory totals. It then
 * advances the counter until it reaches maxOnlineTime. The hourly rates are sums over equipped
 * items, recomputed by the Update methods and read by the loop on each tick. SettleMoney adds the
 * in-memory totals to the saved OnlineMoney and OnlineExp values and zeroes them, optionally after
 * a fly-in animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Sequence = DG.Tweening.Sequence;

public class OnlineRunManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one returned.
    /// </summary>
    private static OnlineRunManager instance;

    /// <summary>
    /// Makes StartRun start at most one Run coroutine; nothing shown sets it back to false.
    /// </summary>
    private bool inRun;
    /// <summary>
    /// Unsettled fractional amounts accrued since the last settle; Run and SettleMoney reset them.
    /// </summary>
    private float totalMoney;
    private float totalExp;
    private int totalMoneyRate;
    private int totalExpRate;

    /// <summary>
    /// 120 * 60 = 7200 ticks, about two hours at roughly one tick per second.
    /// </summary>
    [HideInInspector] public int maxOnlineTime = 120 * 60;
    [HideInInspector] public bool inOfflinePop;

    public static OnlineRunManager Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
        // Rates are computed from saved equip flags, so LevelData.Instance must already exist
        // here.
        UpdateTotalExpRate();
        UpdateTotalMoneyRate();
    }

    public void StartRun()
    {
        if (inRun)
        {
            return;
        }
        inRun = true;
        // Started by name, which lets StopCoroutine("Run") stop it.
        StartCoroutine("Run");
    }

    IEnumerator Run()
    {
        totalMoney = 0;
        totalExp = 0;
        while (true)
        {
            // Looked up once per tick; the later checks handle a manager that is missing or
            // destroyed during the wait.
            OnlineManager onlineManager = FindObjectOfType<OnlineManager>();
            // The single-frame yields spread the lookups and saves across frames, so a tick takes
            // 0.9 s plus several frames.
            yield return null;
            yield return null;
            int time = ES3.Load<int>("OnlineTime", 0);
            yield return null;
            // Rates are per hour, so each tick adds one 3600th; a rate of 7200 adds 2 per tick.
            // Nothing accrues once the counter is at the cap.
            float moneyPerTick = time < maxOnlineTime ? ((float)GetTotalMoneyRate()) / 3600 : 0;
            float expPerTick = time < maxOnlineTime ? ((float)GetTotalExpRate()) / 3600 : 0;
            totalMoney += moneyPerTick;
            yield return null;
            totalExp += expPerTick;
            yield return null;
            // Saved before the cap check; for example, time 7199 saves 7200, and the cap branch
            // then saves 7200 again.
            ES3.Save<int>("OnlineTime", time + 1);
            yield return null;
            // At the cap the counter is pinned to maxOnlineTime; the tick that reaches it still
            // paid above.
            if (time + 1 >= maxOnlineTime)
            {
                ES3.Save<int>("OnlineTime", maxOnlineTime);
                yield return new WaitForSeconds(0.9f);
                continue;
            }
            if (onlineManager != null)
            {
                yield return new WaitForSeconds(0.9f);
                // Unity's boolean check catches a manager destroyed during the 0.9 s wait.
                if (onlineManager)
                {
                    onlineManager.UpdateTime();
                }
            }
            else
            {
                yield return new WaitForSeconds(0.9f);
            }
        }
    }

    public void SettleMoney(bool withAnima)
    {
        // The animated path runs only when asked and once the OnlineGuide flag is saved as true.
        if (withAnima && ES3.Load<bool>("OnlineGuide", false))
        {
            GameObject onlineEnter = GameObject.Find("Canvas").transform.Find("Main").Find("OnlineEnter").gameObject;
            // While any popup is counted as open, settling happens at once with no animation.
            if (LevelData.Instance.inPopCount <= 0)
            {
                // Totals are read inside the callback after 1.3 s, so anything accrued during the
                // animation is settled too.
                StartCoroutine(GenerateMoneyAnima(1.3f, () =>
                {
                    float money = ES3.Load<float>("OnlineMoney", 0);
                    float exp = ES3.Load<float>("OnlineExp", 0);
                    ES3.Save<float>("OnlineMoney", money + totalMoney);
                    ES3.Save<float>("OnlineExp", exp + totalExp);
                    totalMoney = 0;
                    totalExp = 0;
                    OnlineManager onlineManager = FindObjectOfType<OnlineManager>();
                    if (onlineManager != null)
                    {
                        onlineManager.UpdateUi();
                    }

                    onlineEnter.transform.DOShakeScale(0.5f ,0.1f , 10 ,90, true);
                }));
            }
            else
            {
                SettleMoney(false);
            }
        }
        else
        {
            float money = ES3.Load<float>("OnlineMoney", 0);
            float exp = ES3.Load<float>("OnlineExp", 0);
            ES3.Save<float>("OnlineMoney", money + totalMoney);
            ES3.Save<float>("OnlineExp", exp + totalExp);
            totalMoney = 0;
            totalExp = 0;
            OnlineManager onlineManager = FindObjectOfType<OnlineManager>();
            if (onlineManager != null)
            {
                onlineManager.UpdateUi();
            }
        }
    }
    
    IEnumerator GenerateMoneyAnima(float time, UnityAction action)
    {
        // A flying icon appears only for totals above 1; a total of 0.8 settles without one.
        if (totalMoney > 1)
        {
            GenerateFlyGold(1);
        }
        if (totalExp > 1)
        {
            GenerateFlyGold(2);
        }
        yield return new WaitForSeconds(time);
        action();
    }

    public int GetTotalMoneyRate()
    {
        return totalMoneyRate;
    }

    public int GetTotalExpRate()
    {
        return totalExpRate;
    }

    public void UpdateTotalMoneyRate()
    {
        // Walks a 4 by 10 grid of equip flags; for example, a true equip2_5 adds
        // allEquipMoneyRate[2][5]. The list needs at least 4 rows of 10 entries.
        List<int[]> allEquipMoneyRate = LevelData.Instance.allEquipMoneyRate;

        int total = 0;

        for (int a = 0; a < 4; a++)
        {
            for (int b = 0; b < 10; b++)
            {
                if (ES3.Load<bool>($"equip{a}_{b}", false))
                {
                    total += allEquipMoneyRate[a][b];
                }
            }
        }

        totalMoneyRate = total;
    }

    public void UpdateTotalExpRate()
    {
        // Same grid and keys as the money rate, but reads the experience table.
        List<int[]> allEquipExpRate = LevelData.Instance.allEquipExpRate;

        int total = 0;

        for (int a = 0; a < 4; a++)
        {
            for (int b = 0; b < 10; b++)
            {
                if (ES3.Load<bool>($"equip{a}_{b}", false))
                {
                    total += allEquipExpRate[a][b];
                }
            }
        }

        totalExpRate = total;
    }
    
    /// <summary>
    /// Pausing clears inOfflinePop; resuming asks the OnlineManager, if present, to open its
    /// offline popup.
    /// </summary>
    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            inOfflinePop = false;
        }
        else
        {
            OnlineManager onlineManager = FindObjectOfType<OnlineManager>();   
            if (onlineManager != null)
            {
                onlineManager.OpenOfflinePop();
            }
        }
    }

    /// <summary>
    /// Type 1 spawns a randomly rotated gold icon and type 2 an experience icon; any other type
    /// leaves flygold null.
    /// </summary>
    void GenerateFlyGold(int type)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(OnlineManager.Instance.qiantaiPos.position);
        Vector3 start = new Vector3(screen.x, screen.y, 0);
        Transform targetTransform = GameObject.Find("CanvasFlyGold").transform.Find("target");
        // Gives a vertical scatter between -35 and -25.
        float scatterY = Random.Range(-3.5f, -2.5f) * 10;
        float upTime = Random.Range(0.1f, 1);
        Vector3 rot = new Vector3(0, 0, Random.Range(0, 360));
        Transform flygold = null;
        if (type == 1)
        {
            flygold = Instantiate(OnlineManager.Instance.flyGold, start, Quaternion.Euler(rot), targetTransform);
        }
        else if(type == 2)
        {
            flygold = Instantiate(OnlineManager.Instance.flyExp, start, Quaternion.identity, targetTransform);
        }

        // Fades in from transparent over 0.5 s, waits 1 s, fades out over 1 s, then destroys the
        // icon.
        flygold.GetComponent<Image>().DOFade(0, 0.5f).From().OnComplete(() => { flygold.GetComponent<Image>().DOFade(0 ,1).SetDelay(1).OnComplete(()=> {Destroy(flygold.gameObject);}); });
        Vector3 flytrans = targetTransform.position - start;
        // The two blendable moves add up: scatterOffset over upTime plus flytrans minus
        // scatterOffset over 1.5 to 2.5 s, so the icon bursts sideways and still ends exactly at
        // the target.
        Vector3 scatterOffset = new Vector3(Random.Range(-0.6f, -0.4f) * 10, scatterY, 0);
        flygold.DOBlendableMoveBy(flytrans - scatterOffset , Random.Range(1.5f, 2.5f)).SetEase(Ease.InOutQuart).OnComplete(() => { });
        flygold.DOBlendableMoveBy(scatterOffset , upTime);
    }

    /// <summary>
    /// Spawns a labelled icon showing the current unsettled total, raises it 100 local units over 1
    /// s, then destroys it; the experience label starts 40 units higher.
    /// </summary>
    void GenerateMoneyUp(int type)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(OnlineManager.Instance.qiantaiPos.position);
        Vector3 start = new Vector3(screen.x, screen.y, 0);
        Transform target = GameObject.Find("CanvasFlyGold").transform.Find("target");
        Transform flygold = null;
        if (type == 1)
        {
            flygold = Instantiate(OnlineManager.Instance.flyGoldWithText, start + Vector3.up * (0),Quaternion.identity,target);
            flygold.GetComponentInChildren<Text>().text = "+" +Conversion.StringUnit(totalMoney);
        }
        else if(type == 2)
        {
            flygold = Instantiate(OnlineManager.Instance.flyExpWithText, start + Vector3.up * 40,Quaternion.identity,target);
            flygold.GetComponentInChildren<Text>().text = "+" +Conversion.StringUnit(totalExp);
        }
        flygold.DOLocalMove(flygold.localPosition + Vector3.up * 100, 1).OnComplete(() =>
        {
            Destroy(flygold.gameObject);
        });
    }
}
