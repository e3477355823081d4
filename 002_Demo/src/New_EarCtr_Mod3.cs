/*
 * Laser tool controller: vertical drags push it along its forward axis within z −0.0125 to 0.017,
 * and horizontal drags turn its child about z, limited to ±90 degrees.
 */
using UnityEngine;
using DG.Tweening;

public class New_EarCtr_Mod3 : New_EarCtr
{
    Vector3? lastMousePos;

    public New_EarCtr_Mod3(Transform moveObj)
    {
        this.moveObj = moveObj;
        moveObj.position = new Vector3(0.12f, 0f, 0.017f);
        moveObj.eulerAngles = new Vector3(-85f, 0f, 0f);
        moveObj.DOMove(new Vector3(0.12f, -0.136f, 0.017f), 0.5f).OnComplete(() =>
        {
            canCtr = true;
        });
    }

    public override void PlayerCtr()
    {
        if (!canCtr) return;
        if (Input.GetMouseButton(0))
        {
            if (lastMousePos.HasValue)
            {
                // The drag step is last minus current mouse position, scaled by frame time, so
                // dragging up gives a negative y.
                Vector2 ipt = (lastMousePos.Value - Input.mousePosition) * Time.deltaTime;
                if ((ipt.y > 0f && moveObj.position.z < 0.017f) || (ipt.y < 0f && moveObj.position.z > -0.0125f))
                {
                    moveObj.position += moveObj.forward * ipt.y / 30f;
                }
                // A horizontal drag turns the child 15 degrees per unit of frame-scaled delta.
                float angle = moveObj.GetChild(0).eulerAngles.z + ipt.x * 15f;
                // Euler angles read back in the range 0 to 360, so 350 becomes −10 before
                // clamping. Without this, a small left turn would clamp to 90.
                angle = angle > 180f ? angle - 360f : angle;
                angle = Mathf.Clamp(angle, -90f, 90f);
                moveObj.GetChild(0).eulerAngles = new Vector3(moveObj.GetChild(0).eulerAngles.x, moveObj.GetChild(0).eulerAngles.y, angle);
            }
            lastMousePos = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0))
        {
            lastMousePos = null;
        }
    }

    public override float EndUse()
    {
        float time = 0.5f;
        canCtr = false;
        // The tool returns to its raised start pose before it is destroyed.
        moveObj.DOMove(new Vector3(0.12f, 0f, 0.017f), time).OnComplete(() =>
        {
            GameObject.Destroy(moveObj.gameObject);
        });
        return time;
    }
}
