/*
 * When a collider named "m" enters the trigger, this stops its parent's tweens, disables it,
 * nudges it slightly down and has its HairGo swap hair objects.
 */
using DG.Tweening;
using UnityEngine;

public class HairChange : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "m")
        {
            other.transform.parent.DOKill();
            other.GetComponent<Collider>().enabled = false;
            other.transform.DOLocalMove(other.transform.localPosition + Vector3.down * 0.0035f, 0.1f);
            other.GetComponent<HairGo>().ChangeJoint3();
        }
    }
}
