/*
 * Starts by showing hair1; the first ChangeJoint3 call swaps to hair2 and adds one to the shared
 * finish count, and repeat calls change nothing while hair1 stays inactive.
 */
using UnityEngine;

public class HairGo : MonoBehaviour
{
    public GameObject hair1;
    public GameObject hair2;

    private void Start()
    {
        hair2.SetActive(false);
        hair1.SetActive(true);
    }

    public void ChangeJoint3()
    {
        if (hair1.activeSelf)
        {
            hair2.SetActive(true);
            hair1.SetActive(false);

            MainManager.PluckInstance.hairFinishCount++;
        }
    }
}
