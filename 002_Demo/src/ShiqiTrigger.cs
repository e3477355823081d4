/*
 * Stops this object's particle effect, switching off looping, the first time a collider named with
 * the "guashaban" prefix enters its trigger.
 */
using UnityEngine;

public class ShiqiTrigger : MonoBehaviour
{
    bool triggered = false;

    private void OnTriggerEnter(Collider other)
    {
        if (!triggered && other.name.StartsWith("guashaban"))
        {
            // Set first, so later entries are ignored.
            triggered = true;
            var ps = GetComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = false;
            main.simulationSpeed = 1f;
            ps.Stop();
        }
    }
}
