using UnityEngine;

/// <summary>
/// Keeps the starting XZ offset from target but holds its own height.
/// </summary>
public class PositionFollow2 : MonoBehaviour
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
        var targetPos = target.position + offset;
        transform.position = new Vector3(targetPos.x, transform.position.y, targetPos.z);
    }
}
