/*
 * Plays a one-shot rising coin popup, then destroys the object. It rises one unit while growing
 * from zero scale over half a second. It then drifts 0.7 more from where it stopped while its
 * child sprite fades over 1.5 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class MoneyUpAnima : MonoBehaviour
{
    private SpriteRenderer sprite;

    void Start()
    {
        Anima();
    }

    private void Anima()
    {
        sprite = transform.Find("sprite").GetComponent<SpriteRenderer>();
        transform.DOMove(transform.position + Vector3.up * 1f, 0.5f).SetEase(Ease.Linear);
        transform.DOScale(0, 0.5f).From().SetEase(Ease.Linear).
            OnComplete(()=> {
                transform.DOMove(transform.position + Vector3.up * 0.7f, 1.5f).SetEase(Ease.Linear);
                sprite.DOFade(0, 1.5f).SetEase(Ease.Linear).OnComplete(()=>
                {
                    Destroy(gameObject);
                });
             });
    }
}
