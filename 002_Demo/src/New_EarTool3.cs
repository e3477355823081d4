/*
 * While touching a tumour, the tool switches between two line objects based on the tumour's size
 * and raises comfort tips at random intervals.
 */
using UnityEngine;

public class New_EarTool3 : New_EarTools
{
    [SerializeField]

    private GameObject line1;
    [SerializeField]
    private GameObject line2;

    bool inComfortTip;

    private void OnTriggerStay(Collider other)
    {
        if (other.GetComponent<New_Ear_Tumour>())
        {
            // line2 shows while the tumour's scale is above 0.1, and line1 once it is at or below
            // that.
            if (other.transform.localScale.x > 0.1f)
            {
                line1.SetActive(false);
                line2.SetActive(true);
            }
            else
            {
                line1.SetActive(true);
                line2.SetActive(false);
            }

            // The flag allows at most one tip per random 0.5 to 2 s window, and SetComfortTip
            // clears it.
            if (!inComfortTip)
            {
                inComfortTip = true;
                ComfortManager.Instance.GenerateTip(true);
                Invoke("SetComfortTip", Random.Range(0.5f, 2f));
            }
        }
    }

    void SetComfortTip()
    {
        inComfortTip = false;
    }

    private void OnTriggerExit(Collider other)
    {
        if ((other.GetComponent<New_Ear_Tumour>()))
        {
            line1.SetActive(true);
            line2.SetActive(false);
        }
    }
}
