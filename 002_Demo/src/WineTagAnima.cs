/*
 * While the pointer is held, jitters the decal found in Start: each cycle picks a 0.2–0.3 s
 * duration, tweens radius and angle toward random targets in 0.025–0.027 and ±18, and waits that
 * long before the next cycle.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PaintIn3D;
using UnityEngine;
using Color = UnityEngine.Color;

public class WineTagAnima : MonoBehaviour
{
    private P3dPaintDecal decal;

    // Start is called before the first frame update
    void Start()
    {
        decal = GetComponent<P3dPaintDecal>();
        StartCoroutine("Anima");
    }

    IEnumerator Anima()
    {
        while (true)
        {
            if (Input.GetMouseButton(0))
            {
                float time = Random.Range(0.2f, 0.3f);

                // Start values are random too, so radius and angle jump at each cycle's start
                // rather than continuing.
                float radius = Random.Range(0.025f, 0.027f);
                DOTween.To(() => radius, x => radius = x, Random.Range(0.025f, 0.027f), time).OnUpdate(delegate
                {
                    decal.Radius = radius;
                });

                float angle = Random.Range(-18f, 18f);
                DOTween.To(() => angle, x => angle = x, Random.Range(-18f, 18f), time).OnUpdate(delegate
                {
                    decal.Angle = angle;
                });
                yield return new WaitForSeconds(time);
            }



            yield return null;
        }
    }
}
