/*
 * On enable, resets the car child to local (0, -4, 0) and shakes it endlessly. DOKill runs first
 * so repeated enables do not stack tweens, and disabling restores the position.
 */
using UnityEngine;
using DG.Tweening;

public class MudInFullAnima : MonoBehaviour
{
    private void OnEnable()
    {
        Transform car = transform.Find("car");
        car.DOKill();
        car.localPosition = new Vector3(0, -4f, 0);
        car.DOShakePosition(0.5f, 2.5f, 10, 90, false, true).SetLoops(-1, LoopType.Incremental);
    }

    private void OnDisable()
    {
        Transform car = transform.Find("car");
        car.DOKill();
        car.localPosition = new Vector3(0, -4f, 0);
    }
}
