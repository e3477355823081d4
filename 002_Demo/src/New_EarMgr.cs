/*
 * Runs one ear-treatment level: it switches to its own camera, loads the level prefab, groups its
 * illnesses by Type in first-seen order and activates one tool controller per group. Each illness
 * reports progress through CheckGame, which fills the UI bar for the front group. When that group
 * is all done, EndGame removes it and either starts the next controller, or reverses the camera
 * and light and hands control back through MainManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 耳症管理器
/// </summary>
public class New_EarMgr : MonoBehaviour
{
    /// <summary>
    /// Selects the EarMode/&lt;levelIndex&gt; prefab, so it must be set before Init.
    /// </summary>
    [HideInInspector]
    public int levelIndex = 1;

    System.Action cb;
    List<int> gameTypes;
    New_EarCtr ctr;
    Transform ui;
    List<List<New_Ear_Illness>> illList;
    GameObject lastCamera;

    public void Init()
    {
        lastCamera = Camera.main.gameObject;
        lastCamera.SetActive(false);

        cb = () => { CheckPlayEnd(); };

        Transform level = Utils.LoadPrefabs("EarMode/" + levelIndex, transform).transform;
        illList = new List<List<New_Ear_Illness>>();
        gameTypes = new List<int>();
        // gameTypes[i] and illList[i] always describe the same group, so both lists are kept in
        // step here and in EndGame.
        foreach (Transform child in level)//按类型分类问题
        {
            New_Ear_Illness illness = child.GetComponent<New_Ear_Illness>();
            int type = illness.Type;
            if (!gameTypes.Contains(type))
            {
                gameTypes.Add(type);
                illList.Add(new List<New_Ear_Illness>());
            }
            int index = gameTypes.IndexOf(type);
            illList[index].Add(illness);
            illness.Init(CheckGame);
        }

        Transform cameraTrans = transform.GetChild(0);
        // Child 1 is the start pose and child 2 the close-up pose; EndGame returns the camera to
        // child 1.
        cameraTrans.position = transform.GetChild(1).position;
        cameraTrans.eulerAngles = transform.GetChild(1).eulerAngles;
        transform.GetChild(3).GetChild(0).GetComponent<Light>().DOIntensity(1f, 1f).SetDelay(0.5f);
        cameraTrans.GetComponent<Camera>().fieldOfView = 60f;
        cameraTrans.GetComponent<Camera>().DOFieldOfView(39.2f, 1f);
        cameraTrans.DOMove(transform.GetChild(2).position, 1f);
        // The UI and first controller are created only after the camera arrives, so ui is null
        // until then, and Update ignores a click during that time.
        cameraTrans.DORotate(transform.GetChild(2).eulerAngles, 1f).OnComplete(() =>
        {
            ui = Utils.LoadPrefabs("EarMode/EarUI").transform;
            ctr = New_EarCtr.CreateCtr(gameTypes[0]);
        });
    }

    private void CheckPlayEnd()
    {
        MainManager.Instance.CheckPlayEnd();
        // The main camera is shown again 0.4 s later.
        Invoke("ShowLastCamera", 0.4f);
    }

    private void ShowLastCamera()
    {
        lastCamera.SetActive(true);
    }

    private void Update()
    {
        // While canCtr is false the controller ignores input, which covers the enter and exit
        // tweens.
        ctr?.PlayerCtr();
        if (Input.GetMouseButtonDown(0) && ui != null)
        {
            ui.GetChild(1).gameObject.SetActive(false);
        }
    }

    void CheckGame()
    {
        // Only the front group counts: with 4 illnesses and 3 done, the bar shows 0.75.
        int doneCount = illList[0].FindAll(x => x.IsDone).Count;
        ui.GetChild(0).GetChild(0).GetComponent<Image>().fillAmount = (float)doneCount / illList[0].Count;
        if (doneCount == illList[0].Count)
        {
            EndGame();
        }
    }

    void EndGame()
    {
        gameTypes.RemoveAt(0);
        illList.RemoveAt(0);
        if (gameTypes.Count == 0)
        {
            GameObject.Destroy(ui.gameObject);
            // Waits for the tool's exit time before reversing the camera.
            Utils.DelayDo(ctr.EndUse(), () =>
            {
                Transform camera = transform.GetChild(0);
                transform.GetChild(3).GetChild(0).GetComponent<Light>().DOIntensity(0f, 1f).SetDelay(0.5f);
                camera.GetComponent<Camera>().DOFieldOfView(60, 1f);
                camera.DOMove(transform.GetChild(1).position, 1f);
                camera.DORotate(transform.GetChild(1).eulerAngles, 1f).OnComplete(() =>
                {
                    cb?.Invoke();
                });
            });
        }
        else
        {
            StartCoroutine(Delay(ctr.EndUse(), () =>
            {
                ui.GetChild(0).GetChild(0).GetComponent<Image>().fillAmount = 0f;
                // The next controller is created only after the old one has left.
                ctr = New_EarCtr.CreateCtr(gameTypes[0]);
            }));
        }
    }

    IEnumerator Delay(float time, System.Action cb)
    {
        yield return new WaitForSeconds(time);
        cb();
    }
}
