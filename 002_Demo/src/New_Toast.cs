/*
 * Shows a one-second toast prefab with the given text, throttled through a last-shown time kept in
 * PlayerPrefs so that toasts under half a second apart are dropped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public static class New_Toast
{
    private const float SPACE = 0.5f;

    public static void CreateToast(string text)
    {
        //获取上次提示时间
        var timeStr = PlayerPrefs.GetString("New_LastHintTime", "1900-1-1-1-1-1").Split('-');
        var timeInt = timeStr.Select(x =>
        {
            return int.Parse(x);
        }).ToArray();
        var lastTime = new DateTime(timeInt[0], timeInt[1], timeInt[2], timeInt[3], timeInt[4], timeInt[5]);

        if (Math.Abs((DateTime.Now - lastTime).TotalSeconds) >= SPACE)
        {
            var obj = Utils.LoadPrefabs("Toast", null);
            obj.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = text;
            Utils.DelayDo(1f, () => { GameObject.Destroy(obj); });
            // Seconds are the finest unit stored, so the 0.5 s check compares against a time
            // truncated to the whole second.
            PlayerPrefs.SetString("New_LastHintTime", DateTime.Now.Year + "-" + DateTime.Now.Month + "-"
                + DateTime.Now.Day + "-" + DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second);
        }
    }
}
