/*
 * Drives one customer character through a single visit. On spawn it picks a random look and
 * walking pace. An outside caller then picks one of the Goto methods, which sends the pathfinding
 * agent to a station, plays that station's animation and effects for a fixed time, walks to
 * qiantaiPos, waits, calls OnlineRunManager.Instance.SettleMoney(true), walks to a random leave
 * point and destroys the object. Each stage runs as a callback passed to CheckPathEnd (wait for
 * arrival) or Delay (wait for time), so the steps run strictly in order across frames. The normal
 * and bath animators always receive the same triggers, and a trigger collider named "Change" swaps
 * which of their two meshes is drawn.
 */
using System.Collections;
using DG.Tweening;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DevelopCustomer : MonoBehaviour
{
    /// <summary>
    /// Moves the customer along its path. canMove is turned off while the customer works at a
    /// station and turned back on before each walk, and CheckPathEnd polls its reachedDestination.
    /// </summary>
    private AIPath aiPath;
    /// <summary>
    /// Its target is reassigned at every stage, and the agent heads for whichever Transform it
    /// currently holds.
    /// </summary>
    private AIDestinationSetter aiSetter;

    /// <summary>
    /// Animators found under youth/normal and youth/bath. Every trigger and speed change is sent to
    /// both, so whichever mesh is visible plays the same motion.
    /// </summary>
    private Animator normalAnimator, bathAnimator;

    /// <summary>
    /// Cached in Awake. It supplies every destination Transform (stations, qiantaiPos, aiLeavePos),
    /// the icebox models and CuozaoPersonWork.
    /// </summary>
    CustomerNewManager manager;

    /// <summary>
    /// Playback speed for the walk animation: 1.4 times the same random factor applied to
    /// aiPath.maxSpeed, so step rate follows movement speed. For example, a factor of 0.8 gives a
    /// speed of 1.12.
    /// </summary>
    float walkSpeed;

    /// <summary>
    /// Played during the shower and zuoyu stages and stopped when the customer leaves the station.
    /// </summary>
    public ParticleSystem hairPs;

    private void Awake()
    {
        manager = CustomerNewManager.Instance;
        // RandomCloth runs before the animator lookups below. GetComponentInChildren skips
        // inactive objects by default, so the Animator it finds under youth/normal belongs to the
        // outfit that was just activated.
        RandomCloth();
        normalAnimator = transform.Find("youth").Find("normal").GetComponentInChildren<Animator>();
        bathAnimator = transform.Find("youth").Find("bath").GetComponentInChildren<Animator>();
        aiPath = GetComponent<AIPath>();
        aiSetter = GetComponent<AIDestinationSetter>();
        // Float Random.Range includes both ends, so the factor lies in 0.7 to 1. For example, 0.85
        // turns a maxSpeed of 4 into 3.4.
        float speedFactor = Random.Range(0.7f, 1f);
        aiPath.maxSpeed *= speedFactor;
        walkSpeed = 1.4f * speedFactor;
        SetWalk();
        // The customer starts in normal clothes, with the bath mesh hidden on the next line.
        // ChangeClose toggles from this pair of states.
        inShop = false;
        transform.Find("youth").Find("bath").GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
    }

    /// <summary>
    /// Activates exactly one child of youth/hair and one of youth/normal and deactivates the rest.
    /// The integer Random.Range excludes its upper bound, so with 3 children the index is 0, 1 or
    /// 2. With no children the index is 0 and the loops do nothing.
    /// </summary>
    private void RandomCloth()
    {
        var hairTransform = transform.Find("youth").Find("hair");
        var normalTransform = transform.Find("youth").Find("normal");
        var hairIndex = Random.Range(0, hairTransform.childCount);
        var clothIndex = Random.Range(0, normalTransform.childCount);
        for (int i = 0; i < hairTransform.childCount; i++)
        {
            hairTransform.GetChild(i).gameObject.SetActive(i == hairIndex);
        }
        for(int i = 0; i < normalTransform.childCount; i++)
        {
            normalTransform.GetChild(i).gameObject.SetActive(i == clothIndex);
        }
    }

    /// <summary>
    /// Sets the walk trigger on both animators and restores walkSpeed. It is called each time
    /// movement resumes, because stages such as the shower set the speed back to 1.
    /// </summary>
    void SetWalk()
    {
        normalAnimator.SetTrigger("walk");
        normalAnimator.speed = walkSpeed;
        bathAnimator.SetTrigger("walk");
        bathAnimator.speed = walkSpeed;
    }

    /// <summary>
    /// Shower visit at aiTargetPos[0]. On arrival the customer stops, plays the shower animation
    /// with the hair and linyu particles for 7 s, then runs the shared exit chain: walk to
    /// qiantaiPos, face -90° on Y, idle 2 s, settle money, walk to a random leave point, destroy.
    /// </summary>
    public void GotoShower1()
    {
        // Setting the target is enough to start the walk. CheckPathEnd then waits for arrival
        // before running the station stage.
        aiSetter.target = manager.aiTargetPos[0];
        StartCoroutine(
            CheckPathEnd(new UnityAction(() =>
            {
                aiPath.canMove = false;
                normalAnimator.SetTrigger("shower");
                // Speed goes back to 1 so the shower plays at its authored rate instead of
                // walkSpeed.
                normalAnimator.speed = 1f;
                bathAnimator.SetTrigger("shower");
                bathAnimator.speed = 1f;
                hairPs.Play();
                transform.Find("youth").Find("linyu").GetComponent<ParticleSystem>().Play();
                StartCoroutine(
                    Delay(7f, new UnityAction(() =>
                    {
                        hairPs.Stop();
                        // linyu is deactivated here rather than only stopped. The customer is
                        // destroyed at the end of the chain, so it is never turned back on.
                        transform.Find("youth").Find("linyu").gameObject.SetActive(false);
                        aiSetter.target = manager.qiantaiPos;
                        aiPath.canMove = true;
                        SetWalk();
                        StartCoroutine(
                            CheckPathEnd(new UnityAction(() =>
                            {
                                // Facing at qiantaiPos is a fixed -90° around Y, set directly
                                // rather than taken from the target Transform.
                                transform.eulerAngles = new Vector3(0, -90, 0);
                                aiPath.canMove = false;
                                normalAnimator.SetTrigger("idle");
                                bathAnimator.SetTrigger("idle");
                                StartCoroutine(
                                    Delay(2f, new UnityAction(() =>
                                    {
                                        // Payment settles only here, after the 2 s pause at
                                        // qiantaiPos and before the customer leaves. Each Goto
                                        // method reaches SettleMoney(true) once, at this same
                                        // point.
                                        OnlineRunManager.Instance.SettleMoney(true);
                                        // The integer Random.Range excludes its upper bound, so
                                        // any element of aiLeavePos can be picked. For example,
                                        // length 3 gives index 0, 1 or 2.
                                        aiSetter.target = manager.aiLeavePos[Random.Range(0, manager.aiLeavePos.Length)];
                                        aiPath.canMove = true;
                                        SetWalk();
                                        StartCoroutine(
                                            CheckPathEnd(new UnityAction(() =>
                                            {
                                                // The customer is removed on reaching the leave
                                                // point. Coroutines running on this component end
                                                // with it.
                                                Destroy(gameObject);
                                            }))
                                        );
                                    }))
                                );
                            }))
                        );
                    }))
                );
            }))
        );
    }

    /// <summary>
    /// Polls every 0.1 s until the agent reports reachedDestination, then runs action once. The
    /// first wait comes before any check, which gives the agent time to take up the target just
    /// assigned. There is no timeout: if the destination is never reached, the action never runs.
    /// </summary>
    IEnumerator CheckPathEnd(UnityAction action)
    {
        yield return new WaitForSeconds(0.1f);
        while (!aiPath.reachedDestination)
        {
            yield return new WaitForSeconds(0.1f);
        }
        action();
    }

    /// <summary>
    /// Waits time seconds, then runs action. WaitForSeconds uses scaled time, so every stage length
    /// here follows Time.timeScale.
    /// </summary>
    IEnumerator Delay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }

    /// <summary>
    /// Same sequence and timings as GotoShower1, except the destination is aiTargetPos[1].
    /// </summary>
    public void GotoShower2()
    {
        aiSetter.target = manager.aiTargetPos[1];
        StartCoroutine(
            CheckPathEnd(new UnityAction(() =>
            {
                aiPath.canMove = false;
                normalAnimator.SetTrigger("shower");
                normalAnimator.speed = 1f;
                bathAnimator.SetTrigger("shower");
                bathAnimator.speed = 1f;
                hairPs.Play();
                transform.Find("youth").Find("linyu").GetComponent<ParticleSystem>().Play();
                StartCoroutine(
                    Delay(7f, new UnityAction(() =>
                    {
                        hairPs.Stop();
                        transform.Find("youth").Find("linyu").gameObject.SetActive(false);
                        aiSetter.target = manager.qiantaiPos;
                        aiPath.canMove = true;
                        SetWalk();
                        StartCoroutine(
                            CheckPathEnd(new UnityAction(() =>
                            {
                                transform.eulerAngles = new Vector3(0, -90, 0);
                                aiPath.canMove = false;
                                normalAnimator.SetTrigger("idle");
                                bathAnimator.SetTrigger("idle");
                                StartCoroutine(
                                    Delay(2f, new UnityAction(() =>
                                    {
                                        OnlineRunManager.Instance.SettleMoney(true);
                                        aiSetter.target = manager.aiLeavePos[Random.Range(0, manager.aiLeavePos.Length)];
                                        aiPath.canMove = true;
                                        SetWalk();
                                        StartCoroutine(
                                            CheckPathEnd(new UnityAction(() =>
                                            {
                                                Destroy(gameObject);
                                            }))
                                        );
                                    }))
                                );
                            }))
                        );
                    }))
                );
            }))
        );
    }

    /// <summary>
    /// Icebox visit at iceboxPos. After a 0.3 s pause it swings the fridge doors, then runs the
    /// shared exit chain once the closing tween finishes.
    /// </summary>
    public void GotoIcebox()
    {
        aiSetter.target = manager.iceboxPos;
        StartCoroutine(
            CheckPathEnd(new UnityAction(() =>
            {
                aiPath.canMove = false;
                normalAnimator.SetTrigger("idle");
                bathAnimator.SetTrigger("idle");

                StartCoroutine(
                    Delay(0.3f, new UnityAction(() =>
                    {
                        // ES3.Load returns the saved flag for equip1_2, or false when the key is
                        // absent, which picks the oldIcebox branch.
                        if (ES3.Load<bool>("equip1_2", false))
                        {
                            manager.newIcebox.Find("left").DOLocalRotate(new Vector3(0, 40, 0), 0.5f).OnComplete(new TweenCallback(() =>
                            {
                                manager.newIcebox.Find("left").DOLocalRotate(new Vector3(0, -48, 0), 0.5f).OnComplete(new TweenCallback(() =>
                                {
                                    aiSetter.target = manager.qiantaiPos;
                                    aiPath.canMove = true;
                                    SetWalk();
                                    StartCoroutine(
                                        CheckPathEnd(new UnityAction(() =>
                                        {
                                            transform.eulerAngles = new Vector3(0, -90, 0);
                                            aiPath.canMove = false;
                                            normalAnimator.SetTrigger("idle");
                                            bathAnimator.SetTrigger("idle");
                                            StartCoroutine(
                                                Delay(2f, new UnityAction(() =>
                                                {
                                                    OnlineRunManager.Instance.SettleMoney(true);
                                                    aiSetter.target = manager.aiLeavePos[Random.Range(0, manager.aiLeavePos.Length)];
                                                    aiPath.canMove = true;
                                                    SetWalk();
                                                    StartCoroutine(
                                                        CheckPathEnd(new UnityAction(() =>
                                                        {
                                                            Destroy(gameObject);
                                                        }))
                                                    );
                                                }))
                                            );
                                        }))
                                    );
                                })).SetDelay(1f);
                                manager.newIcebox.Find("right").DOLocalRotate(new Vector3(0, 24, 0), 0.5f).SetDelay(1f);
                            }));
                            // Starts together with the left door's opening tween and is not
                            // awaited. The left door's OnComplete starts both closing tweens.
                            manager.newIcebox.Find("right").DOLocalRotate(new Vector3(0, -64, 0), 0.5f);
                            
                        }
                        else
                        {
                            // The old model moves only its right door: open to -80°, hold 1 s,
                            // back to 0°. This gives the same 2.3 s from arrival as the new model.
                            manager.oldIcebox.Find("right").DOLocalRotate(new Vector3(0, -80, 0), 0.5f).OnComplete(new TweenCallback(() =>
                            {
                                manager.oldIcebox.Find("right").DOLocalRotate(new Vector3(0, 0, 0), 0.5f).OnComplete(new TweenCallback(() =>
                                {
                                    aiSetter.target = manager.qiantaiPos;
                                    aiPath.canMove = true;
                                    SetWalk();
                                    StartCoroutine(
                                        CheckPathEnd(new UnityAction(() =>
                                        {
                                            transform.eulerAngles = new Vector3(0, -90, 0);
                                            aiPath.canMove = false;
                                            normalAnimator.SetTrigger("idle");
                                            bathAnimator.SetTrigger("idle");
                                            StartCoroutine(
                                                Delay(2f, new UnityAction(() =>
                                                {
                                                    OnlineRunManager.Instance.SettleMoney(true);
                                                    aiSetter.target = manager.aiLeavePos[Random.Range(0, manager.aiLeavePos.Length)];
                                                    aiPath.canMove = true;
                                                    SetWalk();
                                                    StartCoroutine(
                                                        CheckPathEnd(new UnityAction(() =>
                                                        {
                                                            Destroy(gameObject);
                                                        }))
                                                    );
                                                }))
                                            );
                                        }))
                                    );
                                })).SetDelay(1f);
                            }));
                        } 
                    }))
                );
            }))
        );
    }

    /// <summary>
    /// Rub visit. The customer walks to rubPos and plays change, with the change particles firing
    /// at 0.3 s. At 0.8 s it jumps onto rubTargetPos, plays tang and calls CuozaoPersonWork. After
    /// 8 s the particles fire again, and 0.4 s later it jumps back to rubPos and runs the exit
    /// chain.
    /// </summary>
    public void GotoRub()
    {
        aiSetter.target = manager.rubPos;
        StartCoroutine(
            CheckPathEnd(new UnityAction(() =>
            {
                aiPath.canMove = false;
                StartCoroutine(
                    Delay(0.3f, new UnityAction(() =>
                    {
                        // Particle burst is offset 0.3 s into the change animation, which is the
                        // same offset used by the bath and sangna stages and by OnTriggerEnter.
                        transform.Find("change").GetComponent<ParticleSystem>().Play();
                    }))
                );
                normalAnimator.SetTrigger("change");
                bathAnimator.SetTrigger("change");
                StartCoroutine(
                    Delay(0.8f, new UnityAction(() =>
                    {
                        // Position and facing are copied straight from rubTargetPos instead of
                        // pathing there, 0.8 s after the change trigger.
                        transform.position = manager.rubTargetPos.position;
                        normalAnimator.SetTrigger("tang");
                        bathAnimator.SetTrigger("tang");
                        transform.forward = manager.rubTargetPos.forward;
                        manager.CuozaoPersonWork();
                        StartCoroutine(
                            Delay(8f, new UnityAction(() =>
                            {
                                transform.Find("change").GetComponent<ParticleSystem>().Play();
                                StartCoroutine(
                                    Delay(0.4f, new UnityAction(() =>
                                    {
                                        // Returns to rubPos, the point the agent reached by path,
                                        // before movement is turned back on toward qiantaiPos.
                                        transform.position = manager.rubPos.position;
                                        aiSetter.target = manager.qiantaiPos;
                                        aiPath.canMove = true;
                                        SetWalk();
                                        StartCoroutine(
                                            CheckPathEnd(new UnityAction(() =>
                                            {
                                                transform.eulerAngles = new Vector3(0, -90, 0);
                                                aiPath.canMove = false;
                                                normalAnimator.SetTrigger("idle");
                                                bathAnimator.SetTrigger("idle");
                                                StartCoroutine(
                                                    Delay(2f, new UnityAction(() =>
                                                    {   
                                                        OnlineRunManager.Instance.SettleMoney(true);
                                                        // SetWalk, canMove and the new target are all set in
                                                        // the same frame here, so their order, which differs
                                                        // from the shower flow, makes no difference.
                                                        SetWalk();
                                                        aiPath.canMove = true;
                                                        aiSetter.target = manager.aiLeavePos[Random.Range(0, manager.aiLeavePos.Length)];
                                                        StartCoroutine(
                                                            CheckPathEnd(new UnityAction(() =>
                                                            {
                                                                Destroy(gameObject);
                                                            }))
                                                        );
                                                    }))
                                                );
                                            }))
                                        );
                                    }))
                                );
                            }))
                        );
                    }))
                );
            }))
        );
    }

    /// <summary>
    /// Bath visit. It always approaches aiTargetPos[2], then jumps to a seat chosen from bathNewPos
    /// or bathOldPos, bathes for 8 s, jumps back and runs the exit chain.
    /// </summary>
    public void GotoBath(int index)
    {   
        // The pool model in the scene decides which seat list applies: if the pool object under
        // that path is active, the new positions are used. GameObject.Find only matches active
        // objects, and each Find in the chain is expected to find its child.
        bool isNewChishi = GameObject.Find("升级后").transform.Find("泡澡").Find("泡澡池").gameObject.activeSelf;
        Transform targetPos = null;
        if (isNewChishi)
        {
            // Index 0 picks element 0, and any other value picks element 1. For example, index 3
            // still picks element 1.
            if(index == 0)
            {
                targetPos = manager.bathNewPos[0];
            }
            else
            {
                targetPos = manager.bathNewPos[1];
            }
        }
        else
        {
            if (index == 0)
            {
                targetPos = manager.bathOldPos[0];
            }
            else
            {
                targetPos = manager.bathOldPos[1];
            }
        }

        aiSetter.target = manager.aiTargetPos[2];
        StartCoroutine(
            CheckPathEnd(new UnityAction(() =>
            {
                aiPath.canMove = false;
                StartCoroutine(
                    Delay(0.3f, new UnityAction(() =>
                    {
                        transform.Find("change").GetComponent<ParticleSystem>().Play();
                    }))
                );
                normalAnimator.SetTrigger("change");
                bathAnimator.SetTrigger("change");
                StartCoroutine(
                    Delay(0.8f, new UnityAction(() =>
                    {
                        // targetPos was captured when the method was called, so the seat stays the
                        // same even if the pool object changes during the walk.
                        transform.position = targetPos.position;
                        normalAnimator.SetTrigger("bath");
                        bathAnimator.SetTrigger("bath");
                        transform.forward =targetPos.forward;
                        StartCoroutine(
                            Delay(8f, new UnityAction(() =>
                            {
                                transform.Find("change").GetComponent<ParticleSystem>().Play();
                                StartCoroutine(
                                    Delay(0.4f, new UnityAction(() =>
                                    {
                                        // Returns to the shared approach point aiTargetPos[2]
                                        // before walking to qiantaiPos.
                                        transform.position = manager.aiTargetPos[2].position;
                                        aiSetter.target = manager.qiantaiPos;
                                        aiPath.canMove = true;
                                        SetWalk();
                                        StartCoroutine(
                                            CheckPathEnd(new UnityAction(() =>
                                            {
                                                transform.eulerAngles = new Vector3(0, -90, 0);
                                                aiPath.canMove = false;
                                                normalAnimator.SetTrigger("idle");
                                                bathAnimator.SetTrigger("idle");
                                                StartCoroutine(
                                                    Delay(2f, new UnityAction(() =>
                                                    {
                                                        OnlineRunManager.Instance.SettleMoney(true);
                                                        SetWalk();
                                                        aiPath.canMove = true;
                                                        aiSetter.target = manager.aiLeavePos[Random.Range(0, manager.aiLeavePos.Length)];
                                                        StartCoroutine(
                                                            CheckPathEnd(new UnityAction(() =>
                                                            {
                                                                Destroy(gameObject);
                                                            }))
                                                        );
                                                    }))
                                                );
                                            }))
                                        );
                                    }))
                                );
                            }))
                        );
                    }))
                );
            }))
        );
    }

    /// <summary>
    /// Zuoyu visit. The seat Transform itself is the path target, so there is no teleport or change
    /// animation. The customer turns to the seat's forward and plays hair particles for 8 s before
    /// the exit chain. index is used directly as an index into zuoyuPos.
    /// </summary>
    public void GotoZuoyu(int index)
    {
        var targetPos = manager.zuoyuPos[index];
        aiSetter.target = targetPos;
        StartCoroutine(
            CheckPathEnd(new UnityAction(() =>
            {
                aiPath.canMove = false;
                normalAnimator.SetTrigger("zuoyu");
                bathAnimator.SetTrigger("zuoyu");
                // Arrival leaves the agent's last heading, so facing is copied from the seat to
                // line up the sitting animation.
                transform.forward = targetPos.forward;
                hairPs.Play();
                StartCoroutine(
                    Delay(8f, new UnityAction(() =>
                    {
                        hairPs.Stop();
                        aiSetter.target = manager.qiantaiPos;
                        aiPath.canMove = true;
                        SetWalk();
                        StartCoroutine(
                            CheckPathEnd(new UnityAction(() =>
                            {
                                transform.eulerAngles = new Vector3(0, -90, 0);
                                aiPath.canMove = false;
                                normalAnimator.SetTrigger("idle");
                                bathAnimator.SetTrigger("idle");
                                StartCoroutine(
                                    Delay(2f, new UnityAction(() =>
                                    {
                                        OnlineRunManager.Instance.SettleMoney(true);
                                        SetWalk();
                                        aiPath.canMove = true;
                                        aiSetter.target = manager.aiLeavePos[Random.Range(0, manager.aiLeavePos.Length)];
                                        StartCoroutine(
                                            CheckPathEnd(new UnityAction(() =>
                                            {
                                                Destroy(gameObject);
                                            }))
                                        );
                                    }))
                                );
                            }))
                        );
                    }))
                );
            }))
        );
    }

    /// <summary>
    /// Sauna visit. The same index selects the approach point in sangnaTargetPos and the seat in
    /// sangnaNewPos or sangnaOldPos, so these arrays must line up by position and each must hold at
    /// least index + 1 elements.
    /// </summary>
    public void GotoSangna(int index)
    {
        // Read once at call time. It decides both the seat list and the sangna_new or sangna_old
        // trigger below, keeping the two consistent for this visit.
        bool newBuild = GameObject.Find("升级后").transform.Find("桑拿").Find("座位").gameObject.activeSelf;
        Transform targetPos = null;
        if (newBuild)
        {
            targetPos = manager.sangnaNewPos[index];
        }
        else
        {
            targetPos = manager.sangnaOldPos[index];
        }
        aiSetter.target = manager.sangnaTargetPos[index];
        StartCoroutine(
            CheckPathEnd(new UnityAction(() =>
            {
                aiPath.canMove = false;
                StartCoroutine(
                    Delay(0.3f, new UnityAction(() =>
                    {
                        transform.Find("change").GetComponent<ParticleSystem>().Play();
                    }))
                );
                normalAnimator.SetTrigger("change");
                bathAnimator.SetTrigger("change");
                StartCoroutine(
                    Delay(0.8f, new UnityAction(() =>
                    {
                        // Jumps onto the seat 0.8 s after the change trigger, using the same
                        // timing as the rub and bath stages.
                        transform.position = targetPos.position;
                        if (newBuild)
                        {
                            normalAnimator.SetTrigger("sangna_new");
                            bathAnimator.SetTrigger("sangna_new");
                        }
                        else
                        {
                            normalAnimator.SetTrigger("sangna_old");
                            bathAnimator.SetTrigger("sangna_old");
                        }
                        transform.forward = targetPos.forward;
                        StartCoroutine(
                            Delay(8f, new UnityAction(() =>
                            {   
                                transform.Find("change").GetComponent<ParticleSystem>().Play();
                                StartCoroutine(
                                    Delay(0.4f, new UnityAction(() =>
                                    {
                                        // Goes back to its own approach point
                                        // sangnaTargetPos[index] before resuming the path.
                                        transform.position = manager.sangnaTargetPos[index].position;
                                        aiSetter.target = manager.qiantaiPos;
                                        aiPath.canMove = true;
                                        SetWalk();
                                        StartCoroutine(
                                            CheckPathEnd(new UnityAction(() =>
                                            {
                                                transform.eulerAngles = new Vector3(0, -90, 0);
                                                aiPath.canMove = false;
                                                normalAnimator.SetTrigger("idle");
                                                bathAnimator.SetTrigger("idle");
                                                StartCoroutine(
                                                    Delay(2f, new UnityAction(() =>
                                                    {
                                                        OnlineRunManager.Instance.SettleMoney(true);
                                                        SetWalk();
                                                        aiPath.canMove = true;
                                                        aiSetter.target = manager.aiLeavePos[Random.Range(0, manager.aiLeavePos.Length)];
                                                        StartCoroutine(
                                                            CheckPathEnd(new UnityAction(() =>
                                                            {
                                                                Destroy(gameObject);
                                                            }))
                                                        );
                                                    }))
                                                );
                                            }))
                                        );
                                    }))
                                );
                            }))
                        );
                    }))
                );
            }))
        );
    }


    /// <summary>
    /// Fires for any collider whose GameObject is named exactly "Change". It plays the change
    /// animation, fires the particles at 0.3 s and swaps meshes at 0.8 s. Passing through a second
    /// time swaps back, because ChangeClose toggles.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if(other.name == "Change")
        {
            StartCoroutine(
                Delay(0.3f, new UnityAction(() =>
                {
                    transform.Find("change").GetComponent<ParticleSystem>().Play();
                }))
            );
            normalAnimator.SetTrigger("change");
            bathAnimator.SetTrigger("change");
            // Invoke looks the method up by its name string, so renaming ChangeClose would stop
            // the swap without a compile error.
            Invoke("ChangeClose", 0.8f);
        }
    }

    /// <summary>
    /// True while the bath mesh is drawn and the normal mesh is hidden. Awake sets it to false to
    /// match the initial renderer states.
    /// </summary>
    bool inShop;
    /// <summary>
    /// Swaps which SkinnedMeshRenderer is enabled based on inShop, then flips the flag. Only the
    /// renderers change: both animators keep running, which is why every trigger is sent to both.
    /// </summary>
    void ChangeClose()
    {
        if (!inShop)
        {
            inShop = true;
            transform.Find("youth").Find("normal").GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
            transform.Find("youth").Find("bath").GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
        }
        else
        {
            inShop = false;
            transform.Find("youth").Find("normal").GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
            transform.Find("youth").Find("bath").GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
        }
    }
}
