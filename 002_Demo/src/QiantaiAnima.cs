/*
 * At start, fires one random Animator trigger, named "1" through animaCount.
 */
using DG.Tweening;
using UnityEngine;

public class QiantaiAnima : MonoBehaviour {
    Animator animator;
    public int animaCount;

    void Start () {
        animator = GetComponent<Animator> ();
        int index = Random.Range (1, animaCount + 1);
        animator.SetTrigger (index.ToString ());
    }
}
