/*
 * Base tool with an Index set in the inspector; Handle does nothing unless a subclass overrides
 * it.
 */
using UnityEngine;

public class New_EarTools : MonoBehaviour, New_EarToolIndex
{
    [SerializeField]
    private int index;

    public int Index => index;

    public virtual void Handle(Transform trans) { }
}
