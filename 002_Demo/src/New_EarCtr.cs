/*
 * Base class and factory for the three ear tools. CreateCtr loads the prefab for type 1, 2 or 3,
 * and for any other type it logs an error and returns null. Each controller starts locked until
 * its entry tween sets canCtr.
 */
using UnityEngine;

public abstract class New_EarCtr
{
    public int gameType { get; private set; }

    public bool canCtr { get; set; }

    protected Transform moveObj;

    public static New_EarCtr CreateCtr(int type)
    {
        New_EarCtr ctr;
        switch (type)
        {
            case 1:
                ctr = new New_EarCtr_Mod1(Utils.LoadPrefabs("Ear_Cut").transform);
                break;
            case 2:
                ctr = new New_EarCtr_Mod2(Utils.LoadPrefabs("Ear_Cleaner").transform);
                break;
            case 3:
                ctr = new New_EarCtr_Mod3(Utils.LoadPrefabs("Ear_Laser").transform);
                break;
            default:
                Debug.LogError("没有这种耳朵相关玩法");
                return null;
        }
        ctr.gameType = type;
        ctr.canCtr = false;
        return ctr;
    }

    public abstract void PlayerCtr();
    /// <summary>
    /// Returns how many seconds the tool needs to leave.
    /// </summary>
    public abstract float EndUse();
}
