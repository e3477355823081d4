/*
 * Runs an equipment upgrade panel and works out per-minute income for equipment indexed from 0;
 * the inline tables hold thirteen entries. Awake fills the tuning tables, either from DataReader
 * when its UseExcel flag is set or from the inline arrays. Start then looks up the panel widgets
 * under the Canvas, so OpenEquipment only works once both have run. Level, unit count and time
 * level are never cached in fields: every getter reads them from saved keys suffixed with the
 * equipment index, so each redraw and each income query sees the latest purchase. UpdateUi redraws
 * every widget for one index and rebinds all buttons to that index. Each purchase spends money
 * through MoneyManager, saves the new value and calls UpdateUi again.
 */
using DG.Tweening;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EquipmentManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the instance that woke most recently, so Instance is null for callers that
    /// run before that Awake.
    /// </summary>
    static EquipmentManager instance;
    public static EquipmentManager Instance => instance;

    /// <summary>
    /// Root of the panel, found in InitUi. OpenEquipment activates it and the back button
    /// deactivates it.
    /// </summary>
    Transform equipment;

    Button backBtn;
    Text nameText;
    Text contentText;
    Text incomeText;
    Text targetLevelText;
    Text buffText;
    Text curLevelText;
    Text curBuffText;
    Text upgradeIncomeText;
    Image upgradeIncomeFill;
    Text equipmentCountText;
    /// <summary>
    /// Has one child per unit slot. UpdateUi shows the first child of each slot whose position is
    /// below the owned unit count.
    /// </summary>
    Transform equipmentCountProgress;
    Transform levelLimit;
    Text upgradeCountText;
    Text equipmentTimeText;
    Text upgradeTimeText;


    Button upgradeIncomeBtn;
    Button upgradeCountBtn;
    Button upgradeTimeBtn;
    Button lastEquipmentBtn;
    Button nextEquipmentBtn;

    /// <summary>
    /// The hold-to-upgrade coroutine most recently started by PointerDown on the income upgrade
    /// button. PointerUp stops it by reading this field when the event fires.
    /// </summary>
    Coroutine holdcoroutine;

    private void Awake()
    {
        // Runs before any Start, so the tables are filled before InitUi and before any UpdateUi
        // call reads them.
        instance = this;
        UseExcel();
    }

    void UseExcel()
    {
        // DataReader.Instance is dereferenced straight away, so it must already be set when this
        // Awake runs.
        DataReader dataReader = DataReader.Instance;
        if (dataReader.UseExcel)
        {
            // In this branch every table the getters index is replaced by DataReader's data. All
            // of them must therefore cover the same equipment indices, and each name and content
            // array needs an entry for every milestone step.
            priceChangeLevel = dataReader.priceChangeLevel;
            priceChangeMulti = dataReader.priceChangeMulti;
            equipmentName = dataReader.equipmentNameList;
            equipmentContent = dataReader.equipmentContentList;
            basePrice = dataReader.equipmentBasePrice;
            baseIncome = dataReader.equipmentBaseIncome;
            baseIncrease = dataReader.equipmentBaseIncrease;
            upgradeCoe = dataReader.equipmentUpgradeCoe;
            baseCountPrice = dataReader.equipmentCountPrice;
            baseTimePrice = dataReader.equipmentBaseTimePrice;
            timeCoe = dataReader.equipmentTimeCoe;
            baseTime = dataReader.equipmentBaseTime;
            fastTime = dataReader.equipmentFastTime;
        }
        else
        {
            // Only the four per-milestone lists need building here; the numeric tables below are
            // used as declared.
            InitList();
        }
    }

    void Start()
    {
        // Widget lookup waits until Start, after every Awake, and must finish before OpenEquipment
        // is called.
        InitUi();
    }

    public void OpenEquipment(int index)
    {
        // The panel is activated first and then filled for the chosen equipment index.
        equipment.gameObject.SetActive(true);
        UpdateUi(index);
    }

    void InitUi()
    {
        // GameObject.Find only returns an active object, so the Canvas must be active at Start.
        // transform.Find also reaches inactive children, which is why the hidden Equipment panel
        // is still found.
        equipment = GameObject.Find("Canvas").transform.Find("Equipment");
        Transform content = equipment.Find("content");
        backBtn = content.Find("back").GetComponent<Button>();

        nameText = content.Find("name").Find("name").GetComponent<Text>();
        contentText = content.Find("name").Find("content").GetComponent<Text>();
        incomeText = content.Find("income").Find("income").GetComponent<Text>();
        targetLevelText = content.Find("upgradeValue").Find("targetLevel").GetComponent<Text>();
        buffText = content.Find("upgradeValue").Find("targetMultiple").Find("Text").GetComponent<Text>();
        curLevelText = content.Find("upgradeValue").Find("progress").Find("level").GetComponent<Text>();
        curBuffText = content.Find("upgradeValue").Find("progress").Find("multiple").Find("Text").GetComponent<Text>();
        upgradeIncomeText = content.Find("upgradeValue").Find("upgrade").Find("price").GetComponent<Text>();
        upgradeIncomeFill = content.Find("upgradeValue").Find("progress").Find("fill").GetComponent<Image>();
        equipmentCountText = content.Find("upgradeCount").Find("number").GetComponent<Text>();
        equipmentCountProgress = content.Find("upgradeCount").Find("progress");
        levelLimit = content.Find("upgradeCount").Find("levelLimit");
        upgradeCountText = content.Find("upgradeCount").Find("upgrade").Find("price").GetComponent<Text>();
        equipmentTimeText = content.Find("upgradeTime").Find("time").GetComponent<Text>();
        upgradeTimeText = content.Find("upgradeTime").Find("upgrade").Find("price").GetComponent<Text>();


        upgradeIncomeBtn = content.Find("upgradeValue").Find("upgrade").GetComponent<Button>();
        upgradeTimeBtn = content.Find("upgradeTime").Find("upgrade").GetComponent<Button>();
        upgradeCountBtn = content.Find("upgradeCount").Find("upgrade").GetComponent<Button>();
        lastEquipmentBtn = content.Find("change").Find("last").GetComponent<Button>();
        nextEquipmentBtn = content.Find("change").Find("next").GetComponent<Button>();

        // Removes listeners added at runtime before adding this one, so the back action is bound
        // once per InitUi call.
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            equipment.gameObject.SetActive(false);
            EnvironmentManager.Instance.UpdateEquipment();
            EnvironmentManager.Instance.ReScan();
        });



    }

    void UpdateUi(int index)
    {
        // Name and description follow the milestone step, not the raw level. For example, levels 1
        // to 24 on index 0 give step 0 and the first string, and levels 25 to 49 give the second.
        nameText.text = equipmentName[index][GetLevelStep(index)];
        contentText.text = equipmentContent[index][GetLevelStep(index)];
        // Shows income per minute, including unit count, cycle time, milestone product and the
        // remodel buff.
        incomeText.text = $"{Conversion.StringUnit(GetIncome(index))}/分钟";
        targetLevelText.text = $"等级 {GetEquipmentTargetLevel(index)}";
        buffText.text = $"x{GetEquipmentLevelTargetBuff(index)}";
        curLevelText.text = $"{GetEquipmentLevel(index)}";
        curBuffText.text = $"x{GetEquipmentLevelCurBuff(index)}";
        upgradeIncomeText.text = $"{Conversion.StringUnit(GetEquipmentUpgradePrice(index))}";
        // Shows progress from the last milestone reached to the next one. Example for index 0 at
        // level 60: last is 50 and target is 75, so the fill is (60-50)/(75-50) = 0.4. With the
        // inline tables the repeated 900 entries are passed together, so target minus last is
        // never zero.
        upgradeIncomeFill.fillAmount = (GetEquipmentLevel(index) - GetEquipmentLastLevel(index)) * 1f / (GetEquipmentTargetLevel(index) - GetEquipmentLastLevel(index));
        int count = GetEquipmentCount(index);
        equipmentCountText.text = $"{count}";
        // Example: with count 2, the markers of children 0 and 1 are shown and all later ones are
        // hidden.
        for (int i = 0; i < equipmentCountProgress.childCount; i++)
        {
            if (i >= count)
            {
                equipmentCountProgress.GetChild(i).GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                equipmentCountProgress.GetChild(i).GetChild(0).gameObject.SetActive(true);
            }
        }

        // This redraw always hides the level limit marker.
        levelLimit.gameObject.SetActive(false);
        upgradeCountText.text = $"{Conversion.StringUnit(GetEquipmentCountPrice(index))}";
        // Cycle time in seconds, rounded to two decimals; 1.876875 is shown as 1.88s.
        equipmentTimeText.text = $"{GetEquipmentTime(index).ToString("f2")}s";
        upgradeTimeText.text = $"{Conversion.StringUnit(GetEquipmentTimePrice(index))}";




        // The old trigger entries are cleared first. Without this, each redraw would add another
        // PointerDown and PointerUp pair bound to an older index, and one press would start
        // several upgrade loops.
        upgradeIncomeBtn.GetComponent<EventTrigger>().triggers.Clear();
        var buttonDown = new EventTrigger.Entry();
        buttonDown.eventID = EventTriggerType.PointerDown;
        buttonDown.callback.AddListener((data) =>
        {
            // Pressing starts a loop that keeps buying income levels for this index until the
            // pointer is released.
            holdcoroutine = StartCoroutine(HoldUpgrade(index));
        });
        upgradeIncomeBtn.GetComponent<EventTrigger>().triggers.Add(buttonDown);

        var buttonUp = new EventTrigger.Entry();
        buttonUp.eventID = EventTriggerType.PointerUp;
        buttonUp.callback.AddListener((data) =>
        {
            // Stops whichever hold coroutine was stored last. Because the field is read at release
            // time, it still stops the loop even though that loop has since redrawn the UI and
            // rebuilt these trigger entries.
            StopCoroutine(holdcoroutine);
        });
        upgradeIncomeBtn.GetComponent<EventTrigger>().triggers.Add(buttonUp);




        // The click listeners hold the current index in their closures. Clearing them before
        // rebinding keeps one press from buying for several indices after the player switches
        // equipment.
        upgradeCountBtn.onClick.RemoveAllListeners();
        upgradeCountBtn.onClick.AddListener(() =>
        {
            // UseMoney decides the purchase from its return value. The price is read before the
            // count is raised, so the player pays for the unit being bought. Example for index 0
            // with count 1: 1000 * 500^0 = 1000.
            if (MoneyManager.Instance.UseMoney(GetEquipmentCountPrice(index)))
            {
                ES3.Save($"equipmentCount{index}", GetEquipmentCount(index) + 1);
                UpdateUi(index);
            }
            else
            {
                TipPop.GenerateTip("金钱不足", 1);
            }
        });
        upgradeTimeBtn.onClick.RemoveAllListeners();
        upgradeTimeBtn.onClick.AddListener(() =>
        {
            // The time level rises by 1 only when the money is spent. Example for index 0 at time
            // level 1: 100 * 1.8 = 180, and the next one costs 100 * 1.8^2 = 324.
            if (MoneyManager.Instance.UseMoney(GetEquipmentTimePrice(index)))
            {
                ES3.Save($"equipmentTimeLevel{index}", GetEquipmentTimeLevel(index) + 1);
                UpdateUi(index);
            }
            else
            {
                TipPop.GenerateTip("金钱不足", 1);
            }
        });
        lastEquipmentBtn.onClick.RemoveAllListeners();
        lastEquipmentBtn.onClick.AddListener(() =>
        {
            // Does nothing at index 0. Otherwise it redraws for the previous index, which also
            // rebinds every button to that index.
            if (index > 0) { UpdateUi(index - 1); }
        });
        nextEquipmentBtn.onClick.RemoveAllListeners();
        nextEquipmentBtn.onClick.AddListener(() =>
        {
            // The upper bound comes from BrandManager's unlock count, so only unlocked equipment
            // can be paged to. At the last unlocked index the click does nothing.
            if (index < BrandManager.Instance.GetEquipmentUnlockCount() - 1) { UpdateUi(index + 1); }
        });
    }

    /// <summary>
    /// The first purchase happens as soon as the button is pressed, before any wait. Each later
    /// attempt comes after the pause below, which is about 6.7 attempts a second while the button
    /// is held.
    /// </summary>
    IEnumerator HoldUpgrade(int index)
    {
        while (true)
        {
            // The price is read again on every pass, so it rises with each level bought. When
            // money runs out, the not-enough-money tip is shown on each pass until the button is
            // released.
            if (MoneyManager.Instance.UseMoney(GetEquipmentUpgradePrice(index)))
            {
                ES3.Save($"equipmentLevel{index}", GetEquipmentLevel(index) + 1);
                UpdateUi(index);
            }
            else
            {
                TipPop.GenerateTip("金钱不足", 1);
            }
            yield return new WaitForSeconds(0.15f);
        }
    }

    public double GetIncomePerCustomer(int index)
    {
        // Per-customer income is the milestone product times the linear level term times the
        // remodel buff. Example for index 0 at level 60: the product is 1*2*3 = 6 and the term is
        // 2 + 0.2*60 = 14, giving 84 times the buff.
        return GetPriceChangeTotalMulti(index) * (baseIncome[index] + baseIncrease[index] * GetEquipmentLevel(index)) * RemodelManager.Instance.GetTotalBuff();
    }

    public double GetTotalIncome()
    {
        double totalIncome = 0;
        // The unlock count is read once. Indices 0 up to that count minus 1 are summed, and a
        // count of 0 gives 0.
        for (int i = 0, count = BrandManager.Instance.GetEquipmentUnlockCount(); i < count; i++)
        {
            totalIncome += GetIncome(i);
        }
        return totalIncome;
    }

    public float GetTotalRongliang()
    {
        float totalRongliang = 0;
        for (int i = 0, count = BrandManager.Instance.GetEquipmentUnlockCount(); i < count; i++)
        {
            // The sum covers only unlocked indices, like GetTotalIncome.
            totalRongliang += GetRongliang(i);
        }
        return totalRongliang;
    }

    public float GetRongliang(int index)
    {
        // Cycles per minute for one unit. Unlike GetIncome, this does not multiply by
        // GetEquipmentCount. Example for index 0 at time level 1: 60 / 1.98 is about 30.3.
        return 60 / GetEquipmentTime(index);
    }

    public double GetIncome(int index)
    {
        // Per-customer income times cycles per minute times unit count. Example for index 0 at
        // level 1, time level 1 and count 1: 2.2 * 60 / 1.98 * 1 is about 66.7, times the remodel
        // buff.
        return GetIncomePerCustomer(index) * 60 / GetEquipmentTime(index) * GetEquipmentCount(index);
    }

    int GetEquipmentLevel(int index)
    {
        // Read from the save on every call, with 1 when nothing has been saved yet. This default
        // is why milestone searches can start at entry 1.
        return ES3.Load($"equipmentLevel{index}", 1);
    }

    int GetEquipmentLevelTargetBuff(int index)
    {
        return GetPriceChangeMulti(index, true);
    }

    int GetEquipmentLevelCurBuff(int index)
    {
        return GetPriceChangeMulti(index, false);
    }

    int GetEquipmentTargetLevel(int index)
    {
        return GetPriceChangeLevel(index, true);
    }

    int GetEquipmentLastLevel(int index)
    {
        return GetPriceChangeLevel(index, false);
    }

    /// <summary>
    /// Cost of the next income level grows geometrically with the level. Example for index 0 at
    /// level 1: 2 * 1.06 = 2.12. The power is taken in double, as a float one overflows to
    /// infinity from about level 1500, below the last milestones.
    /// </summary>
    double GetEquipmentUpgradePrice(int index)
    {
        return basePrice[index] * System.Math.Pow(upgradeCoe[index], GetEquipmentLevel(index));
    }

    public int GetEquipmentCount(int index)
    {
        // Starts at 1 unit when nothing has been saved; the count upgrade adds one per purchase.
        return ES3.Load<int>($"equipmentCount{index}", 1);
    }

    double GetEquipmentCountPrice(int index)
    {
        // The price grows 500-fold per unit already owned. Example for index 0 with count 3: 1000
        // * 500^2 = 2.5e8.
        return baseCountPrice[index] * Mathf.Pow(500, GetEquipmentCount(index) - 1);
    }

    public float GetEquipmentTime(int index)
    {
        // Time level 1 maps to zero reductions, so a fresh equipment runs at its base time.
        return GetTime(GetEquipmentTimeLevel(index) - 1, baseTime[index], index);
    }

    float GetTime(int count, float time, int index)
    {
        // Each recursion level applies one reduction, so the depth equals the count. The count
        // must be zero or more. After n steps the time is fast + (base - fast) * (15/16)^n: it
        // approaches fastTime but never reaches it.
        if (count == 0)
        {
            return time;
        }
        else
        {
            count--;
            // Removes one sixteenth of the remaining gap to fastTime. Example for index 0: 1.98 -
            // (1.98 - 0.33)/16 = 1.876875, and one more step gives about 1.7802.
            return GetTime(count, time - (time - fastTime[index]) / 16, index);
        }
    }

    double GetEquipmentTimePrice(int index)
    {
        // The price grows by timeCoe per level already owned. The power is taken in float and then
        // widened to double.
        return baseTimePrice[index] * Mathf.Pow(timeCoe[index], GetEquipmentTimeLevel(index));
    }

    int GetEquipmentTimeLevel(int index)
    {
        // Same key as the time upgrade button saves to, with 1 when nothing has been saved.
        return ES3.Load("equipmentTimeLevel" + index, 1);
    }

    /// <summary>
    /// Per-equipment tables indexed by equipment index. The level and multiplier arrays run in
    /// parallel: the multiplier at position i applies once the level reaches the milestone at
    /// position i. Names and contents are indexed by the milestone step.
    /// </summary>
    List<int[]> priceChangeLevel;
    List<int[]> priceChangeMulti;
    List<string[]> equipmentName;
    List<string[]> equipmentContent;

    void InitList()
    {
        // Items are added in order, so list position n is equipment index n. The same holds for
        // the three lists below.
        priceChangeLevel = new List<int[]>();
        priceChangeLevel.Add(priceChangeLevel1);
        priceChangeLevel.Add(priceChangeLevel2);
        priceChangeLevel.Add(priceChangeLevel3);
        priceChangeLevel.Add(priceChangeLevel4);
        priceChangeLevel.Add(priceChangeLevel5);
        priceChangeLevel.Add(priceChangeLevel6);
        priceChangeLevel.Add(priceChangeLevel7);
        priceChangeLevel.Add(priceChangeLevel8);
        priceChangeLevel.Add(priceChangeLevel9);
        priceChangeLevel.Add(priceChangeLevel10);
        priceChangeLevel.Add(priceChangeLevel11);
        priceChangeLevel.Add(priceChangeLevel12);
        priceChangeLevel.Add(priceChangeLevel13);

        priceChangeMulti = new List<int[]>();
        priceChangeMulti.Add(priceChangeMulti1);
        priceChangeMulti.Add(priceChangeMulti2);
        priceChangeMulti.Add(priceChangeMulti3);
        priceChangeMulti.Add(priceChangeMulti4);
        priceChangeMulti.Add(priceChangeMulti5);
        priceChangeMulti.Add(priceChangeMulti6);
        priceChangeMulti.Add(priceChangeMulti7);
        priceChangeMulti.Add(priceChangeMulti8);
        priceChangeMulti.Add(priceChangeMulti9);
        priceChangeMulti.Add(priceChangeMulti10);
        priceChangeMulti.Add(priceChangeMulti11);
        priceChangeMulti.Add(priceChangeMulti12);
        priceChangeMulti.Add(priceChangeMulti13);

        equipmentName = new List<string[]>();
        equipmentName.Add(equipmentName1);
        equipmentName.Add(equipmentName2);
        equipmentName.Add(equipmentName3);
        equipmentName.Add(equipmentName4);
        equipmentName.Add(equipmentName5);
        equipmentName.Add(equipmentName6);
        equipmentName.Add(equipmentName7);
        equipmentName.Add(equipmentName8);
        equipmentName.Add(equipmentName9);
        equipmentName.Add(equipmentName10);
        equipmentName.Add(equipmentName11);
        equipmentName.Add(equipmentName12);
        equipmentName.Add(equipmentName13);
        equipmentContent = new List<string[]>();
        equipmentContent.Add(equipmentContent1);
        equipmentContent.Add(equipmentContent2);
        equipmentContent.Add(equipmentContent3);
        equipmentContent.Add(equipmentContent4);
        equipmentContent.Add(equipmentContent5);
        equipmentContent.Add(equipmentContent6);
        equipmentContent.Add(equipmentContent7);
        equipmentContent.Add(equipmentContent8);
        equipmentContent.Add(equipmentContent9);
        equipmentContent.Add(equipmentContent10);
        equipmentContent.Add(equipmentContent11);
        equipmentContent.Add(equipmentContent12);
        equipmentContent.Add(equipmentContent13);
    }

    /// <summary>
    /// Milestone levels for each equipment, 21 per array. Each array starts at 1, the default
    /// level, and never decreases. Arrays 2 to 13 repeat 900, so reaching 900 passes two milestones
    /// at once.
    /// </summary>
    int[] priceChangeLevel1 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 800, 900, 1000, 1250, 1500, 2000, 2400, 2800, 3300 };
    int[] priceChangeLevel2 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2400, 2800, 3300 };
    int[] priceChangeLevel3 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2650, 3100 };
    int[] priceChangeLevel4 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2650, 3100 };
    int[] priceChangeLevel5 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };
    int[] priceChangeLevel6 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };
    int[] priceChangeLevel7 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };
    int[] priceChangeLevel8 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };
    int[] priceChangeLevel9 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };
    int[] priceChangeLevel10 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };
    int[] priceChangeLevel11 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };
    int[] priceChangeLevel12 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };
    int[] priceChangeLevel13 = new int[] { 1, 25, 50, 75, 100, 150, 200, 300, 400, 500, 600, 700, 900, 900, 1000, 1250, 1500, 2000, 2300, 2600, 3000 };


    /// <summary>
    /// Multipliers paired with the milestone levels above. The first entry of each is 1, so below
    /// the first real milestone the product is 1.
    /// </summary>
    int[] priceChangeMulti1 = new int[] { 1, 2, 3, 4, 5, 4, 5, 6, 8, 10, 20, 30, 50, 200, 300, 1250, 3800, 150000, 375000, 900000, 1000000 };
    int[] priceChangeMulti2 = new int[] { 1, 3, 2, 3, 5, 5, 5, 7, 8, 10, 10, 25, 60, 150, 250, 1000, 3000, 125000, 375000, 900000, 1000000 };
    int[] priceChangeMulti3 = new int[] { 1, 2, 3, 2, 5, 5, 5, 5, 10, 15, 30, 45, 60, 80, 300, 900, 2500, 100000, 375000, 900000, 1000000 };
    int[] priceChangeMulti4 = new int[] { 1, 2, 3, 3, 3, 6, 6, 66, 10, 20, 30, 60, 65, 85, 200, 700, 1800, 80000, 375000, 900000, 1000000 };
    int[] priceChangeMulti5 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };
    int[] priceChangeMulti6 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };
    int[] priceChangeMulti7 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };
    int[] priceChangeMulti8 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };
    int[] priceChangeMulti9 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };
    int[] priceChangeMulti10 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };
    int[] priceChangeMulti11 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };
    int[] priceChangeMulti12 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };
    int[] priceChangeMulti13 = new int[] { 1, 2, 4, 5, 5, 8, 8, 10, 15, 15, 20, 75, 60, 125, 450, 700, 1000, 40000, 350000, 800000, 1000000 };

    /// <summary>
    /// Base price of the first income level for each equipment. GetEquipmentUpgradePrice scales it
    /// by upgradeCoe raised to the level. The values are computed in float and stored as double.
    /// </summary>
    double[] basePrice = new double[] {
        2f*Mathf.Pow(10,0),
        2f*Mathf.Pow(10,1),
        1f*Mathf.Pow(10,2),
        5f*Mathf.Pow(10,2),
        3f*Mathf.Pow(10,3),
        3f*Mathf.Pow(10,3),
        3f*Mathf.Pow(10,4),
        5f*Mathf.Pow(10,5),
        9f*Mathf.Pow(10,8),
        5f*Mathf.Pow(10,11),
        5f*Mathf.Pow(10,14),
        3f*Mathf.Pow(10,20),
        8f*Mathf.Pow(10,24),
    };

    /// <summary>
    /// Per-customer income at level 0 before multipliers, with the same values as basePrice. Each
    /// level adds the matching baseIncrease.
    /// </summary>
    double[] baseIncome = new double[] {
        2f*Mathf.Pow(10,0),
        2f*Mathf.Pow(10,1),
        1f*Mathf.Pow(10,2),
        5f*Mathf.Pow(10,2),
        3f*Mathf.Pow(10,3),
        3f*Mathf.Pow(10,3),
        3f*Mathf.Pow(10,4),
        5f*Mathf.Pow(10,5),
        9f*Mathf.Pow(10,8),
        5f*Mathf.Pow(10,11),
        5f*Mathf.Pow(10,14),
        3f*Mathf.Pow(10,20),
        8f*Mathf.Pow(10,24),
    };

    /// <summary>
    /// Income added per level. Example for index 0: 2 + 0.2 * level.
    /// </summary>
    double[] baseIncrease = new double[] {
        2f*Mathf.Pow(10,-1),
        2f*Mathf.Pow(10,0),
        1f*Mathf.Pow(10,1),
        7f*Mathf.Pow(10,1),
        4f*Mathf.Pow(10,2),
        4f*Mathf.Pow(10,2),
        5f*Mathf.Pow(10,3),
        1f*Mathf.Pow(10,5),
        3f*Mathf.Pow(10,8),
        2f*Mathf.Pow(10,11),
        2f*Mathf.Pow(10,14),
        3f*Mathf.Pow(10,20),
        9f*Mathf.Pow(10,24),
    };

    /// <summary>
    /// Growth factor per income level for each equipment, used as the base of the power in
    /// GetEquipmentUpgradePrice.
    /// </summary>
    float[] upgradeCoe = new float[] {
        1.06f,
        1.064f,
        1.067f,
        1.068f,
        1.075f,
        1.075f,
        1.075f,
        1.075f,
        1.075f,
        1.075f,
        1.08f,
        1.081f,
        1.083f,

    };

    /// <summary>
    /// Price of the second unit of each equipment. Each further unit multiplies it by 500.
    /// </summary>
    double[] baseCountPrice = new double[] {
        1000f,
        1000f,
        5f*Mathf.Pow(10,5),
        5f*Mathf.Pow(10,5),
        9f*Mathf.Pow(10,6),
        9f*Mathf.Pow(10,6),
        9f*Mathf.Pow(10,6),
        2.5f*Mathf.Pow(10,8),
        2.5f*Mathf.Pow(10,8),
        1.25f*Mathf.Pow(10,11),
        1.25f*Mathf.Pow(10,11),
        6.25f*Mathf.Pow(10,13),
        6.25f*Mathf.Pow(10,13),
    };

    /// <summary>
    /// Base price of a time upgrade, multiplied by timeCoe per time level owned.
    /// </summary>
    double[] baseTimePrice = new double[] {
        Mathf.Pow(10,2),
        Mathf.Pow(10,3),
        Mathf.Pow(10,4),
        Mathf.Pow(10,5),
        Mathf.Pow(10,3),
        Mathf.Pow(10,4),
        Mathf.Pow(10,5),
        Mathf.Pow(10,6),
        Mathf.Pow(10,7),
        Mathf.Pow(10,8),
        Mathf.Pow(10,9),
        Mathf.Pow(10,10),
        Mathf.Pow(10,11),
    };

    /// <summary>
    /// Per-level growth of the time upgrade price; the inline table uses 1.8 for every equipment.
    /// </summary>
    float[] timeCoe = new float[] {
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
        1.8f,
    };

    /// <summary>
    /// Cycle time in seconds at time level 1. Entries 5 to 8 repeat entries 1 to 4.
    /// </summary>
    float[] baseTime = new float[] {
        1.98f,3f,7.98f, 10.02f,

        1.98f,3f,7.98f, 10.02f,

        120, 600, 1800, 7200, 14400

    };

    /// <summary>
    /// The limit that GetTime approaches for the matching baseTime entry. Example for index 0: from
    /// 1.98 toward 0.33.
    /// </summary>
    float[] fastTime = new float[] {
        0.33f,0.5f,1.33f,  1.67f,
        0.33f,0.5f,1.33f,  1.67f,
        20,100,300,1200, 2400
    };

    /// <summary>
    /// One display name per milestone step. Twenty-one entries cover steps 0 to 20, the highest
    /// step a 21-entry milestone array allows.
    /// </summary>
    string[] equipmentName1 = new string[] {
        "男淋浴头1",
        "男淋浴头2",
        "男淋浴头3",
        "男淋浴头4",
        "男淋浴头5",
        "男淋浴头6",
        "男淋浴头7",
        "男淋浴头8",
        "男淋浴头9",
        "男淋浴头10",
        "男淋浴头11",
        "男淋浴头12",
        "男淋浴头13",
        "男淋浴头14",
        "男淋浴头15",
        "男淋浴头16",
        "男淋浴头17",
        "男淋浴头18",
        "男淋浴头19",
        "男淋浴头20",
        "男淋浴头21",
    };

    string[] equipmentName2 = new string[] {
        "男泡澡池1",
        "男泡澡池2",
        "男泡澡池3",
        "男泡澡池4",
        "男泡澡池5",
        "男泡澡池6",
        "男泡澡池7",
        "男泡澡池8",
        "男泡澡池9",
        "男泡澡池10",
        "男泡澡池11",
        "男泡澡池12",
        "男泡澡池13",
        "男泡澡池14",
        "男泡澡池15",
        "男泡澡池16",
        "男泡澡池17",
        "男泡澡池18",
        "男泡澡池19",
        "男泡澡池20",
        "男泡澡池21",
    };
    string[] equipmentName3 = new string[] {
        "男桑拿椅1",
        "男桑拿椅2",
        "男桑拿椅3",
        "男桑拿椅4",
        "男桑拿椅5",
        "男桑拿椅6",
        "男桑拿椅7",
        "男桑拿椅8",
        "男桑拿椅9",
        "男桑拿椅10",
        "男桑拿椅11",
        "男桑拿椅12",
        "男桑拿椅13",
        "男桑拿椅14",
        "男桑拿椅15",
        "男桑拿椅16",
        "男桑拿椅17",
        "男桑拿椅18",
        "男桑拿椅19",
        "男桑拿椅20",
        "男桑拿椅21",
    };
    string[] equipmentName4 = new string[] {
        "男搓背区1",
        "男搓背区2",
        "男搓背区3",
        "男搓背区4",
        "男搓背区5",
        "男搓背区6",
        "男搓背区7",
        "男搓背区8",
        "男搓背区9",
        "男搓背区10",
        "男搓背区11",
        "男搓背区12",
        "男搓背区13",
        "男搓背区14",
        "男搓背区15",
        "男搓背区16",
        "男搓背区17",
        "男搓背区18",
        "男搓背区19",
        "男搓背区20",
        "男搓背区21",
    };
    string[] equipmentName5 = new string[] {
        "女淋浴头1",
        "女淋浴头2",
        "女淋浴头3",
        "女淋浴头4",
        "女淋浴头5",
        "女淋浴头6",
        "女淋浴头7",
        "女淋浴头8",
        "女淋浴头9",
        "女淋浴头10",
        "女淋浴头11",
        "女淋浴头12",
        "女淋浴头13",
        "女淋浴头14",
        "女淋浴头15",
        "女淋浴头16",
        "女淋浴头17",
        "女淋浴头18",
        "女淋浴头19",
        "女淋浴头20",
        "女淋浴头21",
    };

    string[] equipmentName6 = new string[] {
        "女泡澡池1",
        "女泡澡池2",
        "女泡澡池3",
        "女泡澡池4",
        "女泡澡池5",
        "女泡澡池6",
        "女泡澡池7",
        "女泡澡池8",
        "女泡澡池9",
        "女泡澡池10",
        "女泡澡池11",
        "女泡澡池12",
        "女泡澡池13",
        "女泡澡池14",
        "女泡澡池15",
        "女泡澡池16",
        "女泡澡池17",
        "女泡澡池18",
        "女泡澡池19",
        "女泡澡池20",
        "女泡澡池21",
    };
    string[] equipmentName7 = new string[] {
        "女桑拿区1",
        "女桑拿区2",
        "女桑拿区3",
        "女桑拿区4",
        "女桑拿区5",
        "女桑拿区6",
        "女桑拿区7",
        "女桑拿区8",
        "女桑拿区9",
        "女桑拿区10",
        "女桑拿区11",
        "女桑拿区12",
        "女桑拿区13",
        "女桑拿区14",
        "女桑拿区15",
        "女桑拿区16",
        "女桑拿区17",
        "女桑拿区18",
        "女桑拿区19",
        "女桑拿区20",
        "女桑拿区21",
    };
    string[] equipmentName8 = new string[] {
        "女搓背区1",
        "女搓背区2",
        "女搓背区3",
        "女搓背区4",
        "女搓背区5",
        "女搓背区6",
        "女搓背区7",
        "女搓背区8",
        "女搓背区9",
        "女搓背区10",
        "女搓背区11",
        "女搓背区12",
        "女搓背区13",
        "女搓背区14",
        "女搓背区15",
        "女搓背区16",
        "女搓背区17",
        "女搓背区18",
        "女搓背区19",
        "女搓背区20",
        "女搓背区21",
    };

    string[] equipmentName9 = new string[] {
        "自助餐厅1",
        "自助餐厅2",
        "自助餐厅3",
        "自助餐厅4",
        "自助餐厅5",
        "自助餐厅6",
        "自助餐厅7",
        "自助餐厅8",
        "自助餐厅9",
        "自助餐厅10",
        "自助餐厅11",
        "自助餐厅12",
        "自助餐厅13",
        "自助餐厅14",
        "自助餐厅15",
        "自助餐厅16",
        "自助餐厅17",
        "自助餐厅18",
        "自助餐厅19",
        "自助餐厅20",
        "自助餐厅21",
    };

    string[] equipmentName10 = new string[] {
        "汗蒸房1",
        "汗蒸房2",
        "汗蒸房3",
        "汗蒸房4",
        "汗蒸房5",
        "汗蒸房6",
        "汗蒸房7",
        "汗蒸房8",
        "汗蒸房9",
        "汗蒸房10",
        "汗蒸房11",
        "汗蒸房12",
        "汗蒸房13",
        "汗蒸房14",
        "汗蒸房15",
        "汗蒸房16",
        "汗蒸房17",
        "汗蒸房18",
        "汗蒸房19",
        "汗蒸房20",
        "汗蒸房21",
    };

    string[] equipmentName11 = new string[] {
        "SPA按摩1",
        "SPA按摩2",
        "SPA按摩3",
        "SPA按摩4",
        "SPA按摩5",
        "SPA按摩6",
        "SPA按摩7",
        "SPA按摩8",
        "SPA按摩9",
        "SPA按摩10",
        "SPA按摩11",
        "SPA按摩12",
        "SPA按摩13",
        "SPA按摩14",
        "SPA按摩15",
        "SPA按摩16",
        "SPA按摩17",
        "SPA按摩18",
        "SPA按摩19",
        "SPA按摩20",
        "SPA按摩21",
    };

    string[] equipmentName12 = new string[] {
        "电影院1",
        "电影院2",
        "电影院3",
        "电影院4",
        "电影院5",
        "电影院6",
        "电影院7",
        "电影院8",
        "电影院9",
        "电影院10",
        "电影院11",
        "电影院12",
        "电影院13",
        "电影院14",
        "电影院15",
        "电影院16",
        "电影院17",
        "电影院18",
        "电影院19",
        "电影院20",
        "电影院21",
    };

    string[] equipmentName13 = new string[] {
        "棋牌室1",
        "棋牌室2",
        "棋牌室3",
        "棋牌室4",
        "棋牌室5",
        "棋牌室6",
        "棋牌室7",
        "棋牌室8",
        "棋牌室9",
        "棋牌室10",
        "棋牌室11",
        "棋牌室12",
        "棋牌室13",
        "棋牌室14",
        "棋牌室15",
        "棋牌室16",
        "棋牌室17",
        "棋牌室18",
        "棋牌室19",
        "棋牌室20",
        "棋牌室21",
    };

    /// <summary>
    /// Description text per milestone step, indexed the same way as the name arrays.
    /// </summary>
    string[] equipmentContent1 = new string[] {
        "男淋浴头1",
        "男淋浴头2",
        "男淋浴头3",
        "男淋浴头4",
        "男淋浴头5",
        "男淋浴头6",
        "男淋浴头7",
        "男淋浴头8",
        "男淋浴头9",
        "男淋浴头10",
        "男淋浴头11",
        "男淋浴头12",
        "男淋浴头13",
        "男淋浴头14",
        "男淋浴头15",
        "男淋浴头16",
        "男淋浴头17",
        "男淋浴头18",
        "男淋浴头19",
        "男淋浴头20",
        "男淋浴头21",
    };
    string[] equipmentContent2 = new string[] {
       "男泡澡池1",
        "男泡澡池2",
        "男泡澡池3",
        "男泡澡池4",
        "男泡澡池5",
        "男泡澡池6",
        "男泡澡池7",
        "男泡澡池8",
        "男泡澡池9",
        "男泡澡池10",
        "男泡澡池11",
        "男泡澡池12",
        "男泡澡池13",
        "男泡澡池14",
        "男泡澡池15",
        "男泡澡池16",
        "男泡澡池17",
        "男泡澡池18",
        "男泡澡池19",
        "男泡澡池20",
        "男泡澡池21",
    };
    string[] equipmentContent3 = new string[] {
       "男桑拿椅1",
        "男桑拿椅2",
        "男桑拿椅3",
        "男桑拿椅4",
        "男桑拿椅5",
        "男桑拿椅6",
        "男桑拿椅7",
        "男桑拿椅8",
        "男桑拿椅9",
        "男桑拿椅10",
        "男桑拿椅11",
        "男桑拿椅12",
        "男桑拿椅13",
        "男桑拿椅14",
        "男桑拿椅15",
        "男桑拿椅16",
        "男桑拿椅17",
        "男桑拿椅18",
        "男桑拿椅19",
        "男桑拿椅20",
        "男桑拿椅21",
    };
    string[] equipmentContent4 = new string[] {
       "男搓背区1",
        "男搓背区2",
        "男搓背区3",
        "男搓背区4",
        "男搓背区5",
        "男搓背区6",
        "男搓背区7",
        "男搓背区8",
        "男搓背区9",
        "男搓背区10",
        "男搓背区11",
        "男搓背区12",
        "男搓背区13",
        "男搓背区14",
        "男搓背区15",
        "男搓背区16",
        "男搓背区17",
        "男搓背区18",
        "男搓背区19",
        "男搓背区20",
        "男搓背区21",
    };
    string[] equipmentContent5 = new string[] {
      "女淋浴头1",
        "女淋浴头2",
        "女淋浴头3",
        "女淋浴头4",
        "女淋浴头5",
        "女淋浴头6",
        "女淋浴头7",
        "女淋浴头8",
        "女淋浴头9",
        "女淋浴头10",
        "女淋浴头11",
        "女淋浴头12",
        "女淋浴头13",
        "女淋浴头14",
        "女淋浴头15",
        "女淋浴头16",
        "女淋浴头17",
        "女淋浴头18",
        "女淋浴头19",
        "女淋浴头20",
        "女淋浴头21",
    };

    string[] equipmentContent6 = new string[] {
      "女泡澡池1",
        "女泡澡池2",
        "女泡澡池3",
        "女泡澡池4",
        "女泡澡池5",
        "女泡澡池6",
        "女泡澡池7",
        "女泡澡池8",
        "女泡澡池9",
        "女泡澡池10",
        "女泡澡池11",
        "女泡澡池12",
        "女泡澡池13",
        "女泡澡池14",
        "女泡澡池15",
        "女泡澡池16",
        "女泡澡池17",
        "女泡澡池18",
        "女泡澡池19",
        "女泡澡池20",
        "女泡澡池21",
    };
    string[] equipmentContent7 = new string[] {
        "女桑拿区1",
        "女桑拿区2",
        "女桑拿区3",
        "女桑拿区4",
        "女桑拿区5",
        "女桑拿区6",
        "女桑拿区7",
        "女桑拿区8",
        "女桑拿区9",
        "女桑拿区10",
        "女桑拿区11",
        "女桑拿区12",
        "女桑拿区13",
        "女桑拿区14",
        "女桑拿区15",
        "女桑拿区16",
        "女桑拿区17",
        "女桑拿区18",
        "女桑拿区19",
        "女桑拿区20",
        "女桑拿区21",
    };
    string[] equipmentContent8 = new string[] {
        "女搓背区1",
        "女搓背区2",
        "女搓背区3",
        "女搓背区4",
        "女搓背区5",
        "女搓背区6",
        "女搓背区7",
        "女搓背区8",
        "女搓背区9",
        "女搓背区10",
        "女搓背区11",
        "女搓背区12",
        "女搓背区13",
        "女搓背区14",
        "女搓背区15",
        "女搓背区16",
        "女搓背区17",
        "女搓背区18",
        "女搓背区19",
        "女搓背区20",
        "女搓背区21",
    };

    string[] equipmentContent9 = new string[] {
        "自助餐厅1",
        "自助餐厅2",
        "自助餐厅3",
        "自助餐厅4",
        "自助餐厅5",
        "自助餐厅6",
        "自助餐厅7",
        "自助餐厅8",
        "自助餐厅9",
        "自助餐厅10",
        "自助餐厅11",
        "自助餐厅12",
        "自助餐厅13",
        "自助餐厅14",
        "自助餐厅15",
        "自助餐厅16",
        "自助餐厅17",
        "自助餐厅18",
        "自助餐厅19",
        "自助餐厅20",
        "自助餐厅21",
    };

    string[] equipmentContent10 = new string[] {
        "汗蒸房1",
        "汗蒸房2",
        "汗蒸房3",
        "汗蒸房4",
        "汗蒸房5",
        "汗蒸房6",
        "汗蒸房7",
        "汗蒸房8",
        "汗蒸房9",
        "汗蒸房10",
        "汗蒸房11",
        "汗蒸房12",
        "汗蒸房13",
        "汗蒸房14",
        "汗蒸房15",
        "汗蒸房16",
        "汗蒸房17",
        "汗蒸房18",
        "汗蒸房19",
        "汗蒸房20",
        "汗蒸房21",
    };

    string[] equipmentContent11 = new string[] {
        "SPA按摩1",
        "SPA按摩2",
        "SPA按摩3",
        "SPA按摩4",
        "SPA按摩5",
        "SPA按摩6",
        "SPA按摩7",
        "SPA按摩8",
        "SPA按摩9",
        "SPA按摩10",
        "SPA按摩11",
        "SPA按摩12",
        "SPA按摩13",
        "SPA按摩14",
        "SPA按摩15",
        "SPA按摩16",
        "SPA按摩17",
        "SPA按摩18",
        "SPA按摩19",
        "SPA按摩20",
        "SPA按摩21",
    };

    string[] equipmentContent12 = new string[] {
        "电影院1",
        "电影院2",
        "电影院3",
        "电影院4",
        "电影院5",
        "电影院6",
        "电影院7",
        "电影院8",
        "电影院9",
        "电影院10",
        "电影院11",
        "电影院12",
        "电影院13",
        "电影院14",
        "电影院15",
        "电影院16",
        "电影院17",
        "电影院18",
        "电影院19",
        "电影院20",
        "电影院21",
    };

    string[] equipmentContent13 = new string[] {
        "棋牌室1",
        "棋牌室2",
        "棋牌室3",
        "棋牌室4",
        "棋牌室5",
        "棋牌室6",
        "棋牌室7",
        "棋牌室8",
        "棋牌室9",
        "棋牌室10",
        "棋牌室11",
        "棋牌室12",
        "棋牌室13",
        "棋牌室14",
        "棋牌室15",
        "棋牌室16",
        "棋牌室17",
        "棋牌室18",
        "棋牌室19",
        "棋牌室20",
        "棋牌室21",
    };

    double GetPriceChangeTotalMulti(int index)
    {
        // Finds how many milestones past the first have been reached in a row, then multiplies
        // every multiplier up to that step. The result is kept in double because the running
        // product of the inline entries passes int range within the first dozen or so entries.
        int level = GetEquipmentLevel(index);
        int[] priceLevel = priceChangeLevel[index];
        int[] priceMulti = priceChangeMulti[index];
        int step = 0;
        // Starts at entry 1, since entry 0 is level 1 and always reached. It stops at the first
        // milestone not reached, so a step of k means milestones 1 to k are passed.
        for (int i = 1; i < priceLevel.Length; i++)
        {
            if (level >= priceLevel[i])
            {
                step++;
            }
            else
            {
                break;
            }
        }

        double multi = 1;
        // Includes entry 0 and step itself. Example for index 0 at level 60: the step is 2 and the
        // product is 1*2*3 = 6. For index 1 at level 900, both 900 entries count, so 60 and 150
        // join the product together.
        for (int i = 0; i <= step; i++)
        {
            multi *= priceMulti[i];
        }
        return multi;
    }

    /// <summary>
    /// Returns the single milestone multiplier shown in the UI: the one in effect now, or the next
    /// one when target is true (past the last milestone, the last). The step count matches
    /// GetPriceChangeTotalMulti, so the displayed buff and the applied product stay in line.
    /// </summary>
    int GetPriceChangeMulti(int index, bool target)
    {
        // Same step count as GetPriceChangeTotalMulti and GetLevelStep.
        int level = GetEquipmentLevel(index);
        int[] priceLevel = priceChangeLevel[index];
        int step = 0;
        for (int i = 1; i < priceLevel.Length; i++)
        {
            if (level >= priceLevel[i])
            {
                step++;
            }
            else
            {
                break;
            }
        }
        if (target)
        {
            // Example for index 0 at level 60: the step is 2, so the current buff is x3 and the
            // target is x4, taken from entry 3. Past the last milestone the index is clamped to
            // 20, so both values show the last entry.
            return priceChangeMulti[index][Mathf.Min(step + 1, priceLevel.Length - 1)];
        }
        else
        {
            return priceChangeMulti[index][step];
        }
    }

    /// <summary>
    /// Returns the level of the milestone last reached, or of the next one when target is true.
    /// UpdateUi uses both to fill the progress bar between them. The count stops short of the last
    /// milestone, so from there on the bar runs from the one before to the last, and is full.
    /// </summary>
    int GetPriceChangeLevel(int index, bool target)
    {
        int level = GetEquipmentLevel(index);
        int[] priceLevel = priceChangeLevel[index];
        int step = 0;
        // The loop stops one entry early, so the step is at most 19 and step + 1 always stays
        // inside the array.
        for (int i = 1; i < priceLevel.Length - 1; i++)
        {
            if (level >= priceLevel[i])
            {
                step++;
            }
            else
            {
                break;
            }
        }
        if (target)
        {
            // Example for index 0 at level 60: the step is 2, so the target is 75 and the last
            // milestone is 50.
            return priceLevel[step + 1];
        }
        else
        {
            return priceLevel[step];
        }
    }

    int GetLevelStep(int index)
    {
        // Counts milestones passed in a row, as in the other searches. With 21 milestones the step
        // is 0 to 20, which selects the name and content for UpdateUi.
        int level = GetEquipmentLevel(index);
        int[] priceLevel = priceChangeLevel[index];
        int step = 0;
        for (int i = 1; i < priceLevel.Length; i++)
        {
            if (level >= priceLevel[i])
            {
                step++;
            }
            else
            {
                break;
            }
        }
        return step;
    }
}
