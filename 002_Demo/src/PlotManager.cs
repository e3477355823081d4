/*
 * Singleton that shows story popups: a mei portrait panel with typed-out text, a qiantai hint
 * bubble and a vip bubble. Start copies their texts from LevelData, and each text is picked by the
 * saved titleLevel minus one. ShowVipPop leads through DelayShowVip to ShowVipLihui, which types
 * that level's lihui text once and hides the panel on the first click after it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlotManager : MonoBehaviour
{
    private static PlotManager instance;
    public GameObject vip1Person;
    public GameObject vip2Person;
    public GameObject normalPerson;

    public Transform lihuiPop;
    public Transform vipPop;
    public Transform qiantaiPop;
    public Animator meiAnimator;


    private Text lihuiText;
    private GameObject mei1;
    private TextMesh vipText;
    private TextMesh qiantaiText;
    private List<List<string>> qiantaiPopList;
    private string[] vipPopStr;
    private string[] lihuiPopStr;

    public static PlotManager Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        // Instance is null until Awake runs, and the last instance to wake replaces any earlier
        // one.
        instance = this;
    }

    private void Start()
    {
        qiantaiPopList = LevelData.Instance.qiantaiPopList;
        vipPopStr = LevelData.Instance.vipPop;
        lihuiPopStr = LevelData.Instance.lihuiPop;
        Init();
    }

    private void Init()
    {
        lihuiText = lihuiPop.Find("Text").GetComponent<Text>();
        mei1 = lihuiPop.Find("mei1").gameObject;
        vipText = vipPop.GetComponentInChildren<TextMesh>();
        qiantaiText = qiantaiPop.GetComponentInChildren<TextMesh>(); 
    }

    public float ShowMei( string meiIndex,string content, UnityAction action)
    {
        lihuiPop.gameObject.SetActive(true);
        meiAnimator.SetTrigger(meiIndex);

        StartCoroutine(Writer(content, lihuiText, action));
        // Returns length × 0.06 s. ShowVipLihui waits this long after the typing ends before a
        // click can close the panel.
        return content.Length * 0.06f;
    }

    public void HideMei()
    {
        lihuiPop.gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds one character every 0.08 s with a sound, then calls action. "Hi!" shows H, Hi, Hi! and
    /// calls back 0.24 s after the start.
    /// </summary>
    private IEnumerator Writer(string content, Text text, UnityAction action)
    {
        int strLength = content.Length;
        int curLength = 1;
        while (true)
        {
            if (curLength > strLength) break;
            text.text = content.Substring(0, curLength);
            curLength += 1;
            Destroy(AudioManager.Instance.PlayAudio("guideTextMei"), 3);
            yield return new WaitForSeconds(0.08f);
            
        }
        action.Invoke();
    }


    public void ShowQiantaiPop()
    {
        List<string> popList = new List<string>();
        int level = ES3.Load<int>("titleLevel",1);
        // Reads this level's hints until a "null" entry. Hint i is offered only while TitleManager
        // reports requirement i unfinished, and one is chosen at random; with none left, the
        // bubble is hidden.
        List<string> levelHints = qiantaiPopList[level - 1];
        for (int i = 0; i < levelHints.Count; i++)
        {
            if (levelHints[i] == "null") break;
            if (!TitleManager.Instance.GetRequireIsFinish(i))
            {
                popList.Add(levelHints[i]);
            }
        }

        if (popList.Count > 0)
        {
            qiantaiPop.gameObject.SetActive(true);
            qiantaiText.text = popList[Random.Range(0, popList.Count)];
        }
        else
        {
            qiantaiPop.gameObject.SetActive(false);
        }
    }

    public void ShowVipPop()
    {
        Invoke("DelayShowVip", 0.02f);
    }

    private void DelayShowVip()
    {
        vipPop.gameObject.SetActive(true);
        vip2Person.SetActive(true);
        int level = ES3.Load<int>("titleLevel", 1);
        vipText.text = vipPopStr[level - 1];
        ShowVipLihui();
    }

    private void ShowVipLihui()
    {
        int level = ES3.Load<int>("titleLevel", 1);
        // The flag defaults to true and is saved as false before the text shows, so each level's
        // text appears once.
        if (ES3.Load<bool>("lihui"+level,true))
        {
            ES3.Save<bool>("lihui" + level, false);

            string str = lihuiPopStr[level - 1];

            float delayTime = 0;
            // The callback reads delayTime after ShowMei has returned it. For an empty string,
            // Writer calls back at once and delayTime is still 0.
            delayTime = ShowMei("vip", str, () =>
            {
                StartCoroutine(CheckClick(delayTime, () => { HideMei(); }));
            });
        }
    }

    private IEnumerator CheckClick(float delay, UnityAction action)
    {
        yield return new WaitForSeconds(delay);
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                action.Invoke();
                yield break;
            }
            yield return null;
        }
    }


    public void ShowVip1()
    {
        if (vip2Person.activeSelf)
        {
            vip2Person.SetActive(false);
            vip1Person.SetActive(true);
            normalPerson.SetActive(false);
        }
    }
}
