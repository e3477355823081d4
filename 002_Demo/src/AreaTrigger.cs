/*
 * Turns taps on an area's collider into lock feedback. A release counts as a tap only when the
 * pointer has not moved since the press, the overview camera is active, and the pointer is not
 * over UI. The object's name is mapped to an area label, and AreaUnlockManager is asked whether
 * that label is unlocked. If it is locked, a tip shows the unlock level. The Enter methods switch
 * to a single area's camera and upgrade screen.
 */
using DG.Tweening;
using UnityEngine;

public class AreaTrigger : MonoBehaviour
{
    /// <summary>
    /// Screen position recorded on press; OnMouseUp compares against it so that drags are not
    /// treated as taps.
    /// </summary>
    private Vector3 downPos;

    private void OnMouseDown()
    {
        downPos = Input.mousePosition;
    }

    private void OnMouseUp()
    {
        DevelopManager developManager = DevelopManager.Instance;
        // A release more than 0.01 pixels away from the press counts as a drag. While inViewCamera
        // is false, taps are ignored.
        if (Vector3.Distance(Input.mousePosition, downPos) > 0.01f || !developManager.inViewCamera || UIPenetrate.Instance.IsPointerOverUIObject(Input.mousePosition)) //视角切换期间不可用
        {
            return;
        }

        // An object whose name matches no branch keeps the empty label, which CheckUnlock reports
        // as unlocked, so no tip appears.
        string areaName = "";
        if(this.name == "nicun")
        {
            areaName = "泥皴区";
        }
        else if (this.name == "linyu")
        {
            areaName = "淋浴区";
        }
        else if (this.name == "paozao")
        {
            areaName = "泡澡区";
        }
        else if (this.name == "zuoyu")
        {
            areaName = "坐浴区";
        }
        else if (this.name == "sangna")
        {
            areaName = "桑拿区";
        }
        else if (this.name == "cuozao")
        {
            areaName = "搓背区";
            // Opens the start page immediately. Its label is not in AreaUnlockManager's table, so
            // the lock check below passes and no tip follows.
            developManager.EnterStartPage();
        }
        if (!AreaUnlockManager.Instance.CheckUnlock(areaName))
        {
            // The returned level is 1-based; a label stored at title entry 2 produces the tip
            // "Lv.3 解锁区域".
            int level = AreaUnlockManager.Instance.GetAreaUnlockLevel(areaName);
            TipPop.GenerateTip("Lv." + level + " 解锁区域", 0.5f);

        }
    }

    /// <summary>
    /// Each Enter method passes the same index to ShowUpgradeUi and ChangeUpgradeArea. Clearing
    /// inViewCamera makes OnMouseUp ignore taps until the overview returns.
    /// </summary>
    public void EnterQiantai()
    {
        DevelopManager developManager = DevelopManager.Instance;

        developManager.HideViewCamera();
        // Each Enter method sets its own area's camera to Priority 10, always after HideViewCamera
        // has run.
        developManager.qiantaiCamera.Priority = 10;

        developManager.ShowUpgradeUi(0);
        developManager.inViewCamera = false;
        developManager.ChangeUpgradeArea(0);
    }

    public void EnterLinyu()
    {
        DevelopManager developManager = DevelopManager.Instance;

        developManager.HideViewCamera();
        developManager.linyuCamera.Priority = 10;

        developManager.ShowUpgradeUi(1);
        developManager.inViewCamera = false;
        developManager.ChangeUpgradeArea(1);
    }

    public void EnterPaozao()
    {
        DevelopManager developManager = DevelopManager.Instance;

        developManager.HideViewCamera();
        developManager.paozaoCamera.Priority = 10;

        developManager.ShowUpgradeUi(2);
        developManager.inViewCamera = false;
        developManager.ChangeUpgradeArea(2);
    }

    public void EnterCuozao()
    {
        DevelopManager developManager = DevelopManager.Instance;

        developManager.HideViewCamera();
        developManager.cuozaoCamera.Priority = 10;

        developManager.ShowUpgradeUi(3);
        developManager.inViewCamera = false;
        developManager.ChangeUpgradeArea(3);
    }

    public void EnterZuoyu()
    {
        DevelopManager developManager = DevelopManager.Instance;

        developManager.HideViewCamera();
        developManager.zuoyuCamera.Priority = 10;

        developManager.ShowUpgradeUi(4);
        developManager.inViewCamera = false;
        developManager.ChangeUpgradeArea(4);
    }

    public void EnterSangna()
    {
        DevelopManager developManager = DevelopManager.Instance;

        developManager.HideViewCamera();
        developManager.sangnaCamera.Priority = 10;

        developManager.ShowUpgradeUi(5);
        developManager.inViewCamera = false;
        developManager.ChangeUpgradeArea(5);
    }
}
