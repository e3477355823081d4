/*
 * Runs the reception panel, made of six slots that are each bought once to unlock and then
 * levelled up to raise their speed. Unlock flags and levels live only in ES3 under
 * "receptionUnlock" + index and "receptionLevel" + index, and each query reads them afresh. InitUi
 * instantiates the six cells from the receptionCell prefab. After every purchase, UpdateUi walks
 * the same children by position and rebuilds their text, visibility and click handlers. Other
 * scripts read the slot count, service time and reward through the public getters.
 */
using UnityEngine;
using UnityEngine.UI;
using ES3Internal;

public class ReceptionManager : MonoBehaviour
{
    //等级
    //解锁条件
    private double[] unlockPrice = new double[] { Mathf.Pow(10, 2), Mathf.Pow(10, 4), Mathf.Pow(10, 7), Mathf.Pow(10, 11), Mathf.Pow(10, 16), Mathf.Pow(10, 22) };
    //速度
    private float[] speed = new float[] { 5, 5, 7, 7, 9, 9 };
    //每几级增速度
    private float[] speedExtra = new float[] { 0.1f, 0.1f, 0.2f, 0.2f, 0.4f, 0.4f };
    //升级价格基础
    private float[] upgradeBasePrice = new float[] { 100, 100, 100, 100, 100, 100 };
    /// <summary>
    /// Set in Awake, so it holds whichever ReceptionManager woke last.
    /// </summary>
    private static ReceptionManager instance;

    private Transform reception;
    private Transform cellParent;

    private Button backBtn;

    public static ReceptionManager Instance { get => instance; }

    private void Awake()
    {
        instance = this;
        // Slot 0 is marked unlocked on every Awake, so at least one reception always exists, even
        // on a fresh save.
        ES3.Save<bool>("receptionUnlock0", true);
        UseExcel();
    }
    /// <summary>
    /// The four arrays are swapped together, and the fixed loops of six below index into each of
    /// them, so table data must supply at least six entries per array.
    /// </summary>
    private void UseExcel()
    {
        DataReader reader = DataReader.Instance;
        if (reader.UseExcel)
        {
            unlockPrice = reader.receptionUnlockPrice;
            speed = reader.receptionSpeed;
            speedExtra = reader.receptionSpeedCoe;
            upgradeBasePrice = reader.receptionUpgradeBasePrice;
        }
    }

    private void Start()
    {
        InitUi();
    }

    private void InitUi()
    {
        // Cells come from the Resources prefab receptionCell, and each is expected to contain
        // tag/percent, value, upgrade/price, lockBtn/price, content and lockContent.
        GameObject cellPrefab = Resources.Load<GameObject>("receptionCell");
        reception = GameObject.Find("Canvas").transform.Find("Reception");
        cellParent = reception.transform.Find("bg").Find("Scroll View").Find("Viewport").Find("Content").Find("layout");
        backBtn = reception.transform.Find("bg").Find("back").GetComponent<Button>();
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            reception.gameObject.SetActive(false);
            EnvironmentManager.Instance.UpdateReceptionCount();
            EnvironmentManager.Instance.ReScan();

        });

        // Creates exactly six cells in slot order, and UpdateUi later relies on GetChild(i) being
        // slot i.
        for (int i = 0; i < 6; i++)
        {
            Transform t = GameObject.Instantiate(cellPrefab, cellParent).transform;
            GameObject tag = t.Find("tag").gameObject;
            Text tagText = tag.transform.Find("percent").GetComponent<Text>();
            Text valueText = t.Find("value").GetComponent<Text>();
            Button upgradeBtn = t.Find("upgrade").GetComponent<Button>();
            Button lockBtn = t.Find("lockBtn").GetComponent<Button>();
            GameObject content = t.Find("content").gameObject;
            GameObject lockContent = t.Find("lockContent").gameObject;
            Text upgradeBtnText = upgradeBtn.transform.Find("price").GetComponent<Text>();
            Text lockbtnText = lockBtn.transform.Find("price").GetComponent<Text>();

            if (ES3.Load<bool>("receptionUnlock" + i, false))
            {
                tag.SetActive(true);
                upgradeBtn.gameObject.SetActive(true);
                content.SetActive(true);
                valueText.gameObject.SetActive(true);
                lockBtn.gameObject.SetActive(false);
                lockContent.SetActive(false);
                tagText.text = GetReceptionSpeed(i) + "/分钟";
                valueText.text = GetReceptionSpeed(i) + "/分钟";
                upgradeBtnText.text = Conversion.StringUnit(GetReceptionPrice(i));

                // A fresh copy per iteration is needed because a C# for-loop variable is shared by
                // all closures, and without the copy every handler would see i after the loop
                // ended, which is 6.
                int index = i;
                upgradeBtn.onClick.RemoveAllListeners();
                upgradeBtn.onClick.AddListener(() =>
                {
                    if (MoneyManager.Instance.UseMoney(GetReceptionPrice(index)))
                    {
                        // The level is read again at click time rather than captured, so repeated
                        // clicks each add one to the stored value.
                        int level = ES3.Load<int>("receptionLevel" + index, 1);
                        ES3.Save<int>("receptionLevel" + index, level + 1);
                        // Rebuilds all six cells so the new speed and next price appear and the
                        // handlers are re-bound.
                        UpdateUi();
                    }
                    else
                    {
                        TipPop.GenerateTip("金钱不足", 1f);
                    }
                });
            }
            else
            {
                tag.SetActive(false);
                upgradeBtn.gameObject.SetActive(false);
                content.SetActive(false);
                valueText.gameObject.SetActive(false);
                lockBtn.gameObject.SetActive(true);
                lockContent.SetActive(true);
                // An unlocked slot shows its own price from unlockPrice; with the default values,
                // slot 1 costs 10^4.
                lockbtnText.text = Conversion.StringUnit(unlockPrice[i]);
                lockBtn.onClick.RemoveAllListeners();
                int index = i;
                lockBtn.onClick.AddListener(() =>
                {
                    if (MoneyManager.Instance.UseMoney(unlockPrice[index]))
                    {
                        // Only the unlock flag is saved; the level key stays absent, so the slot
                        // starts at level 1 through the default.
                        ES3.Save<bool>("receptionUnlock" + index, true);
                        UpdateUi();
                    }
                    else
                    {
                        TipPop.GenerateTip("金钱不足", 1f);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Repeats the per-cell setup of InitUi on the existing children instead of creating new ones.
    /// RemoveAllListeners keeps one handler per button, even though this method runs again from
    /// inside those handlers.
    /// </summary>
    private void UpdateUi()
    {
        for (int i = 0; i < 6; i++)
        {
            Transform t = cellParent.GetChild(i);
            GameObject tag = t.Find("tag").gameObject;
            Text tagText = tag.transform.Find("percent").GetComponent<Text>();
            Text valueText = t.Find("value").GetComponent<Text>();
            Button upgradeBtn = t.Find("upgrade").GetComponent<Button>();
            Button lockBtn = t.Find("lockBtn").GetComponent<Button>();
            GameObject content = t.Find("content").gameObject;
            GameObject lockContent = t.Find("lockContent").gameObject;
            Text upgradeBtnText = upgradeBtn.transform.Find("price").GetComponent<Text>();
            Text lockbtnText = lockBtn.transform.Find("price").GetComponent<Text>();

            if (ES3.Load<bool>("receptionUnlock" + i, false))
            {
                tag.SetActive(true);
                upgradeBtn.gameObject.SetActive(true);
                content.SetActive(true);
                valueText.gameObject.SetActive(true);
                lockBtn.gameObject.SetActive(false);
                lockContent.SetActive(false);
                tagText.text = GetReceptionSpeed(i) + "/分钟";
                valueText.text = GetReceptionSpeed(i) + "/分钟";
                upgradeBtnText.text = Conversion.StringUnit(GetReceptionPrice(i));

                int index = i;
                upgradeBtn.onClick.RemoveAllListeners();
                upgradeBtn.onClick.AddListener(() =>
                {
                    if (MoneyManager.Instance.UseMoney(GetReceptionPrice(index)))
                    {
                        int level = ES3.Load<int>("receptionLevel" + index, 1);
                        ES3.Save<int>("receptionLevel" + index, level + 1);
                        UpdateUi();
                    }
                    else
                    {
                        TipPop.GenerateTip("金钱不足", 1f);
                    }
                });
            }
            else
            {
                tag.SetActive(false);
                upgradeBtn.gameObject.SetActive(false);
                content.SetActive(false);
                valueText.gameObject.SetActive(false);
                lockBtn.gameObject.SetActive(true);
                lockContent.SetActive(true);
                lockbtnText.text = Conversion.StringUnit(unlockPrice[i]);
                lockBtn.onClick.RemoveAllListeners();
                int index = i;
                lockBtn.onClick.AddListener(() =>
                {
                    if (MoneyManager.Instance.UseMoney(unlockPrice[index]))
                    {
                        ES3.Save<bool>("receptionUnlock" + index, true);
                        UpdateUi();
                    }
                    else
                    {
                        TipPop.GenerateTip("金钱不足", 1f);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Speed grows linearly with level: with the defaults, slot 2 at level 3 gives 7 + 0.2 × 2 =
    /// 7.4 per minute, and level 1 gives the base value.
    /// </summary>
    private float GetReceptionSpeed(int index)
    {
        int level = ES3.Load<int>("receptionLevel" + index, 1);
        return speed[index] + speedExtra[index] * (level - 1);
    }
    /// <summary>
    /// Turns per-minute speed into seconds per customer: 7.4 per minute gives 60 / 7.4 ≈ 8.1
    /// seconds.
    /// </summary>
    public float GetReceptionTime(int index)
    {
        return 60f / GetReceptionSpeed(index);
    }

    /// <summary>
    /// The index is ignored, so every slot returns 100.
    /// </summary>
    public double GetReceptionReward(int index)
    {
        return 100d;
    }

    /// <summary>
    /// The price grows by a factor of 1.6 per level and already counts level 1: with base 100, the
    /// first upgrade costs 160 and the second 256.
    /// </summary>
    private double GetReceptionPrice(int index)
    {
        int level = ES3.Load<int>("receptionLevel" + index, 1);
        return upgradeBasePrice[index] * Mathf.Pow(1.6f, level);
    }

    /// <summary>
    /// Only shows the panel; the cells keep whatever InitUi or the last purchase-driven UpdateUi
    /// wrote.
    /// </summary>
    public void OpenReception()
    {
        reception.gameObject.SetActive(true);
    }

    /// <summary>
    /// Counts the slots whose unlock flag is set, which gives a result from 1 to 6 once Awake has
    /// run.
    /// </summary>
    public int GetReceptionCount()
    {
        int count = 0;
        for (int i = 0; i < 6; i++)
        {
            if (ES3.Load<bool>("receptionUnlock" + i, false))
            {
                count++;
            }
        }
        return count;
    }
}
