/*
 * Moves a brush that the player drags over a bounded area with the mouse or a touch. Start records
 * the resting position, nudges the brush aside and hides it. StartMove shows it shortly
 * afterwards, tweens it back to rest, then starts the drag coroutine and asks BrushManager to show
 * its progress fill. StopMove ends dragging and slides the brush away to the right. While
 * dragging, each frame offsets the brush from where the press began, clamps it to the manager's
 * bound transforms on X and Z, and takes Y from a downward raycast.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BrushController : MonoBehaviour {
    bool initPos;
    Vector3 brushInitPos;
    void Start () {
        brushInitPos = transform.position;
        // The 0.1 offset gives the tween in StartMoveDelay a short slide back to brushInitPos.
        transform.position += Vector3.right * .1f;
        gameObject.SetActive(false);
    }

    public void StartMove()
    {
        // Invoke works by name, so the string must match StartMoveDelay exactly.
        Invoke("StartMoveDelay",.02f);
    }
    void StartMoveDelay()
    {
        gameObject.SetActive(true);
        transform.DOMove(brushInitPos, .5f).OnComplete(() =>
        {
            // Dragging starts only once the slide-in tween finishes. It is started by name so that
            // StopCoroutine("ControllerMove") can stop it.
            StartCoroutine("ControllerMove");
            if(MainManager.Instance!=null)
                MainManager.BrushInstance.ShowBrushFill();
        });
    }
    public void StopMove()
    {
        StopCoroutine("ControllerMove");
        // The tween waits half a second, then moves the brush 1 unit right over 1.5 seconds.
        transform.DOMove(transform.position + Vector3.right * 1, 1.5f).SetDelay(.5f);
    }
    IEnumerator ControllerMove()
    {
        Vector3 downPos = Vector3.zero;
        Vector3 dragDelta = Vector3.zero;
        Vector3 transPos = Vector3.zero;

        BrushManager managerBrush;
        if (MainManager.Instance != null)  
            managerBrush = MainManager.BrushInstance;
        else
            managerBrush = FindObjectOfType<BrushManager>();
        // The bounds are read once, when the coroutine starts, so BrushManager must already have
        // assigned them in InitMat or GuidePlay.
        Vector3 boundUp = managerBrush.boundUp.position;
        Vector3 boundDown = managerBrush.boundDown.position;
        Vector3 boundLeft = managerBrush.boundLeft.position;
        Vector3 boundRight = managerBrush.boundRight.position;

        bool firstDown = false;
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                downPos = Input.mousePosition;
                transPos = transform.position;
                // initPos is never reset, so only the first press in this component's lifetime
                // snaps the brush to MudGenerate's ray target, and only when that call returns
                // true.
                if (!initPos)
                {
                    initPos = true;
                    if (GameObject.Find("MudGenerate").GetComponent<MudGenerate>().GetRayTargetPoint(ref transPos))
                    {
                        transform.position = transPos;
                    }
                }   
                transform.GetComponentInChildren<ParticleSystem>().Play();
                managerBrush.HideGuide();
                firstDown = true;
            }
            // firstDown keeps a button that is already held when the coroutine starts from
            // dragging before a press has recorded downPos and transPos.
            if(Input.GetMouseButton(0)&&firstDown)
            {
                // For example, a 100 px drag gives 100 × 0.001 × 0.3 = 0.03, which becomes 0.03
                // world units on a 750 px wide screen and 0.015 on a 1500 px one.
                dragDelta = (Input.mousePosition - downPos) * .001f * .3f;
                // The offset is measured from the brush position at the press, not added up each
                // frame. Screen X maps to world X and screen Y maps to world Z.
                Vector3 nextPos = transPos + new Vector3(dragDelta.x * (750f / Screen.width), 0, dragDelta.y * (1334f / Screen.height));
                Vector3 downPoint = GetDownPoint();
                transform.position = new Vector3(Mathf.Clamp(nextPos.x, boundLeft.x,boundRight.x), downPoint.y, Mathf.Clamp(nextPos.z, boundDown.z, boundUp.z));
            }
            if (Input.GetMouseButtonUp(0))
            {
                transform.GetComponentInChildren<ParticleSystem>().Stop();
            }
            yield return null;
        }
    }

    IEnumerator ControllerRotate()
    {
        while (true)
        {
            if(Input.GetMouseButton(0))
            {
                Vector3 downPos = Input.mousePosition;
                yield return null;
                Vector3 dragDelta = Input.mousePosition - downPos;
                transform.RotateAround(Vector3.Cross(new Vector3(-dragDelta.x,0,-dragDelta.y),Vector3.up), .2f);
            }
            yield return null;
        }
    }

    Vector3 GetDownPoint()
    {
        // The ray starts 10 units above the brush and casts 100 units down against the 1 << 12
        // mask. On a miss the current position is returned, so the height stays unchanged.
        Ray ray = new Ray(transform.position + Vector3.up * 10, Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100, 1 << 12))
        {
            return hit.point;
        }
        return transform.position;
    }

    public void GetTongkuTime()
    {

    }

    public void GetMudTime()
    {

    }
}
