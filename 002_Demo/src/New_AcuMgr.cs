/*
 * Sets up and runs one pin level. Init lowers gravity, loads the level's scene prefab, gathers a
 * New_AcuCircle from each child of its first child and passes them with CheckGame to
 * New_AcuCtr.CreateCtr; Update then forwards input to the controller every frame. When the
 * controller calls CheckGame, the progress bar shows the done fraction, and once every point is
 * done control stops and, a second later, the UI is destroyed and the stored callback runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class New_AcuMgr : MonoBehaviour
{
    private Action cb;
    private New_AcuCtr ctr;
    private Transform ui;
    private List<New_AcuCircle> points;

    private void Awake()
    {
        Init(() =>
        {
            print(123);
        }, 1);
    }

    public void Init(Action cb, int level)
    {
        // Physics.gravity is global, so this affects every rigidbody in the scene, not only the
        // pins.
        Physics.gravity = new Vector3(0, -5, 0);

        this.cb = cb;

        string path = "";

        switch (level)
        {
            case 1:
                path = "PinScene_Body";
                break;

            case 2:
                path = "PinScene_Arm";
                break;

            case 3:
                path = "PinScene_Leg";
                break;

            // An unknown level only logs, leaving path empty so the load below asks for
            // "PinMode/".
            default:
                Debug.LogError("没有这种类型的针灸关卡");
                break;
        }

        var scene = Utils.LoadPrefabs($"PinMode/{path}").transform;

        points = new List<New_AcuCircle>();
        foreach (Transform point in scene.GetChild(0))
            points.Add(point.GetComponent<New_AcuCircle>());

        ctr = New_AcuCtr.CreateCtr(points, CheckGame, scene);
        ui = Utils.LoadPrefabs("PinMode/PinUI").transform;
        ctr.canCtr = true;
    }

    private void Update()
    {
        ctr?.PlayerCtr();

        // Any left click hides the UI's second child.
        if (Input.GetMouseButtonDown(0) && ui)
            ui.GetChild(1).gameObject.SetActive(false);
    }

    private void CheckGame()
    {
        int doneCount = points.FindAll(x => x.isDone).Count;
        // With 3 of 4 points done the bar fills to 0.75.
        ui.GetChild(0).GetChild(0).GetComponent<Image>().fillAmount = (float)doneCount / points.Count;

        foreach (var point in points)
        {
            if (!point.isDone)
                return;
        }

        EndGame();
    }

    private void EndGame()
    {
        ctr.canCtr = false;
        // The bar is set to full before the one-second delay that ends the level.
        ui.GetChild(0).GetChild(0).GetComponent<Image>().fillAmount = 1;
        StartCoroutine(Delay(() =>
        {
            Destroy(ui.gameObject);
            cb?.Invoke();
        }));
    }

    private IEnumerator Delay(Action cb)
    {
        yield return new WaitForSeconds(1f);
        cb.Invoke();
    }
}
