/*
 * Places a screen-space guide over a world pit, pulses two rings once, and loops a finger swipe
 * every 2 s. SetPit must be called before Guide, because OnGuide reads pit.position. Guide caches
 * the child UI parts; OnGuide resets them, positions the guide and starts the FingerAnima
 * coroutine, which OnDisable stops.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PoxGuide : MonoBehaviour
{
    private Transform pit;

    private Transform finger;

    private Image fingerImage;

    private Image arrowImage;

    private Image ring1;

    private Image ring2;

    private Vector3 fingerInitPos;

    public void Guide()
    {
        gameObject.SetActive(true);
        finger = transform.Find("finger");
        ring1 = transform.Find("ring").Find("1").GetComponent<Image>();
        ring2 = transform.Find("ring").Find("2").GetComponent<Image>();

        fingerImage = finger.Find("finger").GetComponent<Image>();
        arrowImage = finger.Find("arrow").GetComponent<Image>();

        OnGuide();
    }

    private void OnGuide()
    {
        // Runs before fingerInitPos is read, so on the first call the finger goes to the zero
        // vector until FingerAnima resets it.
        Init();

        // Projects the pit's world position to screen pixels and moves this UI element there.
        transform.position = Camera.main.WorldToScreenPoint(pit.position);

        fingerInitPos = transform.Find("initPos").localPosition;

        ring1.transform.DOScale(0, 1f).From();

        ring2.transform.DOScale(0, 1f).From().SetDelay(0.1f);

        // Each ring fades in over 0.5 s, then fades out over 0.5 s, once; ring2's scale-in starts
        // 0.1 s later.
        ring1.DOFade(1, 0.5f).OnComplete(() => { ring1.DOFade(0, 0.5f).SetEase(Ease.Linear); }).SetEase(Ease.Linear);

        ring2.DOFade(1, 0.5f).OnComplete(() => { ring2.DOFade(0, 0.5f).SetEase(Ease.Linear); });

        StartCoroutine("FingerAnima");
    }

    private void OnDisable()
    {
        StopCoroutine("FingerAnima");
    }

    /// <summary>
    /// One cycle is 0.5 s scale-in, 1 s upward move and 0.5 s fade, which totals the 2 s wait, so
    /// each restart follows the previous fade.
    /// </summary>
    private IEnumerator FingerAnima()
    {
        while (true)
        {
            finger.localScale = Vector3.one;
            finger.localPosition = fingerInitPos;

            fingerImage.color = new Color(1, 1, 1, 0);
            arrowImage.color = new Color(1, 1, 1, 0);

            fingerImage.DOFade(1, 0.5f);
            arrowImage.DOFade(1, 0.5f);

            // From() scales the finger from 1.2 down to 1.
            finger.DOScale(1.2f, 0.5f).From().OnComplete(() =>
            {
                // Moves 100 units up from wherever the finger is when the scale tween completes.
                finger.DOLocalMove(finger.localPosition + Vector3.up * 100, 1).OnComplete(() =>
                {
                    finger.DOScale(1.1f, 0.5f);
                    fingerImage.DOFade(0, 0.5f);
                    arrowImage.DOFade(0, 0.5f);
                });
            });

            yield return new WaitForSeconds(2);
        }
    }

    private void Init()
    {
        ring1.color = new Color(1, 1, 1, 0);
        ring2.color = new Color(1, 1, 1, 0);
        ring1.transform.localScale = Vector3.one;
        ring2.transform.localScale = Vector3.one;

        finger.localPosition = fingerInitPos;
        finger.localScale = Vector3.one;
    }

    public void SetPit(Transform trans)
    {
        pit = trans;
    }
}
