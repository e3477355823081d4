/*
 * Activates the guide object picked by LevelData's 1-based guideSceneType; type 1 enables its
 * BrushManager immediately, and other types wait 2.3 seconds, then enable a BrushManager or,
 * lacking one, initialise and start the child MilkBath's guide play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuideScenePlayCheck : MonoBehaviour
{
    public GameObject[] playType;

    void Awake() {
        int sceneType = LevelData.Instance.guideSceneType;
        playType[sceneType - 1].SetActive(true);

        if (sceneType == 1) {
            playType[sceneType - 1].GetComponentInChildren<BrushManager>().enabled = true;
        } else {
            StartCoroutine(Delay(playType[sceneType - 1]));
        }
    }

    IEnumerator Delay(GameObject go) {
        yield return new WaitForSeconds(2.3f);
        if (go.GetComponentInChildren<BrushManager>() != null) {
            go.GetComponentInChildren<BrushManager>().enabled = true;
        } else {
            MilkBathManager milkInstance = go.transform.Find("MilkBath").GetComponent<MilkBathManager>();

            go.SetActive(true);
            // Even odds, because the integer upper bound is exclusive, so the result is 0 or 1.
            milkInstance.isMilk = Random.Range(0, 2) == 0 ? true : false;
            milkInstance.Init();
            yield return new WaitForSeconds(0.1f);
            milkInstance.GuidePlay();
        }
    }
}
