/*
 * Fills LevelData through SetUsedLevelData in Awake, before any Start runs.
 */
using UnityEngine;

public class LevelDataInit : MonoBehaviour {
    void Awake()
    {
        //给静态类初始化数据
        LevelData.Instance.SetUsedLevelData();
    }
}
