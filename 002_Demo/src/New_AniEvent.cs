/*
 * Holds the methods that the scene's animation clips call as events, plus the callback fields that
 * AniControl.StartAreaAni fills in. The area intro methods switch the player models between moving
 * and Idle, open the TalkUI dialogue with the area's lines, and when it closes invoke the stored
 * callback so the area and UI are shown again; area 1 first fires AreaStartAni_1_2 after its talk
 * and invokes its callback from Area1_StartAni_End. The slot methods set Walk, Work, Idle and
 * Stand on serialized models or toggle objects chosen by saved event status.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 动画事件
/// </summary>
public class New_AniEvent : MonoBehaviour
{
    [SerializeField] private GameObject BtnAni_Customer;

    [SerializeField] private GameObject Area1_StartAni_Player;
    /// <summary>
    /// Assigned by AniControl.StartAreaAni(1) and invoked in Area1_StartAni_End; Invoke is called
    /// without a null check, so that assignment must come first.
    /// </summary>
    public System.Action Area1_StartAni_ToTalkCB;

    /// <summary>
    /// Assigned by StartAreaAni(2) and invoked when the area 2 intro dialogue closes.
    /// </summary>
    public System.Action Area2_StartAni_CB;
    [SerializeField] private GameObject area2_Player;
    [SerializeField] private GameObject area3_Player;

    /// <summary>
    /// Assigned by StartAreaAni(3) and invoked when the area 3 intro dialogue closes.
    /// </summary>
    public System.Action Area3_StartAni_CB;

    [SerializeField] private GameObject Area1_Slot5_2;
    [SerializeField] private GameObject Area1_Slot5_2_1;
    [SerializeField] private GameObject Area1_Slot7_2;
    [SerializeField] private GameObject landlord;
    [SerializeField] private GameObject robber;
    [SerializeField] private GameObject Area3_Slot2_1;
    [SerializeField] private GameObject Area3_Slot4_2;
    [SerializeField] private GameObject Area3_Slot6_1;
    [SerializeField] private GameObject Area3_Slot6_2;

    public void PlayeBtnAni()
    {
        BtnAni_Customer.GetComponent<Animator>().SetBool("Idle", true);
    }

    public void Area2_StartAni_Camera()
    {
        // Moves the camera over one second, then sets the same position exactly when the tween
        // completes.
        Camera.main.transform.DOMove(new Vector3(45.700f, 78.700f, 52.600f), 1f).OnComplete(() =>
        {
            Camera.main.transform.position = new Vector3(45.700f, 78.700f, 52.600f);
        });
    }

    public void Area3_StartAni_Camera()
    {
        Camera.main.transform.DOMove(new Vector3(34.300f, 78.700f, 28.300f), 1f).OnComplete(() =>
        {
            Camera.main.transform.position = new Vector3(34.300f, 78.700f, 28.300f);
        });
    }

    /// <summary>
    /// Holds the player in Idle during the talk; when the dialogue closes the scene Animator gets
    /// AreaStartAni_1_2 and the player leaves Idle.
    /// </summary>
    public void Area1_StartAni_ToTalk()
    {
        Area1_StartAni_Player.GetComponent<Animator>().SetBool("Idle", true);
        var talk = Utils.LoadPrefabs("TalkUI").GetComponent<TalkControl>();
        talk.Init(Utils.Area1_StartTalk, () =>
        {
            MSMgr.ins.scene.GetComponent<Animator>().SetTrigger("AreaStartAni_1_2");
            Area1_StartAni_Player.GetComponent<Animator>().SetBool("Idle", false);
        });
    }

    public void Area1_StartCamera()
    {
        // The completion callback passed here does nothing.
        Camera.main.GetComponent<New_CameraAni>().PlayerAni("Area1_StartCamera", () => { });
    }

    public void Area1_StartCamera2()
    {
        Camera.main.GetComponent<New_CameraAni>().PlayerAni("Area1_StartCamera2", () => { });
    }

    public void Area1_StartAni_ToMove()
    {
        Area1_StartAni_Player.GetComponent<Animator>().SetBool("Idle", false);
    }

    /// <summary>
    /// Hides the intro player before calling the callback that re-shows area 1 and the UI.
    /// </summary>
    public void Area1_StartAni_End()
    {
        Area1_StartAni_Player.SetActive(false);
        Area1_StartAni_ToTalkCB.Invoke();
    }

    public void Area2_StartAni_Start()
    {
        area2_Player.GetComponent<Animator>().SetBool("Idle", false);
    }

    /// <summary>
    /// The dialogue's close callback runs Area2_StartAni_CB first and only then hides the intro
    /// player.
    /// </summary>
    public void Area2_StartAni_End()
    {
        area2_Player.GetComponent<Animator>().SetBool("Idle", true);
        var talk = Utils.LoadPrefabs("TalkUI").GetComponent<TalkControl>();
        talk.Init(Utils.Area2_StartTalk, () =>
        {
            Area2_StartAni_CB.Invoke();
            area2_Player.SetActive(false);
        });
    }

    public void Area3_StartAni_Start()
    {
        area3_Player.GetComponent<Animator>().SetBool("Idle", false);
    }

    /// <summary>
    /// Same order as the area 2 end: callback, then the player is hidden.
    /// </summary>
    public void Area3_StartAni_End()
    {
        area3_Player.GetComponent<Animator>().SetBool("Idle", true);
        var talk = Utils.LoadPrefabs("TalkUI").GetComponent<TalkControl>();
        talk.Init(Utils.Area3_StartTalk, () =>
        {
            Area3_StartAni_CB.Invoke();
            area3_Player.SetActive(false);
        });
    }

    /// <summary>
    /// Shows the companion object before the model receives the Walk trigger.
    /// </summary>
    public void Area1_Slot5_2_Ani()
    {
        Area1_Slot5_2_1.SetActive(true);
        Area1_Slot5_2.GetComponent<Animator>().SetTrigger("Walk");
    }

    public void Area1_Slot7_2_Ani1()
    {
        Area1_Slot7_2.GetComponent<Animator>().SetBool("Work", true);
    }

    public void Area1_Slot7_2_Ani2()
    {
        Area1_Slot7_2.GetComponent<Animator>().SetBool("Work", false);
    }

    public void Area2_Slot4_2_Ani()
    {
        landlord.GetComponent<Animator>().SetBool("Walk", true);
    }

    public void Area2_Slot8_2_Ani()
    {
        robber.GetComponent<Animator>().SetBool("Walk", true);
    }

    /// <summary>
    /// Uses the area 1, slot 9 status as the child index, the same lookup AniControl uses for the
    /// area 2, slot 6 before state; this hides the object and Area2_Slot6_2_Ani shows it again.
    /// </summary>
    public void Area2_Slot6_1_Ani()
    {
        int index = Global.ins.data.GetEventStatus(1, 9);
        MSMgr.ins.GetSceneSlot(1, 9).GetChild(index).GetChild(0).GetChild(0).gameObject.SetActive(false);
    }

    public void Area2_Slot6_2_Ani()
    {
        int index = Global.ins.data.GetEventStatus(1, 9);
        MSMgr.ins.GetSceneSlot(1, 9).GetChild(index).GetChild(0).GetChild(0).gameObject.SetActive(true);
    }

    public void Area3_Slot2_Ani1()
    {
        Area3_Slot2_1.GetComponent<Animator>().SetBool("Work", true);
    }

    public void Area3_Slot2_Ani2()
    {
        Area3_Slot2_1.GetComponent<Animator>().SetBool("Work", false);
    }

    public void Area3_Slot4_Ani2()
    {
        Area3_Slot4_2.GetComponent<Animator>().SetBool("Idle", true);
    }

    public void Area3_Slot6_Ani1()
    {
        Area3_Slot6_1.GetComponent<Animator>().SetBool("Walk", false);
    }

    public void Area3_Slot6_Ani2()
    {
        Area3_Slot6_2.GetComponent<Animator>().SetBool("Stand", true);
    }

    /// <summary>
    /// Uses the same status n as AniControl: child n - 1 under slot 8's event child 1, whose first
    /// child is turned off and second turned on.
    /// </summary>
    public void Area3_Slot8_Ani2()
    {
        int index = Global.ins.data.GetEventStatus(3, 1);
        var trans = MSMgr.ins.GetSceneSlot(3, 8, 1).GetChild(index - 1);
        trans.GetChild(0).gameObject.SetActive(false);
        trans.GetChild(1).gameObject.SetActive(true);
    }
}
