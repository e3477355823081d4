/*
 * Polls every 0.1 s and runs a looping finger hint only while LevelData's inPopCount is zero or
 * less and the Canvas's Guide object is inactive. The hint loop waits 2 s, shows the finger for 4
 * s, hides it and pauses 3 s. Show and Hide check inShow, so the loop starts once and is stopped
 * and hidden only while running.
 */
using System.Collections;
using UnityEngine;

public class WorkFinger : MonoBehaviour
{
    private bool inShow;

    private GameObject guide;
    
    // Start is called before the first frame update
    void Start()
    {
        inShow = false;

        // Start needs an object named Canvas with a Guide child, found once here.
        guide = GameObject.Find("Canvas").transform.Find("Guide").gameObject;

        StartCoroutine(CheckFinger());
    }

    IEnumerator CheckFinger()
    {
        while (true)
        {
            int inPop = LevelData.Instance.inPopCount;

            bool showGuide = guide.activeSelf;


            if (inPop <= 0 && !showGuide)
            {
                Show();
            }
            else
            {
                Hide();
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator ShowFinger()
    {
        while (true)
        {
            yield return new WaitForSeconds(2);
            GuideManager.Instance.ShowWorkFinger();
            yield return new WaitForSeconds(4);
            
            GuideManager.Instance.HideWorkFinger();

            yield return new WaitForSeconds(3);
        }
    }

    void Show()
    {
        if (!inShow)
        {
            
            inShow = true;
            StartCoroutine("ShowFinger");
        }

    }

    void Hide()
    {
        if (inShow)
        {
            StopCoroutine("ShowFinger");
            GuideManager.Instance.HideWorkFinger();
            inShow = false;
        }
    }

    
}
