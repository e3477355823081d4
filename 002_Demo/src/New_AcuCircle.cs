/*
 * Spins a painted decal at 30 degrees per second, shows or hides its first child through
 * CtrCircle, and carries an isDone flag that the level manager counts.
 */
using PaintIn3D;
using UnityEngine;

public class New_AcuCircle : MonoBehaviour
{
    private P3dPaintDecal decal;
    private float angleCount;

    public bool isDone { get; set; }

    public void CtrCircle(bool show)
    {
        transform.GetChild(0).gameObject.SetActive(show);
    }

    private void Start()
    {
        decal = transform.GetComponent<P3dPaintDecal>();
        angleCount = 0;
    }

    private void Update()
    {
        angleCount += Time.deltaTime * 30f;
        decal.Angle = angleCount;
    }
}
