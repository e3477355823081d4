/*
 * Runs a pin-throwing round with one pin for each circle. The pins and circles are paired by index
 * in two lists. CreateCtr queues the pins, moves the first one to the throwing spot and highlights
 * the first circle. Once a caller sets canCtr, PlayerCtr reads a mouse swipe and either tweens the
 * head pin onto the head circle or hands it to New_Pin.FreeDrop. Both paths end in DropComplete.
 * DropComplete removes the head pair, slides the remaining pins forward, re-enables input and
 * reports to cb.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class New_AcuCtr
{
    /// <summary>
    /// Set to 1 in CreateCtr and not assigned anywhere else in this class.
    /// </summary>
    public int gameType { get; private set; }
    private Transform scene;
    public bool canCtr { get; set; }
    private System.Action cb;
    private List<New_AcuCircle> points;
    private List<Transform> pins = new List<Transform>();
    /// <summary>
    /// Holds the press position while a swipe is tracked. It is cleared only after a release that
    /// passes the 5-pixel check.
    /// </summary>
    private Vector3? startPos;
    public static New_AcuCtr CreateCtr(List<New_AcuCircle> points, System.Action cb, Transform scene)
    {
        New_AcuCtr ctr = new New_AcuCtr();
        ctr.gameType = 1;
        ctr.canCtr = false;
        ctr.cb = cb;
        // The list is copied, so the RemoveAt calls in DropComplete shrink only this controller's
        // list and not the caller's. pins[i] always belongs to points[i].
        ctr.points = new List<New_AcuCircle>(points);
        ctr.scene = scene;
        for (int i = 0; i < points.Count; i++)
        {
            ctr.CreateObj(i);
        }
        // Only the head pin moves to the throwing spot; the others stay in the queue laid out by
        // CreateObj.
        ctr.pins[0].transform.position = new Vector3(-0.020f, -0.682f, 1.3685f);
        points[0].CtrCircle(true);
        return ctr;
    }

    private void CreateObj(int i)
    {
        GameObject obj = Utils.LoadPrefabs("PinMode/Pin");
        // Pin i gets x = -0.02 - 0.01·i, so pin 0 is at -0.02 and pin 2 at -0.04. Its z sits 0.005
        // short of the throwing spot.
        obj.transform.position = new Vector3(-0.01f * 2 - 0.01f * i, -0.682f, 1.3685f - 0.005f);
        pins.Add(obj.transform);
    }

    public void PlayerCtr()
    {
        // canCtr starts false and is cleared during each throw, so input is ignored until a caller
        // or DropComplete's tweens set it.
        if (!canCtr)
        {
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            startPos = Input.mousePosition;
        }
        // A release counts as a swipe only if the pointer moved more than 5 pixels since the
        // press.
        if (Input.GetMouseButtonUp(0) && startPos.HasValue && Vector3.Distance(startPos.Value, Input.mousePosition) > 5)
        {
            Vector3 swipe = Input.mousePosition - startPos.Value;
            float speed = Vector3.Distance(swipe, Vector3.zero);
            Vector3 xz = points[0].transform.position - pins[0].transform.position;
            // Compares the screen swipe (x,y) with the world direction from the pin to the circle
            // on x,z. The angle is unsigned, from 0 to 180.
            float inputAngle = Vector2.Angle(swipe, new Vector2(xz.x, xz.z));
            // Blocks further swipes until DropComplete's slide tweens set canCtr back.
            canCtr = false;
            if (inputAngle <= 10)
            {
                // The landing point is jittered by up to 0.01 in x, on the side the swipe went,
                // and by ±0.01 in z.
                float randomX = swipe.x >= 0f ? Random.Range(0, 0.01f) : Random.Range(-0.01f ,0);
                Vector3 pinPos = points[0].transform.position + new Vector3(randomX, 0, Random.Range(-0.01f, 0.01f));
                pins[0].transform.DORotate(Vector3.zero, 0.5f).SetEase(Ease.InQuint);
                pins[0].transform.DOMoveX(pinPos.x, 0.5f).SetEase(Ease.Linear);

                pins[0].transform.DOMoveY(pinPos.y, 0.5f).SetEase(Ease.InQuint);
                // All three axis tweens last 0.5 s with different eases. Only the Z tween's
                // completion calls DropComplete.
                pins[0].transform.DOMoveZ(pinPos.z, 0.5f).SetEase(Ease.OutQuad).OnComplete(DropComplete);
            }
            else
            {
                // The sign comes from swipe.x, so a 30° miss swiped to the left is passed as -30.
                pins[0].GetComponent<New_Pin>().FreeDrop(inputAngle * (swipe.x > 0? 1 : -1), speed, DropComplete);
            }
            startPos = null;
        }
    }

    private static void DoMoveToPos(Transform trans, System.Action cb, Vector3 pos)
    {
        trans.DOMove(pos, 0.3f).OnComplete(()=> cb?.Invoke());
    }

    /// <summary>
    /// Removing the head pair makes index 0 the next target. If no pins remain, the loop is
    /// skipped, canCtr stays false and the round ends. cb runs at once, before the slide tweens
    /// finish.
    /// </summary>
    private void DropComplete()
    {
        points[0].isDone = true;
        points[0].CtrCircle(false);
        points.RemoveAt(0);
        pins.RemoveAt(0);
        for (int i = 0; i < pins.Count; i++)
        {
            if (i == 0)
            {
                // The next circle is highlighted only while a pin remains to throw at it.
                points[0].CtrCircle(true);
            }
            int index = i;
            // Remaining pin 0 goes to x -0.02 with the full z, which is the throwing spot. The
            // others keep the queue offset. Each tween's completion sets canCtr to true.
            DoMoveToPos(pins[i].transform, ()=> canCtr = true, new Vector3(-0.01f * 2 - 0.01f * index, -0.682f, 1.3685f - 0.005f * (i==0 ? 0 : 1)));
        }
        cb();
    }
}
