/*
 * Drives the main-scene UI. Init wires the buttons. Play sets up LevelData and loads RubBack. The
 * event button pans the camera to the scene slot and opens either the three-option purchase panel
 * (type 0) or the single-cost event panel. Purchases go through EventBtn and ClickEventBtn, which
 * deduct coins, record the choice and play AniControl's animation before FreshUI. The ad buttons
 * grant adCoins and reopen the panel. Update keeps the event button over the slot and toggles the
 * touch camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using BitBenderGames;

public class New_MainUI : MonoBehaviour
{
    [SerializeField] private Text areaText;
    [SerializeField] private Text coinText;
    [SerializeField] private Transform TextGroup;
    [SerializeField] private Image proValue;
    [SerializeField] private Text sliderText;
    [SerializeField] private Button playBtn;
    [SerializeField] private Button eventBtn;
    [SerializeField] private Button closeBtn;
    [SerializeField] private GameObject butBtnGroup;
    [SerializeField] private List<Button> buyBtn;
    [SerializeField] private List<Text> buyBtnText;
    [SerializeField] private List<Image> buyBtnImg;
    [SerializeField] private GameObject eventBtnGroup;
    [SerializeField] private Button eventCloseBtn;
    [SerializeField] private Text eventText;
    [SerializeField] private Button eventLeftBtn;
    [SerializeField] private Text eventLeftBtn_Text;
    [SerializeField] private Button eventRigthBtn;
    [SerializeField] private Text eventRightBtn_Text;
    [SerializeField] private Button AddCoinADS_Btn;
    [SerializeField] private Text AddCoinADS_Btn_Text;
    [SerializeField] private List<GameObject> buyGroupList;
    [SerializeField] private List<GameObject> freeGroupList;
    /// <summary>
    /// Set whenever a panel opens, from the coin shortfall through CountCoins. AddAdCoins grants
    /// it.
    /// </summary>
    private int adCoins;

    public void Init()
    {
        playBtn.onClick.AddListener(() =>
        {
            // Level 1 hides this UI and plays the scene's PlayBtnAni first, then loads after the
            // clip's length. Other levels load at once with the same LevelData setup.
            if (Global.ins.data.GetLevel() == 1)
            {
                gameObject.SetActive(false);

                MSMgr.ins.scene.GetComponent<Animator>().SetTrigger("PlayBtnAni");
                Utils.DelayDo(Utils.AniTime(MSMgr.ins.scene.GetComponent<Animator>(), "PlayBtnAni"), ()=> 
                {
                    LevelData.Instance.ReInitData();
                    LevelData.Instance.playLevel = Global.ins.data.GetUseLevel();
                    LevelData.Instance.changeSettle = true;

                    SceneManager.LoadScene("RubBack");
                });
            }
            else
            {
                LevelData.Instance.ReInitData();
                LevelData.Instance.playLevel = Global.ins.data.GetUseLevel();
                LevelData.Instance.changeSettle = true;

                SceneManager.LoadScene("RubBack");
            }
        });

        AddCoinADS_Btn.onClick.AddListener(() => {
            TGManager.Instance.ShowAd(() => { }, AddAdCoins);
        });

        eventBtn.onClick.AddListener(() => {
            Transform sceneSlotTrans = MSMgr.ins.GetSceneSlot();
            // The camera keeps its height and moves to a fixed x,z offset from the slot.
            Vector3 targetPos = new Vector3(sceneSlotTrans.position.x + 51.7f, Camera.main.transform.position.y, sceneSlotTrans.position.z + 47.5f);
            ShowPlayBtn(false);
            ShowEventBtn(false);
            // The panel is built after the 0.25 s pan, from the balance and event at that moment.
            Camera.main.transform.DOMove(targetPos, 0.25f).OnComplete(()=> {

                // CurEventIndex is 1-based, hence the -1 here and wherever devForm is read.
                DevelopData selectData = Utils.devForm[Global.ins.data.CurAreaIndex][Global.ins.data.CurEventIndex - 1];
                if(selectData.type == 0)
                {
                    butBtnGroup.SetActive(true);

                    int[] cost = Utils.devForm[Global.ins.data.CurAreaIndex][Global.ins.data.CurEventIndex - 1].cost;
                    int min = 0;
                    // min takes the first cost in button order that the balance can't cover, not
                    // the smallest one. With costs 100, 300 and 50 and 120 coins, min is 300 and
                    // the ad offers CountCoins(180).
                    for(int i = 0; i < buyBtn.Count; i++)
                    {
                        buyBtn[i].interactable = Global.ins.data.GetCoins() >= cost[i];
                        if(Global.ins.data.GetCoins() < cost[i])
                        {
                            if(min == 0)
                            {
                                min = cost[i];
                            }
                        }
                        buyBtnText[i].text = selectData.cost[i].ToString();
                    }
                    AddCoinADS_Btn.gameObject.SetActive(min != 0);
                    AddCoinADS_Btn_Text.text = "+" + (adCoins = Utils.CountCoins(min - Global.ins.data.GetCoins()));
                }
                else
                {
                    int[] cost = Utils.devForm[Global.ins.data.CurAreaIndex][Global.ins.data.CurEventIndex - 1].cost;
                    eventLeftBtn.interactable = Global.ins.data.GetCoins() >= cost[0];
                    eventLeftBtn_Text.text = selectData.cost[0].ToString();

                    eventBtnGroup.SetActive(true);
                    eventText.text = selectData.GetText();
                    eventRigthBtn.gameObject.SetActive(false);
                    // The ad button appears only when the balance is short of the single cost, and
                    // it offers coins based on that shortfall.
                    if (Global.ins.data.GetCoins() < selectData.cost[0])
                    {
                        eventRigthBtn.gameObject.SetActive(true);
                        eventRightBtn_Text.text = "+" + (adCoins = Utils.CountCoins(selectData.cost[0] - Global.ins.data.GetCoins()));
                    }
                }
            });
        });

        for (int i = 0; i < buyBtn.Count; i++)
        {
            // Copied per iteration so that each listener passes its own option index.
            int index = i;
            buyBtn[i].onClick.AddListener(() =>
            {
                EventBtn(index);
            });
        }

        closeBtn.onClick.AddListener(() =>
        {
            ShowPlayBtn(true);
            ShowEventBtn(true);
            butBtnGroup.SetActive(false);
        });

        eventCloseBtn.onClick.AddListener(() =>
        {
            ShowPlayBtn(true);
            ShowEventBtn(true);
            eventBtnGroup.SetActive(false);
        });
        
        eventLeftBtn.onClick.AddListener(() =>
        {
            EventBtn(0);
        });

        eventRigthBtn.onClick.AddListener(() =>
        {
            TGManager.Instance.ShowAd(() => { }, AddAdCoins);
        });
        
        FreshUI();
    }

    public void FreshUI()
    {
        coinText.text = Utils.FormatNum(Global.ins.data.GetCoins());

        int areaIndex = Global.ins.data.CurAreaIndex;
        if (areaIndex <= Utils.MAX_AREA)
        {
            // For example, CurEventIndex 3 in an area of 5 events shows 2/5 and a fill of 0.4.
            proValue.fillAmount = (float)(Global.ins.data.CurEventIndex - 1) / Global.ins.data.GetCurAreaMaxEventCount();
            sliderText.text = (Global.ins.data.CurEventIndex - 1) + "/" + Global.ins.data.GetCurAreaMaxEventCount();
        }
        else
        {
            proValue.fillAmount = 1;
            sliderText.text = "MAX";
        }

        // Past the last area, the label is held at MAX_AREA.
        areaIndex = areaIndex > Utils.MAX_AREA ? Utils.MAX_AREA : areaIndex;
        areaText.text = areaIndex.ToString();

        FreshEventBtnPos();

        // Level 1 shows the first talk text. At level 2 the talk prefab opens while event (1,1)
        // has status 0 or -1, and its callback shows the event button. After that the third text
        // is shown.
        if (Global.ins.data.GetLevel() == 1)
        {
            TextGroup.gameObject.SetActive(true);
            TextGroup.GetChild(0).GetComponent<Text>().text = Utils.LoadText(Utils.Area1_NormalTalks[0]);
        }
        else if (Global.ins.data.GetLevel() == 2)
        {
            if (Global.ins.data.GetEventStatus(1, 1) == 0 || Global.ins.data.GetEventStatus(1, 1) == -1)
            {
                List<string> texts = new List<string>();
                texts.Add(Utils.Area1_NormalTalks[1]);
                Utils.LoadPrefabs("TalkUI").GetComponent<TalkControl>().Init(texts, () => { eventBtn.gameObject.SetActive(true); });
            }
            else
            {
                TextGroup.gameObject.SetActive(true);
                TextGroup.GetChild(0).GetComponent<Text>().text = Utils.LoadText(Utils.Area1_NormalTalks[2]);
            }
        }

        if(Global.ins.data.CurAreaIndex <= Utils.MAX_AREA)
        {
            DevelopData data = Utils.devForm[Global.ins.data.CurAreaIndex][Global.ins.data.CurEventIndex - 1];
            // Type 1 uses EventImg; any other type uses BuyImg.
            string sprName = data.type == 1 ? "EventImg" : "BuyImg";
            eventBtn.GetComponent<Image>().sprite = Utils.LoadSprite(sprName);

            for (int i = 0; i < buyBtnImg.Count; i++)
            {
                // Sprite names are area_event_option, for example "2_3_1".
                buyBtnImg[i].GetComponent<Image>().sprite = Utils.LoadSprite((Global.ins.data.CurAreaIndex).ToString() + "_" + (Global.ins.data.CurEventIndex).ToString() + "_" + (i + 1).ToString());
                for (int x = 0; x < 3; x++)
                {
                    // A cost of -1 shows the option's free group instead of its buy group.
                    buyGroupList[x].SetActive(data.cost[x] != -1);
                    freeGroupList[x].SetActive(data.cost[x] == -1);
                }
            }
        }
    }

    public void ShowPlayBtn(bool show)
    {
        int firstEventStatus = Global.ins.data.GetEventStatus(1, 1);
        // At level 2, while event (1,1) has status 0 or -1, the play button stays hidden whatever
        // show asks.
        if(Global.ins.data.GetLevel() == 2)
        {
            if(firstEventStatus == 0 || firstEventStatus == -1)
            {
                playBtn.gameObject.SetActive(false);
                return;
            }
        }
        playBtn.gameObject.SetActive(show);
    }

    public void ShowEventBtn(bool show)
    {
        // Hidden at level 1, and at level 2 unless event (1,1) has status -1.
        if(Global.ins.data.GetLevel() == 1 || (Global.ins.data.GetLevel() == 2 && Global.ins.data.GetEventStatus(1, 1) != -1))
        {
            eventBtn.gameObject.SetActive(false);
        }
        else
        {
            FreshEventBtnPos();
            eventBtn.gameObject.SetActive(show);
        }

        // Past the last area, the button's size is zeroed.
        if(Global.ins.data.CurAreaIndex > Utils.MAX_AREA)
        {
            (eventBtn.transform as RectTransform).sizeDelta = Vector2.zero;
        }
    }

    private void EventBtn(int selectIndex)
    {
        DevelopData selectData = Utils.devForm[Global.ins.data.CurAreaIndex][Global.ins.data.CurEventIndex - 1];
        // Only an option whose cost is not -1 and is covered by the balance goes ahead. The coins
        // are deducted before the choice is recorded.
        if (selectData.cost[selectIndex] != -1 && Global.ins.data.GetCoins() >= selectData.cost[selectIndex])
        {
            butBtnGroup.SetActive(false);
            eventBtnGroup.SetActive(false);
            Global.ins.data.AddCoins(-selectData.cost[selectIndex]);
            ClickEventBtn(selectIndex, selectData.type == 0);
        }
    }

    /// <summary>
    /// The ad's coins, as the add-coin button shows them; the purchase buttons are set again for the
    /// new balance.
    /// </summary>
    private void AddAdCoins()
    {
        Global.ins.data.AddCoins(adCoins);
        Global.ins.data.Save();
        FreshUI();
        // This reruns the whole event-button handler, so the camera pans again and the play and
        // event buttons hide again.
        eventBtn.onClick.Invoke();
    }

    private void ClickEventBtn(int selectIndex, bool isBuy)
    {
        // Stores the 1-based option number for the current event.
        Global.ins.data.SetEventStatus(selectIndex + 1);
        if (isBuy)
        {
            GameObject buildObj = Utils.LoadPrefabs("LvUp");
            buildObj.transform.position = MSMgr.ins.GetSceneSlot().position;
            // BuildObjSize is indexed by area - 1, while devForm takes CurAreaIndex directly.
            float buildObjSize = Utils.BuildObjSize[Global.ins.data.CurAreaIndex - 1][Global.ins.data.CurEventIndex - 1];
            buildObj.transform.localScale = new Vector3(buildObjSize, buildObjSize, buildObjSize);
            Utils.DelayDo(1, () => { Destroy(buildObj); });
        }

        AniControl.Ani_After(Global.ins.data.CurAreaIndex, Global.ins.data.CurEventIndex, () =>
        {
            // The UI refreshes only once AniControl's animation calls back.
            FreshUI();
        });
    }

    public void FreshEventBtnPos()
    {
        Vector3 buildPos = MSMgr.ins.GetSceneSlot().position;
        Vector3 uiPos = Camera.main.WorldToScreenPoint(buildPos);
        // Dividing by the canvas scale turns screen pixels into canvas units. The button then sits
        // 100 units above the slot.
        uiPos /= transform.GetComponent<RectTransform>().localScale.x;
        eventBtn.GetComponent<RectTransform>().anchoredPosition = uiPos + new Vector3(0, 100, 0);
    }

    private void Update()
    {
        Camera c = Camera.main;
        if(c != null)
        {
            // The touch camera works only while the event button is visible and the touch isn't on
            // UI, so it is off while a panel is open.
            c.GetComponent<MobileTouchCamera>().enabled = eventBtn.gameObject.activeSelf && !Utils.IsTouchUI();
        }
       
        // Repeats FreshEventBtnPos every frame so that the button follows the slot as the camera
        // moves.
        Vector3 buildPos = MSMgr.ins.GetSceneSlot().position;
        Vector3 uiPos = Camera.main.WorldToScreenPoint(buildPos);
        uiPos /= transform.GetComponent<RectTransform>().localScale.x;
        eventBtn.GetComponent<RectTransform>().anchoredPosition = uiPos + new Vector3(0, 100, 0);
    }
}
