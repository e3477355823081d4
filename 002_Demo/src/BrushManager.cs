/*
 * Sets up and runs one brushing round. It chooses the mesh material and the visible clear object,
 * finds the bound transforms that BrushController clamps to, starts the brush, the mud generator
 * and the progress check, spawns a tool skin, and drives a shared UI progress bar and a guide
 * panel. Start branches on LevelData.Instance.inGuide. In guide mode it runs GuidePlay at once and
 * never looks up the fill references, which is why the fill methods return early there. Outside
 * guide mode, InitMat assigns the bounds, and it must run before the brush's drag coroutine
 * begins.
 */
using UnityEngine;
using PaintIn3D;
using UnityEngine.UI;
using DG.Tweening;

public class BrushManager : MonoBehaviour {
    public BrushController brushController;
    public MudGenerate mudGenerate;
    public MudSphereController mudSphereController;
    public Material[] youqiMat;
    public Material[] zangMat;
    public MeshRenderer mesh;
    public SkinnedMeshRenderer skinMesh;
    public GameObject clearNormal;
    public GameObject clearYouqi;
    [HideInInspector]
    public bool isYouqi;
    [HideInInspector]
    public int typeIndex;
    [HideInInspector]
    public int sellLevel = -1;

    [HideInInspector]
    public Transform boundUp;
    [HideInInspector]
    public Transform boundDown;
    [HideInInspector]
    public Transform boundLeft;
    [HideInInspector]
    public Transform boundRight;

    SpriteRenderer fillSprite_brush;
    SpriteRenderer fillSprite_mud;
    Image fillImage;

    [HideInInspector]
    public AudioSource tongkuGuideAudio;

    GameObject guideGo;
    void Start()
    {
        // GameObject.Find returns null when "Canvas" is missing, so the chained .transform access
        // would throw.
        guideGo = GameObject.Find("Canvas").transform.Find("Guide").Find("BrushGuide").gameObject;
        if(LevelData.Instance.inGuide)
        {
            GuidePlay();
            // The returned source is switched to non-looping and stopped straight away, so it
            // stays silent for now.
            tongkuGuideAudio = AudioManager.Instance.PlayAudio("tongkuGuide").GetComponent<AudioSource>();
            tongkuGuideAudio.loop = false;
            tongkuGuideAudio.Stop();
        }
        else
        {
            fillSprite_brush = transform.Find("FillBgBrush").Find("Fill").GetComponent<SpriteRenderer>();
            // Reading .material gives each renderer its own material instance, so the brush and
            // mud fill sprites each get their own "_Arc1" value.
            fillSprite_brush.material.SetFloat("_Arc1", 360);

            fillSprite_mud = transform.Find("FillBgMud").Find("Fill").GetComponent<SpriteRenderer>();
            fillSprite_mud.material.SetFloat("_Arc1", 360);

            // fillImage is assigned only in this non-guide branch; HideFill checks it for null for
            // that reason.
            fillImage = GameObject.Find("Canvas").transform.Find("Progress").Find("fill").GetComponent<Image>();
        }
    }

    public void ShowBrushFill()
    {
        if (LevelData.Instance.inGuide)
            return;
        fillImage.transform.parent.gameObject.SetActive(true);
        fillImage.fillAmount = 0;
        // DOScale(0).From() grows the panel from scale 0 back to its current scale with an OutBack
        // overshoot.
        fillImage.transform.parent.DOScale(0,.5f).From().SetEase(Ease.OutBack);
    }

    public void ShowMudFill()
    {
        if (LevelData.Instance.inGuide)
            return;
        fillImage.transform.parent.gameObject.SetActive(true);
        fillImage.fillAmount = 0;
        // Brush and mud share the same fillImage bar, so this resets whatever the brush phase
        // showed.
        fillImage.transform.parent.DOScale(0,.5f).From().SetEase(Ease.OutBack);
    }

    public void UpdateBrushFill(float percent)
    {
        if (LevelData.Instance.inGuide)
            return;
        // Image.fillAmount is clamped by Unity to the range 0 to 1.
        fillImage.fillAmount = percent;
    }

    public void UpdateMudFill(float percent)
    {
        if (LevelData.Instance.inGuide)
            return;
        fillImage.fillAmount = percent;
    }

    public void SetMaxMudFill()
    {
        if (LevelData.Instance.inGuide)
            return;
        fillImage.fillAmount = 1;
    }

    public void HideFill()
    {
        if(fillImage!=null)
        {
            fillImage.transform.parent.gameObject.SetActive(false);
        }
    }

    public void InitMat()
    {
        // Exactly one of the two clear objects ends up active.
        clearNormal.SetActive(!isYouqi);
        clearYouqi.SetActive(isYouqi);
        Material[] usingMat;
        if (isYouqi)
        {
            usingMat = youqiMat;
            // The clamped value is written back to typeIndex. For example, typeIndex 5 with three
            // materials becomes 2.
            typeIndex = Mathf.Clamp(typeIndex, 0, youqiMat.Length - 1);
        }
        else
        {
            usingMat = zangMat;
            typeIndex = Mathf.Clamp(typeIndex, 0, zangMat.Length - 1);
        }

        // mesh takes priority over skinMesh. If both are null, no material is set.
        if (mesh != null)
        {
            mesh.material = usingMat[typeIndex];
        }
        else if (skinMesh != null)
        {
            skinMesh.material = usingMat[typeIndex];
        }

        // These four transforms are the limits BrushController reads when its drag coroutine
        // starts.
        boundUp = transform.Find("bound").Find("up");
        boundDown = transform.Find("bound").Find("down");
        boundLeft = transform.Find("bound").Find("left");
        boundRight = transform.Find("bound").Find("right");
    }

    public void Play()
    {
        MainManager.Instance.ShowSlider("null");
        ShowGuide(1);
        brushController.StartMove();
        mudGenerate.StartGenerate();
        mudSphereController.StartCheckProgress();
        GenerateTool();
    }

    public void GuidePlay()
    {
        clearNormal.SetActive(true);
        clearYouqi.SetActive(false);

        boundUp = transform.Find("bound").Find("up");
        boundDown = transform.Find("bound").Find("down");
        boundLeft = transform.Find("bound").Find("left");
        boundRight = transform.Find("bound").Find("right");

        ShowGuide(1);
        brushController.StartMove();
        mudGenerate.StartGenerate();
        mudSphereController.StartCheckProgress();
        // isYouqi is forced to false, matching the clearNormal object shown above.
        isYouqi = false;
    }

    void GenerateTool()
    {
        Transform toolParent = transform.Find("FadePaint").Find("toolParent");
        // Destroy is deferred to the end of the frame, so childCount does not shrink during this
        // loop and every old tool is removed.
        for (int i = 0; i < toolParent.childCount; i++)
            Destroy(toolParent.GetChild(i).gameObject);
        int skinIndex;
        // A sellLevel of -1 means use the saved level under the key "toolSkinLevel0", which
        // defaults to 1.
        if (sellLevel == -1)
        {
            skinIndex = ES3.Load<int>("toolSkinLevel" + 0, 1);
        }
        else
        {
            skinIndex = sellLevel;
        }
        // The skin level is 1-based, so level 1 instantiates brushTool[0].
        Instantiate(MainManager.Instance.brushTool[skinIndex - 1], toolParent);
    }

    public void ShowGuide(int index)
    {
        guideGo.SetActive(true);
        // Index 1 shows step1Text; any other value shows step2Text.
        guideGo.transform.Find("step1Text").gameObject.SetActive(index == 1);
        guideGo.transform.Find("step2Text").gameObject.SetActive(index != 1);
    }

    public void HideGuide()
    {
        if(guideGo.activeSelf)
        {
            guideGo.SetActive(false);
        }
    }
}
