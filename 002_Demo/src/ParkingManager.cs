/*
 * Runs the parking upgrade panel, which shows the lot's capacity and level and sells the next
 * level for money. The level is kept only in ES3 under "parkingLevel" and read back on every
 * query, with 1 as the default. Awake may swap in price data from DataReader before Start finds
 * the UI under Canvas/Parking and wires its buttons. Closing the panel tells EnvironmentManager to
 * recount parking and rescan.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class ParkingManager : MonoBehaviour
{
    private static ParkingManager instance;

    private Transform parking;
    private Button backBtn;
    private Text rongliangText;
    private Text parkingLevelText;
    private Image parkingLevelFill;
    private Text upgradePriceText;
    private Button upgradeBtn;
    private Button adBuffBtn;
    private Image adBuffFill;
    private Text adBuffText;
    private GameObject upgradeFinish;


    /// <summary>
    /// Indexed by the current level, so at level 1 the next upgrade costs upgradePrice[1], 1000,
    /// and at level 5 it costs upgradePrice[5]; the level cap of 6 matches this array's length.
    /// </summary>
    private double[] upgradePrice = new double[] { 50, 1000, 10 * 1000, 15 * 10000, 300 * 10000, 3000 * 10000 };

    public static ParkingManager Instance { get => instance; }

    private void Awake()
    {
        instance = this;
        UseExcel();
    }
    /// <summary>
    /// Runs in Awake so that a table-loaded price array is already in place when Start builds the
    /// UI.
    /// </summary>
    private void UseExcel()
    {
        DataReader reader = DataReader.Instance;
        if (reader.UseExcel)
        {
            upgradePrice = reader.parkingUpgradePrice;
        }
    }
    private void Start()
    {
        InitUi();
    }

    private void InitUi()
    {
        parking = GameObject.Find("Canvas").transform.Find("Parking");
        backBtn = parking.Find("bg").Find("back").GetComponent<Button>();
        rongliangText = parking.Find("bg").Find("upgrade").Find("tag").Find("percent").GetComponent<Text>();
        parkingLevelText = parking.Find("bg").Find("upgrade").Find("bg").Find("percent").GetComponent<Text>();
        parkingLevelFill = parking.Find("bg").Find("upgrade").Find("bg").Find("fill").GetComponent<Image>();
        upgradePriceText = parking.Find("bg").Find("upgrade").Find("upgrade").Find("price").GetComponent<Text>();
        upgradeBtn = parking.Find("bg").Find("upgrade").Find("upgrade").GetComponent<Button>();
        adBuffBtn = parking.Find("bg").Find("ad").Find("upgrade").GetComponent<Button>();
        adBuffFill = parking.Find("bg").Find("ad").Find("bg").Find("fill").GetComponent<Image>();
        adBuffText = parking.Find("bg").Find("ad").Find("bg").Find("percent").GetComponent<Text>();
        upgradeFinish = parking.Find("bg").Find("upgrade").Find("upgradeFinish").gameObject;

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            // Hiding the panel comes first, then EnvironmentManager is told to refresh its parking
            // count and rescan so the world matches any level bought while the panel was open.
            parking.gameObject.SetActive(false);
            EnvironmentManager.Instance.UpdateParkingCount();
            EnvironmentManager.Instance.ReScan();
        });
        // Fills in the labels once before the buttons are wired, so the panel shows current values
        // even before any purchase.
        UpdateUi();
        upgradeBtn.onClick.RemoveAllListeners();
        upgradeBtn.onClick.AddListener(() =>
        {
            // The price is looked up from the level before the purchase, and the level only rises
            // when UseMoney returns true.
            if (MoneyManager.Instance.UseMoney(upgradePrice[GetParkingLevel()]))
            {
                // The new level is written to ES3 right away, so GetParkingLevel and every later
                // reader see it at once.
                ES3.Save<int>("parkingLevel", GetParkingLevel() + 1);
                UpdateUi();
            }
            else
            {
                TipPop.GenerateTip("金钱不足", 1f);
            }
        });

        adBuffBtn.onClick.RemoveAllListeners();
        adBuffBtn.onClick.AddListener(() =>
        {
            TipPop.GenerateTip("暂未开放", 1f);
        });

        // The ad section always shows an empty bar and zero time, because its button only raises a
        // tip.
        adBuffFill.fillAmount = 0;
        adBuffText.text = "0h 0m 0s";
    }

    private void UpdateUi()
    {
        // Capacity is six spaces per level, so at level 3 this reads used/18.
        rongliangText.text = EnvironmentManager.Instance.GetUsedParking() + "/" + GetParkingCount();
        parkingLevelText.text = "等级 " + GetParkingLevel() + "/" + GetParkingMaxLevel();
        // The bar fills as level over the cap: level 3 gives 3/6 = 0.5, and level 6 fills it.
        parkingLevelFill.fillAmount = GetParkingLevel() * 1f / GetParkingMaxLevel();
        // This guard stops the price lookup at level 6, where upgradePrice has no further entry.
        if (GetParkingLevel() < upgradePrice.Length)
        {
            upgradePriceText.text = Conversion.StringUnit(upgradePrice[GetParkingLevel()]);
        }
        // Once level 6 is reached, the upgrade button is swapped for the finished mark; nothing in
        // UpdateUi shows the button again.
        if (GetParkingLevel() >= GetParkingMaxLevel())
        {
            upgradeBtn.gameObject.SetActive(false);
            upgradeFinish.SetActive(true);
        }

    }

    private int GetParkingCount()
    {
        return 6 * GetParkingLevel();
    }
    public int GetParkingLevel()
    {
        // Returns 1 when the key has never been saved, so a fresh game starts at level 1.
        return ES3.Load<int>("parkingLevel", 1);
    }
    private int GetParkingMaxLevel()
    {
        return 6;
    }

    public void OpenParking()
    {
        parking.gameObject.SetActive(true);
        UpdateUi();
    }
}
