/*
 * On Start, shows one child of this object according to LevelData's guideSceneType. Type 1 shows
 * viewGuide; types 2 and 3 show posInit and then, 0.3 s later, viewMan or viewWoman; any other
 * value shows none.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PlayViewChange : MonoBehaviour
{
    private Transform posMan;
    private Transform posWoman;
    private Transform posGuide;
    private Transform posInit;

    // Start is called before the first frame update
    void Start()
    {
        posMan = transform.Find("viewMan");
        posWoman = transform.Find("viewWoman");

        posGuide = transform.Find("viewGuide");
        posInit = transform.Find("posInit");

        int type = LevelData.Instance.guideSceneType;
        if (type == 1)
        {
            posGuide.gameObject.SetActive(true);
        }
        else if (type == 2)
        {
            posInit.gameObject.SetActive(true);
            StartCoroutine(Delay(() => { posMan.gameObject.SetActive(true); }));
        }else if (type == 3)
        {
            posInit.gameObject.SetActive(true);
            StartCoroutine(Delay(() => { posWoman.gameObject.SetActive(true); }));
        }
    }

    /// <summary>
    /// Calls action after a fixed 0.3 s wait.
    /// </summary>
    private IEnumerator Delay(UnityEngine.Events.UnityAction action)
    {
        yield return new WaitForSeconds(0.3f);
        action.Invoke();
    }
}
