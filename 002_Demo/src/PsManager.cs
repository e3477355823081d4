/*
 * Singleton set in Awake that spawns the buildPs prefab by name, either at a world position or
 * under a parent, and destroys each copy after 5 seconds.
 */
using UnityEngine;

public class PsManager : MonoBehaviour {
    static PsManager instance;
    public GameObject buildPs;

    public static PsManager Instance => instance;

    void Awake () {
        instance = this;
    }

    public void GeneratePs (Vector3 pos, string name) {
        GameObject targetObj = null;
        if (name == "buildPs") {
            targetObj = buildPs;
        }
        // This overload keeps the prefab's own rotation.
        Destroy (Instantiate (targetObj, pos, targetObj.transform.rotation), 5f);
    }

    public void GeneratePs (Transform parent, string name) {
        GameObject targetObj = null;
        if (name == "buildPs") {
            targetObj = buildPs;
        }
        Destroy (Instantiate (targetObj, parent), 5f);
    }
}
