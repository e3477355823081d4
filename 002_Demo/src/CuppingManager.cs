/*
 * Sets up and sequences the cupping step. Play picks the cup prefab, places cuppingCount cups in
 * the cuppingPos slots and selects the first one half a second later. Each cup then calls back
 * through RemoveList, CheckMove, SelectNextCupping and CheckEnd as it is picked and placed.
 * finishCount (cups still to place) and inController (a cup is in hand) are shared with the cups.
 * Delay separately activates cuppingCount distinct random acupoints for the cups to hit.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CuppingManager : MonoBehaviour
{
    /// <summary>
    /// Slots for the waiting cups; Play reads entries 0 through cuppingCount-1 and always reads
    /// entries 0 and 4.
    /// </summary>
    public Transform[] cuppingPos;
    public Transform targetPos;
    public GameObject cuppingPrefab;
    [HideInInspector]
    public bool inController;
    public Transform acupointParent;
    [HideInInspector]
    public int finishCount;
    private List<CuppingController> cuppingControllers;//拔罐控制器
    [HideInInspector]
    public int accuCount;
    private List<GameObject> cuppingList;
    /// <summary>
    /// Offset from slot 4 to slot 0, the step by which the waiting cups slide forward.
    /// </summary>
    private Vector3 cuppingDistance;
    [HideInInspector]
    public int cuppingCount;//拔罐个数
    [HideInInspector]
    public Transform boundUp;
    [HideInInspector]
    public Transform boundDown;
    [HideInInspector]
    public Transform boundLeft;
    [HideInInspector]
    public Transform boundRight;

    public Animator[] animators;

    [HideInInspector]
    public int cellLevel = -1;
    /// <summary>
    /// Set once guide 2 is shown, after which ShowGuide does nothing.
    /// </summary>
    private bool guided;

    public void Play()
    {
        animators[0].GetComponentInChildren<PaintIn3D.Examples.P3dGraduallyFade>().enabled = false;
        GenerateTool();
        MainManager.Instance.ShowSlider("null");
        MainManager.Instance.ShowStepTag("cupping");
        cuppingList = new List<GameObject>();
        cuppingDistance = cuppingPos[0].position - cuppingPos[4].position;
        inController = false;
        // cuppingCount is clamped to the number of acupoints, and finishCount starts equal to it
        // and counts down as cups are placed.
        cuppingCount = Mathf.Clamp(cuppingCount, 0, acupointParent.childCount);
        finishCount = cuppingCount;
        List<GameObject> points = new List<GameObject>();
        cuppingControllers = new List<CuppingController>();
        for (int i = 0; i < acupointParent.childCount; i++)
        {
            points.Add(acupointParent.GetChild(i).gameObject);
        }
        for (int i = 0; i < cuppingCount; i++)
        {
            var cup = Instantiate(cuppingPrefab, transform);
            cuppingList.Add(cup);
            cup.transform.localPosition = cuppingPos[i].localPosition;
            cup.transform.localEulerAngles = cuppingPos[i].localEulerAngles;
            // From() makes each cup slide in from 0.1 behind its slot over 0.5 s.
            cup.transform.DOMove(cup.transform.position + Vector3.back * 0.1f, 0.5f).From();
            cuppingControllers.Add(cup.GetComponent<CuppingController>());
        }
        boundUp = transform.Find("bound").Find("up");
        boundDown = transform.Find("bound").Find("down");
        boundLeft = transform.Find("bound").Find("left");
        boundRight = transform.Find("bound").Find("right");
        Invoke("SelectNextCupping", 0.5f);
        ShowYuqing();
    }

    public void GenerateYuqing()
    {
        Invoke("Delay", 0.05f);
    }

    private void Delay()
    {
        List<GameObject> points = new List<GameObject>();
        for (int i = 0; i < acupointParent.childCount; i++)
        {
            points.Add(acupointParent.GetChild(i).gameObject);
        }
        // Each draw removes the chosen point from the pool, so the points are distinct; the loop
        // relies on cuppingCount not exceeding the number of acupoints.
        for (int i = 0; i < cuppingCount; i++)
        {
            var point = points[UnityEngine.Random.Range(0, points.Count)];
            point.SetActive(true);
            points.Remove(point);
            // Each chosen point also gets a brief yuqing effect at its Paint child, destroyed
            // after 0.05 s.
            StartCoroutine(GenerateYuqing(point.transform.Find("Paint").position));
        }
        transform.Find("person").GetComponentInChildren<MeshCollider>().enabled = false;
    }

    private void ShowYuqing()
    {
        transform.Find("person").GetComponentInChildren<MeshCollider>().enabled = true;
    }

    private IEnumerator GenerateYuqing(Vector3 pos)
    {
        var go = Instantiate(MainManager.Instance.cuppingYuqing, pos, MainManager.Instance.cuppingYuqing.transform.rotation);
        yield return new WaitForSeconds(0.05f);
        Destroy(go);
    }

    public void SelectNextCupping()
    {
        if (finishCount > 0)
        {
            // Cups are taken in creation order: with 5 cups, finishCount 5 gives index 0, and once
            // one is placed finishCount 4 gives index 1.
            int index = cuppingCount - finishCount;
            cuppingControllers[index].OnSelect();
        }
    }

    private void GenerateTool()
    {
        int skinLevel;
        // The saved level defaults to 1 and is 1-based, so level 1 picks cuppingTool[0].
        if (cellLevel == -1) skinLevel = ES3.Load("toolSkinLevel" + 4, 1);
        else skinLevel = cellLevel;
        cuppingPrefab = MainManager.Instance.cuppingTool[skinLevel - 1];
    }

    public void CheckEnd()
    {
        // Runs only once every cup is placed. Each cup is lifted off, the main end check follows 2
        // s later, and the fade that Play turned off is turned back on.
        if (finishCount <= 0)
        {
            foreach (var cup in cuppingControllers)
            {
                cup.End();
            }
            Destroy(AudioManager.Instance.PlayAudio("toolSuccess"), 5f);
            Invoke("CheckPlayEnd", 2f);
            StartCoroutine("HoldTonkgu");
            animators[0].GetComponentInChildren<PaintIn3D.Examples.P3dGraduallyFade>().enabled = true;
        }
    }

    private IEnumerator HoldTonkgu()
    {
        yield return new WaitForSeconds(0.8f);
        // After 0.8 s, fires the tongku trigger and a tip three times, 0.3 s apart.
        for (int i = 0; i < 3; i++)
        {
            var animators = MainManager.CuppingInstance.animators;
            for (int j = 0; j < animators.Length; j++)
            {
                if (animators[j] != null)
                {
                    animators[j].SetTrigger("tongku");
                }
            }
            ComfortManager.Instance.GenerateTip(true);
            yield return new WaitForSeconds(0.3f);
        }
    }

    private void CheckPlayEnd()
    {
        MainManager.Instance.CheckPlayEnd();
    }

    public void CheckMove()
    {
        if (finishCount > 0)
        {
            // Shifts only on every fourth pick: accuCount 4 or 8 moves the waiting cups forward by
            // cuppingDistance, and other counts do nothing.
            if (accuCount == 0 || accuCount % 4 != 0)
            {
                return;
            }
            foreach (var cup in cuppingList)
            {
                cup.transform.DOMove(cup.transform.position + cuppingDistance, 0.5f);
            }
        }
    }

    public void RemoveList(GameObject go)
    {
        cuppingList.Remove(go);
    }

    public void ShowGuide(int index)
    {
        if (guided)
        {
            return;
        }
        // In the cup flow, index 0 is shown at start, 1 on selection and 2 on hitting a point;
        // showing index 2 or above blocks every later ShowGuide call, while HideGuide keeps
        // working.
        if (index >= 2)
        {
            guided = true;
        }
        var guide = GameObject.Find("Canvas").transform.Find("Guide");
        guide.Find("CuppingGuide").gameObject.SetActive(true);
        guide.Find("CuppingGuide").GetChild(index).gameObject.SetActive(true);
    }

    public void HideGuide(int index)
    {
        var guide = GameObject.Find("Canvas").transform.Find("Guide");
        guide.Find("CuppingGuide").GetChild(index).gameObject.SetActive(false);
    }
}
