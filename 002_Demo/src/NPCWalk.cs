/*
 * Walks an NPC toward the point given to Init at 3 units per second, turned to face it, and
 * destroys the object once within 0.1 units.
 */
using UnityEngine;
/// <summary>
/// NPC走动
/// </summary>
public class NPCWalk : MonoBehaviour
{
    private Vector3? desPos;

    public void Init(Vector3 desPos)
    {
        this.desPos = desPos;
    }

    private void Update()
    {
        if (desPos != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, desPos.Value, Time.deltaTime * 3f);
            transform.LookAt(desPos.Value, Vector3.up);
            if (Vector3.Distance(transform.position, desPos.Value) < 0.1f)
            {
                Destroy(gameObject);
            }
        }
    }
}
