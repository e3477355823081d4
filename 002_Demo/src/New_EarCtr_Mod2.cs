/*
 * Cleaner variant of the drag tool: its mouse handling matches the cutter, but it has its own
 * start and rest poses and a wider z band.
 */
using UnityEngine;
using DG.Tweening;

public class New_EarCtr_Mod2 : New_EarCtr
{
    Vector3? lastMousePos;

    public New_EarCtr_Mod2(Transform moveObj)
    {
        this.moveObj = moveObj;
        // The start pose is also the exit target in EndUse, so the tool leaves the way it came.
        moveObj.position = new Vector3(0.14f, -0.199f, 0.108f);
        moveObj.eulerAngles = new Vector3(-85f, 0f, 0f);
        moveObj.DOMove(new Vector3(0.14f, -0.29f, 0.1f), 0.5f).OnComplete(() =>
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
                // Last minus current mouse position, scaled by frame time, gives the drag step.
                Vector2 ipt = (lastMousePos.Value - Input.mousePosition) * Time.deltaTime;
                // The z band here runs from 0.073 to 0.1; each direction of forward motion is
                // allowed only while z is on the matching side of that band.
                if ((ipt.y > 0f && moveObj.position.z < 0.1f) || (ipt.y < 0f && moveObj.position.z > 0.073f))
                {
                    moveObj.position += moveObj.forward * ipt.y / 30f;
                }
                float x = Mathf.Clamp(moveObj.position.x + ipt.x / 70f, 0.065f, 0.18f);
                // At x 0.14 the child sits at 0, and at x 0.1 it rises 10 × 0.04² = 0.016.
                float y = 10f * (x - 0.14f) * (x - 0.14f);
                moveObj.position = new Vector3(x, moveObj.position.y, moveObj.position.z);
                moveObj.GetChild(0).transform.localPosition = new Vector3(0f, y, 0f);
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
        // Input is disabled before the 0.5 s exit tween, and the object is destroyed when the
        // tween ends.
        moveObj.DOMove(new Vector3(0.14f, -0.199f, 0.108f), time).OnComplete(() =>
        {
            GameObject.Destroy(moveObj.gameObject);
        });
        return time;
    }
}
