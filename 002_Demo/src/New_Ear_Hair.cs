/*
 * Ear hair that reacts only to a tool whose New_EarToolIndex is 1: it disables its collider, marks
 * itself done, sinks to y = 0 over 0.15 seconds and is then destroyed, reporting through the Init
 * callback at once and with a 20% chance asking ComfortManager for a tip.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 表示这个东西也是疾病，只不过看起来类似一个物体一样
/// </summary>
public class New_Ear_Hair : MonoBehaviour, New_Ear_Illness
{
    private System.Action cb;

    public bool IsDone { get; set; }

    public int Type { get => 1; }

    public void Init(System.Action cb)
    {
        this.cb = cb;
        IsDone = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<New_EarToolIndex>()?.Index == 1)
        {
            // Turned off before the tween starts, so only the first contact during the 0.15 s move
            // counts.
            GetComponent<BoxCollider>().enabled = false;
            IsDone = true;
            transform.DOMove(new Vector3(transform.position.x, 0, transform.position.z), .15f).OnComplete(() => Destroy(transform.gameObject));
            cb?.Invoke();
            if (Random.Range(0, 100) < 20)
                ComfortManager.Instance.GenerateTip(false);
        }
    }
}
