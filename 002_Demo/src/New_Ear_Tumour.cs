/*
 * Type 3 tumour illness that is healed only by the tool with Index 3, which shrinks it; other
 * colliders first darken it and then spawn blood.
 */
using UnityEngine;

/// <summary>
/// 耳症肿瘤
/// </summary>
public class New_Ear_Tumour : MonoBehaviour, New_Ear_Illness
{
    Vector3 startScale;
    System.Action cb;
    int hitCount;
    public bool IsDone { get; set; }
    public int Type => 3;

    void Start()
    {
        // The scale captured here sets both the shrink rate and the 20% floor.
        startScale = transform.localScale;
    }

    public void Init(System.Action cb)
    {
        this.cb = cb;
        IsDone = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        New_EarToolIndex earToolIndex = other.GetComponent<New_EarToolIndex>();
        if (earToolIndex != null)
        {
            // The healing tool is ignored here. Any other collider, even one without a tool index,
            // counts as a hit.
            if (earToolIndex.Index == 3) return;
        }
        hitCount++;
        // The second hit turns it black and the third adds blood; later hits change nothing.
        if (hitCount == 2)
        {
            GetComponent<MeshRenderer>().material.color = Color.black;
        }
        else if (hitCount == 3)
        {
            GameObject blood = Utils.LoadPrefabs("EarMode/Blood", transform);
            blood.transform.localPosition = Vector3.zero;
            blood.transform.localEulerAngles = new Vector3(-83f, 99.5f, 2.9f);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        New_EarToolIndex earToolIndex = other.GetComponent<New_EarToolIndex>();
        if (earToolIndex != null)
        {
            if (earToolIndex.Index == 3)
            {
                if (transform.localScale.x > startScale.x * 0.2f)
                {
                    // It shrinks by 37.5% of its start scale per second of contact, so going from
                    // full size to the 20% floor takes about 2.1 s.
                    transform.localScale -= startScale * Time.deltaTime * 0.75f * 0.5f;
                }
                else
                {
                    // Disabling the collider ends further trigger callbacks from this tumour.
                    transform.localScale = Vector3.zero;
                    GetComponent<Rigidbody>().isKinematic = true;
                    GetComponent<BoxCollider>().enabled = false;
                    IsDone = true;
                    cb?.Invoke();
                }
            }
        }
    }
}
