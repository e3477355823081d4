/*
 * Destroys any object entering this trigger whose name starts with mud.
 */
using UnityEngine;

public class MudDestroy : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.name.StartsWith("mud"))
        {
            Destroy(other.gameObject);
        }
    }
}
