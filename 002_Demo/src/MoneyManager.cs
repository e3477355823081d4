/*
 * Keeps the coin and diamond balances in saved storage and shows them on every UI Text tagged
 * money or diamond. Each change loads the stored value, saves the new total and refreshes the
 * labels. The saved value is therefore the only balance; no field holds it. Instance is assigned
 * in Awake and points to the most recently awakened component.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoneyManager : MonoBehaviour
{
    private static MoneyManager instance;
    public static MoneyManager Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        UpdateMoney();
        UpdateDiamond();
    }

    public void GetMoney(double count)
    {
        ES3.Save<double>("money", ES3.Load<double>("money", 0) + count);
        UpdateMoney();
    }

    /// <summary>
    /// Spends only when the balance covers count; otherwise nothing is saved and false is returned.
    /// For example, a balance of 50 and a count of 80 leaves the balance at 50.
    /// </summary>
    public bool UseMoney(double count)
    {
        double money = ES3.Load<double>("money", 0);
        if (money >= count)
        {
            ES3.Save<double>("money", money - count);
            UpdateMoney();
            return true;
        }
        return false;
    }

    public void GetDiamond(int count)
    {
        ES3.Save<int>("diamond", ES3.Load<int>("diamond", 0) + count);
        UpdateDiamond();
    }

    public bool UseDiamond(int count)
    {
        int diamond = ES3.Load<int>("diamond", 0);
        if (diamond >= count)
        {
            ES3.Save<int>("diamond", diamond - count);
            UpdateDiamond();
            return true;
        }
        return false;
    }

    public void UpdateMoney()
    {
        double money = ES3.Load<double>("money", 0);
        // Every object with the tag must carry a Text component, because GetComponent<Text>() is
        // used without a check.
        GameObject[] moneyObj = GameObject.FindGameObjectsWithTag("money");
        if (moneyObj != null && moneyObj.Length > 0)
        {
            foreach (GameObject go in moneyObj)
            {
                go.GetComponent<Text>().text = Conversion.StringUnit(money);
            }
        }
    }

    public void UpdateDiamond()
    {
        int diamond = ES3.Load<int>("diamond", 0);
        GameObject[] diamondObj = GameObject.FindGameObjectsWithTag("diamond");
        if (diamondObj != null && diamondObj.Length > 0)
        {
            foreach (GameObject go in diamondObj)
            {
                go.GetComponent<Text>().text = Conversion.StringUnit(diamond);
            }
        }
    }

    private void Update()
    {
        // Pressing G adds sixty times EquipmentManager's total income, through the same
        // save-and-refresh path as GetMoney.
        if (Input.GetKeyDown(KeyCode.G))
        {
            GetMoney(EquipmentManager.Instance.GetTotalIncome() * 60);
        }
    }
}
