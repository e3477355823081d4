/*
 * Drives a car with A* Pathfinding's AIPath to a parking spot claimed from EnvironmentManager.
 * Once it is parked and half a second has passed, a customer is spawned behind the car. When no
 * spot is free, the car heads straight for a leave target and is destroyed on arrival. parkIndex
 * keeps the claimed spot so that RunToLeave can release it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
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
        Transform park = null;
        int index = 0;
        if (environmentManager.UseParking(ref park, ref index))
        {
            aIDestinationSetter.target = park.Find("pos");
            // The customer appears 2 units behind the car and is given the car's transform.
            StartCoroutine(ExcuteParking(() =>
            {
                GameObject customer = Instantiate(CustomerManager.Instance.customer);
                customer.transform.position = transform.position - transform.forward * 2;
                customer.GetComponent<Customer>().car = transform;
            }, .5f));
            parkIndex = index;
        }
        else
        {
            aIDestinationSetter.target = environmentManager.GetLeaveTarget(2);
            // The coroutine is started by name, so the string must match ExcuteLeave.
            StartCoroutine("ExcuteLeave");
        }
        
    }

    public void RunToLeave()
    {
        environmentManager.ReleaseParking(parkIndex);
        aIDestinationSetter.target = environmentManager.GetLeaveTarget(2);
        StartCoroutine("ExcuteLeave");
    }

    IEnumerator ExcuteParking(ParkingFinish parkingFinish,float time)
    {
        // A frame is skipped after the target is set, so reachedDestination is not polled in the
        // same frame the target changes.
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
        // Waits at least `time` seconds of scaled game time after arrival.
        while(curTime<time)
        {
            curTime += Time.deltaTime;
            yield return null;
        }
        parkingFinish();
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
