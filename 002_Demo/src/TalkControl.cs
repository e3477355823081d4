/*
 * Types each dialogue line one character every 0.1 s; a click mid-line shows it whole, and a
 * further click moves to the next line. After the last line the callback runs and the object
 * destroys itself.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TalkControl : MonoBehaviour
{
    [SerializeField] private Text text;
    [SerializeField] private GameObject hand;

    private List<string> talks;
    private Action cb;
    private Coroutine skipCor;

    public void Init(List<string> talks, Action cb)
    {
        this.talks = talks;
        this.cb = cb;
        StartCoroutine(PlayTalk(0));

        hand.SetActive(Global.ins.data.GetLevel() == 1);
    }

    IEnumerator PlayTalk(int index)
    {
        var useTalk = Utils.LoadText(this.talks[index]);
        text.text = "";
        skipCor = StartCoroutine(SkipCor(useTalk));
        // The shown length is the next character index, and the loop ends once SkipCor fills the
        // text.
        while (text.text.Length < useTalk.Length)
        {
            text.text += useTalk[text.text.Length].ToString();
            yield return new WaitForSeconds(0.1f);
        }
        if (skipCor != null)
        {
            StopCoroutine(skipCor);
        }
        yield return new WaitForEndOfFrame();
        // The end-of-frame waits around this click keep one press from both advancing and skipping
        // the next line.
        yield return new WaitUntil(() => { return Input.GetMouseButtonDown(0); });
        yield return new WaitForEndOfFrame();
        index++;
        if (index < this.talks.Count)
        {
            StartCoroutine(PlayTalk(index));
        }
        else
        {
            cb?.Invoke();
            Destroy(this.gameObject);
        }
    }

    IEnumerator SkipCor(string talk)
    {
        yield return new WaitUntil(() => { return Input.GetMouseButtonDown(0); });
        text.text = talk;
    }
}
