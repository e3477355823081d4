/*
 * Animates a floating skill reward: it sets a sprite and a "+count" label, rises 100 units over
 * one second, fades out during the last half, then destroys itself.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillCellAnima : MonoBehaviour
{
    public void Anima(int index, int count)
    {
        Image image = transform.Find("image").GetComponent<Image>();
        Text text = transform.Find("text").GetComponent<Text>();
        List<Sprite[]> skillSprite = new List<Sprite[]>()
        {
            SkillManager.Instance.skillSprite1,
            SkillManager.Instance.skillSprite2,
            SkillManager.Instance.skillSprite3
        };
        int skillLevel = ES3.Load("toolSkinLevel" + index, 1);

        // Level 1 uses skillSprite1, so a saved level of 2 picks skillSprite2[index].
        image.sprite = skillSprite[skillLevel - 1][index];
        text.text =  "+" + count;

        transform.DOLocalMove(transform.localPosition + Vector3.up * 100f, 1f);
        image.DOFade(0f, 0.5f).SetDelay(0.5f);
        // Only the text fade destroys the object, and both fades end together.
        text.DOFade(0f, 0.5f).SetDelay(0.5f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
