/*
 * Runs the mud sale panel and the car button that opens it, using the mud total saved as mudCount
 * and the cooldown flag from MudSaleRemainTime. Start looks up all UI, sets the car button's state
 * icon and may start a one-time car guide. During the cooldown, MudSaleRemainTime calls
 * UpdateRemainTime each tick to refresh the countdown text, then FinishRemainTime at the end to
 * switch the panel to its reward page. Claiming pays the reward, zeroes mudCount, restarts the
 * cooldown and loads CarScene.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MudSaleManager : MonoBehaviour
{
	private static MudSaleManager instance;
	public static MudSaleManager Instance => instance;
	/// <summary>
	/// Thresholds in grams: from 5000 the reward is tripled and the car shows its full state; from
	/// 10000 it is multiplied by five and the fill bar is full.
	/// </summary>
	private readonly int step1Count = 5000;
	private readonly int step2Count = 10000;
	private readonly int basePrice = 1280;
	private float mudPrice = 1280;
	private Button enter;
	
	private Transform mudSale;
	
	//泥浆售卖
	private Transform sale1;
	private Transform sale2;
	//解脱前
	private Text sale1TimeText;
	private Text carTimeText;
	private Image sale1FillImage;
	private Button sale1BackBtn;
	private Button continueBtn;
	//解脱后
	private Text sale2Content1Text;
	private Text sale2Content2Text;
	private Text sale2Content3Text;
	private Text sale2RewardText;
	private Image sale2FillImage;
	private Button sale2ClaimBtn;
	private Text sale2ClaimRewardText;
	private Button sale2ExitBtn;
	private Button sale2BackBtn;
	
	private Button guideClaim;

	//三种状态
	private GameObject inTime, inReady,inFull;
	private List<GameObject> stateGos;
	/// <summary>
	/// Set true only by ShowCarGuide; decides whether OpenSale shows the guide claim button.
	/// </summary>
	private bool inGuide;
	private void Awake()
	{
		instance = this;
	}
	
	void Start()
	{
		InitUi();
		UpdateEnter(); 
		ShowCarGuide();
	}
	
	/// <summary>
	/// Rebuilds the panel content before showing it. Each open increments inPopCount and CloseSale
	/// decrements it, so the two calls must stay paired.
	/// </summary>
	public void OpenSale()
	{
		UpdateUi();
		mudSale.gameObject.SetActive(true);
		sale1.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
		sale2.DOScale(0, 0.5f).From().SetEase(Ease.OutBack);
		if (inGuide)
		{
			guideClaim.gameObject.SetActive(true);
		}
		else
		{
			guideClaim.gameObject.SetActive(false);
		}
		LevelData.Instance.inPop = true;
		LevelData.Instance.inPopCount++;
	}

	public void CloseSale()
	{
		mudSale.gameObject.SetActive(false);
		UpdateEnter();
		LevelData.Instance.inPop = false;
		LevelData.Instance.inPopCount--;
	}

	/// <summary>
	/// Fetches every reference by hierarchy path under Canvas. The car button's listeners are
	/// replaced, not added, so calling this again, as each claim does, leaves a single handler. The
	/// button is shown only once the carGuide flag is saved.
	/// </summary>
	private void InitUi()
	{
		mudSale = GameObject.Find("Canvas").transform.Find("mudSale");
		enter = GameObject.Find("Canvas").transform.Find("Main").Find("Car").GetComponent<Button>();
		
		inTime = enter.transform.Find("inTime").gameObject;
		inReady = enter.transform.Find("inReady").gameObject;
		inFull = enter.transform.Find("inFull").gameObject;
		stateGos = new List<GameObject>(){inTime,inReady,inFull};
		
		sale1 = mudSale.Find("sale1");
		sale2 = mudSale.Find("sale2");
		sale1TimeText = sale1.Find("remainTime").GetComponent<Text>();
		carTimeText = GameObject.Find("Canvas").transform.Find("Main").Find("Car").Find("Text").GetComponent<Text>();
		sale1FillImage = sale1.Find("fillBg").Find("fill").GetComponent<Image>();
		sale1BackBtn = sale1.Find("back").GetComponent<Button>();
		continueBtn = sale1.Find("claim").GetComponent<Button>();
		
		sale2Content1Text = sale2.Find("content").Find("value").GetComponent<Text>();
		sale2Content2Text = sale2.Find("content2").Find("value").GetComponent<Text>();
		sale2Content3Text = sale2.Find("content3").Find("value").GetComponent<Text>();
		sale2RewardText = sale2.Find("reward").Find("money").GetComponent<Text>();
		sale2FillImage = sale2.Find("fillBg").Find("fill").GetComponent<Image>();
		sale2ClaimBtn = sale2.Find("claim").GetComponent<Button>();
		sale2ClaimRewardText = sale2ClaimBtn.transform.Find("money").GetComponent<Text>();
		sale2ExitBtn =  sale2.Find("exit").GetComponent<Button>();
		sale2BackBtn =  sale2.Find("back").GetComponent<Button>();
		guideClaim = sale2.Find("guideClaim").GetComponent<Button>();
		
		enter.onClick.RemoveAllListeners();
		enter.onClick.AddListener(() =>
		{
			OpenSale();
			DevelopManager.Instance.ButtonHaptic();
			Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
			GuideManager.Instance.CloseCarGuide();
		});

		if (ES3.Load("carGuide", false))
		{
			enter.gameObject.SetActive(true);
		}
		else
		{
			enter.gameObject.SetActive(false);
		}

		inGuide = false;
	}

	/// <summary>
	/// Runs the car guide only once: when the flag is unsaved and the saved totalLevel is exactly
	/// 9, it saves the flag, sets inGuide and shows the ready text at once.
	/// </summary>
	private void ShowCarGuide()
	{
		if (!ES3.Load<bool>("carGuide",false)&&ES3.Load<int>("totalLevel",1)==9)
		{
			//车库引导
			GuideManager.Instance.ShowCarGuide();
			ES3.Save("carGuide",true);
			inGuide = true;
			MudSaleRemainTime.Instance.SetFinishText();
		}
	}

	private void UpdateUi()
	{
		bool mudFinish = MudSaleRemainTime.Instance.mudTimeFinish;
		int mudCount = ES3.Load("mudCount", 0);
		//刷新页面ui
		if (mudFinish)
		{
			sale1.gameObject.SetActive(false);
			sale2.gameObject.SetActive(true);
			sale2Content1Text.text = mudCount.StringUnit() + "g";
			int titleLevel = ES3.Load("titleLevel", 1);
			// Price grows 1.5 times per title level: level 1 gives 1280 and level 3 gives 1280 ×
			// 2.25 = 2880 per kg.
			mudPrice = basePrice * Mathf.Pow(1.5f, titleLevel - 1);
			sale2Content2Text.text = mudPrice +"元/kg";
			int times = 1;
			if (mudCount >= step2Count)
			{
				times = 5;
			}else if (mudCount >= step1Count)
			{
				times = 3;
			}
			sale2Content3Text.text = times + "倍";
			// mudCount is in grams and the price is per kg, hence the division by 1000. Example:
			// 6000 g at level 1 is tripled, giving 6000 × 1280 / 1000 × 3 = 23040, truncated to
			// int.
			int reward = (int)(mudCount*mudPrice/1000 * times);
			sale2RewardText.text = reward.StringUnit();
			sale2FillImage.fillAmount = mudCount * 1f / step2Count;
			sale2ClaimRewardText.text = reward.StringUnit();
			// Listeners are cleared before adding so repeated opens do not stack payouts; each
			// lambda captures reward as computed at this open.
			sale2ClaimBtn.onClick.RemoveAllListeners();
			sale2ClaimBtn.onClick.AddListener(() =>
			{
				DevelopManager.Instance.ButtonHaptic();
				Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
				// The payout runs in the second callback passed to ShowAd; the first does nothing.
				TGManager.Instance.ShowAd(() =>
				{
					
				}, () =>
				{
					MoneyManager2.Instance.GetMoney(reward);
					ES3.Save("mudCount",0);
					MudSaleRemainTime.Instance.ResetTime();
					CloseSale();
					SceneManager.LoadScene("CarScene");
					//重新拿一次节点索引
					mudSale = GameObject.Find("Canvas").transform.Find("mudSale");
					InitUi();
					LevelData.Instance.mudMoney = reward;
				});
			});
			
			guideClaim.onClick.RemoveAllListeners();
			// Pays the same reward without an ad and also ends the guide.
			guideClaim.onClick.AddListener(() =>
			{
				MoneyManager2.Instance.GetMoney(reward);
				ES3.Save("mudCount",0);
				MudSaleRemainTime.Instance.ResetTime();
				CloseSale();
				SceneManager.LoadScene("CarScene");
				//重新拿一次节点索引
				mudSale = GameObject.Find("Canvas").transform.Find("mudSale");
				InitUi();
				DevelopManager.Instance.ButtonHaptic();
				Destroy(AudioManager.Instance.PlayAudio("normalClick"),5f);
				LevelData.Instance.mudMoney = reward;
				inGuide = false;
			});
			guideClaim.transform.Find("money").GetComponent<Text>().text = reward.StringUnit();
			
		}
		else
		{
			sale1.gameObject.SetActive(true);
			sale2.gameObject.SetActive(false);
			// The fill uses the 10000 g threshold, so 2500 g shows a quarter bar.
			sale1FillImage.fillAmount = mudCount * 1f / step2Count;
		}
	}
	
	private void UpdateEnter()
	{
		bool mudFinish = MudSaleRemainTime.Instance.mudTimeFinish;
		int mudCount = ES3.Load("mudCount", 0);
		if (mudFinish)
		{
			if (mudCount >= step1Count)
			{
				SetCarState(2);
			}
			else
			{
				SetCarState(1);
			}
		}else
		{
			SetCarState(0);
		}
	}
	
	/// <summary>
	/// When the cached texts are missing but a Canvas exists, this call only re-finds them, and the
	/// countdown text is written on the next tick.
	/// </summary>
	public void UpdateRemainTime()
	{
		if (mudSale != null && sale1TimeText!=null)
		{
			sale1TimeText.text = TimeManager.Instance.FormatTime(MudSaleRemainTime.Instance.GetRemainTime(), 3);
			carTimeText.text = sale1TimeText.text;
		}
		else if (GameObject.Find("Canvas") != null)
		{
			//重新查找
			mudSale = GameObject.Find("Canvas").transform.Find("mudSale");
			sale1 = mudSale.Find("sale1");
			sale1TimeText = sale1.Find("remainTime").GetComponent<Text>();
			carTimeText = GameObject.Find("Canvas").transform.Find("Main").Find("Car").Find("Text").GetComponent<Text>();
		}
	}

	/// <summary>
	/// Called when the cooldown ends; it refreshes panel and car button before writing the ready
	/// label, so InitUi must have run.
	/// </summary>
	public void FinishRemainTime()
	{
		UpdateUi();
		UpdateEnter();
		sale1TimeText.text = "已就绪";
		carTimeText.text = sale1TimeText.text;
	}

	/// <summary>
	/// Only the object at the matching index stays active; a state outside 0 to 2 hides all three.
	/// </summary>
	private void SetCarState(int state)
	{
		for (int i = 0; i < stateGos.Count; i++)
		{
			stateGos[i].SetActive(state==i);
		}
	}
}
