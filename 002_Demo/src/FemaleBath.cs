/*
 * Builds the building up brick by brick: its children are the bricks in order, and the saved
 * brickCount decides how many show. After an ad on the unlock popup saves FemaleWork, StartWork
 * loops a worker who fetches a copy of the next missing brick and places it, saving the count on
 * each landing. Claiming the car popup after an ad grants up to 50 bricks: AddBrick saves them
 * first, stops StartWork and lets AddBrickAnima play a cart delivery before restarting it.
 * FemaleBathRemainTime adds offline bricks through the GetOffline methods and InitBuildState, and
 * the guide coroutines loop an animated hand until the matching popup opens.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FemaleBath : MonoBehaviour
{
    /// <summary>
    /// Set in Awake without a check, so Instance returns the last FemaleBath to wake; the other
    /// classes here reach it only through Instance.
    /// </summary>
    private static FemaleBath instance;

    public static FemaleBath Instance
    {
        get { return instance; }
    }

    private Transform femaleBathEnter;
    private Button enterBtn;

    private Transform femaleBathCarPop;
    private Transform femaleBathPop;

    private GameObject guideMask;

    public GameObject femaleCamera;

    private Transform nvZaoTang;

    private Transform board;
    private Transform building;
    private Transform car;

    private Transform worker;
    private Animator workerAnima;
    private Vector3 workerInitPos;
    private Vector3 workerTargetPos;
    private Vector3 workerBirthPos;
    private Vector3 workerCarPos;

    private Transform tuiche;

    /// <summary>
    /// totalCount is the building's child count; curCount is capped at it by InitBuildState and
    /// AddBrick, but StartWork sets it to the carried brick's index + 1 at pickup.
    /// </summary>
    private int totalCount;
    private int curCount;

    // The brick the worker carries or throws on this trip.
    private Transform workerBrick;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // StopTime queues UpdateBrick 0.15 s later to turn saved-up seconds into bricks and call
        // InitBuildState; Init below has set the fields that needs by then.
        FemaleBathRemainTime.Instance.StopTime();

        Init();
        InitBuildState();

        // 开始上工
        StartCoroutine("StartWork");

        // This reads the count before that delayed grant, so offline bricks granted at this launch
        // don't count toward the 10 until the next launch.
        if (ES3.Load("brickCount", defaultValue: 0) >= 10)
        {
            StartCoroutine("CheckCarGuide");
        }
    }

    private void Init()
    {
        Transform parentUI = GameObject.Find("Canvas").transform;
        nvZaoTang = GameObject.Find("女澡堂").transform;

        femaleBathEnter = parentUI.Find("Main").Find("FemaleBathEnter");
        enterBtn = femaleBathEnter.Find("enter").GetComponent<Button>();

        femaleBathCarPop = parentUI.Find("FemaleBathCarPop");
        femaleBathPop = parentUI.Find("FemaleBathPop");

        guideMask = parentUI.Find("guideMask").gameObject;

        board = nvZaoTang.Find("board");
        building = nvZaoTang.Find("nvzaotang");
        car = nvZaoTang.Find("car");

        worker = nvZaoTang.Find("worker").Find("person");
        workerAnima = worker.GetComponent<Animator>();
        workerInitPos = nvZaoTang.Find("worker").Find("initPos").position;
        workerTargetPos = nvZaoTang.Find("worker").Find("targetPos").position;
        workerBirthPos = nvZaoTang.Find("worker").Find("birthPos").position;
        workerCarPos = nvZaoTang.Find("worker").Find("carPos").position;

        tuiche = nvZaoTang.Find("tuiche");

        enterBtn.onClick.RemoveAllListeners();
        enterBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);

            EnterBathArea();
        });
    }

    public void ShowEnter()
    {
        femaleBathEnter.gameObject.SetActive(true);
        femaleBathEnter.localScale = Vector3.one;
        // Pulses forever between scale 1 and 1.2, 0.5 s each way; the unlock claim DOKills it
        // before hiding the entry.
        femaleBathEnter.DOScale(1.2f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }

    public void EnterBathArea()
    {
        guideMask.SetActive(true);
        femaleCamera.SetActive(true);

        Invoke("ShowUnlockGuide", 0.8f);
    }

    private void ShowCarDown()
    {
        car.gameObject.SetActive(true);
        // From() drops the car from 30 units above into place over 1.5 s; the 2.3 s delay in
        // EnterBathCarArea lets it land before the hand guide starts.
        car.DOMove(car.position + Vector3.up * 30f, 1.5f).SetEase(Ease.InBack).From().OnComplete(() =>
        {
            PsManager.Instance.GeneratePs(car.position, "buildPs");
        });
    }

    private void EnterBathCarArea()
    {
        ShowCarDown();

        guideMask.SetActive(true);
        femaleCamera.SetActive(true);

        Invoke("ShowCarGuide", 2.3f);
    }

    public void OpenUnlockPop()
    {
        // GuideAnima was started by name, which lets this by-name stop end it; the hand's running
        // tweens go on, but the hand is hidden.
        StopCoroutine("GuideAnima");
        board.Find("hand").gameObject.SetActive(false);

        femaleBathPop.gameObject.SetActive(true);

        Transform bg = femaleBathPop.Find("bg");
        Button claimBtn = bg.Find("claim").GetComponent<Button>();
        Button backBtn = bg.Find("back").GetComponent<Button>();
        bg.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack);

        // Handlers are cleared on every open; otherwise each earlier open would leave one, and a
        // click would run the ad and grant once per open.
        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);

            TGManager.Instance.ShowAd(() => { }, () =>
            {
                // StartWork, begun when the 1.5 s spin ends, exits at once unless this flag is
                // saved.
                ES3.Save("FemaleWork", true);
                femaleBathEnter.DOKill();
                femaleBathEnter.gameObject.SetActive(false);

                worker.gameObject.SetActive(true);
                worker.Find("fx").gameObject.SetActive(true);
                Destroy(worker.Find("fx").gameObject, 13f);
                worker.DOLocalRotate(new Vector3(0f, -720f, 0f), 1.5f).OnComplete(() =>
                {
                    StartCoroutine("StartWork");
                });
                worker.position = workerBirthPos;

                femaleBathPop.gameObject.SetActive(false);
            });
        });

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);

            femaleBathPop.gameObject.SetActive(false);
        });
    }

    public void OpenCarPop()
    {
        StopCoroutine("GuideCarAnima");
        car.Find("hand").gameObject.SetActive(false);

        femaleBathCarPop.gameObject.SetActive(true);

        Transform bg = femaleBathCarPop.Find("bg");
        Button claimBtn = bg.Find("claim").GetComponent<Button>();
        Button backBtn = bg.Find("back").GetComponent<Button>();
        bg.DOScale(0f, 0.5f).From().SetEase(Ease.OutBack);

        claimBtn.onClick.RemoveAllListeners();
        claimBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);

            TGManager.Instance.ShowAd(() => { }, () =>
            {
                AddBrick();

                femaleBathCarPop.gameObject.SetActive(false);
            });
        });

        backBtn.onClick.RemoveAllListeners();
        backBtn.onClick.AddListener(() =>
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);

            femaleBathCarPop.gameObject.SetActive(false);
        });
    }

    private void ShowUnlockGuide()
    {
        guideMask.SetActive(false);
        femaleCamera.SetActive(false);

        StartCoroutine("GuideAnima");
    }

    private void ShowCarGuide()
    {
        guideMask.SetActive(false);
        femaleCamera.SetActive(false);

        StartCoroutine("GuideCarAnima");
    }

    private IEnumerator GuideAnima()
    {
        Transform hand = board.Find("hand");
        Vector3 initPos = board.Find("initPos").position;
        Vector3 targetPos = board.Find("targetPos").position;
        hand.gameObject.SetActive(true);

        while (true)
        {
            // Each 2 s cycle restores full alpha, snaps the hand to initPos, moves it to targetPos
            // in 1 s and fades it out from 0.9 s to 1.4 s, so it stays hidden until the next
            // cycle.
            hand.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
            hand.position = initPos;
            hand.DOMove(targetPos, 1f);
            hand.GetComponent<SpriteRenderer>().DOFade(0f, 0.5f).SetDelay(0.9f);
            yield return new WaitForSeconds(2f);
        }
    }

    private IEnumerator GuideCarAnima()
    {
        Transform hand = car.Find("hand");
        Vector3 initPos = car.Find("initPos").position;
        Vector3 targetPos = car.Find("targetPos").position;
        hand.gameObject.SetActive(true);

        while (true)
        {
            hand.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
            hand.position = initPos;
            hand.DOMove(targetPos, 1f);
            hand.GetComponent<SpriteRenderer>().DOFade(0f, 0.5f).SetDelay(0.9f);
            yield return new WaitForSeconds(2f);
        }
    }

    private IEnumerator StartWork()
    {
        if (!ES3.Load("FemaleWork", defaultValue: false))
            yield break;

        worker.gameObject.SetActive(true);

        // A trip is 16 s out to initPos, 24 s back to targetPos, 1 s for the throw and any idle
        // time.
        float workTime1 = 16f;
        float workTime2 = 24f;

        while(true)
        {
            // curCount counts the brick the worker picks up below, so the last trip ends the work.
            if (curCount >= totalCount)
                yield break;

            worker.localEulerAngles = Vector3.zero;
            worker.DOMove(workerInitPos, workTime1).SetEase(Ease.Linear);
            workerAnima.SetTrigger("walk1");
            yield return new WaitForSeconds(workTime1);

            // Reading the save, not curCount, means bricks added meanwhile by offline time or a
            // cartload are skipped and the next missing one is fetched.
            int brickIndex = ES3.Load<int>("brickCount", 0);
            if (brickIndex >= totalCount)
                yield break;
            curCount = brickIndex + 1;

            Transform targetBrick = building.GetChild(brickIndex);
            // The carried brick is a copy of the child it will become, parented under the worker's
            // hips marker so it follows the animation.
            Transform tempBrick = Instantiate(targetBrick, Vector3.zero, Quaternion.identity, worker.Find("mixamorig:Hips").Find("brickPos")).transform;
            tempBrick.gameObject.SetActive(true);
            tempBrick.localPosition = Vector3.zero;
            workerBrick = tempBrick;

            worker.position = workerInitPos;
            worker.localEulerAngles = new Vector3(0f, -180f, 0f);
            worker.DOMove(workerTargetPos, workTime2).SetEase(Ease.Linear);
            workerAnima.SetTrigger("walk2");
            yield return new WaitForSeconds(workTime2);

            workerAnima.SetTrigger("reng");

            // The 0.5 s turn plus the 0.5 s flight fill the 1 s wait below; the real child is
            // shown and the count saved only when the flight ends.
            worker.DOLocalRotate(new Vector3(0f, -90f, 0f), 0.5f).OnComplete(() =>
            {
                tempBrick.SetParent(nvZaoTang);
                tempBrick.DOMove(targetBrick.position, 0.5f);
                tempBrick.DORotate(targetBrick.eulerAngles, 0.5f).OnComplete(() =>
                {
                    building.GetChild(brickIndex).gameObject.SetActive(true);
                    Destroy(tempBrick.gameObject);
                    ES3.Save("brickCount", brickIndex + 1);
                });

                worker.DOLocalRotate(new Vector3(0f, 0f, 0f), 0.5f);
            });

            yield return new WaitForSeconds(1f);

            float idleTime = GetIdleTime();
            if (idleTime > 0)
            {
                workerAnima.SetTrigger("idle");
                yield return new WaitForSeconds(idleTime);
            }
        }
    }

    public void InitBuildState()
    {
        // Child index equals brick number: the first curCount children show and the rest hide.
        totalCount = building.childCount;
        curCount = Mathf.Min(ES3.Load<int>("brickCount", 0), totalCount);

        for(int i = 0; i < curCount; i++)
        {
            building.GetChild(i).gameObject.SetActive(true);
        }

        for (int i = curCount; i < totalCount; i++)
        {
            building.GetChild(i).gameObject.SetActive(false);
        }

        // 81 of 100 gives 0.81 and hides the car, 80 of 100 gives 0.8 and keeps it; with no
        // children the ratio is NaN and the test is false.
        if ((curCount * 1f / totalCount) > 0.8f)
        {
            car.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One brick per 5 minutes below 400 saved bricks, per 10 below 800, else per 15; 7200 s at 100
    /// bricks gives 7200 / 5 / 60 = 24.
    /// </summary>
    public int GetOfflineBrickCount(int time)
    {
        int brickCount = ES3.Load<int>("brickCount", 0);

        if (brickCount < 400)
        {
            return time / 5 / 60;
        }
        else if (brickCount < 800)
        {
            return time / 10 / 60;
        }
        else
        {
            return time / 15 / 60;
        }
    }

    /// <summary>
    /// The seconds left over after GetOfflineBrickCount, kept toward the next brick.
    /// </summary>
    public int GetOfflineBrickRemainTime(int time)
    {
        int brickCount = ES3.Load<int>("brickCount", 0);
        // Same tiers as GetOfflineBrickCount: 1000 s at 500 bricks gives 1 brick there and 1000 %
        // 600 = 400 s here.
        return time % ((brickCount < 400 ? 5 : brickCount < 800 ? 10 : 15) * 60);
    }

    private int GetIdleTime()
    {
        // Integer division adds 5 s per full 10 bricks: curCount 9 gives 0 and skips the idle, 37
        // gives 15 s.
        return curCount / 10 * 5;
    }

    private IEnumerator CheckCarGuide()
    {
        if (ES3.Load<bool>("BrickCarGuide", false))
        {
            car.gameObject.SetActive(true);
            yield break;
        }

        float time = 0f;

        while(true)
        {
            // The main camera must stay within 10 units of femaleCamera for over 2 s in a row; a
            // frame outside resets the timer, and the flag saved below keeps the intro to once.
            if (Vector3.Distance(Camera.main.transform.position, femaleCamera.transform.position) < 10)
            {
                time += Time.deltaTime;

                if (time > 2f)
                {
                    ES3.Save<bool>("BrickCarGuide", true);
                    EnterBathCarArea();
                    yield break;
                }
            }
            else
            {
                time = 0;
            }

            yield return null;
        }
    }

    private void AddBrick()
    {
        int buildCount = 50;

        // The worker's brick is dropped, unsaved, so that it neither stays on the worker nor lands
        // and saves its count over the cartload.
        if (workerBrick != null)
        {
            // A copy that already landed was destroyed, and Unity's overloaded == makes it test as
            // null, so only a brick still carried or in flight gets here.
            workerBrick.DOKill();
            Destroy(workerBrick.gameObject);
        }

        // The save is raised at once, before the animation, so quitting mid-animation still keeps
        // the bricks, no more than the building still lacks.
        curCount = Mathf.Min(ES3.Load<int>("brickCount", 0), totalCount);
        ES3.Save<int>("brickCount", Mathf.Min(curCount + buildCount, totalCount));

        // The by-name stop works because every StartWork here is started by name; AddBrickAnima
        // runs to its first wait inside this call.
        StopCoroutine("StartWork");
        StartCoroutine("AddBrickAnima");
    }

    private IEnumerator AddBrickAnima()
    {
        // Killing the worker's tweens in this same call drops a pending turn whose OnComplete
        // would fly the carried brick and save its count.
        worker.DOKill();
        worker.position = workerInitPos;
        worker.localEulerAngles = new Vector3(0f, -180f, 0f);
        worker.DOMove(workerCarPos, 3f).SetEase(Ease.Linear);
        workerAnima.SetTrigger("walk1");
        workerAnima.speed = 5f;

        yield return new WaitForSeconds(3f);

        workerAnima.speed = 1f;
        worker.gameObject.SetActive(false);
        car.gameObject.SetActive(false);

        tuiche.position = workerCarPos;
        tuiche.gameObject.SetActive(true);
        tuiche.localEulerAngles = Vector3.zero;
        tuiche.DOMove(workerInitPos, 3f).SetEase(Ease.Linear);

        yield return new WaitForSeconds(3f);

        tuiche.localEulerAngles = new Vector3(0f, -180f, 0f);
        tuiche.DOMove(workerTargetPos, 3f).SetEase(Ease.Linear);

        // curCount still holds the saved count from before the cartload here, so the children from
        // curCount on are the ones delivered: 50, or as many as remain unbuilt.
        Transform[] cartBricks = new Transform[Mathf.Min(50, totalCount - curCount)];

        for (int i = 0; i < cartBricks.Length; i++)
        {
            Transform tempBrick = Instantiate(building.GetChild(curCount + i), Vector3.zero, Quaternion.identity, tuiche.Find("mixamorig:Hips").Find("parent")).transform;
            tempBrick.gameObject.SetActive(true);
            tempBrick.localPosition = Vector3.zero + new Vector3(Random.Range(-0.1f, 0.1f), 
                Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f));

            cartBricks[i] = tempBrick;
        }

        yield return new WaitForSeconds(3f);

        for(int i = 0; i < cartBricks.Length; i++)
        {
            // The copy of i gives each callback its own brick; a lambda capturing the for-loop
            // variable would see its final value.
            int index = i;
            Transform targetBrick = building.GetChild(curCount + i);

            cartBricks[i].SetParent(nvZaoTang);
            cartBricks[i].DOMove(building.GetChild(curCount + i).position, 0.5f).OnComplete(() =>
            {
                Destroy(cartBricks[index].gameObject);
                targetBrick.gameObject.SetActive(true);
            });

            cartBricks[i].DORotate(building.GetChild(curCount + i).eulerAngles, 0.5f);

            // Launches are 0.1 s apart, so 50 take 5 s; the last are children of nvZaoTang by now,
            // so tuiche.DOKill and hiding tuiche don't cut them short.
            yield return new WaitForSeconds(0.1f);
        }

        tuiche.DOKill();
        tuiche.gameObject.SetActive(false);

        car.gameObject.SetActive(true);
        worker.gameObject.SetActive(true);
        // StartWork runs to its first wait here, so its opening check sees the pre-cartload
        // curCount; the save check after its first walk ends it if the building is full.
        StartCoroutine("StartWork");

        // Reloaded from the save AddBrick raised; the car hides past 80 percent as in
        // InitBuildState.
        curCount = ES3.Load<int>("brickCount", 0);
        if ((curCount * 1f / totalCount) > 0.8f)
        {
            car.gameObject.SetActive(false);
        }
    }
}
