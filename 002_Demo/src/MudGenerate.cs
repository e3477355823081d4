/*
 * Spawns mud decals along a brush stroke while the mouse is held, and drives the feedback around
 * them. StartGenerate launches the Generate coroutine and a looping brush sound. Each frame the
 * coroutine raises or lowers a hold meter shown on a fill image. That meter sets how often pain
 * animations, a comfort tip and a pain sound fire, and when the pointer moves the coroutine
 * raycasts below the brush to place mud on the surface named Rub. StopGenerate ends the coroutine,
 * destroys the sound and hides the brush manager's mudDestroy object 0.3 s later. Brush bounds and
 * sounds come from MainManager.BrushInstance when MainManager exists, otherwise from the scene's
 * BrushManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MudGenerate : MonoBehaviour
{
    /// <summary>
    /// Generate reads index 0 to 2 for the random decal and index 0 for the second decal, so this
    /// needs at least three entries.
    /// </summary>
    public GameObject[] mudPrefab;
    /// <summary>
    /// Parent of every decal spawned by Generate.
    /// </summary>
    public Transform mudParent;        
    public Animator youthAnimator;
    public Animator youthAnimator2;
    public Transform brush;
    private BrushController brushController;
    private Image fillImage;
    /// <summary>
    /// Created in StartGenerate and destroyed in StopGenerate; Generate checks it for null before
    /// each use.
    /// </summary>
    private AudioSource brushAudio;
    /// <summary>
    /// Set when a comfort tip is shown and cleared by SetComfortTip after a random 0.5 to 2 s
    /// delay, so tips are rate-limited while pain events keep firing.
    /// </summary>
    private bool inComfortTip;

    private void Start()
    {
        // Requires the path Canvas/Slider/brush/fill to exist; the brush controller is taken from
        // the parent of the brush transform, not from the brush itself.
        fillImage = GameObject.Find("Canvas").transform.Find("Slider").Find("brush").Find("fill").GetComponent<Image>();
        brushController = brush.parent.GetComponent<BrushController>();
    }

    public void StartGenerate()
    {
        // Started by name so StopGenerate can stop it with the same string.
        StartCoroutine("Generate");
        // The sound is stopped right away and set to loop, so it only plays once Generate sees the
        // pointer move.
        brushAudio = AudioManager.Instance.PlayAudio("brush").GetComponent<AudioSource>();
        brushAudio.Stop();
        brushAudio.loop = true;
    }

    public void StopGenerate()
    {
        StopCoroutine("Generate");
        brushController.StopMove();
        Destroy(brushAudio.gameObject);
        Invoke(nameof(DelayHideMudDestroy),0.3f);
    }
    
    /// <summary>
    /// Runs 0.3 s after StopGenerate and picks the brush manager the same way LimitDownPos does.
    /// </summary>
    private void DelayHideMudDestroy()
    {
        if (MainManager.Instance!=null)
        {
            MainManager.BrushInstance.transform.Find("mudDestroy").gameObject.SetActive(false);
        }
        else
        {
            FindObjectOfType<BrushManager>().transform.Find("mudDestroy").gameObject.SetActive(false);
        }
    }

    private void SetComfortTip()
    {
        inComfortTip = false;
    }

    /// <summary>
    /// Runs every frame until stopped. holdTime is a 0 to 1 meter: holding adds 0.5 per second and
    /// releasing removes 1 per second. From empty, the 0.45 threshold therefore takes 0.9 s of
    /// holding and 0.9 takes 1.8 s, while a full meter empties in 1 s.
    /// </summary>
    IEnumerator Generate()
    {
        Vector3 downPos=Vector3.zero;
        Vector3 prevHitPos = downPos;
        float duration = 0;
        float tongkuDuration = 0;
        float painInterval = 1.5f;
        float holdTime = 0f;
        //第一个为加速度/s，第二个为梳子爪子下降速度/s
        float addSpeed = 0.5f;
        float subSpeed = 1f;
        Vector3 lastMousePos = Input.mousePosition;
        Vector3 lastPos = Vector3.zero;
        //梳子工具声音控制
        float waitTime = 0;
        while (true)
        {
            duration += Time.deltaTime * 2;
            if (Input.GetMouseButtonDown(0))
            {
                // A new press restarts the pain timer and resets both pointer trackers, so the
                // jump from the last release position is not treated as a stroke.
                tongkuDuration = 0;
                lastMousePos = Input.mousePosition;
                lastPos = Input.mousePosition;
            }
            if (Input.GetMouseButton(0))
            {
                holdTime += Time.deltaTime * addSpeed;                 
                tongkuDuration += Time.deltaTime * 2;
                // tongkuDuration also advances at 2 per second. With painInterval = 0.7 a pain
                // reaction fires every 0.35 s, and with painInterval = 0.3 every 0.15 s. The value
                // 9999 means no reaction while the meter is below 0.45.
                if (holdTime >= 0.9f)
                {
                    painInterval = 0.3f;
                }
                else if (holdTime >= 0.45f)
                {
                    painInterval = 0.7f;
                }
                else
                {
                    painInterval = 9999;
                }
                            
                // Each pain event triggers tongku on whichever animators are assigned. It shows a
                // comfort tip unless one is cooling down, and starts the pain sound only if it is
                // not already playing.
                if (tongkuDuration > painInterval)
                {
                    tongkuDuration = 0;
                    if (youthAnimator != null)
                    {
                        youthAnimator.SetTrigger("tongku");
                    }
                    if (youthAnimator2 != null)
                    {
                        youthAnimator2.SetTrigger("tongku");
                    }
                    if (!inComfortTip)
                    {
                        inComfortTip = true;
                        ComfortManager.Instance.GenerateTip(true);
                        Invoke(nameof(SetComfortTip),Random.Range(0.5f,2f));
                    }
                    if (MainManager.Instance != null)
                    {
                        if (!MainManager.Instance.tongkuAudio.isPlaying)
                        {
                            MainManager.Instance.tongkuAudio.Play();
                        }
                    }
                    else
                    {
                        var brushManager = FindObjectOfType<BrushManager>();
                        if (!brushManager.tongkuGuideAudio.isPlaying)
                        {
                            brushManager.tongkuGuideAudio.Play();
                        }
                    }
                }
                // Because duration rises at 2 per second, a threshold of 0.04 to 0.06 allows at
                // most one spawn every 0.02 to 0.03 s, and only when the pointer moved over 0.5
                // pixels since the last frame. duration resets only after a spawn attempt.
                if (duration>Random.Range(0.04f,0.06f)&&Vector3.Distance(lastMousePos,Input.mousePosition)>0.5f)
                {
                    // The hit point is sampled one frame apart, so downPos - prevHitPos gives the
                    // stroke direction. If the first ray misses, prevHitPos keeps the previous point.
                    if (GetRayTargetPoint(ref downPos))
                    {
                        prevHitPos = downPos;
                    }
                    yield return null;
                    if (GetRayTargetPoint(ref downPos))
                    {
                        // Any collider within 0.005 of the clamped point whose name ends with
                        // (Clone), the suffix Unity gives instantiated objects, marks the spot as
                        // covered, and no decal is placed.
                        var overlaps = Physics.OverlapSphere(LimitDownPos(downPos), 0.005f);
                        bool isRepeat= false;
                        foreach (var overlap in overlaps)
                        {
                            if (overlap.name.EndsWith("(Clone)"))
                            {
                                //重复了
                                isRepeat = true;
                            }
                        }
                        if (!isRepeat)
                        {
                            // Two decals are placed per spawn: a random prefab from indices 0 to 2
                            // (the int Random.Range excludes 3), then always index 0. Each faces
                            // the stroke direction, shifts up to 0.01 sideways, yaws up to 10
                            // degrees, rolls to 90 and scales to 80 to 100 percent. It then grows
                            // from zero size over 0.1 s.
                            Vector3 strokeDir = downPos - prevHitPos;
                            Transform mudTran = Instantiate(mudPrefab[Random.Range(0,3)], mudParent).transform;
                            mudTran.position = LimitDownPos(downPos);
                            mudTran.forward = strokeDir;
                            mudTran.position += mudTran.right * Random.Range(-0.01f, 0.01f);
                            mudTran.eulerAngles = new Vector3(mudTran.eulerAngles.x, mudTran.eulerAngles.y + Random.Range(-10f, 10f),
                                90);
                            mudTran.localScale *= Random.Range(0.8f, 1f);
                            mudTran.DOScale(0, 0.1f).From();
                            mudTran  = Instantiate(mudPrefab[0], mudParent).transform;
                            mudTran.position = LimitDownPos(downPos);
                            mudTran.forward = strokeDir;
                            mudTran.position += mudTran.right * Random.Range(-0.01f, 0.01f);
                            mudTran.eulerAngles = new Vector3(mudTran.eulerAngles.x, mudTran.eulerAngles.y + Random.Range(-10f, 10f),
                                90);
                            mudTran.localScale *= Random.Range(0.8f, 1f);
                            mudTran.DOScale(0, 0.1f).From();
                        }
                    }
                    duration = 0;
                }

                // Updated every frame, so the spawn test measures movement per frame, not since
                // the last decal.
                lastMousePos = Input.mousePosition;

                // Movement over 0.1 pixels resumes the sound, which pauses only after more than
                // 0.5 s of accumulated stillness, so brief stops keep it playing.
                if (Vector3.Distance(lastPos, Input.mousePosition) > 0.1f)
                {
                    if (brushAudio != null && !brushAudio.isPlaying)
                    {
                        brushAudio.Play();
                        waitTime = 0;
                    }
                }
                else
                {
                    waitTime += Time.deltaTime;
                    if (brushAudio != null && brushAudio.isPlaying&&waitTime>0.5f) 
                        brushAudio.Pause();
                }
                lastPos = Input.mousePosition;
            }
            else
            {
                holdTime -= Time.deltaTime*subSpeed;
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (brushAudio != null)brushAudio.Stop();
            }
            // Keeps holdTime in 0 to 1, which is also the fill image's range.
            holdTime = Mathf.Clamp(holdTime, 0, 1);
            if (fillImage != null)
                fillImage.fillAmount = holdTime;
            yield return null;       
        }
    }

    /// <summary>
    /// Requests a 5 s continuous haptic and then waits 5 s, so vibration repeats back to back until
    /// the coroutine stops.
    /// </summary>
    IEnumerator Haptic()
    {
        //The first argument is the intensity (0f to 1f), the second one sharpness(0f to 1f), and the last one the duration in seconds.
        while (true)
        {
            MMVibrationManager.ContinuousHaptic(0.3f,0.15f,5);
            yield return new WaitForSeconds(5f);
        }
    }
    
    /// <summary>
    /// Casts from 5 units above the brush straight down for up to 100 units against layer 12 only,
    /// and accepts the first hit only if it is named Rub. On success, point gets the hit position,
    /// lifted 0.01 in guide scene type 2. On a miss, point is left unchanged and false is returned,
    /// which Generate relies on to keep its previous sample.
    /// </summary>
    public bool GetRayTargetPoint(ref Vector3 point)
    {
        if (Physics.Raycast(new Ray(brush.position + Vector3.up * 5, Vector3.down), out var hitInfo, 100, 1 << 12))
        {
            if (hitInfo.transform.name == "Rub")
            {
                if (LevelData.Instance.inGuide && LevelData.Instance.guideSceneType == 2)
                {
                    point = hitInfo.point + Vector3.up * 0.01f;
                }
                else
                {
                    point = hitInfo.point;
                }
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Clamps only z into the band from boundDown.z + 0.02 to boundUp.z - 0.04, leaving x and y
    /// alone. Example: with boundUp at 1.0 and boundDown at 0.0, z 0.98 becomes 0.96 and z -0.1
    /// becomes 0.02. If the bounds are under 0.06 apart, the lower limit is applied last and wins.
    /// </summary>
    private Vector3 LimitDownPos(Vector3 downPos)
    {
        BrushManager brushManager;
        if (MainManager.Instance != null)
        {
            brushManager = MainManager.BrushInstance;
        }
        else
        {
            brushManager = FindObjectOfType<BrushManager>();
        }
        float up = brushManager.boundUp.position.z;
        float down = brushManager.boundDown.position.z;
        Vector3 limitedPos = downPos;
        if (limitedPos.z > up - 0.04f)
        {
            limitedPos = new Vector3(limitedPos.x, limitedPos.y, up - 0.04f);
        }
        if (limitedPos.z < down + 0.02f)
        {
            limitedPos = new Vector3(limitedPos.x, limitedPos.y, down + 0.02f);
        }

        return limitedPos;
    }
}
