/*
 * Sets up the small-pox step of a level. Play finds the right-hand fill sprite and the canvas
 * progress image, shows the step's UI, starts the left-hand checks and swaps in tool models for
 * the chosen skin. Other level objects then call the fill, pit-count and guide methods to drive
 * the progress bar and hints.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
public class SmallPoxManager : MonoBehaviour
{
    [HideInInspector]
    public int sellLevel = -1;//0就代表正常购买，其他数值就代表广告里面买的
    public PoxLeftHandController leftHandController;
    public PoxGuide poxGuide;
    public Animator animator;
    private SpriteRenderer fillSprite;
    private Image fillImage;
    public void Play()
    {
        fillSprite = transform.Find("hand").Find("right").Find("FillBg").Find("Fill").GetComponent<SpriteRenderer>();
        // Sets the material's _Arc1 property to a full 360 before the step begins.
        fillSprite.material.SetFloat("_Arc1", 360);
        fillImage = GameObject.Find("Canvas").transform.Find("Progress").Find("fill").GetComponent<Image>();
        MainManager.Instance.ShowSlider("null");
        MainManager.Instance.ShowStepTag("smallPox");
        leftHandController.StartCheck();//每个关卡需要加入这句话
        GenerateTool();
    }
    public void UpdateFill(float percent)
    {
        fillImage.fillAmount = percent;
    }
    public void ShowFill()
    {

        fillImage.transform.parent.gameObject.SetActive(true);
        fillImage.fillAmount = 0;
        // Tweens the bar's parent from scale 0 back to its current scale, so it pops in.
        fillImage.transform.parent.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
    }
    public void HideFill()
    {
        fillImage.transform.parent.gameObject.SetActive(false);
    }
    private void GenerateTool()
    {
        Transform rightTool = transform.Find("hand").Find("right").Find("toolParent1");//右手手持
        for (int i = 0; i < rightTool.childCount; i++)
        {
            //先把prefab中的删掉
            Destroy(rightTool.GetChild(i).gameObject);
        }
        Transform leftTool = transform.Find("hand").Find("left").Find("toolParent2");//左手手持
        for (int i = 0; i < leftTool.childCount; i++)
        {
            //先把prefab中的删掉
            Destroy(leftTool.GetChild(i).gameObject);
        }
        int skinLevel;
        if (sellLevel == -1)
        {
            // Reads the skin saved for tool index 1.
            skinLevel = ES3.Load<int>("toolSkinLevel" + 1, 1);//这一关使用的是挖土工具
        }
        else
        {
            skinLevel = sellLevel;//这里说明是广告购买的皮肤，那么就需要使用广告的皮肤
        }
        // Skin levels are 1-based, so level 1 picks element 0 of each prefab array; both hands use
        // the same level.
        Instantiate(MainManager.Instance.poxLeftTool[skinLevel - 1], leftTool);
        Instantiate(MainManager.Instance.poxRightTool[skinLevel - 1], rightTool);
    }
    public void Guide(Transform pit)
    {
        poxGuide.SetPit(pit);//将这个pit传入进去
        poxGuide.Guide();
    }
    public void SetPitCount(int count)
    {
        leftHandController.pitCount = count;
    }
    public void ShowGuide()
    {
        GameObject.Find("Canvas").transform.Find("Guide").Find("poxGuideText").gameObject.SetActive(true);
    }
    public void HideGuide()
    {
        GameObject.Find("Canvas").transform.Find("Guide").Find("poxGuideText").gameObject.SetActive(false);
    }
}
