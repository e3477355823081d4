/*
 * Moves one spawned VIP character through a walk, wait, leave sequence using AIPath and
 * AIDestinationSetter. GotoIdle walks it to the manager's target and polls every 0.1 s until it
 * arrives. It then stops in an idle animation, and 10 s later it walks to the leave point and is
 * destroyed on arrival. GoToLeave cuts the 10 s wait short; it acts only once the idle-phase
 * coroutine handle exists, so it does nothing before the character reaches the target.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;

public class VipCustomer : MonoBehaviour
{
    private AIPath aiPath;
    private AIDestinationSetter aiSetter;

    private Animator animator;
    private VipManager manager;
    private float walkSpeed;
    private Coroutine coroutine;

    private void Awake()
    {
        manager = VipManager.Instance;
        animator = transform.GetComponentInChildren<Animator>();
        aiPath = GetComponent<AIPath>();
        aiSetter = GetComponent<AIDestinationSetter>();
        // With speedBase at 1 the path speed is unchanged, and the walk animation plays at 1.4x.
        var speedBase = 1f;
        aiPath.maxSpeed *= speedBase;
        walkSpeed = 1.4f * speedBase;
        SetWalk();
    }

    private void SetWalk()
    {
        animator.SetTrigger("walk");
        animator.speed = walkSpeed;
    }

    public void GotoIdle()
    {
        aiSetter.target = manager.targetPos;
        StartCoroutine(CheckPathEnd(() =>
        {
            aiPath.canMove = false;
            animator.SetTrigger("idle");
            animator.speed = 1f;
            // The handle is kept so GoToLeave can stop this wait and send the character off early.
            coroutine = StartCoroutine(Delay(10f, () =>
            {
                aiSetter.target = manager.leavePos;
                aiPath.canMove = true;
                SetWalk();
                StartCoroutine(CheckPathEnd(() => { Destroy(gameObject); }));
            }));
        }));
    }

    private IEnumerator CheckPathEnd(UnityAction action)
    {
        // The first arrival check waits 0.1 s, so it is never made in the same frame the target
        // was set.
        yield return new WaitForSeconds(0.1f);
        while (!aiPath.reachedDestination)
        {
            yield return new WaitForSeconds(0.1f);
        }

        action();
    }

    private IEnumerator Delay(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }


    public void GoToLeave()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            // This runs only after the idle wait has started; the 10 s wait is stopped, so only
            // the leave sequence below remains.
            VipManager.Instance.HideEnter();
            aiSetter.target = manager.leavePos;
            aiPath.canMove = true;
            SetWalk();
            VipManager.Instance.HideEnter();
            StartCoroutine(CheckPathEnd(() => { Destroy(gameObject); }));
        }
    }
}
