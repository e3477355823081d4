/*
 * Drives one cup through its whole turn. The manager calls OnSelect, which flies the cup to the
 * shared target pose and then starts CuppingMove, so the player drags it within the manager's
 * bounds while its height follows the ground beneath it. Touching a shown acupoint trigger snaps
 * the cup onto it and starts PaintRing, a pulsing decal, while CheckPaintRing waits for a click
 * timed to the small part of the pulse. A good click plays the knife, sets the cup onto the
 * surface and hands control back to the manager, which selects the next cup and finally calls End
 * on each cup.
 */
using DG.Tweening;
using Easy.Kit;
using MoreMountains.NiceVibrations;
using PaintIn3D;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 拔罐点控制器
/// </summary>
public class CuppingController : MonoBehaviour
{
    /// <summary>
    /// Ground hit under the cup once it reached the target pose; the baseline for height following
    /// in CuppingMove and the fallback when the down ray in GetDownPoint hits nothing.
    /// </summary>
    private Vector3 initDownPoint;
    private Transform targetPos;
    /// <summary>
    /// Set once the cup is being placed; ends the ring loop and stops radius tweens that are still
    /// running from writing to the decal.
    /// </summary>
    private bool ringFinish;
    /// <summary>
    /// True after this cup has been placed, so OnSelect ignores it from then on.
    /// </summary>
    private bool selfFinish;
    /// <summary>
    /// Position of the hit point's Paint child, where GenerateClear later spawns the clear effect.
    /// </summary>
    private Vector3 yuqingPos = Vector3.zero;
    /// <summary>
    /// Effect on the hit point, cached in OnTriggerEnter and played by End, so End expects this cup
    /// to have reached a point.
    /// </summary>
    private ParticleSystem fx5;
    private bool mouseDownFinish;//声明变量，点击后才开声触碰穴位

    public AnimationCurve cuppingUpEase;//罐子抬起曲线

    private void OnMouseDown()
    {
    }

    public void OnSelect()
    {
        // Returns early if another cup is already in hand or this cup is already placed.
        if (MainManager.CuppingInstance.inController || selfFinish)
        {
            return;
        }
        targetPos = MainManager.CuppingInstance.targetPos;
        transform.DOLocalMove(targetPos.localPosition, 0.5f);
        // Only after the 0.5 s move and turn finish does the cup record its ground baseline, start
        // dragging and accept triggers.
        transform.DOLocalRotate(targetPos.localEulerAngles, 0.5f).OnComplete(() =>
        {
            initDownPoint = GetDownPoint();
            StartCoroutine("CuppingMove");
            transform.Find("Paint").gameObject.SetActive(true);
            mouseDownFinish = true;
        });
        // The manager bookkeeping runs at once, not after the tween: the cup leaves the waiting
        // list, the pick count rises so CheckMove may slide the waiting cups forward, and the
        // guide moves from step 0 to step 1.
        MainManager.CuppingInstance.inController = true;
        MainManager.CuppingInstance.RemoveList(gameObject);
        MainManager.CuppingInstance.accuCount++;
        MainManager.CuppingInstance.CheckMove();
        MainManager.CuppingInstance.HideGuide(0);
        MainManager.CuppingInstance.ShowGuide(1);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!mouseDownFinish)
        {
            return;
        }
        // Only colliders whose name starts with point count; other triggers are ignored.
        if (other.name.StartsWith("point"))
        {
            yuqingPos = other.transform.Find("Paint").position;
            GameObject target = other.gameObject;
            // Removing the point's collider and the cup's own collider keeps this contact from
            // firing again, and stopping CuppingMove keeps the drag from pulling the cup off the
            // point during the snap.
            Destroy(other);
            Destroy(gameObject.GetComponent<Collider>());
            StopCoroutine("CuppingMove");
            transform.DOMove(other.transform.position, 0.4f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                transform.Find("Paint").gameObject.SetActive(false);
                target.transform.Find("fx1").GetComponent<ParticleSystem>().Play();
                MMVibrationManager.Haptic(HapticTypes.MediumImpact);
                // fx5 is kept here for End to play.
                fx5 = target.transform.Find("fx5").GetComponent<ParticleSystem>();
                StartCoroutine(PaintRing(target.transform.Find("PaintRing").GetComponent<P3dPaintDecal>()));
            });
            MainManager.CuppingInstance.ShowGuide(2);
        }
    }

    private IEnumerator PaintRing(P3dPaintDecal decal)
    {
        decal.gameObject.SetActive(true);
        StartCoroutine(CheckPaintRing(decal));
        while (true)
        {
            // Each 1.6 s cycle tweens the radius linearly from 0.04 down to 0.015 in 0.8 s and
            // back in 0.8 s. A click passes at radius 0.02 or less, reached 0.64 s into the
            // shrink, so the window is about 0.16 s on each side of the smallest radius, 0.32 s
            // per cycle.
            var radius = 0.04f;
            float shrinkTime = 0.8f;
            float growTime = 0.8f;
            DOTween.To(() => radius, (float x) => radius = x, 0.015f, shrinkTime).OnUpdate(() =>
            {
                if (!ringFinish)
                {
                    decal.Radius = radius;
                }
            }).OnComplete(() =>
            {
                DOTween.To(() => radius, (float x) => radius = x, 0.04f, growTime).OnUpdate(() =>
                {
                    if (!ringFinish)
                    {
                        decal.Radius = radius;
                    }
                }).SetEase(Ease.Linear);
            }).SetEase(Ease.Linear);
            // The loop ends on the first pass after ringFinish is set; the tweens already started
            // keep running but no longer write the radius.
            if (ringFinish)
            {
                break;
            }
            yield return new WaitForSeconds(shrinkTime + growTime);
        }
    }

    private IEnumerator CheckPaintRing(P3dPaintDecal decal)
    {
        while (true)
        {
            // Checks once per frame. Every click hides guide 2, and a miss shakes the camera and
            // shows a tip while the loop keeps waiting.
            if (Input.GetMouseButtonDown(0))
            {
                MainManager.CuppingInstance.HideGuide(2);
                if (decal.Radius <= 0.02f)
                {
                    decal.gameObject.SetActive(false);
                    decal.transform.parent.Find("Paint").gameObject.SetActive(false);
                    decal.transform.parent.Find("fx2").GetComponent<ParticleSystem>().Play();
                    MMVibrationManager.Haptic(HapticTypes.MediumImpact);
                    //放刀片cut
                    var knife = transform.Find("knife");
                    knife.gameObject.SetActive(true);
                    var path = transform.Find("knifePath");
                    Vector3[] outPoints = new Vector3[path.childCount];
                    Vector3[] backPoints = new Vector3[path.childCount];
                    for (int i = 0; i < outPoints.Length; i++)
                    {
                        // outPoints runs the knife path from the last child to the first and
                        // backPoints from first to last, so the blade goes out one way and comes
                        // back along the same points.
                        outPoints[i] = path.GetChild(path.childCount - i - 1).position;
                        backPoints[i] = path.GetChild(i).position;
                    }
                    knife.Find("knife").DOLocalRotate(Vector3.zero, 0.5f);
                    knife.DOPath(outPoints, 0.65f, PathType.Linear, PathMode.Full3D, 10).OnComplete(()=> 
                    {
                        knife.Find("knife").DOLocalRotate(knife.Find("target").localEulerAngles, 0.5f).OnComplete(() =>
                        {

                        });
                        // After the outward path the blade turns to the target child's angle while
                        // the knife spins a full turn about its local z in 0.45 s, then runs back
                        // along backPoints and is hidden.
                        knife.DOLocalRotate(knife.localEulerAngles + new Vector3(0, 0, 360), 0.45f, RotateMode.LocalAxisAdd).OnComplete(() =>
                        {
                            knife.DOPath(backPoints, 0.65f, PathType.Linear, PathMode.Full3D, 10).SetEase(Ease.Linear).OnComplete(() =>
                            {
                                knife.gameObject.SetActive(false);
                            });
                            knife.Find("knife").DOLocalRotate(new Vector3(0, -30, 0), 0.5f);
                        }).SetEase(Ease.Linear);
                    });
                    // Waits 1.3 s after starting the knife before setting the cup down.
                    yield return new WaitForSeconds(1.3f);
                    //放罐子
                    ringFinish = true;
                    var sphere = transform.Find("Sphere");
                    // The cup is lowered onto the ground hit under it, raised by its distance to
                    // its enter child, with an InBack ease over 0.9 s. On landing the sphere grows
                    // from zero and rises 0.05 into place, every animator still present gets the
                    // tongku trigger, and the clear effect is spawned at yuqingPos.
                    transform.DOMove(GetDownPoint() + Vector3.up * Vector3.Distance(transform.position, transform.Find("enter").position), 0.9f).OnComplete(() =>
                    {
                        MMVibrationManager.Haptic(HapticTypes.MediumImpact);
                        decal.transform.parent.Find("fx4").GetComponent<ParticleSystem>().Play();
                        sphere.gameObject.SetActive(true);
                        sphere.DOScale(0f, 1f).From().SetEase(Ease.Linear);
                        sphere.DOLocalMove(sphere.localPosition + Vector3.down * 0.05f, 1f).From().SetEase(Ease.Linear);
                        var animators = MainManager.CuppingInstance.animators;
                        Destroy(AudioManager.Instance.PlayAudio("cupIn"), 5f);
                        for (int i = 0; i < animators.Length; i++)
                        {
                            if (animators[i] != null)
                            {
                                animators[i].SetTrigger("tongku");
                                MainManager.Instance.tongkuAudio.Play();
                            }
                        }
                        ComfortManager.Instance.GenerateTip(true);
                        StartCoroutine(GenerateClear(yuqingPos));
                    }).SetEase(Ease.InBack);
                    // Pointing the dir child's up against the surface normal and then tweening the
                    // cup to dir's world rotation tilts the cup to sit along the surface.
                    transform.Find("dir").up = -GetDownNormal();
                    transform.DORotate(transform.Find("dir").eulerAngles, 0.8f);
                    // From here the cup can't be selected again and the manager is free.
                    // finishCount is lowered before SelectNextCupping so the index moves to the
                    // next cup, and CheckEnd runs 1.5 s after that.
                    selfFinish = true;
                    MainManager.CuppingInstance.inController = false;
                    yield return new WaitForSeconds(1.5f);
                    MainManager.CuppingInstance.finishCount--;
                    MainManager.CuppingInstance.SelectNextCupping();
                    yield return new WaitForSeconds(1.5f);
                    MainManager.CuppingInstance.CheckEnd();
                    break;
                }
                else
                {
                    MainManager.Instance.CameraShake();
                    TipPop.GenerateTip("大哥，你对准点儿啊!", 0.5f);
                }
            }
            yield return null;
        }
    }

    private IEnumerator GenerateClear(Vector3 pos)
    {
        Instantiate(MainManager.Instance.cuppingClear, pos, MainManager.Instance.cuppingClear.transform.rotation);
        yield return new WaitForSeconds(1f);
    }

    public void End()
    {
        // The sphere moves to the cup's parent so it stays behind when the cup shrinks and is
        // hidden; it sinks 0.01 along its up axis and flattens to 1/3.5 of its height over 1 s.
        var sphere = transform.Find("Sphere");
        sphere.SetParent(transform.parent);
        sphere.DOLocalMove(sphere.localPosition - sphere.up * 0.01f, 1f);
        sphere.DOScale(new Vector3(sphere.localScale.x, sphere.localScale.y / 3.5f, sphere.localScale.z), 1f).OnComplete(() =>
        {
            fx5.Play();
            Destroy(AudioManager.Instance.PlayAudio("cupOut"), 5f);
            MainManager.Instance.tongkuAudio.Play();
            MMVibrationManager.Haptic(HapticTypes.HeavyImpact);
            // The cup then moves 0.01 against its up axis using cuppingUpEase, shrinks to 0.1
            // scale after a 0.1 s delay and is deactivated.
            transform.DOLocalMove(transform.localPosition + transform.up * -0.01f, 0.3f).SetEase(cuppingUpEase).OnComplete(() =>
            {
                transform.DOScale(0.1f, 0.5f).SetDelay(0.1f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    transform.gameObject.SetActive(false);
                });
            });
        });
    }

    private IEnumerator CuppingMove()
    {
        Vector3 downPos = Input.mousePosition;
        Vector3 dragOffset = Vector3.zero;
        Vector3 transPos = transform.position;
        Vector3 boundUp = MainManager.CuppingInstance.boundUp.position;
        Vector3 boundDown = MainManager.CuppingInstance.boundDown.position;
        Vector3 boundLeft = MainManager.CuppingInstance.boundLeft.position;
        Vector3 boundRight = MainManager.CuppingInstance.boundRight.position;
        // firstDown keeps the cup still until a new press starts after the coroutine began, so a
        // button already held does not drag it.
        bool firstDown = false;
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Each new press rebases the drag on the cup's current position, so drags add up
                // across presses.
                downPos = Input.mousePosition;
                transPos = transform.position;
                MainManager.CuppingInstance.HideGuide(1);
                firstDown = true;
            }
            if (Input.GetMouseButton(0)&firstDown)
            {
                // Mouse travel in pixels is scaled by 0.00035 and a 750x1334 reference resolution.
                // For example, 200 px to the right on a 750 px wide screen gives 200 × 0.00035 × 1
                // = 0.07 on x, and half that on a 1500 px screen; screen y maps to world z.
                dragOffset = (Input.mousePosition - downPos) * 0.001f * 0.35f;
                Vector3 pos = transPos + new Vector3(dragOffset.x * (750f / Screen.width), 0, dragOffset.y * (1334f / Screen.height));
                // Height is the target pose's y plus how far the ground under the cup has risen
                // since the baseline, so ground 0.02 higher lifts the cup 0.02; x and z are
                // clamped to the bound markers.
                Vector3 yOffset = GetDownPoint() - initDownPoint;
                transform.position = new Vector3(Mathf.Clamp(pos.x, boundLeft.x, boundRight.x), targetPos.position.y + yOffset.y, Mathf.Clamp(pos.z, boundDown.z, boundUp.z));
            }
            yield return null;
        }
    }

    private Vector3 GetDownPoint()
    {
        // Casts 100 units straight down from 10 units above the cup, against layer 14 only; on a
        // miss it returns initDownPoint.
        Ray ray = new Ray(transform.position + Vector3.up * 10f, Vector3.down);
        if (Physics.Raycast(ray, out RaycastHit hitInfo, 100f, 1 << 14))
        {
            return hitInfo.point;
        }
        else
        {
            return initDownPoint;
        }
    }

    private Vector3 GetDownNormal()
    {
        // Same ray as GetDownPoint, but returns the surface normal at the hit.
        Ray ray = new Ray(transform.position + Vector3.up * 10f, Vector3.down);
        if (Physics.Raycast(ray, out RaycastHit hitInfo, 100f, 1 << 14))
        {
            return hitInfo.normal;
        }
        else
        {
            return initDownPoint;
        }
    }
}
