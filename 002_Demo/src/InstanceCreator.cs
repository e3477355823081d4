/*
 * Only the first Awake, guarded by a static flag, clones each prefab in instances at this object's
 * pose and keeps the clones across scene loads.
 */
using UnityEngine;

public class InstanceCreator : MonoBehaviour
{
    public GameObject[] instances;
    public static bool IsHaveUsed = false;
    GameObject clone;

    private void Awake()
    {
        if (!IsHaveUsed)
        {
            for (int i = 0; i < instances.Length; i++)
            {
                clone = Instantiate(instances[i], this.transform.position, this.transform.rotation);
                string cloneName = clone.transform.name;
                // Strips Unity's seven-character "(Clone)" suffix, so "Audio(Clone)" becomes
                // "Audio".
                clone.transform.name = cloneName.Substring(0, cloneName.Length - 7);
                DontDestroyOnLoad(clone);
            }
            IsHaveUsed = true;
        }
    }
}
