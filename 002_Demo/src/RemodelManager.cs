/*
 * Runs the remodel panel, a chain of upgrades that must be bought in order and whose multipliers
 * stack. Awake may swap in the titles, texts, multipliers and prices from DataReader. Start's
 * InitUi builds one cell per multiplier entry, and purchases are saved as ES3 flags under
 * "remodelUnlock" + index. GetTotalBuff multiplies the multipliers of all bought entries for use
 * elsewhere.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RemodelManager : MonoBehaviour
{
    private static RemodelManager instance;

    private Transform remodel;
    private Transform cellParent;
    private Button backBtn;

    //改造信息
    private string[] cellTitle = new string[] { "普普通通的洗浴中心", "小镇居民的最爱", "现代化的洗浴", "简欧风格", "低调奢华", "张扬霸气" };
    private string[] cellContent = new string[] { "虽然没什么特别的，但是大爷搓背很给力...", "虽然没什么特别的，但是大爷搓背很给力...", "虽然没什么特别的，但是大爷搓背很给力...", "虽然没什么特别的，但是大爷搓背很给力...", "虽然没什么特别的，但是大爷搓背很给力...", "虽然没什么特别的，但是大爷搓背很给力..." };
    /// <summary>
    /// The multiplier for each stage; entry 0 is 1, so the always-owned first stage leaves the
    /// total unchanged.
    /// </summary>
    private float[] remodelBuff = new float[] { 1, 50, 50, 100, 100, 250 };
    private double[] remodelPrice = new double[] { 100, 200, 300, 400, 500, 600 };

    public static RemodelManager Instance { get => instance; }
    private void Awake()
    {
        instance = this;
        UseExcel();
    }
    /// <summary>
    /// The four arrays are replaced together; the cell loop runs over remodelBuff's length and
    /// indexes the other three, so they must be at least as long.
    /// </summary>
    private void UseExcel()
    {
        DataReader reader = DataReader.Instance;
        if (reader.UseExcel)
        {
            cellTitle = reader.remodelTitle;
            cellContent = reader.remodelContent;
            remodelBuff = reader.remodelBuff;
            remodelPrice = reader.remodelPrice;
        }
    }

    private void Start()
    {
        InitUi();
    }

    private void InitUi()
    {
        // Stage 0 is marked bought before any cell is built, so it shows as finished and stage 1
        // can be bought right away.
        ES3.Save<bool>("remodelUnlock" + 0, true);
        remodel = GameObject.Find("Canvas").transform.Find("Remodel");
        cellParent = remodel.Find("bg").Find("Scroll View").Find("Viewport").Find("Content");
        backBtn = remodel.Find("bg").Find("back").GetComponent<Button>();
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            remodel.gameObject.SetActive(false);
        });

        GameObject cellPrefab = Resources.Load<GameObject>("remodelCell");
        for (int i = 0; i < remodelBuff.Length; i++)
        {
            Transform t = GameObject.Instantiate(cellPrefab, cellParent).transform;
            int index = i;
            Text buffText = t.Find("tag").Find("buff").GetComponent<Text>();
            Text titleText = t.Find("title").GetComponent<Text>();
            Text contentText = t.Find("content").GetComponent<Text>();
            Text priceText = t.Find("upgrade").Find("price").GetComponent<Text>();
            Button remodelBtn = t.Find("upgrade").GetComponent<Button>();
            GameObject remodelFinish = t.Find("finish").gameObject;

            titleText.text = cellTitle[index];
            contentText.text = cellContent[index];
            buffText.text = "x" + remodelBuff[index];
            
            // Bought stages show only the finished mark and get no click handler.
            if (ES3.Load<bool>("remodelUnlock" + index, false))
            {
                remodelBtn.gameObject.SetActive(false);
                remodelFinish.SetActive(true);
            }
            else
            {
                remodelBtn.gameObject.SetActive(true);
                remodelFinish.SetActive(false);
                priceText.text = Conversion.StringUnit(remodelPrice[index]);
                remodelBtn.onClick.RemoveAllListeners();
                remodelBtn.onClick.AddListener(() => {
                    // A stage can only be bought when the stage before it is flagged. Index is
                    // never 0 here, because stage 0 is always flagged and takes the branch above.
                    if (ES3.Load<bool>("remodelUnlock" + (index - 1),false))
                    {
                        if (MoneyManager.Instance.UseMoney(remodelPrice[index]))
                        {
                            ES3.Save<bool>("remodelUnlock" + index, true);
                            // Only this cell is switched to finished, without rebuilding the
                            // others; the next stage's button is already active and checks its
                            // predecessor at click time.
                            remodelBtn.gameObject.SetActive(false);
                            remodelFinish.SetActive(true);
                        }
                        else
                        {
                            TipPop.GenerateTip("金钱不足", 1f);
                        }
                    }
                    else
                    {
                        TipPop.GenerateTip("请先完成上一个改造", 1f);
                    }
                });
            }
        }
    }



    /// <summary>
    /// 获取总体提升倍率
    /// </summary>
    /// <returns></returns>
    public float GetTotalBuff()
    {
        // Starts from 1 and multiplies in each bought stage: with stages 0 and 1 bought, this
        // gives 1 × 1 × 50 = 50, and adding stage 2 gives 2500.
        float totalBuff = 1f;
        for (int i = 0; i < remodelBuff.Length; i++)
        {
            if (ES3.Load<bool>("remodelUnlock" + i, false))
            {
                totalBuff *= remodelBuff[i];
            }
        }
        return totalBuff;
    }

    /// <summary>
    /// Only shows the panel, since each cell already updates itself when bought.
    /// </summary>
    public void OpenRemodel()
    {
        remodel.gameObject.SetActive(true);
    }
}
