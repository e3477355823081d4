/*
 * Shows a loading bar only while LevelData.Instance.firstEnter is true. The bar fills over 0.4 s
 * with a tag riding its edge, then every image and text fades out over 0.7 s and loadGo is hidden.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class LoadManager : MonoBehaviour {

    public GameObject loadGo;

    private Transform tagImage;

    private Transform leftPos;
    private Transform rightPos;

    private Image fillImage;

    /// <summary>
    /// 显示loading
    /// </summary>
    public void ShowLoad() {
        // Clearing the flag makes later calls return at once.
        if (!LevelData.Instance.firstEnter) return;
        LevelData.Instance.firstEnter = false;
        loadGo.gameObject.SetActive(true);

        Transform bg = loadGo.transform.Find("bg");
        tagImage = bg.Find("tag");

        leftPos = bg.Find("leftPos");
        rightPos = bg.Find("rightPos");

        fillImage = bg.Find("fill").GetComponent<Image>();
        fillImage.fillAmount = 0;

        fillImage.DOFillAmount(1, 0.4f).OnUpdate(()=> {
            // Interpolates between the two markers, so a fill of 0.5 puts the tag midway.
            tagImage.position = leftPos.position + (rightPos.position - leftPos.position) * fillImage.fillAmount;
        }).OnComplete(()=> {
            HideLoad();
        });

    }

    /// <summary>
    /// 隐藏
    /// </summary>
    void HideLoad() {
        Image[] images=loadGo.GetComponentsInChildren<Image>();
        Text[] texts = loadGo.GetComponentsInChildren<Text>();

        foreach(Image image in images){
            image.DOFade(0, 0.7f);
        }

        foreach(Text text in texts){
            text.DOFade(0, 0.7f);
        }
        // The 0.7 s tween matches the fades, so loadGo is turned off once they end.
        transform.DOScale(1, 0.7f).OnComplete(()=> {
            loadGo.SetActive(false);
        });
    }
}
