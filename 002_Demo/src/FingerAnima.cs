/*
 * Flashes a two-frame finger hint, swapping finger1 and finger2 every 0.4 s after fading both in
 * on each enable; HideFinger fades both out over 0.5 s and then deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FingerAnima : MonoBehaviour
{
    private GameObject finger1;
    private GameObject finger2;

    private void OnEnable()
    {
        finger1 = transform.Find("finger1").gameObject;
        finger2 = transform.Find("finger2").gameObject;

        // Colors return to opaque white because HideFinger leaves both faded out; From() then
        // fades them in from zero.
        finger1.GetComponent<Image>().color = Color.white;
        finger2.GetComponent<Image>().color = Color.white;

        finger1.GetComponent<Image>().DOFade(0f, 0.5f).From();
        finger2.GetComponent<Image>().DOFade(0f, 0.5f).From();

        StartCoroutine("Anima");
    }

    private IEnumerator Anima()
    {
        while(true)
        {
            finger1.SetActive(true);
            finger2.SetActive(false);

            yield return new WaitForSeconds(0.4f);

            finger1.SetActive(false);
            finger2.SetActive(true);

            yield return new WaitForSeconds(0.4f);
        }
    }

    public void HideFinger()
    {
        finger1 = transform.Find("finger1").gameObject;
        finger2 = transform.Find("finger2").gameObject;

        finger1.GetComponent<Image>().DOFade(0f, 0.5f);
        finger2.GetComponent<Image>().DOFade(0f, 0.5f).OnComplete(()=>
        {
            // Deactivating stops Anima, and the next OnEnable restarts it.
            gameObject.SetActive(false);
        });
    }
}
