/*
 * Plays the slot and area clips on the scene's Animator, then sets which child objects of each
 * scene slot are shown. Ani_Before marks the slot's event status -1, fires
 * Area_{area}_Index_{slot}_Before, waits the clip length from Utils.AniTime and applies the area's
 * before state. Ani_After advances and saves the event data first, plays the _After clip, applies
 * the after state, then starts an area intro or returns to MSMgr.HandleEvent. The state handlers
 * mostly call IdleBuySlot or IdleEventSlot. StartAreaAni hides the area roots and UI, plays
 * AreaStartAni_{area} and registers on New_AniEvent the callback that later shows them again.
 */
using UnityEngine;

/// <summary>
/// 动画控制器
/// </summary>
public static class AniControl
{
    /// <summary>
    /// For area 2, slot 6 the trigger is "Area_2_Index_6_Before"; the state change and cb run only
    /// after a delay taken from that clip's length.
    /// </summary>
    public static void Ani_Before(int area, int slot, System.Action cb)
    {
        // The status becomes -1 before the clip starts, so anything that reads this slot's status
        // while the clip plays sees -1.
        Global.ins.data.SetEventStatus(area, slot, -1);

        string aniName = $"Area_{area}_Index_{slot}_Before";
        Animator anim = MSMgr.ins.scene.GetComponent<Animator>();
        anim.SetTrigger(aniName);

        Utils.DelayDo(Utils.AniTime(anim, aniName), () =>
        {
            Ani_Before_Event(area, slot, cb);
        });
    }

    /// <summary>
    /// Public so the before state can be applied without the clip; an area other than 1 to 3 only
    /// logs, and cb is invoked either way.
    /// </summary>
    public static void Ani_Before_Event(int area, int slot, System.Action cb = null)
    {
        switch (area)
        {
            case 1:
                BeforeAni_StatusHandle_Area1(slot);
                break;
            case 2:
                BeforeAni_StatusHandle_Area2(slot);
                break;
            case 3:
                BeforeAni_StatusHandle_Area3(slot);
                break;
            default:
                Debug.Log("没有这种前置动画");
                break;
        }

        cb?.Invoke();
    }

    /// <summary>
    /// In area 1 only slots 3, 5 and 7 change, to event child 1; the other listed slots need
    /// nothing, and any other number is logged.
    /// </summary>
    private static void BeforeAni_StatusHandle_Area1(int slot)
    {
        switch (slot)
        {
            case 3:
                IdleEventSlot(1, slot, 1);
                break;
            case 5:
                IdleEventSlot(1, slot, 1);
                MSMgr.ins.GetSceneSlot(1).GetChild(0).GetChild(0).GetComponent<Animator>().SetTrigger("Talk");
                break;
            case 7:
                IdleEventSlot(1, slot, 1);
                break;
            case 1:
            case 2:
            case 4:
            case 6:
            case 8:
            case 9:
            case 10:
                break;
            default:
                Debug.Log("没有这种动画编号：" + slot);
                break;
        }
    }

    private static void BeforeAni_StatusHandle_Area2(int slot)
    {
        switch (slot)
        {
            case 2:
                IdleEventSlot(2, slot, 1);
                break;
            case 4:
                IdleEventSlot(2, slot, 1);
                break;
            case 6:
                // Area 1, slot 9 shows its purchased variant at the child index held in its stored
                // status; this hides the same object that New_AniEvent.Area2_Slot6_1_Ani hides and
                // Area2_Slot6_2_Ani shows.
                int index = Global.ins.data.GetEventStatus(1, 9);
                MSMgr.ins.GetSceneSlot(1, 9).GetChild(index).GetChild(0).GetChild(0).gameObject.SetActive(false);
                IdleEventSlot(2, slot, 1);
                break;
            case 8:
                IdleEventSlot(2, slot, 1);
                break;
            case 10:
                IdleEventSlot(2, slot, 1);
                break;
            case 1:
            case 3:
            case 5:
            case 7:
            case 9:
                break;
            default:
                Debug.Log("没有这种动画编号");
                break;
        }
    }

    private static void BeforeAni_StatusHandle_Area3(int slot)
    {
        switch (slot)
        {
            case 2:
                IdleEventSlot(3, slot, 1);
                break;
            case 4:
                IdleEventSlot(3, slot, 1);
                break;
            case 6:
                MSMgr.ins.GetSceneSlot(3, 6, 1).GetChild(0).gameObject.SetActive(true);
                MSMgr.ins.GetSceneSlot(3, 6, 1).GetChild(1).gameObject.SetActive(true);
                IdleEventSlot(3, slot, 1);
                break;
            case 8:
                IdleEventSlot(3, slot, 1);
                // The area 3, slot 1 status picks a child in two lists with different offsets:
                // status n shows child n - 1 under slot 8's event child 1 and hides the second
                // child of slot 1's child n. The slot 8 after state shows that second child again.
                int index = Global.ins.data.GetEventStatus(3, 1);
                MSMgr.ins.GetSceneSlot(3, 8, 1).GetChild(index - 1).gameObject.SetActive(true);
                MSMgr.ins.GetSceneSlot(3, 1).GetChild(index).GetChild(1).gameObject.SetActive(false);
                break;
            case 10:
                IdleEventSlot(3, slot, 1);
                break;
            case 1:
            case 3:
            case 5:
            case 7:
            case 9:
                break;
            default:
                Debug.Log("没有这种动画编号");
                break;
        }
    }

    /// <summary>
    /// NextEvent and Save run before the clip, and the returned flag is kept, so the choice made
    /// after the clip uses the data as it was when the clip began.
    /// </summary>
    public static void Ani_After(int area, int slot, System.Action cb)
    {
        bool isAllEventDone = Global.ins.data.NextEvent();
        Global.ins.data.Save();

        string aniName = $"Area_{area}_Index_{slot}_After";
        Animator anim = MSMgr.ins.scene.GetComponent<Animator>();
        anim.SetTrigger(aniName);

        Utils.DelayDo(Utils.AniTime(anim, aniName), () =>
        {
            // Stays 0 unless the slot's devForm entry has type 0; devForm is indexed by slot - 1,
            // so slot 1 reads entry 0.
            float handleTime = 0;
            if (Utils.devForm[area][slot - 1].type == 0) handleTime = 1f;       //为了让模型多加载一会（如果这时没有任何处理的话
            Ani_After_Event(area, slot, cb);

            Utils.DelayDo(handleTime, () =>
            {
                // StartAreaAni gets CurAreaIndex as read after the delay; otherwise
                // MSMgr.HandleEvent moves on to the next event. FreshUI runs in both cases.
                if (isAllEventDone)
                {
                    StartAreaAni(Global.ins.data.CurAreaIndex);
                }
                else MSMgr.ins.HandleEvent();
                MSMgr.ins.ui.FreshUI();
            });
        });
    }

    public static void Ani_After_Event(int area, int slot, System.Action cb = null)
    {
        switch (area)
        {
            case 1:
                AfterAni_StatusHandle_Area1(slot);
                break;
            case 2:
                AfterAni_StatusHandle_Area2(slot);
                break;
            case 3:
                AfterAni_StatusHandle_Area3(slot);
                break;
            default:
                Debug.Log("没有这种后置动画");
                break;
        }

        cb?.Invoke();
    }

    /// <summary>
    /// Purchase slots show the variant stored in their event status; event slots 3, 5 and 7 switch
    /// to event child 2.
    /// </summary>
    private static void AfterAni_StatusHandle_Area1(int slot)
    {
        switch (slot)
        {
            case 1:
            case 2:
            case 4:
            case 6:
            case 8:
            case 9:
            case 10:
                IdleBuySlot(1, slot);
                break;
            case 3:
            case 5:
            case 7:
                IdleEventSlot(1, slot, 2);
                break;
            default:
                Debug.Log("没有这种动画编号：" + slot);
                break;
        }
    }

    private static void AfterAni_StatusHandle_Area2(int slot)
    {
        switch (slot)
        {
            case 1:
            case 3:
            case 5:
            case 7:
            case 9:
                IdleBuySlot(2, slot);
                break;
            case 2:
            case 4:
            case 6:
            case 8:
                IdleEventSlot(2, slot, 2);
                break;
            case 10:
                IdleEventSlot(2, slot, 2);
                break;
            default:
                Debug.Log("没有这种动画编号");
                break;
        }
    }

    private static void AfterAni_StatusHandle_Area3(int slot)
    {
        switch (slot)
        {
            case 1:
            case 3:
            case 7:
            case 9:
                IdleBuySlot(3, slot);
                break;
            case 5:
                // Buying slot 5 also shows child 0 of slot 6's event child 1, the object that slot
                // 6's after state sets to Stand.
                MSMgr.ins.GetSceneSlot(3, 6, 1).GetChild(0).gameObject.SetActive(true);
                IdleBuySlot(3, slot);
                break;
            case 2:
                IdleEventSlot(3, slot, 2);
                break;
            case 4:
                IdleEventSlot(3, slot, 2);
                break;
            case 6:
                IdleEventSlot(3, slot, 2);
                MSMgr.ins.GetSceneSlot(3, 6, 1).GetChild(0).GetComponent<Animator>().SetBool("Stand", true);
                break;
            case 8:
                int index = Global.ins.data.GetEventStatus(3, 1);
                // Shows again the object hidden by the slot 8 before state.
                MSMgr.ins.GetSceneSlot(3, 1).GetChild(index).GetChild(1).gameObject.SetActive(true);
                IdleEventSlot(3, slot, 2);
                break;
            case 10:
                IdleEventSlot(3, slot, 2);
                break;
            default:
                Debug.Log("没有这种动画编号");
                break;
        }
    }

    /// <summary>
    /// The stored status is the index: status 2 hides all the slot's children and then shows the
    /// one GetSceneSlot returns for index 2, so only that one stays active if it is one of those
    /// children.
    /// </summary>
    private static void IdleBuySlot(int area, int slot)
    {
        int index = Global.ins.data.GetEventStatus(area, slot);

        foreach (Transform trans in MSMgr.ins.GetSceneSlot(area, slot)) trans.gameObject.SetActive(false);
        MSMgr.ins.GetSceneSlot(area, slot, index).gameObject.SetActive(true);
    }

    /// <summary>
    /// Like IdleBuySlot with a fixed index: callers pass 1 after a before clip and 2 after an after
    /// clip.
    /// </summary>
    private static void IdleEventSlot(int area, int slot, int index)
    {
        foreach (Transform trans in MSMgr.ins.GetSceneSlot(area, slot)) trans.gameObject.SetActive(false);
        MSMgr.ins.GetSceneSlot(area, slot, index).gameObject.SetActive(true);
    }

    public static void StartAreaAni(int area)   //释放演示动画为不同area的初始动画，事件会在动画完成后触发
    {
        // Area roots sit under the scene's first child in area order; the callbacks below show
        // child CurAreaIndex - 1, so area 1 uses child 0.
        foreach (Transform child in MSMgr.ins.scene.GetChild(0)) child.gameObject.SetActive(false);
        var aniName = $"AreaStartAni_{area}";
        var anim = MSMgr.ins.scene.GetComponent<Animator>();
        anim.SetTrigger(aniName);
        MSMgr.ins.ui.gameObject.SetActive(false);
        // The start clips' end callbacks are set at once (their animation events may come before
        // the clip's length has passed); only area 4 waits for the clip.
        System.Action handle = () =>
        {
            // These only assign callbacks; New_AniEvent invokes them when the intro's talk or clip
            // ends, and each reads CurAreaIndex at that time instead of using area.
            switch (area)
            {
                case 1:
                    MSMgr.ins.scene.GetComponent<New_AniEvent>().Area1_StartAni_ToTalkCB = () =>
                    {
                        MSMgr.ins.scene.GetChild(0).GetChild(Global.ins.data.CurAreaIndex - 1).gameObject.SetActive(true);
                        MSMgr.ins.ui.gameObject.SetActive(true);
                        MSMgr.ins.HandleEvent();
                    };
                    break;
                case 2:
                    MSMgr.ins.scene.GetComponent<New_AniEvent>().Area2_StartAni_CB = () =>
                    {
                        MSMgr.ins.scene.GetChild(0).GetChild(Global.ins.data.CurAreaIndex - 1).gameObject.SetActive(true);
                        MSMgr.ins.ui.gameObject.SetActive(true);
                        MSMgr.ins.HandleEvent();
                    }; ;
                    break;
                case 3:
                    MSMgr.ins.scene.GetComponent<New_AniEvent>().Area3_StartAni_CB = () =>
                    {
                        MSMgr.ins.scene.GetChild(0).GetChild(Global.ins.data.CurAreaIndex - 1).gameObject.SetActive(true);
                        MSMgr.ins.ui.gameObject.SetActive(true);
                        MSMgr.ins.HandleEvent();
                    }; ;
                    break;
                case 4:
                    // Area 4 has no intro: a toast is shown and the UI returns with its play and
                    // event buttons, with no call to HandleEvent.
                    Debug.Log("暂未制作");
                    New_Toast.CreateToast("后边没了");
                    MSMgr.ins.ui.gameObject.SetActive(true);
                    MSMgr.ins.ui.ShowPlayBtn(true);
                    MSMgr.ins.ui.ShowEventBtn(true);
                    break;
                default:
                    Debug.Log("没有这种区域的开头动画");
                    break;
            }
        };
        if (area == 4) Utils.DelayDo(Utils.AniTime(anim, aniName), handle); else handle();
    }
}
