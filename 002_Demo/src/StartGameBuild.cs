/*
 * Drives the start screen's build shortcut. It scans all equipment for the cheapest item that is
 * not owned and needs no ads, then shows that item's sprite, its price and a fill equal to money
 * divided by price. When the item is affordable, the cell plays looping shake, light-sweep and
 * tag-punch tweens. A click then opens the build view for that item; otherwise it shows a tip.
 * InitUi runs in Start, and UpdateUi redraws whenever it is called.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class StartGameBuild : MonoBehaviour
{
    private Transform buildCell;
    private Text goldText;
    private Image buildImage;
    private Image fill;
    private static StartGameBuild instance;
    public static StartGameBuild Instance => instance;
    private List<int[]> allEquipPrice;
    private List<int[]> allEquipAdCount;

    private List<Sprite[]> allEquipSprites;

    /// <summary>
    /// Area and index chosen by the last DelayUpdate, which the click handler builds; curArea is -1
    /// when nothing qualifies.
    /// </summary>
    private int curArea;
    private int curIndex;

    /// <summary>
    /// Resting position, restored on each refresh so a killed shake tween never leaves the cell
    /// displaced.
    /// </summary>
    private Vector3 buildCellPos;
    private Transform light;
    private Transform tag;
    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        InitUi();
    }
    private void InitUi()
    {
        buildCell = GameObject.Find("Canvas").transform.Find("StartGame").Find("buildCell");
        goldText = buildCell.Find("Text").GetComponent<Text>();
        buildImage = buildCell.Find("image").GetComponent<Image>();
        fill = buildCell.Find("fill").GetComponent<Image>();
        light = buildCell.Find("Light");
        tag = buildCell.Find("tag");

        allEquipPrice = LevelData.Instance.allEquipPrice;
        allEquipAdCount = LevelData.Instance.allEquipAdCount;

        // Row order must match the area index i of allEquipPrice, since DelayUpdate uses the same
        // index into both lists.
        allEquipSprites = new List<Sprite[]> {
                DevelopManager.Instance.area1Sprites,
                DevelopManager.Instance.area2Sprites,
                DevelopManager.Instance.area3Sprites,
                DevelopManager.Instance.area4Sprites,
                DevelopManager.Instance.area5Sprites,
                DevelopManager.Instance.area6Sprites
            };
        buildCellPos = buildCell.localPosition;
        buildCell.GetComponent<Button>().onClick.RemoveAllListeners();
        buildCell.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Decided from the fill last drawn, so it reflects the money at the last refresh.
            if (fill.fillAmount >= 1)
            {
                DevelopManager.Instance.GotoBuildFromGanhuo(curArea, curIndex);
            }
            else
            {
                TipPop.GenerateTip("老铁，钱不够啊！", 1f);
            }
        });
    }
    public void UpdateUi()
    {
        DelayUpdate();
    }
    private void DelayUpdate()
    {
        //直接刷新
        //遍历，寻找最便宜的，并且小于我们当前钱的
        float cheapestPrice = 9999999;
        int money = ES3.Load<int>("money", 0);
        int cheapestArea = -1;
        int cheapestIndex = 0;
        for (int i = 0; i < allEquipPrice.Count; i++)
        {
            for (int j = 0; j < allEquipPrice[i].Length; j++)
            {
                // An item qualifies only if its equip flag is unset and its ad count is zero or
                // less.
                if (ES3.Load<bool>("equip" + i + "_" + j, false) == false && allEquipAdCount[i][j] <= 0)
                {
                    int price = allEquipPrice[i][j];
                    if (price < cheapestPrice)
                    {
                        //标记当前寻找到的最便宜的
                        cheapestPrice = price;
                        cheapestArea = i;
                        cheapestIndex = j;
                    }
                }
            }
        }
        if (cheapestArea == -1)
        {
            //说明没有需要购买的了
            buildCell.gameObject.SetActive(false);
        }
        else if (ES3.Load<bool>("buildPurchaseGuide", false) == false)
        {
            // Kept hidden until the purchase guide flag has been saved as true, even when an item
            // qualifies.
            buildCell.gameObject.SetActive(false);
        }
        else
        {
            //代表找到了
            buildImage.sprite = allEquipSprites[cheapestArea][cheapestIndex];
            goldText.text = Conversion.StringUnit(allEquipPrice[cheapestArea][cheapestIndex]);
            // Example: money 500 and price 1000 give 0.5. Money 1500 gives 1.5, which Image clamps
            // to 1, so the affordable branch below runs.
            fill.fillAmount = money * 1.0f / allEquipPrice[cheapestArea][cheapestIndex];
            // Running tweens are killed and position and rotation reset first, so repeated
            // refreshes do not stack loops.
            buildCell.DOKill(false);
            buildCell.localPosition = buildCellPos;
            light.gameObject.SetActive(false);
            Transform lightImage = light.Find("Image");
            lightImage.DOKill(false);
            tag.DOKill(false);
            tag.localEulerAngles = Vector3.zero;
            if (fill.fillAmount >= 1)
            {
                // These loops are endless (-1) and run until the next refresh kills them.
                buildCell.DOShakePosition(3, 2).SetLoops(-1, LoopType.Incremental);
                light.gameObject.SetActive(true);
                lightImage.localPosition = new Vector3(-150, 0, 0);
                lightImage.DOLocalMove(new Vector3(150, 0, 0), 2).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
                tag.DOPunchRotation(new Vector3(0, 0, 30), 1, 4, 0.2f).SetLoops(-1);
            }
        }
        curArea = cheapestArea;
        curIndex = cheapestIndex;
    }
}
