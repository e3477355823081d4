/*
 * On release over this object, while the saved "FemaleWork" flag is false, gives click feedback
 * and opens FemaleBath's unlock popup.
 */
using UnityEngine;

public class BoardTrigger : MonoBehaviour
{
    private void OnMouseUp()
    {
        if (!ES3.Load("FemaleWork", false))
        {
            DevelopManager.Instance.ButtonHaptic();
            Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5.0f);
            FemaleBath.Instance.OpenUnlockPop();//解锁女浴区
        }
    }
}
