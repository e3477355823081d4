/*
 * Keeps a money balance and a star balance in saved storage and refreshes every Text tagged money
 * or star after each change. Money is stored as an int under the key money, and stars under the
 * key star. Instance is set in Awake, so the most recently awakened component wins.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoneyManager2 : MonoBehaviour
{
    private static MoneyManager2 instance;
    public static MoneyManager2 Instance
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
        UpdateStar();
    }

    public void GetMoney(int count)
    {
        ES3.Save<int>("money", ES3.Load<int>("money", 0) + count);
        UpdateMoney();
    }

    /// <summary>
    /// Deducts only when the stored balance is at least count. When it returns false, neither the
    /// saved value nor the labels change.
    /// </summary>
    public bool UseMoney(int count)
    {
        int money = ES3.Load<int>("money", 0);
        if (money >= count)
        {
            ES3.Save<int>("money", money - count);
            UpdateMoney();
            return true;
        }
        return false;
    }

    public void GetStar(int count)
    {
        ES3.Save<int>("star", ES3.Load<int>("star", 0) + count);
        UpdateStar();
    }

    /// <summary>
    /// Uses the same rule for stars: 3 stars and a count of 5 returns false and leaves 3.
    /// </summary>
    public bool UseStar(int count)
    {
        int star = ES3.Load<int>("star", 0);
        if (star >= count)
        {
            ES3.Save<int>("star", star - count);
            UpdateStar();
            return true;
        }
        return false;
    }

    public void UpdateMoney()
    {
        int money = ES3.Load<int>("money", 0);
        GameObject[] moneyObj = GameObject.FindGameObjectsWithTag("money");
        if (moneyObj != null && moneyObj.Length > 0)
        {
            foreach (GameObject go in moneyObj)
            {
                go.GetComponent<Text>().text = Conversion.StringUnit(money);
            }
        }
    }

    public void UpdateStar()
    {
        int star = ES3.Load<int>("star", 0);
        // Every object tagged star needs a Text component, which shows the value formatted by
        // Conversion.StringUnit.
        GameObject[] starObj = GameObject.FindGameObjectsWithTag("star");
        if (starObj != null && starObj.Length > 0)
        {
            foreach (GameObject go in starObj)
            {
                go.GetComponent<Text>().text = Conversion.StringUnit(star);
            }
        }
    }
}
