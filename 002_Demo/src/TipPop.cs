/*
 * Spawns short-lived floating text: GenerateTip puts a tip prefab under the Canvas, grows it to
 * 1.1 scale while raising it 100 local units, and destroys it when the move ends;
 * GenerateIncomeTip does the same in world space with a TextMesh rising one unit.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class TipPop : MonoBehaviour
{
    public static void GenerateTip(string str, float time = 1f)
    {
        GameObject tip = Resources.Load("tip") as GameObject;
        GameObject tipObj = Instantiate(tip, GameObject.Find("Canvas").transform);
        tipObj.GetComponentInChildren<Text>().text = str;
        tipObj.transform.DOScale(1.1f, time);
        tipObj.transform.DOLocalMove(tipObj.transform.localPosition + Vector3.up * 100, time).OnComplete(() => { Destroy(tipObj.gameObject); });
    }

    public static void GenerateTip(string str, float time, float offsetY)
    {
        GameObject tip = Resources.Load("tip") as GameObject;
        GameObject tipObj = Instantiate(tip, GameObject.Find("Canvas").transform);
        tipObj.GetComponentInChildren<Text>().text = str;
        // Applied before the tween starts, so the tip rises 100 units from the shifted spot.
        tipObj.transform.localPosition += Vector3.up * offsetY;
        tipObj.transform.DOScale(1.1f, time);
        tipObj.transform.DOLocalMove(tipObj.transform.localPosition + Vector3.up * 100, time).OnComplete(() => { Destroy(tipObj.gameObject); });
    }

    public static void GenerateIncomeTip(string str, float time, Vector3 pos)
    {
        var tip = Instantiate(Resources.Load("incomeTip") as GameObject);
        tip.transform.position = pos;
        TextMesh text = tip.GetComponent<TextMesh>();
        text.text = str;
        text.transform.DOMove(text.transform.position + Vector3.up * 1, time).OnComplete(() => { Destroy(text.gameObject); });
    }
}
