using UnityEngine;

/// <summary>
/// The tutorial's spotlight on the dark guide overlay: SetTarget centres the lit hole on a UI
/// target and sizes it to that target, so only the target shows through.
/// </summary>
public class Guide : MonoBehaviour
{
    [HideInInspector] public RectTransform target;
    [HideInInspector] public Vector3 center;
    [HideInInspector] public Vector2 size;

    public void SetTarget(RectTransform target)
    {
        this.target = target;
        center = target.position;
        size = target.sizeDelta;
    }
}
