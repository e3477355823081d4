/*
 * Runs a hidden debug panel: once Init has wired its buttons, tapping buttons 2, 3 and 4 exactly
 * 1, 1 and 7 times after pressing button 1 reveals the "Cheat" child. A coroutine polls the three
 * tap counters to detect that. The panel's buttons then grant money, an ad count, title upgrades,
 * mud, skill levels, stamina or ad removal, mostly by calling other managers' singletons or
 * writing ES3 save keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Cheat : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Instance is null until this component has awakened.
    /// </summary>
    private static Cheat instance;
    /// <summary>
    /// Tap counts for buttons 2, 3 and 4; CheckPoint resets them and compares them.
    /// </summary>
    private int point1;
    private int point2;
    private int point3;

    private Button baiBtn;
    private Button adBtn;
    private Button jsBtn;
    private Button mudBtn;
    private Button skillBtn;
    private Button tiliBtn;
    private Button btn1;
    private Button btn2;
    private Button btn3;
    private Button btn4;
    private Button noAdBtn;

    /// <summary>
    /// Root of the cheat UI: buttons "1" to "4" are its direct children, and the others sit under
    /// its "Cheat" child.
    /// </summary>
    public GameObject cheat;

    public static Cheat Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Must run before any cheat button responds. RemoveAllListeners before each AddListener keeps
    /// repeated calls from stacking duplicate handlers.
    /// </summary>
    public void Init()
    {
        point1 = 0;
        point2 = 0;
        point3 = 0;
        baiBtn = cheat.transform.Find("Cheat").Find("100W").GetComponent<Button>();
        adBtn = cheat.transform.Find("Cheat").Find("999AD").GetComponent<Button>();
        jsBtn = cheat.transform.Find("Cheat").Find("JS").GetComponent<Button>();
        mudBtn = cheat.transform.Find("Cheat").Find("MUD").GetComponent<Button>();
        skillBtn = cheat.transform.Find("Cheat").Find("SKILL").GetComponent<Button>();
        tiliBtn = cheat.transform.Find("Cheat").Find("TILI").GetComponent<Button>();
        noAdBtn = cheat.transform.Find("Cheat").Find("noAd").GetComponent<Button>();
        btn1 = cheat.transform.Find("1").GetComponent<Button>();
        btn2 = cheat.transform.Find("2").GetComponent<Button>();
        btn3 = cheat.transform.Find("3").GetComponent<Button>();
        btn4 = cheat.transform.Find("4").GetComponent<Button>();
        baiBtn.onClick.RemoveAllListeners();
        baiBtn.onClick.AddListener(() => { Get100W(); });
        adBtn.onClick.RemoveAllListeners();
        adBtn.onClick.AddListener(() => { Get999AD(); });
        jsBtn.onClick.RemoveAllListeners();
        jsBtn.onClick.AddListener(() => { GetJS(); });
        mudBtn.onClick.RemoveAllListeners();
        mudBtn.onClick.AddListener(() => { GetMud(); });
        skillBtn.onClick.RemoveAllListeners();
        skillBtn.onClick.AddListener(() => { GetSkill(); });
        tiliBtn.onClick.RemoveAllListeners();
        tiliBtn.onClick.AddListener(() => { GetTili(); });
        noAdBtn.onClick.RemoveAllListeners();
        noAdBtn.onClick.AddListener(() => { NoAd(); });
        btn1.onClick.RemoveAllListeners();
        btn1.onClick.AddListener(() => { StartCheat(); });
        btn2.onClick.RemoveAllListeners();
        btn2.onClick.AddListener(() => { OnPoint1(); });
        btn3.onClick.RemoveAllListeners();
        btn3.onClick.AddListener(() => { OnPoint2(); });
        btn4.onClick.RemoveAllListeners();
        btn4.onClick.AddListener(() => { OnPoint3(); });
        // Every call to Init clears the ad-removal flag, undoing an earlier NoAd.
        ES3.Save("noad", false);
    }

    public void OnCheatClose()
    {
        // Stopping by name only works because StartCheat also starts the coroutine by its string
        // name.
        StopCoroutine("CheckPoint");
    }

    public void StartCheat()
    {
        // Each press starts a new CheckPoint that zeroes the counters, so button 1 also restarts
        // the tap sequence.
        StartCoroutine("CheckPoint");
    }

    public void OnPoint1()
    {
        point1++;
    }

    public void OnPoint2()
    {
        point2++;
    }

    public void OnPoint3()
    {
        point3++;
    }

    /// <summary>
    /// Unlocks only on an exact match: taps 1, 1 and 7 match, but an eighth tap on button 4 makes
    /// point3 8, and that never matches until button 1 resets the counters.
    /// </summary>
    private IEnumerator CheckPoint()
    {
        point1 = 0;
        point2 = 0;
        point3 = 0;
        while (true)
        {
            if (point1 == 1 && point2 == 1 && point3 == 7)
            {
                cheat.transform.Find("Cheat").gameObject.SetActive(true);
                yield break;
            }

            // Real-time wait, so polling continues even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    private void Get100W()
    {
        MoneyManager2.Instance.GetMoney(1000000);
    }

    private void Get999AD()
    {
        ES3.Save("totalAdCount", 999);
    }

    private void GetJS()
    {
        TitleManager.Instance.OpenTitle();
        TitleManager.Instance.CheatUpgrade();
        SettingManager.Instance.CloseSetting();
    }

    private void GetMud()
    {
        MudSaleRemainTime.Instance.CheatMud();
    }

    /// <summary>
    /// Raises every unlocked tool by one level. A tool with no saved level is treated as level 1,
    /// so its first raise stores 2.
    /// </summary>
    private void GetSkill()
    {
        for (int i = 0; i < SkillManager.Instance.skillSprite1.Length; i++)
        {
            if (ES3.Load<bool>("toolUnlock" + i, false))
            {
                ES3.Save("toolLevel" + i, ES3.Load<int>("toolLevel" + i, 1) + 1);
            }
        }

        // Refreshes the skill UI, which would otherwise keep showing the levels it read before
        // this loop.
        SkillManager.Instance.UpdateUi();
    }

    private void GetTili()
    {
        TiliManager.Instance.CheatTili();
    }

    private void NoAd()
    {
        ES3.Save("noad", true);
    }

    /// <summary>
    /// The N key is a keyboard shortcut for NoAd and works even when the panel is hidden.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.N))
        {
            NoAd();
        }
    }
}
