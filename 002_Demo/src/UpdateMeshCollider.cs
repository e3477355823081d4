/*
 * Keeps a MeshCollider matching an animated skinned mesh. Awake bakes the SkinnedMeshRenderer's
 * current pose into a Mesh this script creates and gives it to the collider, and Update re-bakes
 * that same Mesh each frame.
 */
using UnityEngine;

/// <summary>
/// 更新蒙皮网格碰撞体脚本类
/// </summary>
public class UpdateMeshCollider : MonoBehaviour
{
    private SkinnedMeshRenderer meshRenderer;   //蒙皮网格渲染器
    private MeshCollider meshCollider;  //网格碰撞体
    private Mesh colliderMesh;  //碰撞体网格

    /// <summary>
    /// 脚步唤醒时的生命周期函数
    /// </summary>
    void Awake()
    {
        meshRenderer = GetComponent<SkinnedMeshRenderer>();
        meshCollider = GetComponent<MeshCollider>();
        
        colliderMesh = new Mesh();
        meshRenderer.BakeMesh(colliderMesh);
        meshCollider.sharedMesh = colliderMesh;
    }

    /// <summary>
    /// 每帧更新生命周期函数
    /// </summary>
    private void Update()
    {
        meshRenderer.BakeMesh(colliderMesh);
        // The baked mesh is assigned again after each bake so the collider takes up the new vertex
        // positions.
        meshCollider.sharedMesh = colliderMesh;
    }
    
}
