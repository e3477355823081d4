using UnityEngine;

/// <summary>
/// Keeps the world offset from target that existed at Start.
/// </summary>
public class PositionFollow : MonoBehaviour
{
    public Transform target;

    private Vector3 offset;

    // Start is called before the first frame update
    private void Start()
    {
        offset = transform.position - target.position;
    }

    // Update is called once per frame
    private void Update()
    {
        transform.position = target.position + offset;
    }
}
