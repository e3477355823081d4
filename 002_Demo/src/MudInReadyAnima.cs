/*
 * On enable, slides the car child in from 150 units to the right onto local (0, -3, 0) over one
 * second. Disabling kills the tween and snaps the car back to that spot.
 */
using UnityEngine;
using DG.Tweening;

public class MudInReadyAnima : MonoBehaviour
{
    void OnEnable()
    {
        Transform car = transform.Find("car");
        car.DOKill();
        car.localPosition = new Vector3(0, -3f, 0);
        car.DOLocalMove(car.localPosition + Vector3.right * 150, 1f).From();
    }

    private void OnDisable()
    {
        Transform car = transform.Find("car");
        car.DOKill();
        car.localPosition = new Vector3(0, -3f, 0);
    }
}
