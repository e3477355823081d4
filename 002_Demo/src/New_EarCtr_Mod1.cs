/*
 * Drag controller for the Ear_Cut tool: it lowers into place, then mouse drags slide it along its
 * forward axis and sideways, lifting its child along a curve.
 */
using UnityEngine;
using DG.Tweening;

public class New_EarCtr_Mod1 : New_EarCtr
{
    Vector3? lastMousePos;

    public New_EarCtr_Mod1(Transform moveObj)
    {
        this.moveObj = moveObj;
        moveObj.position = new Vector3(0.12f, 0f, 0.105f);
        moveObj.eulerAngles = new Vector3(-85f, 0f, 0f);
        moveObj.DOMove(new Vector3(0.12f, -0.332f, 0.096f), 0.5f).OnComplete(() =>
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
                // The delta is last minus current position, scaled by frame time, so dragging
                // upward gives a negative y.
                Vector2 ipt = (lastMousePos.Value - Input.mousePosition) * Time.deltaTime;
                // Positive y is applied only below z 0.1 and negative y only above z 0.08, which
                // keeps z near that band.
                if ((ipt.y > 0f && moveObj.position.z < 0.1f) || (ipt.y < 0f && moveObj.position.z > 0.08f))
                {
                    moveObj.position += moveObj.forward * ipt.y / 30f;
                }
                float x = Mathf.Clamp(moveObj.position.x + ipt.x / 70f, 0.065f, 0.18f);
                // A parabola with its low point at x 0.14: at the clamp edge 0.065 the child rises
                // 10 × 0.075² ≈ 0.056, and at 0.18 only 0.016.
                float y = 10f * (x - 0.14f) * (x - 0.14f);
                moveObj.position = new Vector3(x, moveObj.position.y, moveObj.position.z);
                moveObj.GetChild(0).transform.localPosition = new Vector3(0f, y, 0f);
            }
            lastMousePos = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0))
        {
            // Clearing on release keeps the next press from jumping by the distance the mouse
            // moved while up.
            lastMousePos = null;
        }
    }

    public override float EndUse()
    {
        float time = 0.5f;
        canCtr = false;
        moveObj.DOMove(new Vector3(0.12f, 0f, 0.105f), time).OnComplete(() =>
        {
            GameObject.Destroy(moveObj.gameObject);
        });
        return time;
    }
}
