/*
 * On click, the child "tip" pops in with a scale tween, stays visible for about 2.5 seconds, and
 * then hides again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SettleBuffTip : MonoBehaviour
{
    void Start()
    {
        var btn = GetComponent<Button>();
        var tip = transform.Find("tip");
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(()=>{
            tip.gameObject.SetActive(true);
            // Killing running tweens lets a repeated click restart the pop-in without an earlier
            // hide callback firing.
            tip.DOKill();
            tip.localScale = Vector3.zero;
            tip.DOScale(1,0.5f).SetEase(Ease.OutBack).OnComplete(()=>{
                // Tweening to the scale it already has simply waits 2.5 seconds before hiding.
                tip.DOScale(1,2.5f).OnComplete(()=>{
                    tip.gameObject.SetActive(false);
                });
            });
        });
    }
}
