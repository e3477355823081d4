using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
/// <summary>
/// Drives to a free parking spot and drops off a customer, or heads for the exit when the lot is
/// full.
/// </summary>
public class Car : MonoBehaviour {
    AIPath aIPath;
    AIDestinationSetter aIDestinationSetter;
    EnvironmentManager environmentManager;

    int parkIndex;
    // Use this for initialization
    void Start () {
        aIPath = GetComponent<AIPath>();
        aIDestinationSetter = GetComponent<AIDestinationSetter>();
        environmentManager = EnvironmentManager.Instance;
        aIPath.maxSpeed = 15;
        RunToParking();
    }

    public void RunToParking()
    {
        Transform tempPark = null;
        int tempIndex = 0;
        // UseParking reserves a spot; parkIndex is kept so RunToLeave can release the same spot.
        if (environmentManager.UseParking(ref tempPark, ref tempIndex))
        {
            aIDestinationSetter.target = tempPark.Find("pos");
            StartCoroutine(ExcuteParking(() =>
            {
                GameObject cartemp = Instantiate(CustomerManager.Instance.customer);
                // The customer spawns 2 units behind the car and keeps a reference to it for the
                // return trip.
                Vector3 temp = transform.position - transform.forward * 2;
                cartemp.transform.position = temp;
                cartemp.GetComponent<Customer>().car = transform;
            }, .5f));
            parkIndex = tempIndex;
        }
        else
        {
            aIDestinationSetter.target = environmentManager.GetLeaveTarget(2);
            // Started by name so it matches the string-started ExcuteLeave in RunToLeave.
            StartCoroutine("ExcuteLeave");
        }
        
    }

    public void RunToLeave()
    {
        environmentManager.ReleaseParking(parkIndex);
        aIDestinationSetter.target = environmentManager.GetLeaveTarget(2);
        StartCoroutine("ExcuteLeave");
    }

    IEnumerator ExcuteParking(ParkingFinish receptionFinish,float time)
    {
        // Waits one frame so the new destination is taken up before reachedDestination is checked.
        yield return null;
        while (true)
        {
            if (aIPath.reachedDestination)
            {
                break;
            }
            yield return null;
        }
        float curTime = 0;
        // Extra wait after arriving, e.g. 0.5 s before the customer appears.
        while(curTime<time)
        {
            curTime += Time.deltaTime;
            yield return null;
        }
        receptionFinish();
    }

    IEnumerator ExcuteLeave()
    {
        yield return null;
        while (true)
        {
            if (aIPath.reachedDestination)
            {
                Destroy(gameObject);
                break;
            }
            yield return null;
        }

    }

    delegate void ParkingFinish();
}
