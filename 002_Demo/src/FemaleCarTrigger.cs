/*
 * A click released on this object's collider opens FemaleBath's car popup with click feedback.
 */
using UnityEngine;

public class FemaleCarTrigger : MonoBehaviour
{
    private void OnMouseUp()
    {
        DevelopManager.Instance.ButtonHaptic();
        Destroy(AudioManager.Instance.PlayAudio("normalClick"), 5f);

        FemaleBath.Instance.OpenCarPop();
    }
}
