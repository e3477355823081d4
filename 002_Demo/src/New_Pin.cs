/*
 * A pin thrown by physics. FreeDrop turns it to the given yaw, launches it along its negative up
 * axis and, while it flies, Update keeps the pin pointing along its velocity. The callback runs
 * once, on the first trigger contact or after 0.7 seconds, whichever comes first; a contact also
 * freezes the pin and, on a PinCollider, spawns blood and fires tongku on the parent's Animator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class New_Pin : MonoBehaviour
{
    private bool over;
    private Action cb;

    private void Start()
    {
        // Puts the centre of mass at the first child's local position.
        GetComponent<Rigidbody>().centerOfMass = transform.GetChild(0).localPosition;
        over = true;
    }

    public void FreeDrop(float angle, float ratio, Action cb)
    {
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().useGravity = true;

        transform.eulerAngles = new Vector3(transform.eulerAngles.x, angle, transform.eulerAngles.z);

        // Speed is ratio / 1500: a ratio of 300 gives a speed of 0.2 along the pin's negative up
        // axis.
        Vector3 velocity = -transform.up * ratio / 1500;
        Debug.Log(velocity);
        // Only z is clamped, so the pin always gets at least 0.2 forward z speed, whatever the
        // angle.
        velocity = new Vector3(velocity.x, velocity.y, Mathf.Max(0.2f, velocity.z));
        GetComponent<Rigidbody>().velocity = velocity;

        this.cb = cb;
        over = false;
        new List<BoxCollider>(GetComponents<BoxCollider>()).ForEach(x => x.enabled = true);
        StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(.7f);
        cb?.Invoke();
        // Cleared after the call so the trigger path cannot invoke it a second time, and the
        // reverse in OnTriggerEnter.
        cb = null;
    }

    private void OnTriggerEnter(Collider other)
    {
        cb?.Invoke();
        cb = null;
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<Rigidbody>().useGravity = false;
        new List<BoxCollider>(GetComponents<BoxCollider>()).ForEach(x => x.enabled = false);

        over = true;

        if (other.CompareTag("PinCollider"))
        {
            Utils.LoadPrefabs("PinMode/Blood").transform.position = transform.position;
            var animator = other.transform.parent.GetComponent<Animator>();
            if (animator)
                animator.SetTrigger("tongku");
        }
    }

    private void Update()
    {
        // over is false only from FreeDrop until the first trigger contact, so the pin turns with
        // its flight only while it is loose.
        if (!over)
            transform.up = -GetComponent<Rigidbody>().velocity.normalized;
    }
}
