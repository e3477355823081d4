/*
 * Opens the scratch popup when a mouse or tap is released on this object, unless the pointer is
 * over UI.
 */
using UnityEngine;

public class ScratchTrigger : MonoBehaviour
{
    private void OnMouseUp()
    {
        if (UIPenetrate.Instance.IsPointerOverUIObject(Input.mousePosition))
        {
            return;
        }
        ScratchManager.Instance.OpenScratchPop();
    }
}
