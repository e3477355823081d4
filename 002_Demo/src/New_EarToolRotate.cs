/*
 * Spins the object one full turn per second about its local z axis.
 */
using UnityEngine;

public class New_EarToolRotate : MonoBehaviour
{
    private void FixedUpdate()
    {
        transform.Rotate(new Vector3(0f, 0f, Time.fixedDeltaTime * 360f));
    }
}
