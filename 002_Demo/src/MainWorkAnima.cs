/*
 * Pulses the object between scale 1 and 1.25, 1.5 s each way, while enabled, and restores the
 * scale on disable.
 */
using DG.Tweening;
using UnityEngine;

//工作动画
public class MainWorkAnima : MonoBehaviour
{
   private void OnEnable()
    {
        transform.localScale = Vector3.one;
        transform.DOScale(1.25f, 1.5f).SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDisable()
    {
        transform.DOKill();
        transform.localScale = Vector3.one;  
    }
}
