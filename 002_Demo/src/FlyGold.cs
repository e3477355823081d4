/*
 * Plays the reward fly-in effect: icons for gold, stamina, star or title exp spawn around
 * generatePos, drift to a target and are destroyed, while the tagged Text counters tick up. Each
 * Show method first rewinds the counters from the saved ES3 value by the amount being granted
 * through a Reset method. It then spawns icons through a Fly...Generate loop into
 * GenerateFlyGoldWithPos, whose per-icon timer calls the matching Update method to step the shared
 * cur fields. Pending amounts are read from LevelData and cleared after use, and a 2.3-second
 * tween on this transform then passes the final refresh to MoneyManager2 or SkillManager.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Random = UnityEngine.Random;

public class FlyGold : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the last instance to wake; Instance returns it, so other scripts reach the
    /// effect through that one object.
    /// </summary>
    private static FlyGold instance;

    public Transform flyGold;

    public Transform generatePos;

    public Transform targetPos;

    public Transform flyTili;

    public Transform targetTiliPos;

    public Transform flyStar;

    public Transform targetStarPos;

    public Transform flyTitle;

    public Transform targetTitlePos;

    public Transform flyBuff;

    public Transform targetBuffPos;

    public Transform moneyScale;


    public Transform expScale1;
    public Transform expScale2;

    public Transform tiliScale;


    /// <summary>
    /// Amount of gold being flown; the gold Show methods set it before ResetGold splits it into
    /// per-icon steps.
    /// </summary>
    [HideInInspector]
    public int number;

    /// <summary>
    /// Gold added per icon: number / 20, matching the 20 icons that FlyGoldGenerate spawns.
    /// </summary>
    private int perNumber;

    /// <summary>
    /// Displayed counter values: each Reset method sets one below the saved total, and each
    /// arriving icon's Update call steps it back up.
    /// </summary>
    private int curGold;

    private int curTili;

    public static FlyGold Instance
    {
        get { return instance; }
    }

    private int curStar;

    private int curTitle;

    /// <summary>
    /// Title exp added per icon, set by FlyTitleGenerate before its icons spawn.
    /// </summary>
    private int perTitle;

    void Awake()
	{
        instance = this;
	}

    // Start is called before the first frame update
    void Start()
    {
        // Each pending reward is checked shortly after start; methods with nothing pending do
        // nothing, except ShowSettleStarAnima, whose closing callbacks run either way.
        Invoke("ShowAnima", 0.05f);
        Invoke("ShowMudSaleAnima", 0.05f);
        Invoke("ShowTitleAnima", 0.05f);
        Invoke("ShowSettleStarAnima", 0.05f);
    }


    /// <summary>
    /// Stores the amounts as pending settlement values so ShowAnima and ShowTitleAnima pick them up
    /// 0.05 s later; no stars are flown here.
    /// </summary>
    public void ShowOnlineAnima(int money, int exp)
	{
        LevelData.Instance.settleMoney = money;
        LevelData.Instance.settleTitle = exp;
        Invoke("ShowAnima", 0.05f);
        Invoke("ShowTitleAnima", 0.05f);
    }

    private void ResetGold()
	{
        // The money text starts at the saved total minus the amount being flown, so the icons
        // appear to add it. E.g. saved 1000 and number 105: the text shows 895, perNumber is 5,
        // and twenty icons add 100, bringing the counter to 995.
        int money = ES3.Load<int>("money", 0);

        var gos = GameObject.FindGameObjectsWithTag("money");
		if (gos.Length > 0)
		{
            foreach (var item in gos)
            {
                item.GetComponent<Text>().text = Conversion.StringUnit(money - number);
            }
		}

        // Below 20, perNumber is 0 and the counter does not move during the flight.
        perNumber = number / 20;
        curGold = money - number;
    }


    private void ResetTili()
	{
        // The display starts 30 below the saved stamina; FlyTiliGenerate spawns 30 icons that each
        // add 1, so e.g. a saved 45 shows 15/60 and climbs back to 45/60.
        int tili = ES3.Load<int>("tili", 60);
        var gos = GameObject.FindGameObjectsWithTag("tili");
        if (gos.Length > 0)
        {
            foreach (var item in gos)
            {
                item.GetComponent<Text>().text = (tili - 30) + "/60";
            }
        }
        curTili = tili - 30;
    }


    private void ResetStar(bool settle)
	{
        int star = ES3.Load<int>("star", 0);
        // The amount to rewind comes from LingganManager, or from LevelData.settleStar when called
        // for a settlement.
        int count = LingganManager.Instance.GetCount();
        if(settle)
		{
            count = LevelData.Instance.settleStar;
        }

        var gos = GameObject.FindGameObjectsWithTag("star");
        if (gos.Length > 0)
        {
            foreach (var item in gos)
            {
                item.GetComponent<Text>().text = (star - count).ToString();
            }
        }
        curStar = star - count;
    }


    private void ResetTitle()
	{
        int title = ES3.Load<int>("titleExp", 0);
        int count = LevelData.Instance.settleTitle;

        var gos = GameObject.FindGameObjectsWithTag("title");
        if (gos.Length > 0)
        {
            foreach (var item in gos)
            {
                // The denominator is titleMaxExp at index titleLevel - 1, so a saved level of 1
                // reads the first entry.
                item.GetComponent<Text>().text = (title - count) + "/" + LevelData.Instance.titleMaxExp[ES3.Load<int>("titleLevel", 1) - 1];
            }
        }
        curTitle = title - count;
    }



    private void UpdateGold()
    {
        var gos = GameObject.FindGameObjectsWithTag("money");
        if (gos.Length > 0)
        {
            // The step is applied only when some tagged text exists; the pulse below runs either
            // way.
            curGold += perNumber;
            foreach (var item in gos)
            {
                item.GetComponent<Text>().text = Conversion.StringUnit(curGold);
            }
        }

        // DOKill stops an unfinished pulse, so rapid arrivals restart from the current scale
        // instead of stacking tweens.
        moneyScale.DOKill();
        moneyScale.DOScale(1.3f, 0.1f).OnComplete(() => {
            moneyScale.DOScale(1f, 0.1f).SetEase(Ease.OutQuart);
        }).SetEase(Ease.InQuart);
    }


    private void UpdateTili()
    {
        var gos = GameObject.FindGameObjectsWithTag("tili");
        if (gos.Length > 0)
        {
            curTili++;
            foreach (var item in gos)
            {
                item.GetComponent<Text>().text = curTili + "/60";
            }
        }

        tiliScale.DOKill();
        tiliScale.DOScale(1.3f, 0.1f).OnComplete(() => {
            tiliScale.DOScale(1f, 0.1f).SetEase(Ease.OutQuart);
        }).SetEase(Ease.InQuart);
    }



    private void UpdateStar()
    {
        var gos = GameObject.FindGameObjectsWithTag("star");
        if (gos.Length > 0)
        {
            curStar++;
            foreach (var item in gos)
            {
                item.GetComponent<Text>().text = curStar.ToString();
            }
        }
    }


    private void UpdateTitle()
	{
        var gos = GameObject.FindGameObjectsWithTag("title");
        if (gos.Length > 0)
        {
            curTitle += perTitle;
            foreach (var item in gos)
            {
                item.GetComponent<Text>().text = curTitle + "/" + LevelData.Instance.titleMaxExp[ES3.Load<int>("titleLevel", 1) - 1];
            }
        }
        if (gos.Length > 0)
        {
            foreach (var item in gos)
            {
                item.GetComponent<Text>().text = ES3.Load<int>("titleExp", 0) + "/" + LevelData.Instance.titleMaxExp[ES3.Load<int>("titleLevel", 1) - 1];
            }
        }


        // The two exp elements pulse to different peaks, 1.15 and 1.1, each taking 0.2 s up and
        // 0.2 s down.
        expScale1.DOKill();
        expScale1.DOScale(1.15f, 0.2f).OnComplete(() => {
            expScale1.DOScale(1f, 0.2f).SetEase(Ease.OutQuart);
        }).SetEase(Ease.InQuart);

        expScale2.DOKill();
        expScale2.DOScale(1.1f, 0.2f).OnComplete(() => {
            expScale2.DOScale(1f, 0.2f).SetEase(Ease.OutQuart);
        }).SetEase(Ease.InQuart);
    }

    public void ShowTiliAnima()
    {
        ResetTili();
        FlyTiliGenerate(targetTiliPos, 8f, 2);
        // The sound starts 0.8 s in, while the icons are flying.
        Invoke("PlayAudio", 0.8f);
    }


    private void PlayAudio()
	{
        // The audio object returned by AudioManager is destroyed 5 s after it starts.
        Destroy(AudioManager.Instance.PlayAudio("getMoney"), 5f);
    }

    private void ShowAnima() {
        number = LevelData.Instance.settleMoney;
        if (number > 0)
        {
            // A mud sale pending on the same start flies with the settlement, as the icons share
            // one per-icon amount and one start value.
            number += LevelData.Instance.mudMoney;
            LevelData.Instance.mudMoney = 0;
            ResetGold();
            FlyGoldGenerate(targetPos, 8, 1);
            Invoke("PlayAudio", 0.8f);
            // Tweening this transform's scale to 1 over 2.3 s serves as a delay, giving the icons
            // time to land before MoneyManager2 refreshes.
            transform.DOScale(1f, 2.3f).OnComplete(() =>
            {
                MoneyManager2.Instance.UpdateMoney();
            });
            // Cleared so a later call does not fly the same settlement again.
            LevelData.Instance.settleMoney = 0;

        }
    }

    private void ShowMudSaleAnima()
	{
        // A mud sale pending with a settlement has already flown with it in ShowAnima.
        number = LevelData.Instance.mudMoney;
        if (number > 0)
        {
            ResetGold();
            FlyGoldGenerate(targetPos, 8, 1);
            Invoke("PlayAudio", 0.8f);
            transform.DOScale(1f, 2.3f).OnComplete(() =>
            {
                MoneyManager2.Instance.UpdateMoney();
            });
            LevelData.Instance.mudMoney = 0;
        }
    }


    private void ShowSettleStarAnima()
	{
        int count = LevelData.Instance.settleStar;
        if(count>0)
		{
            ResetStar(true);
            FlyStarGenerate(targetStarPos, 8f, 3, count);
            LevelData.Instance.settleStar = 0;
        }
        // The star refresh and the SkillManager check run even when no stars were pending.
        transform.DOScale(1f, 2.3f).OnComplete(() => {
            MoneyManager2.Instance.UpdateStar();
            SkillManager.Instance.CheckPoint();
        });
    }

    private void ShowTitleAnima()
	{
        int count = LevelData.Instance.settleTitle;
        if(count>0)
		{
            ResetTitle();
            FlyTitleGenerate(targetTitlePos, 8f, 4, count);
            LevelData.Instance.settleTitle = 0;
            Invoke("PlayAudio", 0.8f);
        }
    }

    public void ShowGoldAnima(int count)
    {
        number = count;
        if (number > 0)
        {
            ResetGold();
            FlyGoldGenerate(targetPos, 8f, 1);
            Invoke("PlayAudio", 0.8f);
            transform.DOScale(1f, 2.3f).OnComplete(() =>
            {
                MoneyManager2.Instance.UpdateMoney();
            });
        }
    }

    public void ShowStarAnima()
    {
        int count = LingganManager.Instance.GetCount();
        if (count > 0)
        {
            ResetStar(false);
            FlyStarGenerate(targetStarPos, 8f, 3, count);
        }
        transform.DOScale(1f, 2.3f).OnComplete(() => {
            MoneyManager2.Instance.UpdateStar();
            SkillManager.Instance.CheckPoint();
        });
    }

    private void FlyGoldGenerate(Transform tarPos, float percent, int type)
    {
        // Twenty icons: ten spawned right of generatePos with a leftward kick and ten left of it
        // with a rightward kick. Dividing by percent shrinks the spread; with percent 8 the right
        // group sits 0.125 to 0.5 units right and up to 0.25 units above or below.
        for (int i = 0; i < 10; i++)
        {
            var goldPos = generatePos.position + new Vector3(Random.Range(1f, 4f), Random.Range(-2f, 2f), 0) / percent;
            GenerateFlyGoldWithPos(goldPos, Random.Range(-0.6f, -0.4f) / percent, tarPos, percent, type);
        }

        for (int i = 0; i < 10; i++)
        {
            var goldPos = generatePos.position + new Vector3(Random.Range(-2f, -1f), Random.Range(-2f, 2f), 0) / percent;
            GenerateFlyGoldWithPos(goldPos, Random.Range(0.4f, 0.6f) / percent, tarPos, percent, type);
        }
    }


    public void FlyTiliGenerate(Transform tarPos, float percent, int type)
    {
        // Thirty icons in two groups of fifteen, matching the 30 steps that ResetTili rewinds.
        for (int i = 0; i < 15; i++)
        {
            var goldPos = generatePos.position + new Vector3(Random.Range(1f, 4f), Random.Range(-2f, 2f), 0) / percent;
            GenerateFlyGoldWithPos(goldPos, Random.Range(-0.6f, -0.4f) / percent, tarPos, percent, type);
        }

        for (int i = 0; i < 15; i++)
        {
            var goldPos = generatePos.position + new Vector3(Random.Range(-2f, -1f), Random.Range(-2f, 2f), 0) / percent;
            GenerateFlyGoldWithPos(goldPos, Random.Range(0.4f, 0.6f) / percent, tarPos, percent, type);
        }
    }

    private void FlyStarGenerate(Transform tarPos, float percent, int type, int count)
	{
        // One icon per star, all from the right-hand group, each adding 1 to curStar.
        for (int i = 0; i < count; i++)
        {
            var goldPos = generatePos.position + new Vector3(Random.Range(1f, 4f), Random.Range(-2f, 2f), 0) / percent;
            GenerateFlyGoldWithPos(goldPos, Random.Range(-0.6f, -0.4f) / percent, tarPos, percent, type);
        }
    }

    private void FlyTitleGenerate(Transform tarPos, float percent, int type, int count)
    {
        // At most ten icons fly. Above ten, each carries count / 10, e.g. 25 gives ten icons of 2,
        // so 20 of the 25 are stepped in; at ten or fewer, each carries 1.
        perTitle = 1;
        if(count>10)
		{
            perTitle = count / 10;
            count = 10;
		}

        for (int i = 0; i < count; i++)
        {
            var goldPos = generatePos.position + new Vector3(Random.Range(1f, 4f), Random.Range(-2f, 2f), 0) / percent;
            GenerateFlyGoldWithPos(goldPos, Random.Range(-0.6f, -0.4f) / percent, tarPos, percent, type);
        }
    }

    /// <summary>
    /// type picks the prefab and counter: 1 gold, 2 stamina, 3 star, 4 title exp. Any other value
    /// leaves icon null and the next line throws.
    /// </summary>
    private void GenerateFlyGoldWithPos(Vector3 startPos, float offsetV3X, Transform tarPos, float percent, int type)
    {
        //金币向最终目标点的一个散弹
        var offsetV3 = new Vector3(offsetV3X, Random.Range(-3.5f, -2.5f) / percent, 0);
        //金币向最终目标点白黄消失的时间
        var colorChangeDuration = Random.Range(0.1f, 1f);
        //金币角度
        var goldEulerAngles = flyGold.rotation.eulerAngles + new Vector3(0, 0, Random.Range(0, 360));

        //产生金币
        Transform icon = null;
        // Gold and star icons get a random z rotation, stamina icons have their local rotation
        // zeroed, and title icons spawn with identity rotation.
        if (type == 1)
        {
            icon = Instantiate(flyGold, startPos, Quaternion.Euler(goldEulerAngles), transform);
        }
        else if (type == 2)
		{
            icon = Instantiate(flyTili, startPos, Quaternion.identity, transform);
            icon.localEulerAngles = Vector3.zero;
        }
        else if (type == 3)
        {
            icon = Instantiate(flyStar, startPos, Quaternion.Euler(goldEulerAngles), transform);
        }
        else if (type == 4)
        {
            icon = Instantiate(flyTitle, startPos, Quaternion.identity, transform);
        }
        // Fades in over 0.5 s (From starts at alpha 0), holds for 1 s, then fades out over 1 s and
        // is destroyed, about 2.5 s after spawning.
        icon.GetComponent<Image>().DOFade(0, 0.5f).From().OnComplete(() => 
        {
            icon.GetComponent<Image>().DOFade(0, 1f).OnComplete(()=> 
            {
                Destroy(icon.gameObject);
            }).SetDelay(1f);
        });


        // The two blendable moves add up to exactly move, so the icon ends on tarPos as it was at
        // spawn. The short move by offsetV3 (colorChangeDuration, 0.1 to 1 s) kicks it sideways
        // and down, and the eased move covers the rest in 1.5 to 2.5 s.
        var move = tarPos.position - startPos;

        icon.DOBlendableMoveBy(move - offsetV3, Random.Range(1.5f, 2.5f)).OnComplete(() => 
        {
            
        }).SetEase(Ease.InOutQuart);

        icon.DOBlendableMoveBy(offsetV3, colorChangeDuration);
        // Another scale tween used as a timer: after 1 to 2 s this icon's counter steps once, so
        // the counters tick at random moments while icons are still in flight.
        transform.DOScale(1f, Random.Range(1f, 2f)).OnComplete(() => {
            if (type == 1)
			{
                UpdateGold();
            }
			else if (type == 2)
			{
                UpdateTili();
            }
            else if (type == 3)
            {
                UpdateStar();
            }
            else if (type == 4)
            {
                UpdateTitle();
            }
        });
    }
}
