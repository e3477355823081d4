/*
 * Gates interstitial ads behind a cooldown: StartCd clears could and starts a timer that sets it
 * again, and CouldShow still refuses while totalLevel is 5 or below.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FullAdTime : MonoBehaviour
{
    private static FullAdTime instance;

    public static FullAdTime Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        StartCd();
    }

    #region 通用插屏在玩法调用点建CD

    private bool could;

    private int duration = 90;
    /// <summary>
    /// 判断是否达到了播放插屏通用的条件
    /// </summary>
    public bool CouldShow()
    {
        if(ES3.Load<int>("totalLevel", 1)<=5)
		{
            return false;
		}

        return could;
    }

    /// <summary>
    /// 开启CD
    /// </summary>
    public void StartCd()
    {
        could = false;
        StartCoroutine(Cd(() =>
        {
            could = true;
        }));
    }

    IEnumerator Cd(UnityAction action)
    {
        // Each rewarded view counted today adds 90 s, e.g. a base of 90 with 2 rewards waits 270
        // s; both values are read when the timer starts.
        duration = ES3.Load<int>("baseFullCdTime", 90) + ES3.Load<int>("todayRewardCount", 0) * 90;
        yield return new WaitForSeconds(duration);
        action();
    }


    #endregion
}
