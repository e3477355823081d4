/*
 * Drives the brand board: a build tab that buys equipment unlocks, a marketing tab that raises a
 * brand level and previews ad options, and a data tab listing per-equipment figures. Awake marks
 * equipment 0 unlocked in ES3 and may swap in DataReader's tables; Start finds the Canvas nodes
 * and builds the cells once. Progress lives only in ES3 keys ("equipmentUnlock" plus index,
 * "brandLevel", "equipmentLevel" plus index), which each view rereads when it refreshes. Income,
 * capacity, queue and dressing figures come from EquipmentManager, EnvironmentManager and
 * DressingManager.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BrandManager : MonoBehaviour
{
    private static BrandManager instance;
    public static BrandManager Instance
    {
        get { return instance; }
    }
    private void Awake()
    {
        instance = this;
        // Saved on every launch, so index 0 always shows as finished in the build list and
        // GetEquipmentUnlockCount returns at least 1.
        ES3.Save("equipmentUnlock" + 0, true);
        UseExcel();
    }
    /// <summary>
    /// When DataReader reports UseExcel, its price and name arrays replace the built-in ones.
    /// DataReader.Instance must exist by this Awake. The replacements are indexed alongside
    /// equipmentLockType, so they need at least as many entries as equipmentName.
    /// </summary>
    private void UseExcel()
    {
        var reader = DataReader.Instance;
        if (reader.UseExcel)
        {
            equipmentUnlockPrice = reader.equipmentUnlockPrice;
            equipmentName = reader.equipmentName;
        }
    }
    private Transform board;
    private Transform buildPop;
    private Transform marketingPop;
    private Transform dataPop;
    [HideInInspector]
    public Button buildSelectBtn;
    [HideInInspector]
    public Button marketSelectBtn;
    [HideInInspector]
    public Button dataSelectBtn;
    private Button backBtn;
    /// <summary>
    /// Runs after every Awake, so DataReader's tables are already in place. GameObject.Find only
    /// sees an active Canvas, but Transform.Find also reaches inactive children, so Board may start
    /// hidden. A wrong path gives null and the following GetComponent throws.
    /// </summary>
    void Start()
    {
        board = GameObject.Find("Canvas").transform.Find("Board");
        var bg = board.Find("bg");
        buildPop = bg.Find("buildPop");
        marketingPop = bg.Find("marketingPop");
        dataPop = bg.Find("dataPop");
        buildSelectBtn = bg.Find("build").GetComponent<Button>();
        marketSelectBtn = bg.Find("marketing").GetComponent<Button>();
        dataSelectBtn = bg.Find("data").GetComponent<Button>();
        backBtn = bg.Find("back").GetComponent<Button>();
        InitBtn();
    }
    public void OpenBoard()
    {
        board.gameObject.SetActive(true);
    }
    /// <summary>
    /// Unlock cost per slot, indexed like equipmentName; slot 0 is free and already unlocked.
    /// Mathf.Pow returns float, widened to double here; slot 2 is 10^6 * 3 = 3,000,000.
    /// </summary>
    private double[] equipmentUnlockPrice = new double[]{ 0
        ,Mathf.Pow(10,4)
        ,Mathf.Pow(10,6) * 3
        ,Mathf.Pow(10,9)
        ,Mathf.Pow(10,12)
        ,Mathf.Pow(10,13)
        ,Mathf.Pow(10,14)
        ,Mathf.Pow(10,15) * 1
        ,Mathf.Pow(10,18)
        ,Mathf.Pow(10,21)
        ,Mathf.Pow(10,24) * 5
        ,Mathf.Pow(10,31)
        ,Mathf.Pow(10,35) * 5
    };
    private string[] equipmentName = new string[] { "男淋浴房", "男泡澡池", "男搓背区", "男桑拿区", "女淋浴房", "女泡澡池", "女搓背区", "女桑拿区", "自助餐厅", "汗蒸房", "SPA按摩", "电影院", "棋牌室" };
    /// <summary>
    /// A locked cell shows lock1 when its entry is 1 and lock2 for any other value.
    /// </summary>
    private int[] equipmentLockType = new int[] { 1
        ,1
        ,1
        ,1
        ,1
        ,1
        ,1
        ,1
        ,1
        ,1
        ,1
        ,1
        ,1
    };
    /// <summary>
    /// Builds the build and data cells once, then wires the tabs and the back button.
    /// RemoveAllListeners before each AddListener keeps repeated calls from stacking handlers.
    /// </summary>
    private void InitBtn()
    {
        InitBuild();
        InitData();
        buildSelectBtn.onClick.RemoveAllListeners();
        // The tabs act as a radio group: each shows its own panel and hides the other two.
        buildSelectBtn.onClick.AddListener(() =>
        {
            buildPop.gameObject.SetActive(true);
            marketingPop.gameObject.SetActive(false);
            dataPop.gameObject.SetActive(false);
        });
        marketSelectBtn.onClick.RemoveAllListeners();
        marketSelectBtn.onClick.AddListener(() =>
        {
            buildPop.gameObject.SetActive(false);
            marketingPop.gameObject.SetActive(true);
            dataPop.gameObject.SetActive(false);
            // Marketing and data are redrawn on every open because their values come from ES3 and
            // other managers; build cells are instead updated in place when bought.
            UpdateMarket();
        });
        dataSelectBtn.onClick.RemoveAllListeners();
        dataSelectBtn.onClick.AddListener(() =>
        {
            buildPop.gameObject.SetActive(false);
            marketingPop.gameObject.SetActive(false);
            dataPop.gameObject.SetActive(true);
            UpdateData();
        });

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            // Hides the board, then asks EnvironmentManager to update equipment and rescan, in
            // that order.
            board.gameObject.SetActive(false);
            EnvironmentManager.Instance.UpdateEquipment();
            EnvironmentManager.Instance.ReScan();
        });
    }
    //建设
    private void InitBuild()
    {
        //13个区域
        GameObject cell = Resources.Load<GameObject>("buildCell");
        Transform content = board.Find("bg").Find("buildPop").Find("Scroll View").Find("Viewport").Find("Content").Find("layout");
        for (int i = 0; i < equipmentName.Length; i++)
        {
            Transform _cell = Instantiate(cell, content).transform;
            Text name = _cell.Find("bg").Find("name").GetComponent<Text>();
            Text price = _cell.Find("bg").Find("upgrade").Find("price").GetComponent<Text>();
            GameObject lock1 = _cell.Find("bg").Find("lock1").gameObject;
            GameObject lock2 = _cell.Find("bg").Find("lock2").gameObject;
            GameObject finish = _cell.Find("bg").Find("finish").gameObject;
            Button upgradeBtn = _cell.Find("bg").Find("upgrade").GetComponent<Button>();
            name.text = equipmentName[i];
            price.text = Conversion.StringUnit(equipmentUnlockPrice[i]);
            // Unlocked cells show finish and hide the buy button; locked ones keep the button and
            // show the overlay chosen by equipmentLockType.
            if (ES3.Load("equipmentUnlock" + i, false))
            {
                lock1.SetActive(false);
                lock2.SetActive(false);
                finish.SetActive(true);
                upgradeBtn.gameObject.SetActive(false);
            }
            else
            {
                var type = equipmentLockType[i];
                lock1.SetActive(type == 1);
                lock2.SetActive(type != 1);
                finish.SetActive(false);
            }
            upgradeBtn.onClick.RemoveAllListeners();
            // A C# for-loop variable is shared across iterations, so the closure needs this copy
            // or every button would use the final i.
            int index = i;
            upgradeBtn.onClick.AddListener(() =>
            {
                // Only when UseMoney returns true is the key saved and the cell switched to
                // finished; otherwise a one-second tip appears and nothing changes.
                if (MoneyManager.Instance.UseMoney(equipmentUnlockPrice[index]))
                {
                    ES3.Save("equipmentUnlock" + index, true);
                    lock1.SetActive(false);
                    lock2.SetActive(false);
                    finish.SetActive(true);
                    upgradeBtn.gameObject.SetActive(false);
                }
                else
                {
                    TipPop.GenerateTip("金钱不足", 1);
                }
            });
        }
    }
    //网红
    private float[] marketBuff = new float[] { 0.2f,0.3f,0.4f,0.5f};
    private int[] marketBuffTime = new int[] { 30 * 60, 60 * 60, 2 * 60 * 60, 4 * 60 * 60 };
    private int marketMaxLevel = 20;
    /// <summary>
    /// Looks up the marketing nodes and redraws the brand section on each call, when the tab opens
    /// and after each successful upgrade. The ad section only previews: picking an ad moves its
    /// selected marker and shows its bonus and price, while the buy button just shows a tip.
    /// </summary>
    private void UpdateMarket()
    {
        Text speed = marketingPop.Find("grand").Find("state").Find("number").GetComponent<Text>();
        Text upgradePrice = marketingPop.Find("grand").Find("upgrade").Find("price").GetComponent<Text>();
        Button upgrade = marketingPop.Find("grand").Find("upgrade").GetComponent<Button>();
        Image marketProgress = marketingPop.Find("grand").Find("progress").Find("fill").GetComponent<Image>();

        var ad1Btn = marketingPop.Find("ad").Find("type").GetChild(0).GetComponent<Button>();
        var ad2Btn = marketingPop.Find("ad").Find("type").GetChild(1).GetComponent<Button>();
        var ad3Btn = marketingPop.Find("ad").Find("type").GetChild(2).GetComponent<Button>();
        var ad4Btn = marketingPop.Find("ad").Find("type").GetChild(3).GetComponent<Button>();

        var ad1BtnSelected = ad1Btn.transform.Find("selected").gameObject;
        var ad2BtnSelected = ad2Btn.transform.Find("selected").gameObject;
        var ad3BtnSelected = ad3Btn.transform.Find("selected").gameObject;
        var ad4BtnSelected = ad4Btn.transform.Find("selected").gameObject;

        Image adProgress = marketingPop.Find("ad").Find("progress").Find("fill").GetComponent<Image>();
        Text adTime = marketingPop.Find("ad").Find("progress").Find("remainTime").GetComponent<Text>();
        Text adBuff = marketingPop.Find("ad").Find("progress").Find("buff").GetComponent<Text>();
        Text adPrice = marketingPop.Find("ad").Find("upgrade").Find("price").GetComponent<Text>();
        Button adUpgrade = marketingPop.Find("ad").Find("upgrade").GetComponent<Button>();

        speed.text = GetMarketCustomerSpeed().ToString();
        upgradePrice.text = Conversion.StringUnit(GetMarketUpgradePrice());
        var marketLevel = GetMarketLevel();
        marketProgress.fillAmount = marketLevel * 1f / marketMaxLevel;
        marketingPop.Find("grand").Find("progress").Find("text").GetComponent<Text>().text = "等级" + marketLevel + "/" + marketMaxLevel;
        // At the top level the button takes no press, so no coins are spent past level 20.
        upgrade.interactable = marketLevel < marketMaxLevel;
        upgrade.onClick.RemoveAllListeners();
        // marketLevel is the value read when this listener was added; the handler saves it plus
        // one and calls UpdateMarket, which rereads the level and replaces this listener. The
        // price is read again at click time.
        upgrade.onClick.AddListener(() => {
            var res = MoneyManager.Instance.UseMoney(GetMarketUpgradePrice());
            if (res)
            {
                ES3.Save("brandLevel", marketLevel + 1);
                UpdateMarket();
            }
            else
            {
                TipPop.GenerateTip("金钱不足", 1);
            }
        });

        ad1Btn.onClick.RemoveAllListeners();
        ad1Btn.onClick.AddListener(()=> {
            ad1BtnSelected.SetActive(true);
            ad2BtnSelected.SetActive(false);
            ad3BtnSelected.SetActive(false);
            ad4BtnSelected.SetActive(false);
            // Ad type numbers passed to GetMarketAdPrice start at 1, one above the marketBuff
            // index.
            adBuff.text = "+" + marketBuff[0] * 100 + "%";
            adPrice.text = Conversion.StringUnit(GetMarketAdPrice(1));
        });
        ad2Btn.onClick.RemoveAllListeners();
        ad2Btn.onClick.AddListener(() => {
            ad1BtnSelected.SetActive(false);
            ad2BtnSelected.SetActive(true);
            ad3BtnSelected.SetActive(false);
            ad4BtnSelected.SetActive(false);
            adBuff.text = "+" + marketBuff[1] * 100 + "%";
            adPrice.text = Conversion.StringUnit(GetMarketAdPrice(2));
        });
        ad3Btn.onClick.RemoveAllListeners();
        ad3Btn.onClick.AddListener(() => {
            ad1BtnSelected.SetActive(false);
            ad2BtnSelected.SetActive(false);
            ad3BtnSelected.SetActive(true);
            ad4BtnSelected.SetActive(false);
            adBuff.text = "+" + marketBuff[2] * 100 + "%";
            adPrice.text = Conversion.StringUnit(GetMarketAdPrice(3));
        });
        ad4Btn.onClick.RemoveAllListeners();
        ad4Btn.onClick.AddListener(() => {
            ad1BtnSelected.SetActive(false);
            ad2BtnSelected.SetActive(false);
            ad3BtnSelected.SetActive(false);
            ad4BtnSelected.SetActive(true);
            adBuff.text = "+" + marketBuff[3] * 100 + "%";
            adPrice.text = Conversion.StringUnit(GetMarketAdPrice(4));
        });

        // Progress and remaining time are reset to zero on each redraw; nothing in this class
        // advances them.
        adProgress.fillAmount = 0;
        adTime.text = "0h 0m 0s";
        adUpgrade.onClick.RemoveAllListeners();
        adUpgrade.onClick.AddListener(() => {
            TipPop.GenerateTip("暂未开放", 1);
        });
    }
    /// <summary>
    /// Doubles per level, 2^(level + 1): level 1 costs 4, level 19 costs 2^20 = 1,048,576.
    /// </summary>
    private double GetMarketUpgradePrice()
    {
        int marketLevel = GetMarketLevel();
        return Mathf.Pow(2, marketLevel + 1);
    }
    /// <summary>
    /// Scales total income from EquipmentManager by 50, 120, 250 or 1000 over 60 for types 1 to 4.
    /// With income 120, type 1 costs 100 and type 4 costs 2000. Other types return the income
    /// itself.
    /// </summary>
    private double GetMarketAdPrice(int type)
    {
        if (type == 1)
        {
            return GetTotalReward() * 50f / 60f;
        }
        else if (type == 2)
        {
            return GetTotalReward() * 120f / 60f;
        }
        else if (type == 3)
        {
            return GetTotalReward() * 250f / 60f;
        }
        else if (type == 4)
        {
            return GetTotalReward() * 1000f / 60f;
        }
        return GetTotalReward();
    }
    /// <summary>
    /// Grows 0.8 per brand level from 8 at level 1; level 20 gives 8 + 0.8 * 19 = 23.2.
    /// </summary>
    public float GetMarketCustomerSpeed()
    {
        int marketLevel = GetMarketLevel();
        return 8 + 0.8f * (marketLevel - 1);
    }
    private int GetMarketLevel()
    {
        return ES3.Load("brandLevel", 1);
    }

    //数据
    private void InitData()
    {
        // Creates one data cell per equipment in index order, so UpdateData can reach cell i with
        // GetChild(i); only name and level are filled here.
        GameObject cell = Resources.Load<GameObject>("dataCell");
        Transform content = dataPop.Find("Scroll View").Find("Viewport").Find("Content");
        int equipCount = GetEquipmentUnlockCount();
        for (int i = 0; i < equipmentName.Length; i++)
        {
            Transform _cell = Instantiate(cell, content).transform;
            Text name = _cell.Find("name").GetComponent<Text>();
            Text value = _cell.Find("value").Find("Text").GetComponent<Text>();
            Text rongliang = _cell.Find("rongliang").Find("Text").GetComponent<Text>();
            Text level = _cell.Find("level").Find("level").GetComponent<Text>();
            GameObject tag1 = _cell.Find("tag1").gameObject;
            GameObject tag2 = _cell.Find("tag2").gameObject;
            name.text = equipmentName[i];
            level.text = ES3.Load("equipmentLevel" + i, 1).ToString();
        }
        UpdateData();
    }
    /// <summary>
    /// Writes the summary rows, then the per-equipment list. Cells 0 to count - 1 are shown, where
    /// count is GetEquipmentUnlockCount, so the list follows how many keys are set, not which.
    /// </summary>
    private void UpdateData()
    {
        Text totalIncome = dataPop.Find("total").Find("Text").GetComponent<Text>();
        Text customerSpeedData = dataPop.Find("content").Find("customer").Find("number").GetComponent<Text>();
        Text rongliang = dataPop.Find("content").Find("rongliang").Find("number").GetComponent<Text>();
        Text queueCount = dataPop.Find("content").Find("queue").Find("number").GetComponent<Text>();
        Text dressingCount = dataPop.Find("content").Find("dressing").Find("number").GetComponent<Text>();


        customerSpeedData.text = GetMarketCustomerSpeed() + "/分钟";
        totalIncome.text = Conversion.StringUnit(EquipmentManager.Instance.GetTotalIncome()) + "/分钟";
        rongliang.text = EquipmentManager.Instance.GetTotalRongliang().ToString("f1") + "/分钟";
        queueCount.text = EnvironmentManager.Instance.GetInWaitCount() + "人";
        dressingCount.text = DressingManager.Instance.GetDressingUseCount(true) + "/" + DressingManager.Instance.GetDressingCount(true);

        var equipUnlockCount = GetEquipmentUnlockCount();//解锁设备数量
        Transform allDetailContent = dataPop.Find("Scroll View").Find("Viewport").Find("Content");
        int maxEquip = 0;
        int minEquip = 0;
        // Both tags start on index 0. Max uses a strict >, so ties keep the earlier index; min
        // uses <=, so ties move to the later one. With incomes 5, 9, 5 the max is index 1 and the
        // min index 2; with only equipment 0 unlocked both tags land on cell 0.
        double maxIncome = EquipmentManager.Instance.GetIncome(0);
        double minIncome = maxIncome;
        for (int i = 0; i < equipmentName.Length; i++)
        {
            if (i < equipUnlockCount)
            {
                var income = EquipmentManager.Instance.GetIncome(i);
                if (income > maxIncome)
                {
                    maxIncome = income;
                    maxEquip = i;
                }
                if (income <= minIncome)
                {
                    minIncome = income;
                    minEquip = i;
                }
            }
        }
        for (int i = 0; i < equipmentName.Length; i++)
        {
            Transform cell = allDetailContent.GetChild(i);
            Text name = cell.Find("name").GetComponent<Text>();
            Text income = cell.Find("value").Find("Text").GetComponent<Text>();
            Text rongliang2 = cell.Find("rongliang").Find("Text").GetComponent<Text>();
            Text level = cell.Find("level").Find("level").GetComponent<Text>();
            GameObject tag1 = cell.Find("tag1").gameObject;
            GameObject tag2 = cell.Find("tag2").gameObject;

            if (i < equipUnlockCount)
            {
                cell.gameObject.SetActive(true);
                name.text = equipmentName[i];
                level.text = ES3.Load("equipmentLevel" + i, 1).ToString();
                income.text = Conversion.StringUnit(EquipmentManager.Instance.GetIncome(i)) + "/分钟";
                rongliang2.text = EquipmentManager.Instance.GetRongliang(i).ToString("f1") + "/分钟";
                // Cleared first so a cell that lost its max or min place since the last refresh
                // drops its tag.
                tag1.SetActive(false);
                tag2.SetActive(false);
                if (i == maxEquip)
                {
                    tag1.SetActive(true);
                }
                if (i == minEquip)
                {
                    tag2.SetActive(true);
                }
            }
            else
            {
                cell.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Counts every index whose unlock key is true, wherever it sits in the list.
    /// </summary>
    public int GetEquipmentUnlockCount()
    {
        int count = 0;
        for (int i = 0; i < equipmentName.Length; i++)
        {
            if (ES3.Load("equipmentUnlock" + i, false))
            {
                count++;
            }
        }
        return count;
    }
    private double GetTotalReward()
    {
        return EquipmentManager.Instance.GetTotalIncome();
    }
}
