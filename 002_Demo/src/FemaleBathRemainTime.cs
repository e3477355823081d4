/*
 * Accumulates seconds toward offline brick grants: a one-second tick while AddTime runs, plus the
 * offline gap, capped at 7200, read by UpdateTime at start and on each resume. StopTime ends the
 * tick and, 0.15 s later, UpdateBrick converts the total into bricks through FemaleBath, saves
 * them and redraws the building.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FemaleBathRemainTime : MonoBehaviour
{
    private static FemaleBathRemainTime instance;

    public static FemaleBathRemainTime Instance
    {
        get { return instance; }
    }

    private bool updateTimeFinish = false;
    private int time;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        time = 0;
        Invoke("UpdateTime", 0.1f);
    }

    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            // Clearing the flag lets the next resume's UpdateTime add its offline gap; the flag
            // makes UpdateTime add at most once between pauses.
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
            return;

        updateTimeFinish = true;

        int offlineSeconds = TimeManager.Instance.GetOfflineSeconds();

        if (offlineSeconds > 7200)
        {
            offlineSeconds = 7200;
        }

        time += offlineSeconds;
    }

    public void StartTime()
    {
        StartCoroutine("AddTime");
    }

    private IEnumerator AddTime()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            time++;
        }
    }

    public void StopTime()
    {
        StopCoroutine("AddTime");
        Invoke("UpdateBrick", 0.15f);
    }

    private void UpdateBrick()
    {
        int addCount = FemaleBath.Instance.GetOfflineBrickCount(time);
        // The accumulated time is replaced by the seconds left over after the bricks granted, so
        // they count toward the next brick.
        time = FemaleBath.Instance.GetOfflineBrickRemainTime(time);

        // The saved count is not capped here; InitBuildState caps what it shows at the child
        // count.
        ES3.Save<int>("brickCount", ES3.Load<int>("brickCount", 0) + addCount);
        FemaleBath.Instance.InitBuildState();
    }
}
