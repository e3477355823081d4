/*
 * Spawns a random passer-by for as long as the object is active, one every 1 to 4 seconds, each
 * walking straight along z between the two corner markers at a random x.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 场景中随机生成路人，让路人进行随机寻路
/// </summary>
public class CreateNPC : MonoBehaviour
{
    [SerializeField] private Transform leftDown;
    [SerializeField] private Transform rightUp;

    private IEnumerator Start()
    {
        while (true)
        {
            CreateNPCFunc();
            yield return new WaitForSeconds(Random.Range(1f, 4f));
        }
    }

    private void CreateNPCFunc()
    {
        // The int overload of Random.Range excludes 6, so the names run from Npc_01 to Npc_05.
        var npc = Utils.LoadPrefabs($"Npc_0{Random.Range(1, 6)}");
        // A coin flip picks the starting side: true starts at leftDown's z and walks to rightUp's
        // z.
        var direction = Random.Range(0, 2) == 1;
        float x = Random.Range(leftDown.position.x, rightUp.position.x);
        float startZ = direction ? leftDown.position.z : rightUp.position.z;
        float endZ = direction ? rightUp.position.z : leftDown.position.z;
        Vector3 startPos = new Vector3(x, 0, startZ);
        Vector3 endPos = new Vector3(x, 0, endZ);
        npc.transform.position = startPos;
        npc.GetComponent<NPCWalk>().Init(endPos);
    }
}
