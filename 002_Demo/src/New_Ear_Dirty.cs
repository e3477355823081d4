/*
 * Ear dirt that reacts only to a tool whose New_EarToolIndex is 2: it freezes, disables its
 * collider, marks itself done, reports through the Init callback, hands its transform to the tool
 * and with a 20% chance asks ComfortManager for a tip.
 */
using DG.Tweening;
using UnityEngine;

public class New_Ear_Dirty : MonoBehaviour, New_Ear_Illness
{
    private System.Action cb;

    public bool IsDone { get; set; }

    public int Type { get => 2; }

    public void Init(System.Action cb)
    {
        this.cb = cb;
        IsDone = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<New_EarToolIndex>()?.Index == 2)
        {
            // Kinematic stops physics moving it, and disabling the collider stops further
            // triggers, so one piece is counted once.
            GetComponent<Rigidbody>().isKinematic = true;
            GetComponent<BoxCollider>().enabled = false;

            IsDone = true;
            cb?.Invoke();
            other.GetComponent<New_EarTools>().Handle(transform);
            // Random.Range(0, 100) gives 0 to 99, so 20 of the 100 values produce a tip.
            if (Random.Range(0, 100) < 20)
                ComfortManager.Instance.GenerateTip(false);
        }
    }
}
