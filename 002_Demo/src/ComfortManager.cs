/*
 * Spawns short-lived floating feedback popups on the scene's "Canvas". Start loads prefabs from
 * Resources, so the Generate methods fail if called before it. Each popup lands at a random
 * offset, punches its scale, wobbles its "text" and "image" children, drifts up and fades, then
 * destroys itself when the image fade completes. Each prefab must have "text" and "image" children
 * that carry Image components.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ComfortManager : MonoBehaviour
{
    private static ComfortManager instance;
    /// <summary>
    /// Five good prefabs plus two bad ones, so a popup drawn from this list is bad with probability
    /// 2/7.
    /// </summary>
    private List<GameObject> tongkuGos;
    /// <summary>
    /// Only the five good prefabs, used when bad outcomes are excluded.
    /// </summary>
    private List<GameObject> normalGos;
    private GameObject doubtGo;
    private GameObject failGo;

    public static ComfortManager Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        GameObject comfort_good1 = Resources.Load("comfortTip/comfort_good1") as GameObject;
        GameObject comfort_good2 = Resources.Load("comfortTip/comfort_good2") as GameObject;
        GameObject comfort_good3 = Resources.Load("comfortTip/comfort_good3") as GameObject;
        GameObject comfort_good4 = Resources.Load("comfortTip/comfort_good4") as GameObject;
        GameObject comfort_good5 = Resources.Load("comfortTip/comfort_good5") as GameObject;
        GameObject comfort_bad1 = Resources.Load("comfortTip/comfort_bad1") as GameObject;
        GameObject comfort_bad2 = Resources.Load("comfortTip/comfort_bad2") as GameObject;
        doubtGo = Resources.Load("comfortTip/comfort_doubt") as GameObject;
        failGo = Resources.Load("comfortTip/comfort_fail") as GameObject;
        tongkuGos = new List<GameObject>()
        {
            comfort_good1, comfort_good2, comfort_good3, comfort_good4, comfort_good5, comfort_bad1, comfort_bad2
        };
        normalGos = new List<GameObject>()
        {
            comfort_good1, comfort_good2, comfort_good3, comfort_good4, comfort_good5
        };
    }

    /// <summary>
    /// When withTongku is true the pick comes from all seven prefabs; otherwise it comes from the
    /// five good ones. The integer Random.Range excludes its upper bound, so the index always stays
    /// within the list.
    /// </summary>
    public void GenerateTip(bool withTongku = false)
    {
        Transform tipObj = null;
        if (withTongku)
        {
            tipObj = Instantiate(tongkuGos[Random.Range(0, tongkuGos.Count)],
                GameObject.Find("Canvas").transform).transform;
        }
        else
        {
            tipObj = Instantiate(normalGos[Random.Range(0, normalGos.Count)],
                GameObject.Find("Canvas").transform).transform;
        }
        // Integer ranges give an x shift from -200 to 199 and a y shift from 0 to 149 relative to
        // the prefab's own position.
        tipObj.localPosition += new Vector3(Random.Range(-200, 200), Random.Range(0, 150), 0f);
        tipObj.DOPunchScale(Vector3.one * 0.1f, 0.2f, 3, 0.1f);
        tipObj.Find("text").DOPunchRotation(new Vector3(0, 0, 30), 1f, 4, 0.1f);
        tipObj.Find("image").DOPunchRotation(new Vector3(0, 0, 30), 1f, 4, 0.1f);
        // The target position is read after the random offset, so the popup rises 100 units from
        // where it spawned. The rise runs from 0.1s to 1.5s.
        tipObj.DOLocalMove(tipObj.localPosition + Vector3.up * 100, 1.4f).SetDelay(0.1f);
        tipObj.Find("text").GetComponent<Image>().DOFade(0, 1f).SetDelay(0.5f);
        // Both fades run from 0.5s to 1.5s, so the popup is destroyed right as the rise finishes.
        tipObj.Find("image").GetComponent<Image>().DOFade(0, 1f).SetDelay(0.5f).OnComplete(() =>
        {
            Destroy(tipObj.gameObject);
        });
    }

    /// <summary>
    /// Same spawn and animation sequence as GenerateTip, but always uses the doubt prefab.
    /// </summary>
    public void GenerateDoubtTip()
    {
        Transform tipObj = Instantiate(doubtGo,
            GameObject.Find("Canvas").transform).transform;
        tipObj.localPosition += new Vector3(Random.Range(-200, 200), Random.Range(0, 150), 0f);
        tipObj.DOPunchScale(Vector3.one * 0.1f, 0.2f, 3, 0.1f);
        tipObj.Find("text").DOPunchRotation(new Vector3(0, 0, 30), 1f, 4, 0.1f);
        tipObj.Find("image").DOPunchRotation(new Vector3(0, 0, 30), 1f, 4, 0.1f);
        tipObj.DOLocalMove(tipObj.localPosition + Vector3.up * 100, 1.4f).SetDelay(0.1f);
        tipObj.Find("text").GetComponent<Image>().DOFade(0, 1f).SetDelay(0.5f);
        tipObj.Find("image").GetComponent<Image>().DOFade(0, 1f).SetDelay(0.5f).OnComplete(() =>
        {
            Destroy(tipObj.gameObject);
        });
    }

    /// <summary>
    /// Same sequence again, using the fail prefab.
    /// </summary>
    public void GenerateFailTip()
    {
        Transform tipObj = Instantiate(failGo,
            GameObject.Find("Canvas").transform).transform;
        tipObj.localPosition += new Vector3(Random.Range(-200, 200), Random.Range(0, 150), 0f);
        tipObj.DOPunchScale(Vector3.one * 0.1f, 0.2f, 3, 0.1f);
        tipObj.Find("text").DOPunchRotation(new Vector3(0, 0, 30), 1f, 4, 0.1f);
        tipObj.Find("image").DOPunchRotation(new Vector3(0, 0, 30), 1f, 4, 0.1f);
        tipObj.DOLocalMove(tipObj.localPosition + Vector3.up * 100, 1.4f).SetDelay(0.1f);
        tipObj.Find("text").GetComponent<Image>().DOFade(0, 1f).SetDelay(0.5f);
        tipObj.Find("image").GetComponent<Image>().DOFade(0, 1f).SetDelay(0.5f).OnComplete(() =>
        {
            Destroy(tipObj.gameObject);
        });
    }
    
  

    // Update is called once per frame
    void Update()
    {
        // The A key spawns a tip that may be good or bad, for manual testing.
        if (Input.GetKeyDown(KeyCode.A))
        {
            GenerateTip(true);
        }
    }
}
