/*
 * Lowers each listed UI transform by 3% of the screen resolution height when the height-to-width
 * ratio is within 0.01 of 2.16.
 */
using UnityEngine;

public class GameAdaptation2D : MonoBehaviour
{
    public Transform[] uis;

    private void Awake()
    {
        if(Mathf.Abs((Screen.height * 1.0f) / Screen.width - 2.16f) < 0.01f)
        {
            for (int i = 0; i < uis.Length; i++)
            {
                uis[i].localPosition -= new Vector3(0, Screen.currentResolution.height * 0.03f, 0);
            }
        }
    }
}
