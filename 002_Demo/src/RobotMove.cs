/*
 * While enabled, moves the object without end between random points on three segments, each
 * segment given by the first two children of a moveArea child. Disabling it stops the loop and
 * kills the transform's tweens, and enabling it again rereads the areas.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RobotMove : MonoBehaviour {
    public Transform moveArea;
    Transform area1;
    Transform area2;
    Transform area3;
    void OnEnable () {
        area1 = moveArea.GetChild (0);
        area2 = moveArea.GetChild (1);
        area3 = moveArea.GetChild (2);
        StartCoroutine ("StartMove");
    }

    void OnDisable () {
        StopCoroutine ("StartMove");
        DOTween.Kill (transform);
    }

    IEnumerator StartMove () {
        while (true) {
            Vector3 targetPos = GetRandomPos ();
            // Duration is distance / 2, giving a speed of 2 units per second; 6 units takes 3 s.
            // The wait matches it, so the next tween begins as this one ends.
            float time = Vector3.Distance (targetPos, transform.position) / 2;
            transform.DOMove (targetPos, time).SetEase (Ease.Linear);
            yield return new WaitForSeconds (time);
        }
    }

    Vector3 GetRandomPos () {
        List<Transform> areaList = new List<Transform> ();
        areaList.Add (area1);
        areaList.Add (area2);
        areaList.Add (area3);
        Transform area = areaList[Random.Range (0, 3)];

        Vector3 p1 = area.GetChild (0).position;
        Vector3 p2 = area.GetChild (1).position;
        // Random point on the segment from p1 to p2.
        return p1 + (p2 - p1) * Random.Range (0, 1f);

    }
}
