/*
 * Keeps a scene-wide singleton that spawns customers and cars forever on two independent timers.
 * Start allocates the visitor lists and then launches both spawn loops, and each loop calls
 * GenerateCustomer with its own type code. Customers get a male-or-female prefab choice, and cars
 * always use one prefab. The lists are only created here, so the code that fills and drains them
 * has to read them through Instance after Start has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomerManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so other scripts can read Instance from their own Start. If a second copy
    /// exists, the one that wakes last replaces the first.
    /// </summary>
    private static CustomerManager instance;
    public static CustomerManager Instance => instance;
    

    public GameObject customer;
    public GameObject car;
    
    public GameObject customerFemale;
    
    /// <summary>
    /// Start replaces each of these with a new empty list, which drops any contents they held
    /// before.
    /// </summary>
    [HideInInspector]public List<Customer> inReceptionCustomer;
    [HideInInspector]public List<Customer> inDressingCustomer;
    [HideInInspector]public List<Customer> inShowerCustomer;
    [HideInInspector]public List<Customer> inPoolCustomer;
    [HideInInspector]public List<Customer> inSaunaCustomer;
    [HideInInspector]public List<Customer> inRubCustomer;
    
    [HideInInspector]public List<Customer> inShowerCustomerFemale;
    [HideInInspector]public List<Customer> inPoolCustomerFemale;
    [HideInInspector]public List<Customer> inSaunaCustomerFemale;
    [HideInInspector]public List<Customer> inRubCustomerFemale;
    [HideInInspector]public List<Customer> inBuffetCustomer;

    [HideInInspector]public List<Customer> inSweatingCustomer;

    [HideInInspector]public List<Customer> inSpaCustomer;
    [HideInInspector]public List<Customer> inCinemaCustomer;
    [HideInInspector]public List<Customer> inChessCustomer;
    
    

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        inReceptionCustomer = new List<Customer>();
        inDressingCustomer = new List<Customer>();
        inShowerCustomer = new List<Customer>();
        inPoolCustomer = new List<Customer>();
        inSaunaCustomer = new List<Customer>();
        inRubCustomer = new List<Customer>();
        inShowerCustomerFemale = new List<Customer>();
        inPoolCustomerFemale = new List<Customer>();
        inSaunaCustomerFemale = new List<Customer>();
        inRubCustomerFemale = new List<Customer>();
        inBuffetCustomer = new List<Customer>();
        inSweatingCustomer = new List<Customer>();
        inSpaCustomer = new List<Customer>();
        inCinemaCustomer = new List<Customer>();
        inChessCustomer = new List<Customer>();
        // The coroutines are started by string name, so renaming either method breaks the call
        // without a compile error.
        StartCoroutine("AutoGenerateCustomer");
        StartCoroutine("AutoGenerateCar");
    }

    IEnumerator AutoGenerateCustomer()
    {
        while (true)
        {
            GenerateCustomer(1);
            // The wait shrinks as market speed grows. For example, a speed of 4 gives 60/4 = 15
            // seconds between customers.
            yield return new WaitForSeconds(60/BrandManager.Instance.GetMarketCustomerSpeed());
        }
    }

    IEnumerator AutoGenerateCar()
    {
        while (true)
        {
            GenerateCustomer(2);
            yield return new WaitForSeconds(7.5f);
        }
    }
    
    
    /// <summary>
    /// A type of 1 spawns a walking customer at birth target 1, and 2 spawns a car at birth target
    /// 2. Any other value spawns nothing.
    /// </summary>
    private void GenerateCustomer(int type)
    {
        if(type==1)
        {
            Vector3 pos = EnvironmentManager.Instance.GetBirthTarget(1).position;
            
            // Below five equipment unlocks only the male prefab appears. From five unlocks on,
            // Random.Range(0, 2) returns 0 or 1 with equal chance, so each prefab gets half the
            // spawns.
            if (BrandManager.Instance.GetEquipmentUnlockCount() < 5)
            {
                GameObject newCustomer = Instantiate(customer);
                newCustomer.transform.position = pos;
            }
            else
            {
                if (Random.Range(0, 2) == 0)
                {
                    GameObject newCustomer = Instantiate(customer);
                    newCustomer.transform.position = pos;
                }
                else
                {
                    GameObject newCustomer = Instantiate(customerFemale);
                    newCustomer.transform.position = pos;
                }
            }
            
           
        }
        else if (type == 2)
        {
            Vector3 pos = EnvironmentManager.Instance.GetBirthTarget(2).position;
            GameObject newCar = Instantiate(car);
            newCar.transform.position = pos;
        }
        
    }
}
