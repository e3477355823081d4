/*
 * Drives a tutorial pointer whose first child is shown only in specific progress states, and only
 * while the followed target is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hand : MonoBehaviour
{
    public bool isEvent;
    public bool showHand;
    public RectTransform trans;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);
        showHand = true;
    }
    void Update()
    {
        

        if (isEvent)
        {
            // In event mode the pointer copies the target's anchored position every frame.
            GetComponent<RectTransform>().anchoredPosition = trans.anchoredPosition;
        }

        if (isEvent)
        {
            // Shown on level 2 once area 1, slot 1 has status -1.
            bool enable = Global.ins.data.GetLevel() == 2 && Global.ins.data.GetEventStatus(1,1) == -1;
            transform.GetChild(0).gameObject.SetActive(enable && trans.gameObject.activeSelf);
        }
        else
        {
            // Shown throughout level 1, or on level 2 while area 1, slot 1 has any nonzero status.
            bool enable = Global.ins.data.GetLevel() == 1 || (Global.ins.data.GetLevel() == 2 && Global.ins.data.GetEventStatus(1, 1) != 0);
            transform.GetChild(0).gameObject.SetActive(enable && trans.gameObject.activeSelf);
        }
    }

    private void OnDisable()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }
}
