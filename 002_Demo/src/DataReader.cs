/*
 * Loads a spreadsheet workbook once at startup into public typed arrays on a singleton
 * MonoBehaviour, which other code reads through Instance. Awake publishes the instance and then
 * calls InitData, which opens the workbook and runs one loader per sheet. Each loader reads fixed
 * row indices, skips column 0 of every row, and converts the remaining cells into an array one
 * shorter than the row. The arrays stay null until Awake has run, so readers must not touch them
 * earlier.
 */
using System;
using System.Collections.Generic;
using FlexFramework.Excel;
using UnityEngine;

public class DataReader : MonoBehaviour
{
    /// <summary>
    /// Assigned in every Awake, so if several DataReader components exist, Instance refers to
    /// whichever woke last.
    /// </summary>
    private static DataReader instance;
    public static DataReader Instance => instance;

    public bool UseExcel;

    #region 改造

    // 内存储存

    [HideInInspector]
    public string[] remodelTitle;
    /// <summary>
    /// Remodel arrays are parallel by column: index k holds sheet column k+1. Their lengths come
    /// from separate rows, so they line up only if rows 0 to 3 have equal cell counts.
    /// </summary>
    [HideInInspector]
    public string[] remodelContent;
    [HideInInspector]
    public float[] remodelBuff;
    [HideInInspector]
    public double[] remodelPrice;

    #endregion

    #region 设备

    /// <summary>
    /// Equipment arrays are parallel by equipment column, each from its own row of the same sheet;
    /// index k is sheet column k+1 on every row.
    /// </summary>
    [HideInInspector]
    public string[] equipmentName;
    [HideInInspector]
    public double[] equipmentUnlockPrice;
    [HideInInspector]
    public float[] equipmentUpgradeCoe;
    [HideInInspector]
    public double[] equipmentBasePrice;
    [HideInInspector]
    public double[] equipmentBaseIncrease;
    [HideInInspector]
    public double[] equipmentBaseTimePrice;
    [HideInInspector]
    public float[] equipmentTimeCoe;
    [HideInInspector]
    public float[] equipmentBaseTime;
    [HideInInspector]
    public float[] equipmentFastTime;
    [HideInInspector]
    public double[] equipmentCountPrice;
    [HideInInspector]
    public double[] equipmentBaseIncome;

    /// <summary>
    /// Entry n of this list is sheet row 2n and entry n of priceChangeMulti is row 2n+1, so the two
    /// lists pair up by index and each holds 13 arrays.
    /// </summary>
    [HideInInspector]
    public List<int[]> priceChangeLevel;
    [HideInInspector]
    public List<int[]> priceChangeMulti;

    /// <summary>
    /// Unlike the fixed-row arrays, each entry here is a whole sheet row, one per row of the sheet,
    /// with column 0 dropped.
    /// </summary>
    [HideInInspector]
    public List<string[]> equipmentNameList;
    [HideInInspector]
    public List<string[]> equipmentContentList;

    #endregion

    #region 前台

    [HideInInspector]
    public double[] receptionUnlockPrice;
    [HideInInspector]
    public float[] receptionSpeed;
    [HideInInspector]
    public float[] receptionSpeedCoe;
    [HideInInspector]
    public float[] receptionUpgradeBasePrice;

    #endregion

    [HideInInspector]
    public double[] parkingUpgradePrice;

    #region 更衣间

    [HideInInspector]
    public float dressingBasePrice;

    #endregion

    /// <summary>
    /// Every loader reads from this field, so InitData must assign it before any of them runs.
    /// </summary>
    private WorkBook book;

    private void Awake()
    {
        // The instance is set before loading, so if a loader throws, Instance is still published
        // with the fields up to that point filled and the rest null.
        instance = this;

        InitData();
    }

    private void InitData()
    {
        // Read from StreamingAssets, which a built player ships as it is, like Utils.InitForm's
        // workbook. UseExcel is not consulted here.
        book = new WorkBook(Application.streamingAssetsPath + "/BathCenterData.xlsx");

        // Each loader fills only its own fields, so the order does not change the results. An
        // exception in one loader does stop all the loaders after it.
        InitRemodel();
        InitEquipmentBase();
        InitEquipmentMulti();
        InitEquipmentName();
        InitReception();
        InitParking();
        InitDressing();
    }

    /// <summary>
    /// 初始化改造部分
    /// </summary>
    private void InitRemodel()
    {
        WorkSheet remodel = book["改造"];
        Row firstRow = remodel.Rows[0];
        // Length is Count - 1 because column 0 is skipped. For example, a row of 5 cells gives a
        // 4-element array, and cell 3 lands at index 2. A row with no cells gives length -1, and
        // the array creation throws.
        remodelTitle = new string[firstRow.Count - 1];
        for (int i = 1; i < firstRow.Count; i++)
        {
            remodelTitle[i - 1] =  firstRow[i].Convert<string>();
        }

        Row contentRow = remodel.Rows[1];
        remodelContent = new string[contentRow.Count - 1];
        for (int i = 1; i < contentRow.Count; i++)
        {
            remodelContent[i - 1] = contentRow[i].Convert<string>();
        }

        Row buffRow = remodel.Rows[2];
        remodelBuff = new float[buffRow.Count - 1];
        for (int i = 1; i < buffRow.Count; i++)
        {
            remodelBuff[i - 1] = buffRow[i].Convert<float>();
        }
        
        // The fourth row is read as double, while the buff row above is read as float.
        Row basePriceRow = remodel.Rows[3];
        remodelPrice = new double[basePriceRow.Count - 1];
        for (int i = 1; i < basePriceRow.Count; i++)
        {
            remodelPrice[i - 1] = basePriceRow[i].Convert<double>();
        }
    }

    /// <summary>
    /// 初始化设备基础部分
    /// </summary>
    private void InitEquipmentBase()
    {
        WorkSheet equipment = book["设备"];

        #region 名称

        // Row 0 here is data (names), not a header to skip; only column 0 is skipped.
        Row firstRow = equipment.Rows[0];
        equipmentName = new string[firstRow.Count - 1];
        for (int i = 1; i < firstRow.Count; i++)
        {
            equipmentName[i - 1] = firstRow[i].Convert<string>();
        }

        #endregion

        #region 解锁价格

        Row unlockPriceRow = equipment.Rows[1];
        equipmentUnlockPrice = new double[unlockPriceRow.Count - 1];
        for (int i = 1; i < unlockPriceRow.Count; i++)
        {
            equipmentUnlockPrice[i - 1] = unlockPriceRow[i].Convert<double>();
        }

        #endregion

        #region 升级系数

        Row upgradeCoeRow = equipment.Rows[2];
        equipmentUpgradeCoe = new float[upgradeCoeRow.Count - 1];
        for (int i = 1; i < upgradeCoeRow.Count; i++)
        {
            equipmentUpgradeCoe[i - 1] = upgradeCoeRow[i].Convert<float>();
        }

        #endregion

        #region 基础升级价格

        Row basePriceRow = equipment.Rows[3];
        equipmentBasePrice = new double[basePriceRow.Count - 1];
        for (int i = 1; i < basePriceRow.Count; i++)
        {
            equipmentBasePrice[i - 1] = basePriceRow[i].Convert<double>();
        }

        #endregion

        #region 基础升级增长值

        // Row 4 feeds equipmentBaseIncrease; the variable name mentions price, but the field is
        // what consumers read.
        Row basePriceIncreaseRow = equipment.Rows[4];
        equipmentBaseIncrease = new double[basePriceIncreaseRow.Count - 1];
        for (int i = 1; i < basePriceIncreaseRow.Count; i++)
        {
            equipmentBaseIncrease[i - 1] = basePriceIncreaseRow[i].Convert<double>();
        }

        #endregion

        #region 升级速度基础价格

        Row baseTimePriceRow = equipment.Rows[5];
        equipmentBaseTimePrice = new double[baseTimePriceRow.Count - 1];
        for (int i = 1; i < baseTimePriceRow.Count; i++)
        {
            equipmentBaseTimePrice[i - 1] = baseTimePriceRow[i].Convert<double>();
        }

        #endregion

        #region 升级速度系数

        Row timePriceCoeRow = equipment.Rows[6];
        equipmentTimeCoe = new float[timePriceCoeRow.Count - 1];
        for (int i = 1; i < timePriceCoeRow.Count; i++)
        {
            equipmentTimeCoe[i - 1] = timePriceCoeRow[i].Convert<float>();
        }

        #endregion

        #region 基础时间

        Row baseTimeRow = equipment.Rows[7];
        equipmentBaseTime = new float[baseTimeRow.Count - 1];
        for (int i = 1; i < baseTimeRow.Count; i++)
        {
            equipmentBaseTime[i - 1] = baseTimeRow[i].Convert<float>();
        }

        #endregion

        #region 加速时间

        Row fastTimeRow = equipment.Rows[8];
        equipmentFastTime = new float[fastTimeRow.Count - 1];
        for (int i = 1; i < fastTimeRow.Count; i++)
        {
            equipmentFastTime[i - 1] = fastTimeRow[i].Convert<float>();
        }

        #endregion

        #region 升级一次价格

        Row countPriceRow = equipment.Rows[9];
        equipmentCountPrice = new double[countPriceRow.Count - 1];
        for (int i = 1; i < countPriceRow.Count; i++)
        {
            equipmentCountPrice[i - 1] = countPriceRow[i].Convert<double>();
        }

        #endregion

        #region 基础收益

        Row baseIncomeRow = equipment.Rows[10];
        equipmentBaseIncome = new double[baseIncomeRow.Count - 1];
        for (int i = 1; i < baseIncomeRow.Count; i++)
        {
            equipmentBaseIncome[i - 1] = baseIncomeRow[i].Convert<double>();
        }

        #endregion
    }

    /// <summary>
    /// 初始化设备价格翻倍部分
    /// </summary>
    private void InitEquipmentMulti()
    {
        // Exactly 26 rows are read whatever the sheet holds, so the sheet must have at least 26
        // rows or Rows[i] fails part way through.
        const int MAX_COUNT = 26;

        WorkSheet priceChange = book["价格翻倍"];

        priceChangeLevel = new List<int[]>();
        priceChangeMulti = new List<int[]>();

        for (int i = 0; i < MAX_COUNT; i++)
        {
            // Even rows go to the level list and odd rows to the multiplier list. For example, i =
            // 4 becomes priceChangeLevel[2] and i = 5 becomes priceChangeMulti[2]. Apart from the
            // target list, both branches are the same.
            if (i % 2 == 0)
            {
                Row row = priceChange.Rows[i];
                int[] values = new int[row.Count - 1];
                for (int j = 1; j < row.Count; j++)
                {
                    values[j - 1] = row[j].Convert<int>();
                }
                priceChangeLevel.Add(values);
            }
            else
            {
                Row row = priceChange.Rows[i];
                int[] values = new int[row.Count - 1];
                for (int j = 1; j < row.Count; j++)
                {
                    values[j - 1] = row[j].Convert<int>();
                }
                priceChangeMulti.Add(values);
            }
        }
    }

    /// <summary>
    /// 初始化设备名和描述
    /// </summary>
    private void InitEquipmentName()
    {
        WorkSheet name = book["设备名字"];
        WorkSheet content = book["设备介绍"];

        equipmentNameList = new List<string[]>();
        equipmentContentList = new List<string[]>();

        // The loop bound is the sheet's own Count, so the number of entries follows the sheet
        // rather than a constant.
        for (int i = 0; i < name.Count; i++)
        {
            string[] values = new string[name.Rows[i].Count - 1];
            for (int j = 1; j < name.Rows[i].Count; j++)
            {
                values[j - 1] = name.Rows[i][j].Convert<string>();
            }
            equipmentNameList.Add(values);
        }

        // The two sheets are walked separately, so equipmentContentList matches equipmentNameList
        // entry for entry only if both sheets have the same number of rows.
        for (int i = 0; i < content.Count; i++)
        {
            string[] values = new string[content.Rows[i].Count - 1];
            for (int j = 1; j < content.Rows[i].Count; j++)
            {
                values[j - 1] = content.Rows[i][j].Convert<string>();
            }
            equipmentContentList.Add(values);
        }
    }

    /// <summary>
    /// 初始化前台部分
    /// </summary>
    private void InitReception()
    {
        WorkSheet reception = book["前台"];

        #region 解锁价格

        // This sheet starts at row 1; row 0 is never read.
        Row unlockPriceRow = reception.Rows[1];
        receptionUnlockPrice = new double[unlockPriceRow.Count - 1];
        for (int i = 1; i < unlockPriceRow.Count; i++)
        {
            receptionUnlockPrice[i - 1] = unlockPriceRow[i].Convert<double>();
        }

        #endregion

        #region 升级价格

        Row upgradePriceRow = reception.Rows[2];
        // This price array is float, while the reception unlock price above is double.
        receptionUpgradeBasePrice = new float[upgradePriceRow.Count - 1];
        for (int i = 1; i < upgradePriceRow.Count; i++)
        {
            receptionUpgradeBasePrice[i - 1] = upgradePriceRow[i].Convert<float>();
        }

        #endregion

        #region 基础速度

        // The rows map to fields in a different order from their declarations: row 2 is the
        // upgrade price, row 3 the speed and row 4 the speed coefficient.
        Row speedRow = reception.Rows[3];
        receptionSpeed = new float[speedRow.Count - 1];
        for (int i = 1; i < speedRow.Count; i++)
        {
            receptionSpeed[i - 1] = speedRow[i].Convert<float>();
        }

        #endregion

        #region 速度系数

        Row speedCoeRow = reception.Rows[4];
        receptionSpeedCoe = new float[speedCoeRow.Count - 1];
        for (int i = 1; i < speedCoeRow.Count; i++)
        {
            receptionSpeedCoe[i - 1] = speedCoeRow[i].Convert<float>();
        }

        #endregion
    }

    /// <summary>
    /// 初始化停车场部分
    /// </summary>
    private void InitParking()
    {
        WorkSheet parking = book["停车场"];

        #region 升级价格

        // Only row 1 is read; row 0 and any rows after row 1 are ignored.
        Row upgradePriceRow = parking.Rows[1];
        parkingUpgradePrice = new double[upgradePriceRow.Count - 1];
        for (int i = 1; i < upgradePriceRow.Count; i++)
        {
            parkingUpgradePrice[i - 1] = upgradePriceRow[i].Convert<double>();
        }

        #endregion
    }

    /// <summary>
    /// 初始化更衣间部分
    /// </summary>
    private void InitDressing()
    {
        // The result is a scalar float rather than an array, so extra columns or rows in this
        // sheet add nothing.
        WorkSheet dressing = book["更衣间"];

        #region 基础价格

        // Only the single cell at row 0, column 1 is read.
        Row basePriceRow = dressing.Rows[0];
        dressingBasePrice = basePriceRow[1].Convert<float>();

        #endregion
    }
}
