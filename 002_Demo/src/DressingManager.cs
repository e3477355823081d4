/*
 * Runs one changing-room panel that shows either the male or the female room, chosen by the
 * isFemale flag OpenDressing sets before redrawing. Each room's level lives in its own ES3 key
 * ("dressingLevel" or "dressingLevelFemale", default 1) and sets its slot count and next upgrade
 * price. Used-slot counts come from EnvironmentManager; closing the panel has EnvironmentManager
 * refresh both rooms and rescan, then rewrites the scene's remaining-slot label.
 */
using UnityEngine;
using UnityEngine.UI;

public class DressingManager : MonoBehaviour
{
    private static DressingManager instance;
    private Transform dressing;
    private Button backBtn;
    private Text title;

    private Text dressingPercent;
    private Image fill;
    private Text fillPercent;
    private Text upgradePrice;
    private Button upgradeBtn;
    private bool isFemale;
    private GameObject upgradeFinish;
    public static DressingManager Instance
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
        InitUi();
    }
    /// <summary>
    /// isFemale is still false here, so the first draw shows the male room.
    /// </summary>
    private void InitUi()
    {
        dressing = GameObject.Find("Canvas").transform.Find("Dressing");
        backBtn = dressing.Find("bg").Find("back").GetComponent<Button>();
        title = dressing.Find("bg").Find("title").GetComponent<Text>();
        dressingPercent = dressing.Find("bg").Find("upgrade").Find("tag").Find("percent").GetComponent<Text>();
        fill = dressing.Find("bg").Find("upgrade").Find("bg").Find("fill").GetComponent<Image>();
        fillPercent = dressing.Find("bg").Find("upgrade").Find("bg").Find("percent").GetComponent<Text>();
        upgradePrice = dressing.Find("bg").Find("upgrade").Find("upgrade").Find("price").GetComponent<Text>();
        upgradeBtn = dressing.Find("bg").Find("upgrade").Find("upgrade").GetComponent<Button>();
        upgradeFinish = dressing.Find("bg").Find("upgrade").Find("upgradeFinish").gameObject;

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() => {
            dressing.gameObject.SetActive(false);
            EnvironmentManager.Instance.UpdateDressingCount();
            EnvironmentManager.Instance.UpdateDressingFemaleCount();
            EnvironmentManager.Instance.ReScan();
            // !isFemale turns the flag into the man argument, so only the viewed room's label is
            // rewritten.
            UpdateDressingRemainText(!isFemale);
        });
        UpdateUi();
    }
    private void UpdateUi()
    {
        if (isFemale)
        {
            title.text = "女更衣室";
        }
        else
        {
            title.text = "男更衣室";
        }
        // The same flip: the count methods take true for the male room.
        dressingPercent.text = GetDressingUseCount(!isFemale) + "/" + GetDressingCount(!isFemale);
        fillPercent.text = "等级 " + GetDressingLevel() + "/" + GetDressingMaxLevel();
        fill.fillAmount = GetDressingLevel() * 1f / GetDressingMaxLevel();
        upgradePrice.text = Conversion.StringUnit(GetDressingUpgradePrice());
        // From level 21 the button is swapped for the finished marker, so no further upgrade can
        // be bought.
        if (GetDressingLevel() >= GetDressingMaxLevel())
        {
            upgradeBtn.gameObject.SetActive(false);
            upgradeFinish.SetActive(true);
        }
        else
        {
            upgradeBtn.gameObject.SetActive(true);
            upgradeFinish.SetActive(false);
        }
        upgradeBtn.onClick.RemoveAllListeners();
        upgradeBtn.onClick.AddListener(()=> {
            var res = MoneyManager.Instance.UseMoney(GetDressingUpgradePrice());
            if (res)
            {
                // The level is reread at click time and the current room's key is raised by one;
                // UpdateUi then redraws and rewires.
                var level = GetDressingLevel();
                if (isFemale)
                {
                    ES3.Save("dressingLevelFemale", level + 1);
                }
                else
                {
                    ES3.Save("dressingLevel", level + 1);
                }
                UpdateUi();
            }
            else
            {
                TipPop.GenerateTip("金钱不足", 1f);
            }
        });
    }
    public int GetDressingUseCount(bool man)
    {
        if (man)
        {
            return EnvironmentManager.Instance.GetUsedDressing();
        }
        else
        {
            return EnvironmentManager.Instance.GetUsedDressingFemale();
        }
    }
    /// <summary>
    /// Slots grow by 4 per level from 2 at level 1; level 21 gives 2 + 4 * 20 = 82.
    /// </summary>
    public int GetDressingCount(bool man)
    {
        var level = GetDressingLevel(true);
        if (!man)
        {
            level = GetDressingLevel(false);
        }
        return 2 + 4 * (level - 1);
    }
    public void UpdateDressingRemainText(bool man)
    {
        if (man)
        {
            GameObject.Find("Environment").transform.Find("dressingArea").Find("remainCount").GetComponent<TextMesh>().text = (GetDressingCount(true) - GetDressingUseCount(true)).ToString();
        }
        else
        {
            GameObject.Find("Environment").transform.Find("dressingFemaleArea").Find("remainCount").GetComponent<TextMesh>().text = (GetDressingCount(false) - GetDressingUseCount(false)).ToString();
        }
    }
    private int GetDressingLevel()
    {
        if (isFemale)
        {
            return ES3.Load<int>("dressingLevelFemale", 1);
        }
        return ES3.Load<int>("dressingLevel", 1);
    }
    public int GetDressingLevel(bool man)
    {
        if (man)
        {
            return ES3.Load<int>("dressingLevel", 1);
        }
        return ES3.Load<int>("dressingLevelFemale", 1);
    }
    private int GetDressingMaxLevel()
    {
        return 21;
    }
    /// <summary>
    /// 1000, or DataReader's dressingBasePrice under UseExcel, times 1.6 to the current room's
    /// level: level 1 costs 1600, level 2 costs 2560.
    /// </summary>
    private double GetDressingUpgradePrice()
    {
        float basePrice = 1000;
        if (DataReader.Instance.UseExcel)
        {
            basePrice = DataReader.Instance.dressingBasePrice;
        }
        return basePrice * Mathf.Pow(1.6f,GetDressingLevel());
    }

    /// <summary>
    /// The flag is set before UpdateUi so the requested room is drawn before the panel appears.
    /// </summary>
    public void OpenDressing(bool female)
    {
        this.isFemale = female;
        UpdateUi();
        dressing.gameObject.SetActive(true);
    }
}
