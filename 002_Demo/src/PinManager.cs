/*
 * Runs a pin-throwing step over a row of pins. GenerateShizhen, after a 0.05 s Invoke, places 2 or
 * 3 random target prefabs on distinct spots under PointParent and sums their lives. Play then
 * spawns the pin row, shows the fill bar and starts PinController, which aims the front pin while
 * the button is held and throws it on release. Each landing is matched to the targets by distance,
 * and CheckProgress fills the bar by lives removed and later hands back to MainManager. Play reads
 * the markers and life totals that DelayInvoke builds, so DelayInvoke must have run first.
 */
using DG.Tweening;
using MoreMountains.NiceVibrations;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PinManager : MonoBehaviour
{
    private ParticleSystem finishFx;
    public Animator animator;

    private Transform pointParent;
    private Transform pinPos;
    private int pinCount;
    private int curCount;

    private Transform curPoint;
    public GameObject bloodPs;
    public GameObject successPs;

    private int shizhenCount;
    /// <summary>
    /// When left at -1, GenerateTool reads the saved tool level instead; either way the value is a
    /// 1-based index into MainManager's pinTool.
    /// </summary>
    [HideInInspector]
    public int cellLevel = -1;

    private SpriteRenderer fillSprite;
    private Image fillImage;
    private List<GameObject> tempCircle;

    /// <summary>
    /// Parallel lists: shizhenLife[i] holds the hits left for shizhenList[i]. A destroyed target
    /// keeps its slot with life 0, and GetHitShizhen skips it.
    /// </summary>
    private List<Transform> shizhenList;
    private List<int> shizhenLife;
    /// <summary>
    /// totalLife is the sum of lives left and maxLife the starting sum. With lives 2 and 3, maxLife
    /// is 5, and after two hits the bar reads 1 - 3/5 = 0.4.
    /// </summary>
    private int totalLife;
    private int maxLife;
    private bool finished;
    private void Start()
    {
        finishFx = transform.Find("step1fx").GetComponent<ParticleSystem>();
        fillImage = GameObject.Find("Canvas").transform.Find("Progress").Find("fill").GetComponent<Image>();
        pointParent = transform.Find("PointParent");
        pinPos = transform.Find("pinPos");
        pinCount = 100;
        // Integer Random.Range excludes its upper bound, so the count is 2 or 3.
        shizhenCount = Random.Range(2, 4);
    }


    private void ShowFill()
    {
        fillImage.transform.parent.gameObject.SetActive(true);
        fillImage.fillAmount = 0;
        fillImage.transform.parent.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
    }

    private void HideFill()
    {
        fillImage.transform.parent.gameObject.SetActive(false);
    }

    public void Play()
    {
        MainManager.Instance.ShowSlider("null");
        MainManager.Instance.ShowStepTag("pluck");
        ShowGuide();
        GenerateTool();
        ShowFill();
        // The throw counter starts at 1 and rises at each release, before that pin's landing
        // reaches CheckProgress.
        curCount = 1;
        finished = false;
        StartCoroutine("PinController");
        ShowPoint();
        SetLineColor();
    }

    public void GenerateShizhen()
    {
        Invoke("DelayInvoke", 0.05f);
    }

    private void DelayInvoke()
    {
        List<Transform> freeSpots = new List<Transform>();
        tempCircle = new List<GameObject>();
        shizhenList = new List<Transform>();
        shizhenLife = new List<int>();
        totalLife = 0;
        maxLife = 0;
        pointParent = transform.Find("PointParent");
        for (int i = 0; i < pointParent.childCount; i++)
        {
            freeSpots.Add(pointParent.GetChild(i));
        }

        var points = MainManager.Instance.shizhen;
        for (int i = 0; i < shizhenCount; i++)
        {
            // Each pick is removed from freeSpots below, so no spot gets two targets; this needs at
            // least shizhenCount children under PointParent.
            Transform spot = freeSpots[Random.Range(0, freeSpots.Count)];
            spot.gameObject.SetActive(true);
            tempCircle.Add(spot.gameObject);
            freeSpots.Remove(spot);

            // The prefab index also sets the target's lives: prefab k needs k + 1 hits, so index 2
            // gives 3.
            int pointIndex = Random.Range(0, points.Length);
            Transform shizhen = Instantiate(points[pointIndex]).transform;
            shizhen.localEulerAngles += new Vector3(0, Random.Range(-180, 180), 0);

            shizhenList.Add(shizhen);
            shizhenLife.Add(pointIndex + 1);
            shizhen.position = spot.position;

            totalLife += pointIndex + 1;
            maxLife += pointIndex + 1;

            // Drops each child of the target onto the surface below it and tilts it to the normal
            // there, so the target follows the body's shape.
            for (int j = 0; j < shizhen.childCount; j++)
            {
                Transform t = shizhen.GetChild(j);
                Vector3 pos = GetDownPoint(t);
                Vector3 normal = GetDownNormal(t);
                t.position = pos;
                t.eulerAngles = normal;
            }
        }
        HidePoint();
    }

    private IEnumerator Delay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action.Invoke();
    }

    private void ShowPoint()
    {
        StartCoroutine(Delay(0.06f, () => {
            for (int i = 0; i < tempCircle.Count; i++)
            {
                tempCircle[i].SetActive(true);
            }
        }));
    }

    private void HidePoint()
    {
        for (int i = 0; i < tempCircle.Count; i++)
        {
            tempCircle[i].SetActive(false);
        }
    }

    /// <summary>
    /// Casts from 10 units above, straight down for up to 100 units, against layer mask 2097152
    /// only. On a miss it keeps the transform's own position.
    /// </summary>
    private Vector3 GetDownPoint(Transform trans)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(trans.position + Vector3.up * 10, Vector3.down), out hit, 100, 2097152))
        {
            return hit.point;
        }
        return trans.position;
    }

    private Vector3 GetDownNormal(Transform trans)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(trans.position + Vector3.up * 10, Vector3.down), out hit, 100, 2097152))
        {
            return (Quaternion.FromToRotation(trans.up, hit.normal) * trans.rotation).eulerAngles;
        }
        // Returns Euler angles that turn trans's up onto the surface normal; with no hit, its own.
        return trans.eulerAngles;
    }

    /// <summary>
    /// Per-frame input loop for the throw step. The pin being aimed is always child 0 of pinPos;
    /// once thrown, that pin is moved out and the next pin takes its place.
    /// </summary>
    private IEnumerator PinController()
    {
        pinPos.GetChild(0).localPosition += Vector3.forward * 0.02f;
        // Stays true until a press is seen inside this loop, so a button already held or released
        // when the step starts is ignored.
        bool firstDown = true;
        Vector3 downPos = Input.mousePosition;

        Transform cube = transform.Find("Cube");
        GameObject linepoint = transform.Find("linePoint").gameObject;
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                firstDown = false;
                HideGuide();
                downPos = Input.mousePosition;
                linepoint.SetActive(true);
            }

            if (Input.GetMouseButton(0) && !firstDown)
            {
                Vector3 dir = Input.mousePosition - downPos;
                pinPos.GetChild(0).localEulerAngles = Vector3.forward * dir.x * 0.1f;

                // Moves the aim cube 0.001 units per pixel, mapping screen x to world x and screen
                // y to world z. A 200-pixel upward drag puts it 0.2 units ahead of the pin.
                cube.position = pinPos.GetChild(0).position + new Vector3(dir.x, 0, dir.y) * 0.001f;


                DrawLine(linepoint.transform, GetDownPoint(cube.position));
            }

            if (Input.GetMouseButtonUp(0) && !firstDown)
            {
                Vector3 targetPos = GetDownPoint(cube.position);
                Transform curChild = pinPos.GetChild(0);

                curChild.DOJump(targetPos, 0.1f, 1, 0.5f).SetEase(Ease.Linear);
                // The hit test waits for this 0.5 s rotation, which matches the jump, so it runs
                // when the pin lands. GetHitShizhen also removes a life, so it is called once per
                // landing.
                curChild.DOLocalRotate(Vector3.zero, 0.5f).SetEase(Ease.Linear).OnComplete(() => 
                {

                    if (GetHitShizhen(targetPos) != null)
                    {
                        Destroy(Instantiate(successPs, targetPos, successPs.transform.rotation), 4);
                        animator.SetTrigger("tongku");
                        ComfortManager.Instance.GenerateTip(false);
                        MMVibrationManager.Haptic(HapticTypes.Success);
                    }
                    else
                    {
                        // On a miss, what lies under the pin decides the feedback. A skinned mesh
                        // gives the fail tip and blood attached to the pin, any other collider
                        // gives the doubt tip, and no collider gives none.
                        Transform t = GetDownTrans(curChild.position);
                        if (t != null)
                        {
                            if (t.GetComponent<SkinnedMeshRenderer>() != null)
                            {
                                ComfortManager.Instance.GenerateFailTip();
                                Destroy(Instantiate(bloodPs, curChild), 2);
                            }
                            else
                            {
                                ComfortManager.Instance.GenerateDoubtTip();
                            }
                            MMVibrationManager.Haptic(HapticTypes.Failure);
                        }
                    }
                    CheckProgress();
                });

                curChild.SetParent(pinPos.parent);
                float time = 0.3f;
                // Slides the row 0.03 to the right in 0.15 s, then pushes the new front pin
                // forward 0.02 in another 0.15 s.
                pinPos.DOLocalMove(pinPos.localPosition + Vector3.right * 0.02f * 1.5f, time / 2).OnComplete(()=> 
                {
                    pinPos.GetChild(0).DOLocalMove(pinPos.GetChild(0).localPosition + Vector3.forward * 0.02f, time / 2);
                });
                

                linepoint.SetActive(false);
                curCount ++;
                // Waits out the 0.3 s shift before reading input again, so no throw starts while
                // the row moves.
                yield return new WaitForSeconds(time);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Takes the nearest target with lives left, and counts it as a hit only within 0.022 units. A
    /// hit removes one life and sinks the target 0.00045 units; on its last life the target is
    /// destroyed after a 1 s sink. Returns null otherwise, including when no target has lives left.
    /// On equal distance the later index wins.
    /// </summary>
    private Transform GetHitShizhen(Vector3 targetPos)
    {
        Transform hitShizhen = null;
        float minDis = 999;
        int minIndex = 0;
        for (int i = 0; i < shizhenList.Count; i++)
        {
            if (shizhenLife[i] > 0)
            {
                float dis = Vector3.Distance(targetPos, shizhenList[i].position);
                if (dis <= minDis)
                {
                    minDis = dis;
                    hitShizhen = shizhenList[i];
                    minIndex = i;
                }
            }
        }

        
        if (minDis <= 0.022f)
        {
            shizhenLife[minIndex] -= 1;
            totalLife -= 1;
            hitShizhen.DOLocalMoveY(hitShizhen.localPosition.y - 0.00045f, 1);
            if (shizhenLife[minIndex] <= 0)
            {
                hitShizhen.DOLocalMoveY(hitShizhen.localPosition.y - 0.00045f, 1).OnComplete(() => { Destroy(hitShizhen.gameObject); });
            }
            return hitShizhen;
        }
        
        return null;
    }

    /// <summary>
    /// Lays linePoint's children on an arc: child i sits (i + 1)/10 of the way across in x and z,
    /// with a height offset of -dir.y × (changeEffect[i] - 1). With the target below the pin,
    /// children two to four rise above the pin's height and the tenth ends at 90% of the drop.
    /// There are 10 factors, so there can be at most 10 children.
    /// </summary>
    private void DrawLine(Transform linePoint, Vector3 targetPos)
    {
        Vector3 startPos = pinPos.GetChild(0).position;
        Vector3 dir = targetPos - startPos;

        float[] changeEffect = new float[] { 1f, 1.1f, 1.15f, 1.1f, 1f, 0.85f, 0.67f, 0.5f, 0.28f, 0.1f };
        for (int i = 0; i < linePoint.childCount; i++)
        {
            Transform t = linePoint.GetChild(i);
            Vector3 realDir = new Vector3((dir / 10 * (i + 1)).x, -dir.y * (changeEffect[i] - 1f), (dir / 10 * (i + 1)).z);
            t.position = startPos + realDir;
        }
    }

    /// <summary>
    /// Spawns pinCount pins under pinPos, each 0.02 further left than the last, so child 0 is the
    /// rightmost. The saved key is "toolSkinLevel6" with default 1.
    /// </summary>
    private void GenerateTool()
    {
        int curToolLevel = 0;
        if (cellLevel == -1)
        {
            curToolLevel = ES3.Load<int>("toolSkinLevel" + 6, 1);
        }
        else
        {
            curToolLevel = cellLevel;
        }
        for (int i = 0; i < pinCount; i++)
        {
            Instantiate(MainManager.Instance.pinTool[curToolLevel - 1], pinPos).transform.localPosition += Vector3.left * 0.02f * i;
        }
    }

    public void CheckProgress()
    {
        float progress = 1 - (totalLife * 1.0f / maxLife);
        // The step also ends after 100 throws, the size of the pin row, even if targets remain.
        // A pin still in flight lands after the end; finished keeps it from ending the step again.
        if (!finished && (progress >= 1 || curCount >=100))
        {
            finished = true;
            Invoke("CheckPlayEnd", 1);
            StopCoroutine("PinController");
            if (curPoint != null)
            {
                curPoint.gameObject.SetActive(false);
            }
        }
        fillImage.fillAmount = progress;
    }

    private void CheckPlayEnd()
    {
        Destroy(AudioManager.Instance.PlayAudio("toolSuccess"), 5);
        HideFill();
        finishFx.Play();
        MainManager.Instance.CheckPlayEnd();
    }

    public void ShowGuide()
    {
        GameObject.Find("Canvas").transform.Find("Guide").Find("PinGuide").gameObject.SetActive(true);
    }

    public void HideGuide()
    {
        GameObject.Find("Canvas").transform.Find("Guide").Find("PinGuide").gameObject.SetActive(false);
        HidePoint();
    }

    /// <summary>
    /// Unlike the Transform overload, this one tests every layer and returns the world origin on a
    /// miss.
    /// </summary>
    private Vector3 GetDownPoint(Vector3 pos)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(pos + Vector3.up * 10, Vector3.down), out hit, 100))
        {
            return hit.point;
        }
        return Vector3.zero;
    }

    private Transform GetDownTrans(Vector3 pos)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(pos + Vector3.up * 10, Vector3.down), out hit, 100))
        {
            return hit.transform;
        }
        return null;
    }

    /// <summary>
    /// Red rises from (0.1 × 125 + 130)/255 ≈ 0.56 on the first child to 255/255 = 1 on the tenth,
    /// with green and blue at 1 and alpha 0.6.
    /// </summary>
    private void SetLineColor()
    {
        Transform linePoint = transform.Find("linePoint");
        for (int i = 0; i < linePoint.childCount; i++)
        {
            linePoint.GetChild(i).GetComponent<MeshRenderer>().material.color = new Color(((i+1)*1.0f/10 * 125 + 130) / 255.0f, 1, 1, 0.6f);
        }
    }
}
