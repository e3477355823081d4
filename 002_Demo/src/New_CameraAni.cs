/*
 * Keeps the Animator disabled except while a triggered clip plays. After the clip's length,
 * PlayerAni runs the callback and disables the Animator again.
 */
using UnityEngine;
using BitBenderGames;

public class New_CameraAni : MonoBehaviour
{
    private Animator ani;
    private void Start()
    {
        ani = GetComponent<Animator>();
        ani.enabled = false;
    }

    public void PlayerAni(string aniName, System.Action cb)
    {
        ani.enabled = true;
        ani.SetTrigger(aniName);
        Utils.DelayDo(Utils.AniTime(ani, aniName), ()=> 
        {
            cb?.Invoke();
            ani.enabled = false;
        });
    }
}
