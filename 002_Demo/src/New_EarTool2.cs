/*
 * Reparents each handled object under the next point of pointGroup and tweens it there, cycling
 * through the points: with three points the order is 0, 1, 2, 0.
 */
using UnityEngine;
using DG.Tweening;

public class New_EarTool2 : New_EarTools
{
    [SerializeField]
    private Transform pointGroup;

    int dirtyIndex;
    public override void Handle(Transform trans)
    {
        trans.parent = pointGroup.GetChild(dirtyIndex);
        trans.DOLocalMove(Vector3.zero, 0.5f);
        dirtyIndex = (int)Mathf.Repeat(dirtyIndex + 1, pointGroup.childCount);
    }
}
