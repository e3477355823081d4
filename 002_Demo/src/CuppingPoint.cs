/*
 * Keeps an acupoint hidden until it is chosen, then pulses its paint sphere's alpha for as long as
 * it stays active.
 */
using DG.Tweening;
using PaintIn3D;
using System.Collections;
using UnityEngine;

public class CuppingPoint : MonoBehaviour
{

    private void Start()
    {
        // Start runs once, on the first active frame, and hides the point; activating it again
        // later runs OnEnable, not Start.
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // A chosen point pulses while it is shown.
        StartCoroutine(ChangeColor());
    }

    private IEnumerator ChangeColor()
    {
        var sphere = GetComponent<P3dPaintSphere>();
        while (true)
        {
            // Alpha goes from 40 to 100 and back on a 0 to 255 scale, so opacity pulses between
            // about 0.16 and 0.39 every 1.6 s.
            var alpha = 40f;
            float riseTime = 0.8f;
            float fallTime = 0.8f;
            DOTween.To(() => alpha, (float x) => alpha = x, 100f, riseTime).OnUpdate(() =>
            {
                sphere.Color = new Color(1f, 1f, 1f, alpha / 255);
            }).OnComplete(() =>
            {
                DOTween.To(() => alpha, (float x) => alpha = x, 40f, fallTime).OnUpdate(() =>
                {
                    sphere.Color = new Color(1f, 1f, 1f, alpha / 255);
                });
            });
            yield return new WaitForSeconds(riseTime + fallTime);
        }
    }
}
