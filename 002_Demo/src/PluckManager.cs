/*
 * Scatters hair objects over a surface, sways them, tracks how many are done to drive a UI fill
 * bar, and moves to a second stage once 95% are finished. Start caches child transforms, builds
 * the hair through SetHair and hides the controller; Play later enables the controller, tool,
 * guide and fill bar. Each hair sits at a random point inside the leftUp/rightDown rectangle,
 * re-rolled until a downward ray hits layer 18, then is projected onto layer 17 for its position
 * and normal. CheckStep1Progress compares hairFinishCount, which this class only resets, against
 * hairMaxCount. At the threshold it starts HairFollow, which keeps the hairs on the layer-17
 * surface every frame until FinishStep2 stops it and reparents them under the back object.
 */
using System.Collections;
using DG.Tweening;
using PaintIn3D.Examples;
using UnityEngine;
using UnityEngine.UI;

public class PluckManager : MonoBehaviour
{
    public GameObject hairGo;
    private Vector3 leftUp;
    private Vector3 rightDown;
    private Transform hairParent;
    /// <summary>
    /// Number of hairs GenerateHair spawns and the progress denominator: 1900 finished out of 2000
    /// gives 0.95, which ends step one.
    /// </summary>
    private int hairMaxCount = 2000;

    [HideInInspector] public int hairFinishCount;
    public P3dChannelCounter counter;


    private ParticleSystem finishFx;
    private PluckController controller;

    private Animator backAnimator;

    public GameObject[] hairGos;

    /// <summary>
    /// One-based: SetHair activates type_Model[hairType - 1], so this must be in
    /// 1..type_Model.Length before Start runs.
    /// </summary>
    [HideInInspector] public int hairType;

    public GameObject redPaint;

    [HideInInspector] public Transform boundUp;
    [HideInInspector] public Transform boundDown;
    [HideInInspector] public Transform boundLeft;
    [HideInInspector] public Transform boundRight;
    public Animator animator;

    private void Awake()
    {
    }


    private void Start()
    {
        // World-space corners read once; sampling uses their x and z as ranges and leftUp.y as the
        // ray start height.
        leftUp = transform.Find("bound").Find("leftUp").position;
        rightDown = transform.Find("bound").Find("rightDown").position;
        hairParent = transform.Find("hairParent");
        backAnimator = transform.Find("back").GetComponent<Animator>();
        finishFx = transform.Find("step1fx").GetComponent<ParticleSystem>();

        // Looked up before the controller is deactivated, because GetComponentInChildren skips
        // inactive children by default.
        controller = GetComponentInChildren<PluckController>();

        // Runs after leftUp, rightDown and hairParent are cached, since hair generation reads all
        // three.
        SetHair();

        hairFinishCount = 0;

        controller.gameObject.SetActive(false);

        boundUp = transform.Find("boundMove").Find("up");
        boundDown = transform.Find("boundMove").Find("down");
        boundLeft = transform.Find("boundMove").Find("left");
        boundRight = transform.Find("boundMove").Find("right");
        fillImage = GameObject.Find("Canvas").transform.Find("Progress").Find("fill")
            .GetComponent<Image>();
    }

    private void ShowFill()
    {
        fillImage.transform.parent.gameObject.SetActive(true);
        fillImage.fillAmount = 0;
        // From() tweens the bar from scale 0 up to its current scale, with OutBack giving a slight
        // overshoot.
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

        controller.gameObject.SetActive(true);

        controller.Enter();

        ShowGuide(0);

        GenerateTool();
        ShowFill();
    }

    private void GenerateTool()
    {
        var trans = transform.Find("Step1").Find("pluck").Find("toolParent");

        // Old tools are removed first so repeated Play calls do not stack them; Destroy is
        // deferred, so childCount stays stable during the loop.
        for (var i = 0; i < trans.childCount; i++) Destroy(trans.GetChild(i).gameObject);

        int level;
        // -1 means no override, so the saved level is used, defaulting to 1; the level is
        // one-based, so level 1 selects pluckTool[0].
        if (cellLevel == -1)
            level = ES3.Load("toolSkinLevel" + 3, 1);
        else level = cellLevel;

        Instantiate(MainManager.Instance.pluckTool[level - 1], trans);
    }

    private void Update()
    {
        // Keys 1 to 8 rebuild the hair using type_Model[0] to [7], so those keys need at least
        // eight models.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            ClearHair();
            type_Model[0].SetActive(true);

            GenerateHair();
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            ClearHair();
            type_Model[1].SetActive(true);

            GenerateHair();
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            ClearHair();
            type_Model[2].SetActive(true);

            GenerateHair();
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            ClearHair();
            type_Model[3].SetActive(true);

            GenerateHair();
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            ClearHair();
            type_Model[4].SetActive(true);

            GenerateHair();
        }

        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            ClearHair();
            type_Model[5].SetActive(true);

            GenerateHair();
        }

        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            ClearHair();
            type_Model[6].SetActive(true);

            GenerateHair();
        }

        if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            ClearHair();
            type_Model[7].SetActive(true);

            GenerateHair();
        }
    }


    public void SetHair()
    {
        ClearHair();
        type_Model[hairType - 1].SetActive(true);
        GenerateHair();
    }

    private void ClearHair()
    {
        var count = hairParent.childCount;

        for (var i = 0; i < count; i++) Destroy(hairParent.GetChild(i).gameObject);

        // Every model is turned off, so only the one chosen afterwards remains active.
        for (var i = 0; i < type_Model.Length; i++) type_Model[i].SetActive(false);
    }

    private void GenerateHair()
    {
        for (var i = 0; i < hairMaxCount; i++)
        {
            var pos = new Vector3(Random.Range(leftUp.x, rightDown.x), leftUp.y,
                Random.Range(leftUp.z, rightDown.z));
            // The loop ends only once a sample lies over a layer-18 collider, so such a collider
            // must sit under part of the rectangle.
            while (!IsGetDownPointType(pos))
                pos = new Vector3(Random.Range(leftUp.x, rightDown.x), leftUp.y,
                    Random.Range(leftUp.z, rightDown.z));
            var point = GetDownPoint(pos);

            var trans = Instantiate(hairGo, hairParent).transform;
            trans.position = point;
            // Aligns the hair's up axis with the surface normal under the same sample point.
            trans.up = GetDownNormal(pos);
            // Gives each hair mesh a random spin about its local z axis.
            trans.Find("1").Find("1").Find("m").localEulerAngles = new Vector3(-90, 0, Random.Range(0, 360));

            // The sway yoyos forever between the current and target rotation; the random 0 to 0.5
            // s delay keeps hairs out of step.
            trans.Find("1").Find("1").DOLocalRotate(new Vector3(50, Random.Range(20, 40), Random.Range(20, 40)), 1)
                .SetDelay(Random.Range(0f, 0.5f))
                .SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        }
    }

    private void SetAllHair()
    {
        var count = hairParent.childCount;

        for (var i = 0; i < count; i++)
        {
            // Each child is searched through its hierarchy, and children without a HairGo are
            // skipped.
            var hair = hairParent.GetChild(i).GetComponentInChildren<HairGo>();
            if (hair != null) hair.ChangeJoint3();
        }
    }

    [HideInInspector] public int cellLevel = -1;

    public void CheckStep1Progress()
    {
        // The 1f factor forces float division; integer division would give 0 until every hair is
        // done.
        var progress = hairFinishCount * 1f / hairMaxCount;

        if (progress >= 0.95f)
        {
            finishFx.Play();

            //step切换
            controller.Exit();

            backAnimator.gameObject.SetActive(true);

            // Started by name so FinishStep2 can stop it with StopCoroutine("HairFollow").
            StartCoroutine("HairFollow");

            // Lifts the hair group by 0.0035 units in parent space.
            hairParent.localPosition += Vector3.up * 0.0035f;

            backAnimator.GetComponent<PluckBackController>().StartBackController();

            ShowGuide(1);

            HideFill();

            //更换毛发最后一个关节
            SetAllHair();
        }

        // The fill is written on every call, including after the threshold is reached.
        fillImage.fillAmount = progress;
    }


    public void CheckRedPaint()
    {
        // redPaint shows only while a sphere of radius 0.001 at its own position overlaps a
        // layer-19 collider.
        redPaint.SetActive(Physics.CheckSphere(redPaint.transform.position, 0.001f, 1 << 19));
    }

    public void FinishStep2()
    {
        finishFx.Play();

        // The back object slides 0.25 units right over 0.5 s, and the hairs, now its children,
        // move with it.
        backAnimator.transform.DOMove(backAnimator.transform.position + Vector3.right * 0.25f, 0.5f);
        hairParent.SetParent(backAnimator.transform);

        // Stopped so HairFollow no longer snaps the moved hairs back onto the layer-17 surface.
        StopCoroutine("HairFollow");

        // The object returned by PlayAudio is destroyed after 5 seconds.
        Destroy(AudioManager.Instance.PlayAudio("toolSuccess"), 5);

        Invoke("CheckPlayEnd", 1f);
    }

    private void CheckPlayEnd()
    {
        MainManager.Instance.CheckPlayEnd();
    }

    private IEnumerator HairFollow()
    {
        // Waits 0.05 s before the first frame of snapping.
        yield return new WaitForSeconds(0.05f);

        while (true)
        {
            for (var i = 0; i < hairParent.childCount; i++)
            {
                var trans = hairParent.GetChild(i);


                // Every frame, each hair is projected straight down from 5 units above its
                // position; on a miss it keeps its current position.
                trans.position = GetDownPointHair(trans);
                // The normal ray is cast along the hair's own up axis rather than world down.
                trans.up = GetDownNormalHair(trans);
            }

            yield return null;
        }
    }

    private Vector3 GetDownPoint(Vector3 pos)
    {
        if (Physics.Raycast(new Ray(pos + Vector3.up * 10, Vector3.down), out var hit, 100, 1 << 17)) return hit.point;

        // A miss returns the world origin, not a failure value; the same holds for GetDownNormal
        // below, while the hair helpers keep the hair's own position and up.
        return Vector3.zero;
    }

    private Vector3 GetDownNormal(Vector3 pos)
    {
        if (Physics.Raycast(new Ray(pos + Vector3.up * 10, Vector3.down), out var hit, 100, 1 << 17))
            return hit.normal;
        return Vector3.zero;
    }

    private Vector3 GetDownPointHair(Transform hair)
    {
        if (Physics.Raycast(new Ray(hair.position + Vector3.up * 5, Vector3.down), out var hit, 100, 1 << 17))
            return hit.point;
        return hair.position;
    }

    private bool IsGetDownPointType(Vector3 pos)
    {
        // Only whether layer 18 is hit matters; the hit data is not used.
        if (Physics.Raycast(new Ray(pos + Vector3.up * 10, Vector3.down), out var hit, 100, 1 << 18)) return true;
        return false;
    }

    private Vector3 GetDownNormalHair(Transform hair)
    {
        if (Physics.Raycast(new Ray(hair.position + hair.up * 10, -hair.up), out var hit, 100, 1 << 17))
            return hit.normal;
        return hair.up;
    }

    public void ShowGuide(int index)
    {
        // Turns on the guide container and the chosen child; earlier children stay visible until
        // HideGuide turns them off.
        GameObject.Find("Canvas").transform.Find("Guide").Find("PluckGuide").gameObject.SetActive(true);
        GameObject.Find("Canvas").transform.Find("Guide").Find("PluckGuide").GetChild(index).gameObject
            .SetActive(true);
    }

    public void HideGuide(int index)
    {
        GameObject.Find("Canvas").transform.Find("Guide").Find("PluckGuide").GetChild(index).gameObject
            .SetActive(false);
    }

    private SpriteRenderer fillSprite;

    private Image fillImage;

    public GameObject[] type_Model;
}
