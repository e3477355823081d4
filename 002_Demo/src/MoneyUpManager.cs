/*
 * Once the saved titleLevel reaches 2, spawns the moneyUp prefab under each child of posParent,
 * and each child runs its own endless coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoneyUpManager : MonoBehaviour
{
    private static MoneyUpManager instance;
    public Transform posParent;
    public GameObject moneyUp;

    public static MoneyUpManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        StartAnima();
    }

    public void StartAnima()
    {
        if (ES3.Load<int>("titleLevel", 1) < 2)
        {
            return;
        }
        foreach (Transform animaPos in posParent)
        {
            StartCoroutine(MoneyUpAnima(animaPos));
        }
    }

    private IEnumerator MoneyUpAnima(Transform pos)
    {
        while (true)
        {
            // Random.Range with integers excludes the upper bound, so each wait is 4, 5, 6 or 7
            // seconds.
            yield return new WaitForSeconds(Random.Range(4, 8));
            // The child named paozao skips spawning until titleLevel reaches 3, but its loop keeps
            // running.
            if (pos.name == "paozao")
            {
                if(ES3.Load<int>("titleLevel") < 3)
                {
                    continue;
                }
            }
            Instantiate(moneyUp, pos);
        }
    }
}
