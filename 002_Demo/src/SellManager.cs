/*
 * Runs a sell popup that offers three random tool sales, each tied to a body type. CheckCouldSell
 * must run first: it draws the offers into sellType and bodyType. OpenSell then builds the UI from
 * those offers. The normal, rate and ad buttons each lead to a success or fail screen, and its
 * button then passes the chosen offer to MainManager. The UI fields are found again on every open,
 * and every button listener is cleared and rebound each time, so repeat opens never stack
 * handlers.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SellManager : MonoBehaviour
{
    private static SellManager instance;
    public static SellManager Instance => instance;

    public GameObject sell;

    private GameObject titleGo;

    private GameObject successGo;
    private GameObject failGo;

    private Transform cellParent;
    private Transform descripParent;
    private Transform buttonParent;

    private Button normalBtn;
    private Button rateBtn;
    private Button adBtn;
    private Button successBtn;
    private Button failBtn;
    private Button backBtn;

    private string[] cellName;
    private float[] cellPrice;
    public Sprite[] cellSprites1;
    public Sprite[] cellSprites2;
    public Sprite[] cellSprites3;
    [HideInInspector]
    public List<Sprite[]> cellSprites;
    public Sprite[] cellBgSprites;

    /// <summary>
    /// Body types and per-body tool lists for the current level; InitUi and GetBodyType both reload
    /// them.
    /// </summary>
    private int[] bodyTypeArray;
    private int[][] bodyPlayArray;
    /// <summary>
    /// Kept from OpenSell so the rate button's fail path can pass it to ShowSettleNew.
    /// </summary>
    private List<int> playCountArr;

    /// <summary>
    /// The selected marker, action button and description now shown; a new cell click hides them
    /// before showing its own.
    /// </summary>
    private GameObject tempSelected;
    private GameObject tempBtn;
    private GameObject tempDescrip;

    private int tempSelectedIndex;
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        ReInitSprite();
    }

    /// <summary>
    /// InitUi must run before the click on cell 1, because that click runs a listener InitUi
    /// attaches. The click selects the middle offer by default. The window then scales up from zero
    /// over 0.3 s.
    /// </summary>
    public void OpenSell(List<int> arr)
    {
        InitUi();
        cellParent.GetChild(1).Find("Btn").GetComponent<Button>().onClick.Invoke();
        playCountArr = arr;
        sell.transform.DOScale(0, 0.3f).From();
        MainManager.Instance.ShowSlider("null");
        MainManager.Instance.ShowStepTag("null");
        MainManager.Instance.AddNewPlay();
    }

    /// <summary>
    /// Builds one sprite array per tier, with slot k holding the sprite for toolQueue[k], so
    /// cellSprites[tier][toolId - 1] lines up with the 1-based ids from GetSellType. Each
    /// dictionary maps the nine tool names to inspector sprites 0..8.
    /// </summary>
    void ReInitSprite()
    {
        var toolQueue = LevelData.toolQueue;

        Sprite[] normal = new Sprite[toolQueue.Length];
        Sprite[] rate = new Sprite[toolQueue.Length];
        Sprite[] ad = new Sprite[toolQueue.Length];

        Dictionary<string, Sprite> spritesDic1 = new Dictionary<string, Sprite> {
            {"搓背",cellSprites1[0]},
            {"挤痘",cellSprites1[1] },
            {"奶浴",cellSprites1[2] },
            {"刮痧",cellSprites1[3] },
            {"红酒浴",cellSprites1[4] },
            {"脱毛",cellSprites1[5] },
            {"拔火罐",cellSprites1[6] },
            {"采耳",cellSprites1[7] },
            {"针灸",cellSprites1[8] },
        };
        // The loop runs for the dictionary's count (nine), and toolQueue supplies the key for each
        // slot.
        for (int i = 0; i < spritesDic1.Count; i++)
        {
            normal[i] = spritesDic1[toolQueue[i]];
        }

        Dictionary<string, Sprite> spritesDic2 = new Dictionary<string, Sprite> {
            {"搓背",cellSprites2[0]},
            {"挤痘",cellSprites2[1] },
            {"奶浴",cellSprites2[2] },
            {"刮痧",cellSprites2[3] },
            {"红酒浴",cellSprites2[4] },
            {"脱毛",cellSprites2[5] },
            {"拔火罐",cellSprites2[6] },
            {"采耳",cellSprites2[7] },
            {"针灸",cellSprites2[8] },
        };
        for (int i = 0; i < spritesDic2.Count; i++)
        {
            rate[i] = spritesDic2[toolQueue[i]];
        }

        Dictionary<string, Sprite> spritesDic3 = new Dictionary<string, Sprite> {
            {"搓背",cellSprites3[0]},
            {"挤痘",cellSprites3[1] },
            {"奶浴",cellSprites3[2] },
            {"刮痧",cellSprites3[3] },
            {"红酒浴",cellSprites3[4] },
            {"脱毛",cellSprites3[5] },
            {"拔火罐",cellSprites3[6] },
            {"采耳",cellSprites3[7] },
            {"针灸",cellSprites3[8] },
        };
        for (int i = 0; i < spritesDic3.Count; i++)
        {
            ad[i] = spritesDic3[toolQueue[i]];

        }
        // Index order matters: InitUi reads list entry i as the tier for cell i.
        cellSprites = new List<Sprite[]>();
        cellSprites.Add(normal);
        cellSprites.Add(rate);
        cellSprites.Add(ad);
    }

    private void CloseSell()
    {
        sell.SetActive(false);
    }

    /// <summary>
    /// Maps each toolQueue name to its 1-based position, rebuilt by GetSellType.
    /// </summary>
    private Dictionary<string, int> toolIndex;
    /// <summary>
    /// Filled by CheckCouldSell and read by InitUi and every success handler; OpenSell before
    /// CheckCouldSell leaves these null.
    /// </summary>
    private int[] sellType;
    private int[] bodyType;

    /// <summary>
    /// Finds the popup parts, fills the three cells from sellType, and rebinds every button.
    /// </summary>
    private void InitUi()
    {
        Transform bg = sell.transform.Find("bg");
        titleGo = bg.Find("title").gameObject;
        successGo = bg.Find("Success").gameObject;
        failGo = bg.Find("Fail").gameObject;

        cellParent = bg.Find("CellParent");
        descripParent = bg.Find("Descrip");
        buttonParent = bg.Find("Button");

        cellName = SettleManager.Instance.cellName;
        cellPrice = SettleManager.Instance.cellPrice;
        int bodyIndex = LevelData.Instance.playLevel;
        // A playLevel of zero or less falls back to level 1, which is index 0.
        if (bodyIndex <= 0)
        {
            bodyIndex = 1;
        }
        bodyTypeArray = LevelData.Instance.bodyTypeArray[bodyIndex - 1];
        var bodyPlay = LevelData.Instance.bodyPlayArray[bodyIndex - 1];
        // Copies each inner array, so writing to bodyPlayArray leaves LevelData's arrays
        // untouched.
        bodyPlayArray = new int[bodyPlay.Length][];
        for (int i = 0; i < bodyPlayArray.Length; i++)
        {
            var item = bodyPlay[i];
            var newItem = new int[item.Length];
            for (int j = 0; j < item.Length; j++)
            {
                newItem[j] = item[j];
            }
            bodyPlayArray[i] = newItem;
        }
        // The offers are the ones CheckCouldSell drew and checked, so no body type is -1.
        var rateInt = new int[3];
        // Set before any choice is made; the success handlers overwrite it with the offer actually
        // taken.
        MainManager.Instance.vipIndex = sellType[0];
        // Reward multiplier per cell position, with entry 2 also used for locked tools. For a
        // price of 100, cells show +50, +200 and +500; the int cast drops fractions, so a price of
        // 3 gives +1 at 0.5.
        float[] rate = new float[] { 0.5f, 2f, 5f };
        for (int i = 0; i < cellParent.childCount; i++)
        {
            var cell = cellParent.GetChild(i);

            // sellType holds 1-based tool ids; index is 0-based for names, prices, sprites and the
            // unlock key.
            var index = sellType[i] - 1;
            cell.Find("typeImage").GetComponent<Image>().sprite = cellSprites[i][index];
            cell.Find("typeName").GetComponent<Text>().text = cellName[index];
            cell.Find("reward").GetComponent<Text>().text = "+" + (int)(cellPrice[index] * rate[i]);

            // rateInt is the tier passed to SellPlay by the ad path: 1 to 3 by position, or 3 when
            // the tool is locked.
            rateInt[i] = i + 1;
            // A locked tool always shows the third background and the 5x reward, whatever its
            // position.
            if (!ES3.Load("toolUnlock" + index, false))
            {
                cell.GetComponent<Image>().sprite = cellBgSprites[2];
                cell.Find("reward").GetComponent<Text>().text = "+" + (int)(cellPrice[index] * rate[2]);
                rateInt[i] = 3;
            }

            var cellButton = cell.Find("Btn").GetComponent<Button>();
            // A per-iteration copy, so each listener keeps its own cell position instead of the
            // loop's final value.
            int cellIndex = i;
            cellButton.onClick.RemoveAllListeners();
            cellButton.onClick.AddListener(() =>
            {
                if (tempSelected != null)
                {
                    tempSelected.SetActive(false);
                }
                if (tempBtn != null)
                {
                    tempBtn.SetActive(false);
                }
                if (tempDescrip != null)
                {
                    tempDescrip.SetActive(false);
                }

                tempSelectedIndex = cellIndex;
                // The unlock state is read again at click time. Locked tools show button and
                // description 2, which is the ad button, and unlocked ones show the child matching
                // the cell.
                if (!ES3.Load("toolUnlock" + index, false))
                {
                    tempBtn = buttonParent.GetChild(2).gameObject;
                    tempDescrip = descripParent.GetChild(2).gameObject;
                }
                else
                {
                    tempBtn = buttonParent.GetChild(cellIndex).gameObject;
                    tempDescrip = descripParent.GetChild(cellIndex).gameObject;
                }
                tempSelected = cell.Find("selected").gameObject;

                tempBtn.SetActive(true);
                tempDescrip.SetActive(true);
                tempSelected.SetActive(true);

                if (DevelopManager.Instance != null)
                {
                    DevelopManager.Instance.ButtonHaptic();
                }
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            });
        }

        // Button children are expected in the order normal, rate, ad, success, fail.
        normalBtn = buttonParent.GetChild(0).GetComponent<Button>();
        rateBtn = buttonParent.GetChild(1).GetComponent<Button>();
        adBtn = buttonParent.GetChild(2).GetComponent<Button>();
        successBtn = buttonParent.GetChild(3).GetComponent<Button>();
        failBtn = buttonParent.GetChild(4).GetComponent<Button>();
        backBtn = bg.Find("back").GetComponent<Button>();
        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            CloseSell();

            // Leaving without a sale clears the VIP flag before MainManager checks for the end of
            // play.
            MainManager.Instance.hasVip = false;
            MainManager.Instance.CheckPlayEnd();
        });
        // The back button stays hidden and reappears when a 1.5 s scale tween to 1 finishes. Its
        // text then fades in from transparent over 0.5 s.
        backBtn.gameObject.SetActive(false);
        backBtn.transform.DOScale(1, 1.5f).OnComplete(() =>
        {
            backBtn.gameObject.SetActive(true);
            backBtn.GetComponentInChildren<Text>(true).DOFade(0, 0.5f).From();
        });

        this.normalBtn.onClick.RemoveAllListeners();
        // The normal choice always succeeds on offer 0, with tier 1 and the 0.5x price.
        this.normalBtn.onClick.AddListener(() =>
        {
            SuccessTarget(0);
            // The success button is rebound inside the click, so it commits the offer that was
            // just chosen.
            this.successBtn.onClick.RemoveAllListeners();
            this.successBtn.onClick.AddListener(() =>
            {
                MainManager.Instance.SellPlay(bodyType[0], sellType[0], 1);
                MainManager.Instance.hasVip = true;
                MainManager.Instance.vipIndex = sellType[0];
                MainManager.Instance.vipPrice = (int)(cellPrice[sellType[0] - 1] * rate[0]);
                CloseSell();
                if (DevelopManager.Instance != null)
                {
                    DevelopManager.Instance.ButtonHaptic();
                }
                Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            });
            if (DevelopManager.Instance != null)
            {
                DevelopManager.Instance.ButtonHaptic();
            }
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
        });

        this.rateBtn.onClick.RemoveAllListeners();
        this.rateBtn.onClick.AddListener(() =>
        {
            // Random.Range with ints excludes the upper bound, so values 0 to 19 pass: a 20%
            // chance.
            if (Random.Range(0, 100) < 20)
            {
                SuccessTarget(1);
                this.successBtn.onClick.RemoveAllListeners();
                this.successBtn.onClick.AddListener(() =>
                {
                    // Tier 2 at the 2x price for offer 1.
                    MainManager.Instance.SellPlay(bodyType[1], sellType[1], 2);
                    MainManager.Instance.hasVip = true;
                    MainManager.Instance.vipIndex = sellType[1];
                    MainManager.Instance.vipPrice = (int)(cellPrice[sellType[1] - 1] * rate[1]);
                    CloseSell();
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                });
            }
            else
            {
                FailTarget(1);
                this.failBtn.onClick.RemoveAllListeners();
                this.failBtn.onClick.AddListener(() =>
                {
                    // A failed rate sale goes straight to settlement with this round's play counts
                    // and no VIP.
                    SettleManager.Instance.ShowSettleNew(false, playCountArr, -1);
                    CloseSell();
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);

                });

            }
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
        });

        this.adBtn.onClick.RemoveAllListeners();
        this.adBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
            // Only the second callback does anything: it marks the currently selected cell a
            // success.
            TGManager.Instance.ShowAd(() =>
            {
            }, () =>
            {
                SuccessTarget(tempSelectedIndex);
                this.successBtn.onClick.RemoveAllListeners();
                this.successBtn.onClick.AddListener(() =>
                {
                    MainManager.Instance.SellPlay(bodyType[tempSelectedIndex], sellType[tempSelectedIndex], rateInt[tempSelectedIndex]);
                    MainManager.Instance.hasVip = true;
                    MainManager.Instance.vipIndex = sellType[tempSelectedIndex];
                    // The price always uses the 5x multiplier, but SellPlay receives rateInt,
                    // which can be 1, 2 or 3.
                    MainManager.Instance.vipPrice = (int)(cellPrice[sellType[tempSelectedIndex] - 1] * rate[2]);
                    CloseSell();
                    DevelopManager.Instance.ButtonHaptic();
                    Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);
                });
            });
        });
    }

    /// <summary>
    /// Picks offer 0 with no input by running the normal click and then the success click. OpenSell
    /// must have bound them first.
    /// </summary>
    public void RandomPlay()
    {
        this.normalBtn.onClick.Invoke();
        this.successBtn.onClick.Invoke();
    }

    /// <summary>
    /// Shows the success screen for the cell at index and hides the action button that was just
    /// used.
    /// </summary>
    void SuccessTarget(int index)
    {
        Destroy(AudioManager.Instance.PlayAudio("sellSuccess"), 5f);
        GameObject bg = sell.transform.Find("bg").Find("SuccessBg").gameObject;
        titleGo.SetActive(false);
        successGo.SetActive(true);
        bg.SetActive(true);

        // The ring stays hidden until the background finishes fading in. It then fades in and
        // turns 60 degrees per second, stacking each loop forever.
        Transform ring = bg.transform.Find("ring");
        ring.gameObject.SetActive(false);

        // Read before anything moves, so the chosen cell slides to where the middle cell sat, and
        // the other cells are hidden.
        var pos = cellParent.GetChild(1).position;
        bg.GetComponent<Image>().DOFade(0, 1).From().OnComplete(() =>
        {
            ring.GetComponent<Image>().DOFade(0, 1).From();
            ring.gameObject.SetActive(true);
            ring.DORotate(ring.localEulerAngles - Vector3.forward * 60, 1, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);

        });

        tempBtn.SetActive(false);
        successBtn.gameObject.SetActive(true);
        successBtn.transform.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);

        for (int i = 0; i < cellParent.childCount; i++)
        {
            if (index == i)
            {
                Transform t = cellParent.GetChild(i);
                t.gameObject.SetActive(true);
                t.DOMove(pos, 1);
                t.Find("success").gameObject.SetActive(true);
            }
            else
            {
                cellParent.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Matches SuccessTarget but is faster (0.5 s), uses the fail marker, and clears the selection
    /// marker on the chosen cell.
    /// </summary>
    void FailTarget(int index)
    {
        Destroy(AudioManager.Instance.PlayAudio("sellFail"), 5f);
        titleGo.SetActive(false);
        failGo.SetActive(true);

        var pos = cellParent.GetChild(1).position;

        failBtn.gameObject.SetActive(true);
        tempBtn.SetActive(false);
        failBtn.transform.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);


        for (int i = 0; i < cellParent.childCount; i++)
        {
            if (index == i)
            {
                Transform t = cellParent.GetChild(i);
                t.gameObject.SetActive(true);
                t.DOMove(pos, 0.5f);
                t.Find("fail").gameObject.SetActive(true);
                t.Find("selected").gameObject.SetActive(false);
            }
            else
            {
                cellParent.GetChild(i).gameObject.SetActive(false);
            }
        }

    }


    /// <summary>
    /// Draws three tool ids from a pool of seven named tools. The first titleLevel entries of
    /// toolQueue are removed from the pool; an entry not in the pool leaves it unchanged. For
    /// example, titleLevel 2 removes queue[0] and queue[1] if they are in the pool, leaving five or
    /// more.
    /// </summary>
    private int[] GetSellType()
    {
        string[] queue = LevelData.toolQueue;
        toolIndex = new Dictionary<string, int>();
        for (int i = 0; i < queue.Length; i++)
        {
            toolIndex.Add(queue[i], i + 1);
        }
        List<int> toolPool = new List<int>() { toolIndex["拔火罐"], toolIndex["刮痧"], toolIndex["红酒浴"], toolIndex["奶浴"], toolIndex["采耳"], toolIndex["脱毛"], toolIndex["针灸"] };
        int titleLevel = ES3.Load("titleLevel", 1);
        for (int i = 0; i < titleLevel; i++)
        {
            toolPool.Remove(toolIndex[queue[i]]);
        }
        int[] result = new int[3];


        // Each draw is independent, so the same tool can appear in more than one cell.
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = toolPool[Random.Range(0, toolPool.Count)];
        }
        return result;
    }

    /// <summary>
    /// Picks a body type for each offer from 1 to 3. A type is struck out when any level body of
    /// that type lists the offered tool or one of four fixed tools. For example, bodies of types
    /// {1, 2}, where only body 1 lists the offered tool, leave {2, 3}. Type 3 survives because no
    /// body has it. An empty list gives -1.
    /// </summary>
    private int[] GetBodyType(int[] sellType)
    {
        int[] result = new int[3];
        int bodyIndex = LevelData.Instance.playLevel;
        if (bodyIndex <= 0)
        {
            bodyIndex = 1;
        }
        bodyTypeArray = LevelData.Instance.bodyTypeArray[bodyIndex - 1];
        var bodyPlay = LevelData.Instance.bodyPlayArray[bodyIndex - 1];
        bodyPlayArray = new int[bodyPlay.Length][];
        for (int i = 0; i < bodyPlayArray.Length; i++)
        {
            var item = bodyPlay[i];
            var newItem = new int[item.Length];
            for (int j = 0; j < item.Length; j++)
            {
                newItem[j] = item[j];
            }
            bodyPlayArray[i] = newItem;
        }

        for (int i = 0; i < sellType.Length; i++)
        {
            List<int> bodyTypeList = new List<int>() { 1, 2, 3 };
            for (int j = 0; j < bodyTypeArray.Length; j++)
            {
                // Once a type is struck out, its other bodies are skipped, and the break stops at
                // the first matching tool.
                if (bodyTypeList.Contains(bodyTypeArray[j]))
                {
                    for (int k = 0; k < bodyPlayArray[j].Length; k++)
                    {
                        if (bodyPlayArray[j][k] == sellType[i] || bodyPlayArray[j][k] == toolIndex["刮痧"] || bodyPlayArray[j][k] == toolIndex["拔火罐"] || bodyPlayArray[j][k] == toolIndex["奶浴"] || bodyPlayArray[j][k] == toolIndex["红酒浴"])
                        {
                            bodyTypeList.Remove(bodyTypeArray[j]);
                            break;
                        }
                    }
                }
            }
            if (bodyTypeList.Count <= 0)
            {
                result[i] = -1;
            }
            else
            {
                result[i] = bodyTypeList[Random.Range(0, bodyTypeList.Count)];
            }
        }
        return result;
    }

    /// <summary>
    /// Draws the three offers that InitUi shows later; any offer with no body type left (-1)
    /// forbids the sale. It also needs totalLevel of at least 10 and titleLevel below 8.
    /// </summary>
    public bool CheckCouldSell()
    {
        // Every call draws fresh offers, so what InitUi shows comes from the most recent call.
        bool could = true;
        sellType = GetSellType();
        bodyType = GetBodyType(sellType);
        foreach (var item in bodyType)
        {
            if (item == -1)
            {
                could = false;
            }
        }
        if (ES3.Load("totalLevel", 1) < 10)
        {
            could = false;
        }
        if (ES3.Load("titleLevel", 1) >= 8)
        {
            could = false;
        }

        return could;

    }
    /// <summary>
    /// Renumbers each tool id through a fixed table, so that 3 becomes 7 and 6 becomes 3, while the
    /// others stay the same. tempList is the same array as bodyPlay, so the caller's inner arrays
    /// are changed in place. An id outside 1 to 9 throws KeyNotFoundException.
    /// </summary>
    int[][] BodyPlayTranslate(int[][] bodyPlay)
    {
        int[][] tempList = bodyPlay;
        var UIToolsIndex = new Dictionary<int, int>(){
            { 1,1},
            { 2,2},
            { 3,7},
            { 4,4},
            { 5,5},
            { 6,3},
            { 7,6},
            { 8,8},
            { 9,9}};
        for (int i = 0; i < tempList.Length; i++)
        {
            for (int j = 0; j < tempList[i].Length; j++)
            {
                tempList[i][j] = UIToolsIndex[bodyPlay[i][j]];
            }
        }
        return tempList;

    }


}
