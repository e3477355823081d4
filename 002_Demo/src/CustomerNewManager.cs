/*
 * Runs the scene's background crowd once the saved guide step has passed 3. Start seeds two shower
 * customers, places the cuozaoPerson at its idle spot, and starts one endless coroutine per slot.
 * Each coroutine repeatedly instantiates a random prefab from customers at a random aiBirthPos and
 * hands it a single DevelopCustomer destination call, such as a shower, bath or sauna slot by
 * index. Most loops spawn only while AreaUnlockManager reports their area key as unlocked, and
 * they sleep a random number of whole seconds between spawns. A separate loop sends road walkers
 * between the two children of roadPos and destroys them when they arrive.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CustomerNewManager : MonoBehaviour
{
    private static CustomerNewManager instance;
    public static CustomerNewManager Instance => instance;

    public Transform[] aiTargetPos;
    public Transform[] bathOldPos;
    public Transform[] bathNewPos;
    public GameObject[] customers;

    public Transform[] aiLeavePos;
    public Transform[] aiBirthPos;
    public Transform[] aiInitPos;

    public GameObject[] roadCustomers;
    public Transform roadPos;

    public Transform rubPos;
    public Transform rubTargetPos;

    public Transform cuozaoPos;
    public Transform idlePos;
    public Transform qiantaiPos;

    public Transform cuozaoPerson;


    public Transform iceboxPos;
    public Transform newIcebox;
    public Transform oldIcebox;

    public Transform[] zuoyuPos;
    public Transform[] sangnaTargetPos;
    public Transform[] sangnaOldPos;
    public Transform[] sangnaNewPos;
    
    /// <summary>
    /// Set only in InitCuozaoPerson. CuozaoPersonWork and SetIdle therefore depend on Start having
    /// passed the guide-step check.
    /// </summary>
    private Animator cuozaoAnimator;
    
    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Loads the saved guide step with a default of 1, so a fresh save skips everything below.
        // When this returns, no spawner runs and the cuozaoPerson is never placed.
        if(ES3.Load<int>("guideStep",1)<=3)return;
        
        InitPerson();
        StartCoroutine("Shower1");
        StartCoroutine("Shower2");
        StartCoroutine("Bath1");
        StartCoroutine("Bath2");
        StartCoroutine("Rub");
        StartCoroutine("Icebox");
        
        
        StartCoroutine("Zuoyu1");
        StartCoroutine("Zuoyu2");
        StartCoroutine("Zuoyu3");
        StartCoroutine("Zuoyu4");
        
        
        StartCoroutine("Sangna1");
        StartCoroutine("Sangna2");
        StartCoroutine("Sangna3");
        StartCoroutine("Sangna4");
        StartCoroutine("Sangna5");
        StartCoroutine("GenerateRoadCustomerIe");
        
        InitCuozaoPerson();
    }
    
    private void InitCuozaoPerson()
    {
        cuozaoAnimator = cuozaoPerson.GetComponent<Animator>();
        cuozaoPerson.position = idlePos.position;
        cuozaoPerson.forward = idlePos.forward;
        SetIdle();
    }
    
    /// <summary>
    /// Random.Range(0, 2) on ints returns 0 or 1, so each idle trigger is chosen half the time.
    /// </summary>
    private void SetIdle()
    {
        if (Random.Range(0, 2) == 0)
        {
            cuozaoAnimator.SetTrigger("idle");
        }
        else
        {
            cuozaoAnimator.SetTrigger("idle2");
        }
    }

    /// <summary>
    /// Runs a timed round trip: a 1.5 s linear walk to cuozaoPos, then the "cuozao" trigger for 6
    /// s, then a 1.5 s walk back. The whole trip takes about 9 s. Each step starts from the
    /// previous tween's OnComplete or from the Delay coroutine, so the order is fixed.
    /// </summary>
    public void CuozaoPersonWork()
    {
        cuozaoAnimator.SetTrigger("walk");
        // Faces along the straight line from the idle spot to the work spot before moving. This
        // assumes the person starts at idlePos.
        cuozaoPerson.forward = cuozaoPos.position - idlePos.position;
        cuozaoPerson.DOMove(cuozaoPos.position, 1.5f).SetEase(Ease.Linear).OnComplete(() =>
        {
            cuozaoAnimator.SetTrigger("cuozao");
            cuozaoPerson.forward = cuozaoPos.forward;
            StartCoroutine(Delay(6, () =>
            {
                cuozaoAnimator.SetTrigger("walk");
                cuozaoPerson.forward = idlePos.position - cuozaoPos.position;
                cuozaoPerson.DOMove(idlePos.position, 1.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    cuozaoPerson.forward = idlePos.forward;
                    SetIdle();
                });
            }));
        });
    }

    /// <summary>
    /// Waits the given number of seconds, then invokes the action. Because the coroutine runs on
    /// this component, the action does not fire if the component's object is deactivated or
    /// destroyed first.
    /// </summary>
    IEnumerator Delay(float time,UnityEngine.Events.UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }
    


    /// <summary>
    /// Seeds one customer for each shower slot at start-up, but only when the same area key that
    /// Shower1 checks is unlocked.
    /// </summary>
    private void InitPerson()
    {
        if(!AreaUnlockManager.Instance.CheckUnlock("淋浴区"))return;
        
        // Copies the array into a list so the chosen point can be removed without changing
        // aiInitPos. This gives the two customers different start points, and it needs at least
        // two entries.
        List<Transform> initPositions =new List<Transform>(aiInitPos);
        
        var c1 = Instantiate(customers[Random.Range(0, customers.Length)]);
        c1.SetActive(true);
        var pos = initPositions[Random.Range(0, initPositions.Count)];
        initPositions.Remove(pos);
        c1.transform.position = pos.position;
        
        // Chosen from the remaining points, so it cannot equal pos.
        Transform pos2 = initPositions[Random.Range(0, initPositions.Count)];
        
        c1.GetComponent<DevelopCustomer>().GotoShower1();


        GameObject c2 = Instantiate(customers[Random.Range(0, customers.Length)]);
        c2.SetActive(true);
        c2.transform.position = pos2.position;
        c2.GetComponent<DevelopCustomer>().GotoShower2();
    }



    IEnumerator Shower1()
    {
        
        while (true)
        {
            if (AreaUnlockManager.Instance.CheckUnlock("淋浴区"))
            {
                // SetActive(true) is called after Instantiate, so the prefab can be stored
                // inactive and only its clones run.
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoShower1();
            }
            
            // The integer overload of Random.Range excludes its upper bound, so the wait is a
            // whole number of seconds from 25 to 34.
            yield return new WaitForSeconds(Random.Range(25,35));
        }
    }
    
    IEnumerator Shower2()
    {
        
        while (true)
        {
            if (AreaUnlockManager.Instance.CheckUnlock("淋浴区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoShower2();
            }
            
            yield return new WaitForSeconds(Random.Range(25,35));
        }
    }


    /// <summary>
    /// Bath1 and Bath2 differ only in the slot index they pass to GotoBath, 0 and 1.
    /// </summary>
    IEnumerator Bath1()
    {
        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("泡澡区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoBath(0);
            }
            yield return new WaitForSeconds(Random.Range(25, 35));
        }
    }
    
    IEnumerator Bath2()
    {
        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("泡澡区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoBath(1);
            }
            yield return new WaitForSeconds(Random.Range(25, 35));
        }
    }


    /// <summary>
    /// The first wait of 0 to 9 whole seconds spreads the four Zuoyu loops apart, so they do not
    /// all spawn on the same frame. After that, each waits 35 to 44 seconds.
    /// </summary>
    IEnumerator Zuoyu1()
    {
        yield return new WaitForSeconds(Random.Range(0,10));
        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("坐浴区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoZuoyu(0);
            }
            yield return new WaitForSeconds(Random.Range(35, 45));
        }
    }
    IEnumerator Zuoyu2()
    {
        yield return new WaitForSeconds(Random.Range(0,10));
        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("坐浴区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoZuoyu(1);
            }
            yield return new WaitForSeconds(Random.Range(35, 45));
        }
    }
    IEnumerator Zuoyu3()
    {
        yield return new WaitForSeconds(Random.Range(0,10));

        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("坐浴区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoZuoyu(2);
            }
            yield return new WaitForSeconds(Random.Range(35, 45));
        }
    }
    IEnumerator Zuoyu4()
    {
        yield return new WaitForSeconds(Random.Range(0,10));

        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("坐浴区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoZuoyu(3);
            }
            yield return new WaitForSeconds(Random.Range(35, 45));
        }
    }


    /// <summary>
    /// Sangna1 to Sangna5 feed sauna slots 0 to 4. Each starts after a random 0 to 9 s and then
    /// repeats every 45 to 54 s while its area key is unlocked.
    /// </summary>
    IEnumerator Sangna1()
    {
        yield return new WaitForSeconds(Random.Range(0,10));

        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("桑拿区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoSangna(0);
            }
            yield return new WaitForSeconds(Random.Range(45, 55));
        }
    }

    IEnumerator Sangna2()
    {
        yield return new WaitForSeconds(Random.Range(0,10));

        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("桑拿区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoSangna(1);
            }
            yield return new WaitForSeconds(Random.Range(45, 55));
        }
    }

    IEnumerator Sangna3()
    {
        yield return new WaitForSeconds(Random.Range(0,10));

        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("桑拿区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoSangna(2);
            }
            yield return new WaitForSeconds(Random.Range(45, 55));
        }
    }
    IEnumerator Sangna4()
    {
        yield return new WaitForSeconds(Random.Range(0,10));
        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("桑拿区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoSangna(3);
            }
            yield return new WaitForSeconds(Random.Range(45, 55));
        }
    }
    IEnumerator Sangna5()
    {
        yield return new WaitForSeconds(Random.Range(0,10));

        while(true)
        {
            if(AreaUnlockManager.Instance.CheckUnlock("桑拿区"))
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoSangna(4);
            }
            yield return new WaitForSeconds(Random.Range(45, 55));
        }
    }


    /// <summary>
    /// Waits one frame before the first check. After that it spawns a rub customer only while
    /// PlotManager's vip2Person object is inactive, rather than checking an area unlock.
    /// </summary>
    IEnumerator Rub()
    {
        yield return null;
        while (true)
        {
            if (!PlotManager.Instance.vip2Person.activeSelf)
            {
                GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
                c.SetActive(true);
                c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;
                c.GetComponent<DevelopCustomer>().GotoRub();
            }
            yield return new WaitForSeconds(Random.Range(25, 35));
        }
    }

    /// <summary>
    /// The only spawner with no gate: it sends a customer to the icebox every 20 to 29 seconds for
    /// as long as this component runs.
    /// </summary>
    IEnumerator Icebox()
    {
        while (true)
        {
            GameObject c = Instantiate(customers[Random.Range(0, customers.Length)]);
            c.SetActive(true);
            c.transform.position = aiBirthPos[Random.Range(0,aiBirthPos.Length)].position;

            c.GetComponent<DevelopCustomer>().GotoIcebox();
            yield return new WaitForSeconds(Random.Range(20, 30));
        }
    }

    IEnumerator RandomCustomer()
    {
        yield return null;
    }

    /// <summary>
    /// Picks one of the two travel directions with equal chance. roadPos must have at least two
    /// children.
    /// </summary>
    void GenerateRoadCustomer()
    {
        Transform c = Instantiate(roadCustomers[Random.Range(0, roadCustomers.Length)]).transform;
        var start = Vector3.zero;
        var end = Vector3.zero;
        if (Random.Range(0, 2) == 0)
        {
            start = roadPos.GetChild(0).position;
            end = roadPos.GetChild(1).position;
        }
        else
        {
            start = roadPos.GetChild(1).position;
            end = roadPos.GetChild(0).position;
        }
        // Faces the walker along its path before placing it at the start point.
        c.forward = end - start;
        c.position = start;
        // The 70 s tween destroys the walker when it completes. With spawns every 2 to 4 s,
        // roughly 17 to 35 road walkers are alive at once (70/4 to 70/2).
        c.DOMove(end, 70).OnComplete(() => { Destroy(c.gameObject); });
    }

    IEnumerator GenerateRoadCustomerIe()
    {
        while (true)
        {
            GenerateRoadCustomer();
            yield return new WaitForSeconds(Random.Range(2, 5));
        }
    }
}
