/*
 * Builds the main scene and UI on load, restores the camera for the current area, replays every
 * stored event animation, starts the current slot's animation and then saves. Scene child 0 holds
 * the per-area roots, and children 1 to 3 hold each area's event slots, addressed by area number
 * and 1-based slot. All progress comes from Global's GameData, so Global must be awake first.
 */
using UnityEngine;
using DG.Tweening;

public class MSMgr : MonoBehaviour
{
    public static MSMgr ins;

    public Transform scene { get; private set; }
    public New_MainUI ui { get; private set; }

    private void Awake()
    {
        ins = this;

        scene = Utils.LoadPrefabs("New_MainScene").transform;

        InitUI();
        InitActor();
        FreshScene();

        // Saving after InitActor keeps the firstIn flag that it sets.
        HandleEvent();
        Global.ins.data.Save();
    }

    /// <summary>
    /// 刷新场景
    /// </summary>
    public void FreshScene()
    {
        // Slots with status 0 are skipped. Status -1 replays Ani_Before_Event, and any other
        // nonzero status replays Ani_After_Event.
        for (int i = 1; i <= Utils.MAX_AREA; i++)
        {
            for (int j = 1; j <= Global.ins.data.GetAreaMaxEventCount(i); j++)
            {
                if (Global.ins.data.GetEventStatus(i, j) != 0)
                {
                    if (Global.ins.data.GetEventStatus(i, j) == -1)
                        AniControl.Ani_Before_Event(i, j);
                    else AniControl.Ani_After_Event(i, j);
                }
            }
        }
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitUI()
    {
        // The UI is created and initialised before FreshScene and HandleEvent run, because their
        // callbacks use ui.
        ui = Utils.LoadPrefabs("MainUI").GetComponent<New_MainUI>();
        ui.Init();
    }

    /// <summary>
    /// 初始化主角环境
    /// </summary>
    private void InitActor()
    {
        // The first launch plays the intro for area 1 and skips the saved camera position.
        if (Global.ins.data.firstIn == 0)
        {
            Global.ins.data.firstIn = 1;
            AniControl.StartAreaAni(1);
            return;
        }

        int index = Global.ins.data.CurAreaIndex - 1;
        // Area 4, which NextEvent reaches after leaving area 3, still uses the third root (index
        // 2).
        index = index > 2 ? 2 : index;

        scene.GetChild(0).GetChild(index).gameObject.SetActive(true);

        if (Global.ins.data.CurAreaIndex == 1)
        {
            Camera.main.transform.position = new Vector3(41.89f, 78.7f, 38.71f);
        }
        else if (Global.ins.data.CurAreaIndex == 2)
        {
            Camera.main.transform.position = new Vector3(45.7f, 78.7f, 52.6f);
        }
        else
        {
            Camera.main.transform.position = new Vector3(34.3f, 78.7f, 28.3f);
        }

        
    }

    /// <summary>
    /// 处理事件
    /// </summary>
    public void HandleEvent()
    {
        if (Global.ins.data.GetEventStatus() == 0)
        {
            Transform sceneSlot = GetSceneSlot();
            // The camera target keeps its current height and sits at the slot's x plus 51.7 and z
            // plus 47.5.
            Vector3 targetPos = new Vector3(sceneSlot.position.x + 51.7f, Camera.main.transform.position.y, sceneSlot.position.z + 47.5f);
            // From level 3 on, the camera first glides there over 0.25 s. On levels 1 and 2 the
            // animation starts without moving the camera.
            if (Global.ins.data.GetLevel() > 2)
                Camera.main.transform.DOMove(targetPos, 0.25f).OnComplete(() =>
                {
                    AniControl.Ani_Before(Global.ins.data.CurAreaIndex, Global.ins.data.CurEventIndex, () =>
                    {
                        ui.FreshEventBtnPos();
                        ui.ShowPlayBtn(true);
                        ui.ShowEventBtn(true);
                        FreshScene();
                        ui.FreshUI();
                    });
                });
            else
            {
                AniControl.Ani_Before(Global.ins.data.CurAreaIndex, Global.ins.data.CurEventIndex, () =>
                {
                    ui.FreshEventBtnPos();
                    ui.ShowPlayBtn(true);
                    ui.ShowEventBtn(true);
                    FreshScene();
                    ui.FreshUI();
                });
            }
        }
        else
        {
            // A slot that is already triggered or handled replays its event state instead, then
            // shows the buttons again.
            AniControl.Ani_Before_Event(Global.ins.data.CurAreaIndex, Global.ins.data.CurEventIndex, () =>
            {
                FreshScene();
                ui.FreshUI();
                ui.ShowPlayBtn(true);
                ui.ShowEventBtn(true);
            });
        }
    }

    /// <summary>
    /// 获取场景槽位
    /// </summary>
    /// <returns></returns>
    public Transform GetSceneSlot()
    {
        // The child index equals the area number because child 0 holds the area roots, and slot 1
        // maps to child 0.
        return scene.GetChild(Global.ins.data.CurAreaIndex).GetChild(Global.ins.data.CurEventIndex - 1);
    }

    public Transform GetSceneSlot(int childIndex)
    {
        return scene.GetChild(Global.ins.data.CurAreaIndex).GetChild(Global.ins.data.CurEventIndex - 1).GetChild(childIndex);
    }

    public Transform GetSceneSlot(int area, int slot)
    {
        return scene.GetChild(area).GetChild(slot - 1);
    }

    public Transform GetSceneSlot(int area, int slot, int childIndex)
    {
        return scene.GetChild(area).GetChild(slot - 1).GetChild(childIndex);
    }
}
