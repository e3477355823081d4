using DG.Tweening;
using PaintIn3D;
using System.Collections;
using UnityEngine;

public class CuppingPoint : MonoBehaviour
{

    private void Start()
    {
        // Points start hidden and are switched on only when chosen as a target.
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
            var myValue2 = 40f;
            float time1 = 0.8f;
            float time2 = 0.8f;
            DOTween.To(() => myValue2, (float x) => myValue2 = x, 100f, time1).OnUpdate(() =>
            {
                // The alpha pulses 40 → 100 → 40 out of 255, roughly 0.16 to 0.39, once every 1.6
                // s.
                sphere.Color = new Color(1f, 1f, 1f, myValue2 / 255);
            }).OnComplete(() =>
            {
                DOTween.To(() => myValue2, (float x) => myValue2 = x, 40f, time2).OnUpdate(() =>
                {
                    sphere.Color = new Color(1f, 1f, 1f, myValue2 / 255);
                });
            });
            yield return new WaitForSeconds(time1 + time2);
        }
    }
}
