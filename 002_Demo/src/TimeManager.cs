/*
 * Keeps time-based save data in ES3 and reads the clock from UnbiasedTime. On quit and on pause it
 * saves the current moment and has OnlineRunManager settle money, so GetOfflineSeconds can later
 * measure the time away. CheckNewDay runs at Start, and when the saved day of year has moved
 * forward it resets the daily counts and draws a new lottery number. GetDayRemainSeconds and
 * FormatTime are helpers for countdown text.
 */
using System;
using System.Numerics;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    private static TimeManager instance;
    public static TimeManager Instance
    {
        get
        {
            return instance;
        }
    }
    void Awake()
    {
        // Other scripts reach this object through Instance, so they can use it from their Start
        // onward; a second TimeManager would replace the first.
        instance = this;
    }

    void Start()
    {
        CheckNewDay();
    }
    void OnApplicationQuit()
    {
        // ToBinary keeps the DateTime's Kind, and storing it as a string pairs with the
        // Convert.ToInt64 parse in GetOfflineSeconds.
        ES3.Save("offlineTime", UnbiasedTime.Instance.Now().ToBinary().ToString());
        OnlineRunManager.Instance.SettleMoney(false);
    }
    void OnApplicationPause(bool isPause)
    { 
        if(isPause)
        {
            ES3.Save("offlineTime", UnbiasedTime.Instance.Now().ToBinary().ToString());
            OnlineRunManager.Instance.SettleMoney(false);
        }
    }
    public int GetOfflineSeconds()
    {
        DateTime nowTime = UnbiasedTime.Instance.Now();
        // With nothing saved the default is now itself, so the first run reports 0 seconds; the
        // (int) cast drops fractions of a second.
        DateTime savedTime = DateTime.FromBinary(Convert.ToInt64(ES3.Load("offlineTime", nowTime.ToBinary().ToString())));
        TimeSpan timeSpan = nowTime.Subtract(savedTime);
        return (int)timeSpan.TotalSeconds;
    }
    public int GetDayRemainSeconds()
    {
        DateTime nowTime = UnbiasedTime.Instance.Now();
        int hour = nowTime.Hour;
        int minute = nowTime.Minute;
        int second = nowTime.Second;

        int totalSeconds = 86400;
        int usedSeconds = hour * 60 * 60 + minute * 60 + second;
        // Seconds left until midnight: at 23:59:59 this gives 1, and at 00:00:00 it gives the full
        // 86400.
        return totalSeconds - usedSeconds;
    }

    public bool CheckNewDay()
    {
        // Compares only day of year, so the year is never stored; a gap of a whole year or more
        // counts only its days past whole years.
        int curDay = UnbiasedTime.Instance.Now().DayOfYear;
        int oldDay = ES3.Load("curDay", 0);
        // A saved day later than today is from last year: counted back from this year's start.
        if (oldDay > curDay) oldDay -= DateTime.IsLeapYear(UnbiasedTime.Instance.Now().Year - 1) ? 366 : 365;

        // Reset when nothing is saved or the day moved forward (across the year's end too).
        if (oldDay == 0 || (curDay > oldDay))
        {
            ES3.Save("curDay", curDay);
            ES3.Save("tiliAdCount", 5);
            // Gap examples: day 364 saved and today day 1, after a 365-day year, gives oldDay -1
            // and a gap of 2 (first label); day 365 to day 1 gives a gap of 1 (second label).
            if (curDay - oldDay > 1)
            {
                ES3.Save("lottery_numberType", "过期号");
            }
            else if (curDay - oldDay == 1)
            {
                ES3.Save("lottery_numberType", "昨日号");
            }
            // Needs ScratchManager.Instance to be set by the time Start calls this.
            ES3.Save("lottery_lastNumber", ScratchManager.Instance.GenerateLotteryNumber());
            ES3.Save("todayRewardCount", 0);
            return true;
        }
        return false;
    }


    public string FormatTime(int totalSeconds, int type)
    {
        // Hours are not capped at 24. Example: 3725 splits into 1 h, 2 min and 5 s, which type 3
        // shows as "01:02:05".
        int hours = totalSeconds / 3600;
        string hoursStr = hours < 10 ? ("0" + hours.ToString()) : hours.ToString();
        int minute = (totalSeconds - hours * 3600) / 60;
        string minuteStr = minute < 10 ? ("0" + minute.ToString()) : minute.ToString();
        int second = totalSeconds - hours * 3600 - minute * 60;
        string secondStr = second < 10 ? ("0" + second.ToString()) : second.ToString();
        // Type 1 shows only the leftover seconds, and types 2 and 4 drop the hours: 3725 gives
        // "05", "02:05" and "(02:05)". Any other type gives the same text as type 3.
        if (type == 1)
        {
            return string.Format("{0}", secondStr);
        }
        else if (type == 2)//分:秒
        {
            return string.Format("{0}:{1}", minuteStr, secondStr);
        }
        else if (type == 3)//时:分:秒
        {
            return string.Format("{0}:{1}:{2}", hoursStr, minuteStr, secondStr);
        }
        else if (type == 4)
        {
            return string.Format("({0}:{1})", minuteStr, secondStr);
        }
        else
        {
            return string.Format("{0}:{1}:{2}", hoursStr, minuteStr, secondStr);
        }

    }
}
