/*
 * Keeps energy ticking in the background. After start and on each resume, it credits one point per
 * whole offline minute. One loop adds a point every 60 seconds of scaled time and updates any
 * TiliManager's countdown. A second loop refreshes the pop-up's day timer every real second. When
 * no TiliManager exists, the per-minute point is saved directly under the 60 cap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class TiliRemainTime : MonoBehaviour
{
    private static TiliRemainTime instance;
    public static TiliRemainTime Instance => instance;

    /// <summary>
    /// Makes sure offline minutes are credited once per launch or resume; cleared on pause.
    /// </summary>
    private bool updateTimeFinish;
    private void Awake()
    {
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        Invoke("UpdateTime", 0.1f);
        StartCoroutine(StartCd());
        StartCoroutine("UpdateRemainTime");
    }
    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            updateTimeFinish = false;
        }
        else
        {
            Invoke("UpdateTime", 0.1f);
        }
    }
    private void UpdateTime()
    {
        if (updateTimeFinish)
        {
            return;
        }
        updateTimeFinish = true;
        // Example: 185 offline seconds give 3 minutes, passed to AddTili(3), which adds them only
        // while energy is below 60.
        int offlineMinutes = TimeManager.Instance.GetOfflineSeconds() / 60;
        TiliManager.Instance.AddTili(offlineMinutes);
    }
    private IEnumerator StartCd()
    {
        int time;
        while (true)
        {
            time = 60;
            while (time > 0)
            {
                time--;
                TiliManager tiliManager = FindObjectOfType<TiliManager>();
                if (tiliManager != null)
                {
                    tiliManager.UpdateTime(time);
                }
                // A scaled-time wait, so the refill clock stops while Time.timeScale is 0 during
                // ads.
                yield return new WaitForSeconds(1);
            }
            TiliManager tiliManager1 = FindObjectOfType<TiliManager>();
            if (tiliManager1 != null)
            {
                tiliManager1.AddTili();
            }
            else
            {
                int tili = ES3.Load<int>("tili", 60);
                if (tili < 60)
                {
                    tili++;
                }
                ES3.Save<int>("tili", tili);
            }
            yield return null;
        }
    }
    private IEnumerator UpdateRemainTime()
    {
        while (true)
        {
            if (TiliManager.Instance != null)
            {
                TiliManager.Instance.UpdatePop2Time();
            }
            // A real-time wait, so the day countdown keeps updating while game time is paused.
            yield return new WaitForSecondsRealtime(1f);
        }
    }
    public int GetRemainTime()
    {
        return TimeManager.Instance.GetDayRemainSeconds();
    }
}
