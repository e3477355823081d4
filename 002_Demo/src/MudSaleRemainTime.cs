/*
 * Keeps the mud sale cooldown as whole seconds saved under mudSaleTime, so it survives restarts
 * and scene changes. On load and each resume, UpdateTime subtracts the offline seconds and either
 * finishes at once or starts StartCd. StartCd counts down once per real second, saves each value
 * and pushes it to MudSaleManager; pausing stops it. mudTimeFinish is the flag MudSaleManager
 * reads to pick its panel and car state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MudSaleRemainTime : MonoBehaviour
{   
    private static MudSaleRemainTime instance;
    public static MudSaleRemainTime Instance=>instance;
    /// <summary>
    /// 7200 s, two hours, is the cooldown ResetTime restarts after each claim.
    /// </summary>
    private readonly int cdTime = 7200;//提升泥量的倒计时
    private int remainTime;
    private MudSaleManager mudSale;
    [HideInInspector]
    public bool mudTimeFinish;
    private bool updateTimeFinish;
    private Coroutine startCdCoroutine;

    private void Awake()
    {
        instance = this;
        Init();
    }

    public void Init()
    {
        mudSale = FindObjectOfType<MudSaleManager>();
        // The 0.1 s delay lets scene Start methods, including MudSaleManager's UI lookup, run
        // first.
        Invoke(nameof(UpdateTime), 0.1f);
    }

    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            updateTimeFinish = false;
            if (startCdCoroutine != null) StopCoroutine(startCdCoroutine);
        }
        else
        {
            Invoke(nameof(UpdateTime), 0.1f);
        }
    }

    private void UpdateTime()
    {
        // Runs once per resume; OnApplicationPause clears the flag. With no save the default is 2
        // s. Example: 3000 s saved and 1000 s offline leaves a 2000 s countdown, while 3000 s
        // offline finishes immediately and saves 0.
        if (updateTimeFinish) return;
        updateTimeFinish = true;
        remainTime = ES3.Load("mudSaleTime", 2);
        int offlineTime = TimeManager.Instance.GetOfflineSeconds();
        int time = remainTime - offlineTime;
        if (time > 0)
        {
            mudTimeFinish = false;
            startCdCoroutine =
                StartCoroutine(StartCd(time, new UnityAction(mudSale.UpdateRemainTime), new UnityAction(mudSale.FinishRemainTime)));
        }
        else
        {
            mudTimeFinish = true;
            ES3.Save("mudSaleTime", 0);
            mudSale.FinishRemainTime();
        }
    }

    public void SetFinishText()
    {
        GameObject.Find("Canvas").transform.Find("mudSale").Find("sale1").Find("remainTime").GetComponent<Text>().text =
            "已就绪";
        GameObject.Find("Canvas").transform.Find("Main").Find("Car").Find("Text").GetComponent<Text>().text =
            "已就绪";
    }

    public void ResetTime()
    {
        ES3.Save("mudSaleTime", cdTime);
        remainTime = ES3.Load("mudSaleTime", 2);
        mudTimeFinish = false;
        startCdCoroutine =
            StartCoroutine(StartCd(remainTime, new UnityAction(mudSale.UpdateRemainTime), new UnityAction(mudSale.FinishRemainTime)));
    }

    IEnumerator StartCd(int time,UnityAction action,UnityAction finish)
    {
        while (time > 0)
        {
            // The manager is looked up every tick. With none present, the countdown continues
            // without UI updates; with one, each tick takes an extra frame before the one unscaled
            // second.
            mudSale = FindObjectOfType<MudSaleManager>();
            time--;
            remainTime = time;
            ES3.Save("mudSaleTime", remainTime);
            if (mudSale != null)
            {
                yield return null;
                mudSale.UpdateRemainTime();
            }

            yield return new WaitForSecondsRealtime(1);
        }

        if (mudSale != null)
        {
            mudTimeFinish = true;
            mudSale.FinishRemainTime();
        }
        else
        {
            mudTimeFinish = true;
            
        }
    }

    public int GetRemainTime()
    {
        return remainTime;
    }

    /// <summary>
    /// Ends the countdown at once by stopping every coroutine on this component and saving 0.
    /// </summary>
    public void CheatMud()
    {
        StopAllCoroutines();
        remainTime = 0;
        ES3.Save("mudSaleTime", remainTime);
        mudTimeFinish = true;
        if (mudSale != null)
        {
            mudSale.FinishRemainTime();
        }
    }
}
