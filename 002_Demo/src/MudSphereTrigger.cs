/*
 * Sticks colliders whose names start with mud onto this object when they enter its trigger.
 */
using DG.Tweening;
using UnityEngine;

public class MudSphereTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.name.StartsWith("mud"))
        {
            // Casts from the mud toward this centre on layer 11, then parents the mud at the hit
            // point, facing outward.
            if (Physics.Raycast(new Ray(other.transform.position, transform.position - other.transform.position), out var hit, 100f, 1 << 11))
            {
                other.transform.SetParent(transform);
                other.transform.position = hit.point;
                other.transform.forward = other.transform.position - transform.position;
            }
        }
    }
}
