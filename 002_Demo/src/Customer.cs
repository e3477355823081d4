/*
 * Guides one customer through the venue with A* pathfinding: a random door point, reception, a
 * changing cabin, then a chain of facilities gated by the equipment unlock count, back to the
 * cabin, and out on foot or by car. Reception and facility stages share one pattern: join that
 * stage's CustomerManager list, ask EnvironmentManager for a free slot, walk there and run a timed
 * progress ring, then free the slot and its queue and retry each listed customer whose inWait flag
 * is set. Failing a slot, the customer queues or gives up. Release methods rely on cabin fields
 * saved at dressing time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class Customer : MonoBehaviour
{
    /// <summary>
    /// AIPath moves the object and AIDestinationSetter holds the transform it steers toward. Each
    /// stage sets the setter's target and then polls aIPath for arrival.
    /// </summary>
    private AIPath aIPath;
    private AIDestinationSetter aIDestinationSetter;

    /// <summary>
    /// Singletons cached in Start. Every Walk method reads them, so calling one before Start has
    /// run throws a NullReferenceException.
    /// </summary>
    private EnvironmentManager environmentManager;
    private CustomerManager customerManager;

    /// <summary>
    /// True while the customer holds a queue spot rather than a slot. A finishing customer scans
    /// its stage list and calls the Walk method again only on entries with this flag, which is how
    /// queued customers get promoted.
    /// </summary>
    [HideInInspector] public bool inWait;

    private int idleReceptionIndex = -1;


    /// <summary>
    /// Chooses the branch after reception and on exit from the shared upper-floor facilities. True
    /// uses the male cabin and chain, false the female ones.
    /// </summary>
    public bool isMan = true;

    /// <summary>
    /// The cabin granted by WalkToDressing and its slot index. ReleaseDressing walks back to this
    /// cabin and frees this index, so WalkToDressing must have set them first, or
    /// dressingTarget.Find throws on null.
    /// </summary>
    private Transform dressingTarget;
    private int dressingIndex;

    /// <summary>
    /// The same pair for the female side. WalkToDressingFemale writes it and ReleaseDressingFemale
    /// reads it.
    /// </summary>
    private Transform dressingFemaleTarget;
    private int dressingFemaleIndex;

    /// <summary>
    /// Callback types run when a wait coroutine finishes. ExcuteReception takes the first and
    /// ExcuteCar the second.
    /// </summary>
    private delegate void ReceptionFinish();
    private delegate void CarFinish();

    /// <summary>
    /// Assigned from outside. When it is non-null, the customer leaves by walking to the car and
    /// triggering its Car.RunToLeave, and every paid reward gets the 1.2 factor.
    /// </summary>
    [HideInInspector] public Transform car;

    private void Start()
    {
        // Both components must be on the same object. Otherwise GetComponent returns null and the
        // first target assignment throws.
        aIPath = GetComponent<AIPath>();
        aIDestinationSetter = GetComponent<AIDestinationSetter>();
        environmentManager = EnvironmentManager.Instance;
        customerManager = CustomerManager.Instance;

        // Top speed for every leg of the visit; no other code in this class changes it.
        aIPath.maxSpeed = 6;

        // Starts the visit. Every later step is chained from coroutine callbacks that begin here.
        WalkToDoor();
        
    }

    public void WalkToDoor()
    {
        // doorPos is a parent whose children are alternative door points. Random.Range with ints
        // excludes the upper bound, so with 3 children the index is 0, 1 or 2. With no children
        // GetChild throws.
        Transform walkPos =environmentManager.doorPos;
        aIDestinationSetter.target = walkPos.GetChild(UnityEngine.Random.Range(0,walkPos.childCount));
        // The door coroutine hands over to reception once the customer is near the point, not on
        // exact arrival.
        StartCoroutine(ExcuteDoor());
    }

    public void WalkToReception()
    {
        // Prevents a second entry when a queued customer is dispatched again through this method.
        if (!customerManager.inReceptionCustomer.Contains(this))
        {
            customerManager.inReceptionCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime=0;
        double reward=0;
        int idleIndex = 0;
        // On success the refs receive the desk transform, its service time and the slot index that
        // must later be passed back to ReleaseReception.
        if (environmentManager.UseReception(ref walkPos,ref waitTime,ref reward,ref idleIndex))
        {
            // Each desk has a child named "pos" as its standing point. The desk itself goes to the
            // timer so its "Fill" ring can be shown.
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {
                // Runs after the customer arrives and the waitTime countdown ends. The next stage
                // is requested before this desk is freed.
                if (isMan)
                {
                    WalkToDressing();
                }
                else
                {
                    WalkToDressingFemale();
                }
                
                // idleIndex and walkPos are captured from this call, so the desk granted here is
                // the one released, even though the callback runs many frames later.
                environmentManager.ReleaseReception(idleIndex);
                

                // Leaves the reception list before the retry loop so this customer is not among
                // those retried.
                if (customerManager.inReceptionCustomer.Contains(this))
                {
                    customerManager.inReceptionCustomer.Remove(this);
                }

                // Releases the queue, then retries each waiting customer. The loop walks a copy
                // because WalkToReception can remove entries from the live list during
                // enumeration. With two waiters, the first may take the freed desk and clear its
                // inWait, and the second calls UseReceptionQueue again.
                environmentManager.ReleaseReceptionQueue();
                foreach (var item in customerManager.inReceptionCustomer.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToReception();
                    }
                }
            }, waitTime,walkPos, true));
            // Cleared at once. StartCoroutine runs the timer only up to its first yield, so the
            // flag is already false before another customer's loop can see this one.
            inWait = false;
        }
        else
        {
            
            // No free desk, so the customer tries for a queue spot. Here walkPos is the spot
            // itself, not a parent with a "pos" child.
            if (environmentManager.UseReceptionQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                // Marks this customer for retry when a desk frees up.
                inWait = true;
            }
            else
            {
                

                if(car!=null)
                {
                    // Leaving for good, so the customer drops out of the list. List.Remove just
                    // returns false when the item is absent.
                    customerManager.inReceptionCustomer.Remove(this);
                    aIDestinationSetter.target = car;
                    // 0.2 s after the customer reaches the car, the car is told to drive off and
                    // the customer object is destroyed.
                    StartCoroutine(ExcuteCar(() => {
                        car.GetComponent<Car>().RunToLeave();
                        Destroy(gameObject);
                    }, 0.2f));
                }
                else {
                    // Leaves on foot. ExcuteLeave destroys the object on arrival and is started by
                    // name.
                    aIDestinationSetter.target = environmentManager.GetLeaveTarget(1);
                    
                    if (customerManager.inReceptionCustomer.Contains(this))
                    {
                        customerManager.inReceptionCustomer.Remove(this);
                    }
                    StartCoroutine("ExcuteLeave");
                }
            }
        }
        
       
    }

    IEnumerator ExcuteReception(ReceptionFinish receptionFinish, float time,Transform target,bool showUi)
    {
        // The first yield puts at least one frame between setting the target and polling
        // reachedDestination.
        yield return null;
        // Polls once per frame with no timeout, so the callback waits for as long as arrival
        // takes.
        while (true)
        {
            if (aIPath.reachedDestination)
            {
                break;
            }
            yield return null;
        }
        float curTime = 0;
        target.Find("Fill").gameObject.SetActive(showUi);
        // Renderer.material gives this renderer its own material instance, so changing one desk's
        // ring leaves the others as they are.
        Material fillMat = target.Find("Fill").Find("fill").GetComponent<SpriteRenderer>().material;
        fillMat.SetFloat("_Arc1", 360);
        // The shader value "_Arc1" falls from 360 to 0 over time seconds. With time = 2, after 0.5
        // s t = 0.25 and the arc is 270. If time is 0 or less, the loop is skipped and the ring
        // goes straight to 0.
        while (curTime < time)
        {
            curTime += Time.deltaTime;
            float t = curTime / time;
            fillMat.SetFloat("_Arc1", 360 - t * 360);
            yield return null;
        }
        // Sets the exact end value, because the last frame usually overshoots: t above 1 would
        // leave a negative arc.
        fillMat.SetFloat("_Arc1", 0f);

        target.Find("Fill").gameObject.SetActive(false);

        // The callback runs inside this coroutine. If it destroys the object, nothing further in
        // this method needs to run.
        receptionFinish();
    }

    /// <summary>
    /// Shared by every walk-out path. Destroying the object also ends this coroutine.
    /// </summary>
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

    IEnumerator ExcuteDoor()
    {

        yield return null;
        while (true)
        {
            // Hands over within 3 units of the door point instead of waiting for arrival, so the
            // customer turns toward reception without stopping.
            if (aIPath.remainingDistance < 3)
            {
                WalkToReception();
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Like the first half of ExcuteReception but without a ring: wait for arrival, then wait time
    /// seconds, then call back. Every shown caller passes 0.2 s.
    /// </summary>
    IEnumerator ExcuteCar(CarFinish carFinish, float time)
    {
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
        
        while (curTime < time)
        {
            curTime += Time.deltaTime;
            yield return null;
        }

        carFinish();
    }



    public void WalkToDressing()
    {
        Transform walkPos = null;
        int index=0;
        // On success walkPos is a cabin and index is its slot. Both are stored below for
        // ReleaseDressing.
        if (environmentManager.UseDressing(ref walkPos,ref index))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            // Refreshes the cabin count right after a cabin is taken. The argument true selects
            // the male side, and ReleaseDressing refreshes the count again when the cabin is
            // freed.
            DressingManager.Instance.UpdateDressingRemainText(true);

            // After 0.5 s of changing in the cabin, the male chain starts at the shower.
            StartCoroutine(ExcuteReception(() =>
            {
                WalkToShower();
            },0.5f, walkPos,true));

            // Assigned after the timer starts. Its callback cannot run before a later frame, so
            // ReleaseDressing sees these values.
            dressingTarget = walkPos;
            dressingIndex = index;


        }
        else
        {
            // No changing room is free, so the customer goes home or to its car, which drives off.
            // There is no queue for changing rooms.
            if (car != null)
            {
                // A customer turned away here never held a cabin, so it leaves directly instead of
                // through ReleaseDressing, which needs dressingTarget.
                aIDestinationSetter.target = car;
                StartCoroutine(ExcuteCar(() => {
                    car.GetComponent<Car>().RunToLeave();
                    Destroy(gameObject);
                }, 0.2f));
            }
            else
            {
                aIDestinationSetter.target = environmentManager.GetLeaveTarget(1);
                StartCoroutine("ExcuteLeave");
            }
        }

    }

    public void WalkToDressingFemale()
    {
        Transform walkPos = null;
        int index = 0;
        // Mirrors WalkToDressing for the female side. False refreshes the female count, the index
        // goes to dressingFemaleIndex, and the chain starts at WalkToShowerFemale.
        if (environmentManager.UseDressingFemale(ref walkPos, ref index))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            DressingManager.Instance.UpdateDressingRemainText(false);

            StartCoroutine(ExcuteReception(() =>
            {
                WalkToShowerFemale();
            }, 0.5f, walkPos, true));

            dressingFemaleTarget = walkPos;
            dressingFemaleIndex = index;


        }
        else
        {
            // No female cabin is free: the customer leaves the same way as above, with nothing to
            // release.
            if (car != null)
            {
                aIDestinationSetter.target = car;
                StartCoroutine(ExcuteCar(() => {
                    car.GetComponent<Car>().RunToLeave();
                    Destroy(gameObject);
                }, 0.2f));
            }
            else
            {
                aIDestinationSetter.target = environmentManager.GetLeaveTarget(1);
                StartCoroutine("ExcuteLeave");
            }
        }

    }

    public void WalkToShower()
    {
        // First male facility. It follows the reception pattern of slot, queue and retry, and also
        // pays a reward.
        if (!customerManager.inShowerCustomer.Contains(this))
        {
            customerManager.inShowerCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        // On success reward is filled too, along with the shower position, duration and slot
        // index.
        if (environmentManager.UseShower(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {

                // The unlock count decides whether the chain continues. At 2 or more the customer
                // goes to the pool; below that it goes back to the cabin to change and leave. The
                // count is read when the shower ends, so equipment unlocked during a shower
                // already counts.
                if (BrandManager.Instance.GetEquipmentUnlockCount() >= 2)
                {

                    WalkToPool();
                }
                else
                {
					ReleaseDressing();
				}

                //反馈金币
                if (car!=null) {
                    // Car customers earn 20% more. reward is a double and 1.2f a float, so the
                    // factor is about 1.2000000477: a reward of 50 becomes roughly 60.0000024
                    // rather than exactly 60.
                    reward *= 1.2f;
                }
                // The money is credited before the slot is freed. The income tip appears at the
                // child named "incomePos", which must exist.
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward)+"$", 0.7f, transform.Find("incomePos").position);

                // Freed only after the next stage was requested above, so the customer's next
                // target is already set when waiting customers are retried.
                environmentManager.ReleaseShower(idleIndex);
                if (customerManager.inShowerCustomer.Contains(this))
                {
                    customerManager.inShowerCustomer.Remove(this);
                }

                environmentManager.ReleaseShowerQueue();
                // Walks a snapshot, as at reception, so waiting shower customers can leave the
                // list while they retry WalkToShower.
                foreach (var item in customerManager.inShowerCustomer.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToShower();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            // No free shower, so the customer tries the shower queue before giving up.
            if (environmentManager.UseShowerQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                // Gives up: changes back in its cabin, which frees it, then goes home or to its car.
                if (customerManager.inShowerCustomer.Contains(this))
                {
                    customerManager.inShowerCustomer.Remove(this);
                }
                ReleaseDressing();

            }
        }


    }

    public void WalkToShowerFemale()
    {
        // Female shower. It works like WalkToShower with the female lists and release methods, but
        // continues to the pool at 6 unlocks instead of 2.
        if (!customerManager.inShowerCustomerFemale.Contains(this))
        {
            customerManager.inShowerCustomerFemale.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseShowerFemale(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {

				// Female thresholds are 6 for the pool, 7 for the sauna, 8 for WalkToRubFemale and
				// 9 for the upper floor. Male thresholds are 2, 3, 4 and 9.
				if (BrandManager.Instance.GetEquipmentUnlockCount() >= 6) {

					WalkToPoolFemale();
				} else {
					ReleaseDressingFemale();
				}

                //反馈金币
                if (car != null)
                {
                    reward *= 1.2f;
                }
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

                environmentManager.ReleaseShowerFemale(idleIndex);
                if (customerManager.inShowerCustomerFemale.Contains(this))
                {
                    customerManager.inShowerCustomerFemale.Remove(this);
                }

                environmentManager.ReleaseShowerFemaleQueue();
                foreach (var item in customerManager.inShowerCustomerFemale.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToShowerFemale();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            // A queued female customer is retried only from the female shower's own finish loop,
            // because the male and female lists are separate.
            if (environmentManager.UseShowerFemaleQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {
                if (customerManager.inShowerCustomerFemale.Contains(this))
                {
                    customerManager.inShowerCustomerFemale.Remove(this);
                }
                ReleaseDressingFemale();
            }
        }

    }


    




    public void WalkToPool()
	{
		// Pool, the second male facility. It is entered from the shower callback or, for queued
		// customers, from the retry loop below.
		if (!customerManager.inPoolCustomer.Contains(this))
		{
			customerManager.inPoolCustomer.Add(this);
		}

		Transform walkPos = null;
		float waitTime = 0;
		double reward = 0;
		int idleIndex = 0;
		if (environmentManager.UsePool(ref walkPos, ref waitTime, ref reward, ref idleIndex))
		{
			aIDestinationSetter.target = walkPos.Find("pos");

			//到达目的地 点亮进度条

			StartCoroutine(ExcuteReception(() =>
			{

                // At 3 or more unlocks the customer continues to the sauna; otherwise it goes back
                // to the cabin and leaves.
                if (BrandManager.Instance.GetEquipmentUnlockCount() >= 3)
                {
                    WalkToSauna();
                }
                else
                {
                    ReleaseDressing();
                }

				//反馈金币
				if (car != null)
				{
					reward *= 1.2f;
				}
				MoneyManager.Instance.GetMoney(reward);
				TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

				// Frees the slot index captured from this call's UsePool, so each finishing
				// customer frees the slot it was given.
				environmentManager.ReleasePool(idleIndex);
				if (customerManager.inPoolCustomer.Contains(this))
				{
					customerManager.inPoolCustomer.Remove(this);
				}

				environmentManager.ReleasePoolQueue();
				foreach (var item in customerManager.inPoolCustomer.ToArray())
				{
					if (item.inWait)
					{
						item.WalkToPool();
					}
				}
			}, waitTime, walkPos,true));
			inWait = false;
		}
		else
		{

			// Without a pool slot or a queue spot, the customer gives up. It changes back and
			// leaves, with no pool payment.
			if (environmentManager.UsePoolQueue(ref walkPos))
			{
				aIDestinationSetter.target = walkPos;
				inWait = true;
			}
			else
			{

				if (customerManager.inPoolCustomer.Contains(this))
				{
					customerManager.inPoolCustomer.Remove(this);
				}
				ReleaseDressing();

			}
		}


	}

	public void WalkToPoolFemale()
	{
		// Female pool. It mirrors WalkToPool with the female lists and continues to the female
		// sauna at 7 unlocks.
		if (!customerManager.inPoolCustomerFemale.Contains(this))
		{
			customerManager.inPoolCustomerFemale.Add(this);
		}

		Transform walkPos = null;
		float waitTime = 0;
		double reward = 0;
		int idleIndex = 0;
		if (environmentManager.UsePoolFemale(ref walkPos, ref waitTime, ref reward, ref idleIndex))
		{
			aIDestinationSetter.target = walkPos.Find("pos");

			//到达目的地 点亮进度条

			StartCoroutine(ExcuteReception(() =>
			{

                if (BrandManager.Instance.GetEquipmentUnlockCount() >= 7)
                {
				    WalkToSaunaFemale();
                }
                else
                {
                    ReleaseDressingFemale();
                }

				//反馈金币
				if (car != null)
				{
					reward *= 1.2f;
				}
				MoneyManager.Instance.GetMoney(reward);
				TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

				environmentManager.ReleasePoolFemale(idleIndex);
				if (customerManager.inPoolCustomerFemale.Contains(this))
				{
					customerManager.inPoolCustomerFemale.Remove(this);
				}

				environmentManager.ReleasePoolFemaleQueue();
				foreach (var item in customerManager.inPoolCustomerFemale.ToArray())
				{
					if (item.inWait)
					{
						item.WalkToPoolFemale();
					}
				}
			}, waitTime, walkPos,true));
			inWait = false;
		}
		else
		{

			if (environmentManager.UsePoolFemaleQueue(ref walkPos))
			{
				aIDestinationSetter.target = walkPos;
				inWait = true;
			}
			else
			{

				if (customerManager.inPoolCustomerFemale.Contains(this))
				{
					customerManager.inPoolCustomerFemale.Remove(this);
				}
				ReleaseDressingFemale();

			}
		}


	}





    /// <summary>
    /// Sauna, the third male facility. It continues to WalkToRub at 4 unlocks.
    /// </summary>
    public void WalkToSauna()
    {
        if (!customerManager.inSaunaCustomer.Contains(this))
        {
            customerManager.inSaunaCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseSauna(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {


                if (BrandManager.Instance.GetEquipmentUnlockCount() >= 4)
                {

                    WalkToRub();
                }
                else
                {
                    ReleaseDressing();
                }

                //反馈金币
                if (car != null)
                {
                    reward *= 1.2f;
                }
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

                environmentManager.ReleaseSauna(idleIndex);
                if (customerManager.inSaunaCustomer.Contains(this))
                {
                    customerManager.inSaunaCustomer.Remove(this);
                }

                environmentManager.ReleaseSaunaQueue();
                foreach (var item in customerManager.inSaunaCustomer.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToSauna();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            // Queue fallback. A waiting sauna customer is retried only when another sauna customer
            // finishes.
            if (environmentManager.UseSaunaQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inSaunaCustomer.Contains(this))
                {
                    customerManager.inSaunaCustomer.Remove(this);
                }
                ReleaseDressing();

            }
        }


    }

    /// <summary>
    /// Female sauna. It continues to WalkToRubFemale at 8 unlocks.
    /// </summary>
    public void WalkToSaunaFemale()
    {
        if (!customerManager.inSaunaCustomerFemale.Contains(this))
        {
            customerManager.inSaunaCustomerFemale.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseSaunaFemale(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {


                if (BrandManager.Instance.GetEquipmentUnlockCount() >= 8) {

                    WalkToRubFemale();
                } else {
                    ReleaseDressingFemale();
                }

                //反馈金币
                if (car != null)
                {
                    reward *= 1.2f;
                }
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

                environmentManager.ReleaseSaunaFemale(idleIndex);
                if (customerManager.inSaunaCustomerFemale.Contains(this))
                {
                    customerManager.inSaunaCustomerFemale.Remove(this);
                }

                environmentManager.ReleaseSaunaFemaleQueue();
                foreach (var item in customerManager.inSaunaCustomerFemale.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToSaunaFemale();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            if (environmentManager.UseSaunaFemaleQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inSaunaCustomerFemale.Contains(this))
                {
                    customerManager.inSaunaCustomerFemale.Remove(this);
                }
                ReleaseDressingFemale();

            }
        }


    }





    /// <summary>
    /// Last male-only facility. At 9 unlocks both chains merge into WalkToF2Equipment.
    /// </summary>
    public void WalkToRub()
    {
        if (!customerManager.inRubCustomer.Contains(this))
        {
            customerManager.inRubCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseRub(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {

                
                

				// At 9 or more unlocks the customer moves on to a randomly drawn upper-floor
				// facility; below that it changes back and leaves.
				if (BrandManager.Instance.GetEquipmentUnlockCount() >= 9)
				{
					WalkToF2Equipment();
				}
				else
				{
					ReleaseDressing();
				}

				//反馈金币
				if (car != null)
				{
					reward *= 1.2f;
				}
				MoneyManager.Instance.GetMoney(reward);
				TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

				environmentManager.ReleaseRub(idleIndex);
				if (customerManager.inRubCustomer.Contains(this))
				{
					customerManager.inRubCustomer.Remove(this);
				}

				environmentManager.ReleaseRubQueue();
				foreach (var item in customerManager.inRubCustomer.ToArray())
				{
					if (item.inWait)
					{
						item.WalkToRub();
					}
				}
			}, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            if (environmentManager.UseRubQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inRubCustomer.Contains(this))
                {
                    customerManager.inRubCustomer.Remove(this);
                }
                ReleaseDressing();

            }
        }


    }

    /// <summary>
    /// Female counterpart of WalkToRub. It uses the same threshold of 9, so both chains feed the
    /// same upper-floor facilities.
    /// </summary>
    public void WalkToRubFemale()
    {
        if (!customerManager.inRubCustomerFemale.Contains(this))
        {
            customerManager.inRubCustomerFemale.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseRubFemale(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {


                if (BrandManager.Instance.GetEquipmentUnlockCount() >= 9)
                {
                    WalkToF2Equipment();
                }
                else
                {
                    ReleaseDressingFemale();
                }

                //反馈金币
                if (car != null)
                {
                    reward *= 1.2f;
                }
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

                environmentManager.ReleaseRubFemale(idleIndex);
                if (customerManager.inRubCustomerFemale.Contains(this))
                {
                    customerManager.inRubCustomerFemale.Remove(this);
                }

                environmentManager.ReleaseRubFemaleQueue();
                foreach (var item in customerManager.inRubCustomerFemale.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToRubFemale();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            if (environmentManager.UseRubFemaleQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inRubCustomerFemale.Contains(this))
                {
                    customerManager.inRubCustomerFemale.Remove(this);
                }
                ReleaseDressingFemale();

            }
        }


    }


    //F2
    public void WalkToBuffet()
    {
        // Upper-floor facility shared by both sexes, with one list for the facility. On finishing
        // or giving up, isMan picks which cabin to release. Reached when WalkToF2Equipment draws
        // 1.
        if (!customerManager.inBuffetCustomer.Contains(this))
        {
            customerManager.inBuffetCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseBuffet(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {
				// After the buffet the visit ends: the customer goes back to its own cabin and
				// out.
				if (isMan)
                {

					ReleaseDressing();
				}
				else
                {
				    ReleaseDressingFemale();
				}
			

				    //反馈金币
				    if (car != null)
				    {
					    reward *= 1.2f;
				    }
				    MoneyManager.Instance.GetMoney(reward);
				    TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

				    environmentManager.ReleaseBuffet(idleIndex);
				    if (customerManager.inBuffetCustomer.Contains(this))
				    {
					    customerManager.inBuffetCustomer.Remove(this);
				    }

				    environmentManager.ReleaseBuffetQueue();
				    foreach (var item in customerManager.inBuffetCustomer.ToArray())
				    {
					    if (item.inWait)
					    {
						    item.WalkToBuffet();
					    }
				    }
			    }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            // Queue fallback, as in the other stages.
            if (environmentManager.UseBuffetQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inBuffetCustomer.Contains(this))
                {
                    customerManager.inBuffetCustomer.Remove(this);
                }
                // The release is chosen by isMan because this list mixes both sexes.
                if (isMan) { ReleaseDressing(); } else { ReleaseDressingFemale(); }

            }
        }


    }

    /// <summary>
    /// Same flow as WalkToBuffet with its own list and slot methods. Reached when WalkToF2Equipment
    /// draws 2.
    /// </summary>
    public void WalkToSweating()
    {
        if (!customerManager.inSweatingCustomer.Contains(this))
        {
            customerManager.inSweatingCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseSweating(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {

                if (isMan)
                {

                    ReleaseDressing();
                }
                else
                {
                    ReleaseDressingFemale();
                }


                //反馈金币
                if (car != null)
                {
                    reward *= 1.2f;
                }
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

                environmentManager.ReleaseSweating(idleIndex);
                if (customerManager.inSweatingCustomer.Contains(this))
                {
                    customerManager.inSweatingCustomer.Remove(this);
                }

                environmentManager.ReleaseSweatingQueue();
                foreach (var item in customerManager.inSweatingCustomer.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToSweating();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            if (environmentManager.UseSweatingQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inSweatingCustomer.Contains(this))
                {
                    customerManager.inSweatingCustomer.Remove(this);
                }
                if (isMan) { ReleaseDressing(); } else { ReleaseDressingFemale(); }

            }
        }


    }
    

    /// <summary>
    /// Same flow as WalkToBuffet. Reached when WalkToF2Equipment draws 3.
    /// </summary>
    public void WalkToSpa()
    {
        if (!customerManager.inSpaCustomer.Contains(this))
        {
            customerManager.inSpaCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseSpa(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {

                if (isMan)
                {

                    ReleaseDressing();
                }
                else
                {
                    ReleaseDressingFemale();
                }


                //反馈金币
                if (car != null)
                {
                    reward *= 1.2f;
                }
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

                environmentManager.ReleaseSpa(idleIndex);
                if (customerManager.inSpaCustomer.Contains(this))
                {
                    customerManager.inSpaCustomer.Remove(this);
                }

                environmentManager.ReleaseSpaQueue();
                foreach (var item in customerManager.inSpaCustomer.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToSpa();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            if (environmentManager.UseSpaQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inSpaCustomer.Contains(this))
                {
                    customerManager.inSpaCustomer.Remove(this);
                }
                if (isMan) { ReleaseDressing(); } else { ReleaseDressingFemale(); }

            }
        }


    }

    /// <summary>
    /// Same flow as WalkToBuffet. Reached when WalkToF2Equipment draws 4.
    /// </summary>
    public void WalkToCinema()
    {
        if (!customerManager.inCinemaCustomer.Contains(this))
        {
            customerManager.inCinemaCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseCinema(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {

                if (isMan)
                {

                    ReleaseDressing();
                }
                else
                {
                    ReleaseDressingFemale();
                }


                //反馈金币
                if (car != null)
                {
                    reward *= 1.2f;
                }
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

                environmentManager.ReleaseCinema(idleIndex);
                if (customerManager.inCinemaCustomer.Contains(this))
                {
                    customerManager.inCinemaCustomer.Remove(this);
                }

                environmentManager.ReleaseCinemaQueue();
                foreach (var item in customerManager.inCinemaCustomer.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToCinema();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            if (environmentManager.UseCinemaQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inCinemaCustomer.Contains(this))
                {
                    customerManager.inCinemaCustomer.Remove(this);
                }
                if (isMan) { ReleaseDressing(); } else { ReleaseDressingFemale(); }

            }
        }


    }

    /// <summary>
    /// Same flow as WalkToBuffet. Reached when WalkToF2Equipment draws 5, which needs 13 unlocks.
    /// </summary>
    public void WalkToChess()
    {

        
        
        if (!customerManager.inChessCustomer.Contains(this))
        {
            customerManager.inChessCustomer.Add(this);
        }

        Transform walkPos = null;
        float waitTime = 0;
        double reward = 0;
        int idleIndex = 0;
        if (environmentManager.UseChess(ref walkPos, ref waitTime, ref reward, ref idleIndex))
        {
            aIDestinationSetter.target = walkPos.Find("pos");

            //到达目的地 点亮进度条

            StartCoroutine(ExcuteReception(() =>
            {

                if (isMan)
                {

                    ReleaseDressing();
                }
                else
                {
                    ReleaseDressingFemale();
                }


                //反馈金币
                if (car != null)
                {
                    reward *= 1.2f;
                }
                MoneyManager.Instance.GetMoney(reward);
                TipPop.GenerateIncomeTip(Conversion.StringUnit(reward) + "$", 0.7f, transform.Find("incomePos").position);

                environmentManager.ReleaseChess(idleIndex);
                if (customerManager.inChessCustomer.Contains(this))
                {
                    customerManager.inChessCustomer.Remove(this);
                }

                environmentManager.ReleaseChessQueue();
                foreach (var item in customerManager.inChessCustomer.ToArray())
                {
                    if (item.inWait)
                    {
                        item.WalkToChess();
                    }
                }
            }, waitTime, walkPos,true));
            inWait = false;
        }
        else
        {

            if (environmentManager.UseChessQueue(ref walkPos))
            {
                aIDestinationSetter.target = walkPos;
                inWait = true;
            }
            else
            {

                if (customerManager.inChessCustomer.Contains(this))
                {
                    customerManager.inChessCustomer.Remove(this);
                }
                if (isMan) { ReleaseDressing(); } else { ReleaseDressingFemale(); }

            }
        }


    }





    public void WalkToF2Equipment()
    {

        // Stays 0 unless the unlock count is at least 9. Then the switch takes the default case,
        // nothing happens and the customer keeps its current target. The callers shown check for 9
        // first.
        int random = 0;

        int unlockCount = BrandManager.Instance.GetEquipmentUnlockCount();
        // Random.Range with ints excludes the max, so each extra unlock adds one choice: 13 or
        // more draws 1 to 5, 12 draws 1 to 4, 11 draws 1 to 3, 10 draws 1 to 2, and 9 always
        // yields 1, the buffet. Choices within a range are equally likely.
        if (unlockCount >= 13)
        {
            random = Random.Range(1, 6);
        }else if (unlockCount >= 12)
        {
            random = Random.Range(1, 5);
        }else if (unlockCount >= 11)
        {
            random = Random.Range(1, 4);
        }else if (unlockCount >= 10)
        {
            random = Random.Range(1, 3);
        }
        else if (unlockCount >= 9)
        {
            random = Random.Range(1, 2);
        }

        switch (random)
        {
            case 1:
                WalkToBuffet();
                break;
            case 2:
                WalkToSweating();
                break;
            case 3:
                WalkToSpa();
                break;
            case 4:
                WalkToCinema();
                break;
            case 5:
                WalkToChess();
                break;
            default:
                break;
        }

    }





    /// <summary>
    /// Final leg of a male visit: walk back to the stored cabin, change during a 0.5 s ring, then
    /// leave. It needs dressingTarget from WalkToDressing.
    /// </summary>
    public void ReleaseDressing()
    {
        aIDestinationSetter.target = dressingTarget.Find("pos");

        StartCoroutine(ExcuteReception(() =>
        {
            if (car != null)
            {
                aIDestinationSetter.target = car;
                StartCoroutine(ExcuteCar(() => {
                    car.GetComponent<Car>().RunToLeave();
                    Destroy(gameObject);
                }, 0.2f));
            }
            else
            {
                aIDestinationSetter.target = environmentManager.GetLeaveTarget(1);
                StartCoroutine("ExcuteLeave");
            }
            // The cabin is freed and its count refreshed after the walk out starts, at the end of
            // the 0.5 s change, not when the customer is gone.
            environmentManager.ReleaseDressing(dressingIndex);
            DressingManager.Instance.UpdateDressingRemainText(true);
        }, 0.5f, dressingTarget,true));
    }

    /// <summary>
    /// Female counterpart. It uses dressingFemaleTarget and dressingFemaleIndex and refreshes the
    /// female count with false.
    /// </summary>
    public void ReleaseDressingFemale()
    {
        aIDestinationSetter.target = dressingFemaleTarget.Find("pos");

        StartCoroutine(ExcuteReception(() =>
        {
            if (car != null)
            {
                aIDestinationSetter.target = car;
                StartCoroutine(ExcuteCar(() => {
                    car.GetComponent<Car>().RunToLeave();
                    Destroy(gameObject);
                }, 0.2f));
            }
            else
            {
                aIDestinationSetter.target = environmentManager.GetLeaveTarget(1);
                StartCoroutine("ExcuteLeave");
            }
            environmentManager.ReleaseDressingFemale(dressingFemaleIndex);
            DressingManager.Instance.UpdateDressingRemainText(false);
        }, 0.5f, dressingFemaleTarget,true));
    }



}
