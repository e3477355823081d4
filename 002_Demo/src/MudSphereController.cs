/*
 * Runs a two-stage interaction. First it waits until the counter's RatioA drops below a threshold.
 * Then it swaps in a draggable sphere and waits until the children under the mud generator's
 * mudParent are mostly gone. StartCheckProgress begins the chain, and CheckProgress,
 * FinishPlayStep1, CheckSphere and FinishPlayStep2 hand off in that order; CheckSphere also starts
 * the ControllerMove and ControllerRotate input loops, which FinishPlayStep2 stops. In each stage
 * a per-frame fill value drives the brush's progress bar, and passing 80% or 90% starts a 10 s or
 * 5 s fallback timer that ends the stage even if the strict completion test is never met.
 * Coroutines are started and stopped by string name, which lets one step cancel another's
 * coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.NiceVibrations;
using UnityEngine.Events;
using Cinemachine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using PaintIn3D.Examples;

public class MudSphereController : MonoBehaviour
{
    /// <summary>
    /// Set on the first press, so the sphere is snapped onto the surface below it only once for
    /// this component's lifetime.
    /// </summary>
    private bool initPos;
    public CinemachineVirtualCamera cm1;
    public CinemachineVirtualCamera cm2;
    public ParticleSystem step1Fx;
    public GameObject rubBack;
    
    /// <summary>
    /// Its RatioA, sampled when CheckProgress starts, is the 0% baseline for stage one; its
    /// renderer is hidden when stage one ends.
    /// </summary>
    public P3dChannelCounter counter;

    public void StartCheckProgress()
    {
        // Started by name so that FinishPlayStep1 can stop it with StopCoroutine("CheckProgress").
        StartCoroutine("CheckProgress");
    }

    /// <summary>
    /// These guards are never reset, so each stage-one timer runs at most once, even though
    /// CheckProgress starts it every frame the fill stays in range.
    /// </summary>
    private bool in80Step1;
    private bool in90Step1;
    private IEnumerator CheckProgress()
    {
        yield return new WaitForSeconds(0.5f);
        // Uses the manager's brush when a MainManager exists and otherwise searches the scene;
        // every coroutine here repeats this fallback.
        var brushInstance = MainManager.Instance != null ? MainManager.BrushInstance : FindObjectOfType<BrushManager>();
        // The baseline is taken after the half-second wait, and fill measures progress from this
        // ratio down to min.
        var startRatioA = counter.RatioA;
        while (true)
        {
            var ratioA = counter.RatioA;
            // min is the RatioA that counts as complete. Body type 1, the default without a
            // MainManager and any unlisted type keep 0.0001; types 2 and 3 use 0.02, or 0.005 when
            // the brush's isYouqi is set.
            var min = 0.0001f;
            var bodyType = 1;
            if (MainManager.Instance != null)
            {
                bodyType = MainManager.Instance.bodyType;
            }

            if (bodyType == 1)
            {
                min = 0.0001f;
            }
            else if (bodyType == 2)
            {
                min = 0.02f;
                if (brushInstance.isYouqi)
                {
                    min = 0.005f;
                }
            }
            else if (bodyType == 3)
            {
                min = 0.02f;
                if (brushInstance.isYouqi)
                {
                    min = 0.005f;
                }
            }
            // Example: startRatioA 0.5, min 0.02 and ratioA 0.068 give 1 - 0.048 / 0.48 = 0.9, so
            // the 90% timer starts.
            var fill = 1 - ((ratioA - min) / (startRatioA - min));
            if (MainManager.BrushInstance != null)
            {
                MainManager.BrushInstance.UpdateBrushFill(fill);
            }
            // On strict completion both timers are stopped first, so neither can call
            // FinishPlayStep1 later.
            if (ratioA < min)
            {
                StopCoroutine("Percent80Step1");
                StopCoroutine("Percent90Step1");
                FinishPlayStep1();
                break;
            }
            // This runs every frame while fill is in range, and the guard turns repeat starts into
            // no-ops. Reaching 90% cancels the 10 s timer in favour of the 5 s one.
            if (fill > 0.8f && fill < 0.9f)
            {
                StartCoroutine("Percent80Step1");
            }
            else if (fill >= 0.9f)
            {
                StopCoroutine("Percent80Step1");
                StartCoroutine("Percent90Step1");
            }
            yield return null;
        }
    }

    /// <summary>
    /// Fallback: ten seconds after fill first passes 80%, stage one ends unless CheckProgress
    /// stopped this timer.
    /// </summary>
    private IEnumerator Percent80Step1()
    {
        if (in80Step1)
        {
            yield break;   
        }

        in80Step1 = true;
        yield return new WaitForSeconds(10);
        FinishPlayStep1();
    }
    
    /// <summary>
    /// The same fallback at 90% with a 5 second wait; only the strict completion branch of
    /// CheckProgress stops it.
    /// </summary>
    private IEnumerator Percent90Step1()
    {
        if (in90Step1)
        {
            yield break;   
        }

        in90Step1 = true;
        yield return new WaitForSeconds(5);
        FinishPlayStep1();
    }

    /// <summary>
    /// Runs once: whichever of the progress check and the 80% and 90% timers comes first stops the
    /// check, so the others cannot start the ball a second time.
    /// </summary>
    private void FinishPlayStep1()
    {
        StopCoroutine("CheckProgress");
        var brushInstance = MainManager.Instance != null ? MainManager.BrushInstance : FindObjectOfType<BrushManager>();
        StartCoroutine("CheckSphere");
        // Shows the child named Sphere and hides the counter's mesh, using its MeshRenderer if
        // present and its SkinnedMeshRenderer otherwise.
        transform.Find("Sphere").gameObject.SetActive(true);
        if (counter.gameObject.GetComponent<MeshRenderer>())
        {
            counter.gameObject.GetComponent<MeshRenderer>().enabled = false;
        }
        else
        {
            counter.gameObject.GetComponent<SkinnedMeshRenderer>().enabled = false;
        }
        brushInstance.ShowGuide(2);
        brushInstance.HideFill();
    }

    private IEnumerator CheckSphere()
    {
        var brushInstance = MainManager.Instance != null ? MainManager.BrushInstance : FindObjectOfType<BrushManager>();
        // The generator is stopped before the mud count below is captured as the baseline.
        GameObject.Find("MudGenerate").GetComponent<MudGenerate>().StopGenerate();
        step1Fx.Play();
        if (rubBack.GetComponent<SkinnedMeshRenderer>())
        {
            rubBack.GetComponent<SkinnedMeshRenderer>().enabled = false;
            rubBack.GetComponent<UpdateMeshCollider>().enabled = false;
        }
        yield return new WaitForSeconds(1);
        // The mud clip is fetched, stopped and set to loop, so ControllerMove alone decides when
        // it plays.
        mudAudio = AudioManager.Instance.PlayAudio("mud").GetComponent<AudioSource>();
        mudAudio.Stop();
        mudAudio.loop = true;
        StartCoroutine("ControllerMove");
        StartCoroutine("ControllerRotate");
        var mudParent = GameObject.Find("MudGenerate").GetComponent<MudGenerate>().mudParent;
        int totalMudCount = mudParent.childCount;
        if (MainManager.BrushInstance != null)
        {
            MainManager.BrushInstance.ShowMudFill();   
        }
        
        StartCoroutine(Delay(0.3f, () =>
        {
            brushInstance.transform.Find("mudDestroy").gameObject.SetActive(false);
        }));

        while (true)
        {
            // Example: 100 children at the start and 10 remaining give a fill of 0.9.
            var fill = 1 - (((float)mudParent.childCount) / totalMudCount);
            if (MainManager.BrushInstance != null)
            {
                MainManager.BrushInstance.UpdateMudFill(fill);   
            }
            // Ends when at most 4 children remain or fewer than 5% of the starting count do; with
            // 200 at the start that means below 10, with 50 it means 4.
            if (mudParent.childCount <= 4 || ((float)mudParent.childCount) / totalMudCount < 0.05f)
            {
                StopCoroutine("Percent80Step2");
                StopCoroutine("Percent90Step2");
                StartCoroutine(FinishPlayStep2());
                break;   
            }
            // Same 80% and 90% fallback timers as stage one, with their own once-only guards in191
            // and 192.
            if (fill > 0.8f && fill < 0.9f)
            {
                StartCoroutine("Percent80Step2");
            }
            else if (fill >= 0.9f)
            {
                StopCoroutine("Percent80Step2");
                StartCoroutine("Percent90Step2");
            }
            yield return null;
        }
    }

    private bool in80Step2;
    private bool in90Step2;
    private IEnumerator Percent80Step2()
    {
        if (in80Step2)
        {
            yield break;   
        }

        in80Step2 = true;
        yield return new WaitForSeconds(10);
        StartCoroutine(FinishPlayStep2());
    }
    
    private IEnumerator Percent90Step2()
    {
        if (in90Step2)
        {
            yield break;   
        }

        in90Step2 = true;
        yield return new WaitForSeconds(5);
        StartCoroutine(FinishPlayStep2());
    }

    /// <summary>
    /// Moves the sphere to the brush's mudEndPos over 0.5 s after a 1 s delay, then deactivates it.
    /// </summary>
    private IEnumerator FinishPlayStep2()
    {
        StopCoroutine("CheckSphere");
        var brushInstance = MainManager.Instance != null ? MainManager.BrushInstance : FindObjectOfType<BrushManager>();
        if (MainManager.BrushInstance != null)
        {
            MainManager.BrushInstance.SetMaxMudFill();   
        }
        var mudParent = GameObject.Find("MudGenerate").GetComponent<MudGenerate>().mudParent;
        brushInstance.HideFill();
        mudParent.gameObject.SetActive(false);
        StopCoroutine("ControllerMove");
        // ControllerMove is stopped on the line before, because its loop uses mudAudio every frame
        // and would touch the destroyed source.
        Destroy(mudAudio.gameObject);
        StopCoroutine("ControllerRotate");
        transform.Find("fx").GetComponent<ParticleSystem>().Play();
        transform.DOMove(brushInstance.transform.Find("mudEndPos").position, 0.5f).OnComplete(() =>
        {
            gameObject.SetActive(false);
        }).SetDelay(1);
        // The success sound's object is destroyed 5 seconds after it starts.
        Destroy(AudioManager.Instance.PlayAudio("toolSuccess"), 5f);
        yield return new WaitForSeconds(1);
        // In guide scene type 1 the mask fades in from transparent and then the Develop scene
        // loads; the guide flags and the saved guideStep of 2 are set at once, before the fade
        // ends. Other guide types show the settle guide, and outside the guide MainManager checks
        // for the end of play.
        if (LevelData.Instance.inGuide)
        {
            if (LevelData.Instance.guideSceneType == 1)
            {
                var mask = GameObject.Find("Canvas").transform.Find("Mask").GetComponent<Image>();
                mask.gameObject.SetActive(true);
                mask.DOFade(0, 0.5f).From().OnComplete(() => { SceneManager.LoadScene("Develop"); });
                LevelData.Instance.inGuide = false;
                ES3.Save("guideStep", 2);
                LevelData.Instance.returnMain = true;
            }
            else
            {
                SettleManager.Instance.ShowSettleGuide();
            }
        }
        else if (MainManager.Instance != null)
        {
            MainManager.Instance.CheckPlayEnd();
        }
    }

    private AudioSource mudAudio;
    /// <summary>
    /// Opens at random 0.5 to 2.5 s intervals; a tip is generated only while dragging, after which
    /// the gate closes and reopens after a new random delay.
    /// </summary>
    private bool couldComfort;
    private IEnumerator ControllerMove()
    {
        // downPos and transPos hold the press point and the sphere position, so each frame's
        // position comes from the total drag since the press rather than from summed deltas.
        Vector3 downPos = Vector3.zero;
        Vector3 pos = Vector3.zero;
        Vector3 transPos = Vector3.zero;
        var brushInstance = MainManager.Instance != null ? MainManager.BrushInstance : FindObjectOfType<BrushManager>();
        // The bounds are read once when the loop starts, so moving the bound transforms later has
        // no effect.
        Vector3 boundUp = brushInstance.boundUp.position;
        Vector3 boundDown = brushInstance.boundDown.position;
        Vector3 boundLeft = brushInstance.boundLeft.position;
        Vector3 boundRight = brushInstance.boundRight.position;
        bool firstDown = false;
        var hapticTime = 0f;
        Vector3 lastPos = Vector3.zero;
        couldComfort = false;
        StartCoroutine(Delay(Random.Range(0.5f, 2.5f), () =>
        {
            couldComfort = true;
        }));
        
        
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                downPos = Input.mousePosition;
                transPos = transform.position;
                if (!initPos)
                {
                    initPos = true;
                    if (GetRayTargetPoint(ref transPos))
                    {
                        transform.position = transPos;   
                    }
                }
                firstDown = true;
                lastPos = Input.mousePosition;
            }
            if (Input.GetMouseButton(0) & firstDown)
            {
                brushInstance.HideGuide();
                // Example: on a 750-wide screen a 100 pixel drag gives 100 * 0.0003 = 0.03 world
                // units along x. The width and height factors keep the same fraction of the screen
                // mapping to the same distance, and screen y maps to world z.
                pos = (Input.mousePosition - downPos) *0.001f*0.3f;
                var worldPos = transPos + new Vector3(pos.x * (750.0f / Screen.width), 0, pos.y * (1334.0f / Screen.height));
                var downPoint = GetDownPoint();
                // X and z are clamped to the brush's bound transforms, while y follows the surface
                // beneath.
                transform.position = new Vector3(Mathf.Clamp(worldPos.x, boundLeft.x, boundRight.x), downPoint.y,
                    Mathf.Clamp(worldPos.z, boundDown.z, boundUp.z));
                // Haptic pulses fire at most once per 0.1 s of held time.
                hapticTime += Time.deltaTime;
                if (hapticTime > 0.1f)
                {
                    hapticTime = 0;
                    MMVibrationManager.Haptic(HapticTypes.LightImpact);
                }

                // The mud audio plays while the pointer moved more than 0.1 pixels since the last
                // frame and is paused otherwise.
                if (Vector3.Distance(lastPos, Input.mousePosition) > .1f)
                {
                    if (!mudAudio.isPlaying)
                    {
                        mudAudio.Play();   
                    }
                }
                else
                {
                    if (mudAudio != null)
                    {
                        mudAudio.Pause();
                    }
                }

                lastPos = Input.mousePosition;

                if (couldComfort)
                {
                    ComfortManager.Instance.GenerateTip(false);
                    couldComfort = false;
                    StartCoroutine(Delay(Random.Range(0.5f, 2.5f), () =>
                    {
                        couldComfort = true;
                    }));
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                mudAudio.Stop();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Casts straight down up to 100 units against layer 12 only and accepts only the object named
    /// Rub; in guide scene type 2 the point is raised 0.01 units.
    /// </summary>
    private bool GetRayTargetPoint(ref Vector3 point)
    {
        if (Physics.Raycast(new Ray(transform.position, Vector3.down), out var hit, 100f, 1 << 12))
        {
            if (hit.transform.name == "Rub")
            {
                if (LevelData.Instance.inGuide && LevelData.Instance.guideSceneType == 2)
                {
                    point = hit.point + Vector3.up * 0.01f;
                }
                else
                {
                    point = hit.point;
                }   
				return true;
            }
        }

		return false;
    }

    /// <summary>
    /// While the button is held, it samples the pointer, waits a frame and rotates by 0.2 around
    /// the horizontal axis perpendicular to that frame's drag. The trailing yield allows at most
    /// one rotation every two frames.
    /// </summary>
    private IEnumerator ControllerRotate()
    {
        while (true)
        {
            if (Input.GetMouseButton(0))
            {
                var downPos = Input.mousePosition;
                yield return null;
                var deltaPos = Input.mousePosition - downPos;
                transform.RotateAround(Vector3.Cross(new Vector3(-deltaPos.x,0,-deltaPos.y), Vector3.up), 0.2f);
            }
            yield return null;
        }
    }
    
    /// <summary>
    /// The ray starts 10 units above the sphere so it begins above the surface. The hit is lifted
    /// by half the sphere's y scale, and the position is returned unchanged when nothing on layer
    /// 12 is hit.
    /// </summary>
    private Vector3 GetDownPoint()
    {
        if (Physics.Raycast(transform.position + Vector3.up * 10, Vector3.down, out var hit, 100f, 1 << 12))
        {
            return hit.point + Vector3.up * transform.localScale.y / 2;
        }
        return transform.position;
    }

    /// <summary>
    /// Used for the comfort timer and the delayed mudDestroy hide.
    /// </summary>
    IEnumerator Delay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action.Invoke();
    }
}
